// Stand-in for Xamarin.Forms (not served here): views, layouts and controls that raise their real events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Platform;

namespace Xamarin.Forms
{
    public class VisualElement : Element
    {
        private ResourceDictionary resources;

        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public Color BackgroundColor { get; set; }
        public double WidthRequest { get; set; } = -1;
        public double HeightRequest { get; set; } = -1;
        public Rectangle Bounds { get; private set; }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        /// <summary>
        /// Sets Bounds at once and returns an already finished task, ignoring length; in
        /// Xamarin.Forms LayoutTo animates the change over length milliseconds.
        /// </summary>
        public Task<bool> LayoutTo(Rectangle bounds, uint length = 250)
        {
            Bounds = bounds;
            return Task.FromResult(true);
        }
    }

    public interface IGestureRecognizer
    {
    }

    public class View : VisualElement
    {
        public Thickness Margin { get; set; }
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
    }

    public class Layout : View
    {
    }

    [ContentProperty("Children")]
    public class Layout<T> : Layout where T : View
    {
        public Layout()
        {
            Children = new ElementList<T>(this);
        }

        public IList<T> Children { get; }

        internal override IEnumerable<Element> LogicalChildren => Children;
    }

    public class StackLayout : Layout<View>
    {
    }

    public class Grid : Layout<View>
    {
        public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        private View content;

        public View Content
        {
            get { return content; }
            set
            {
                content = value;
                Adopt(value);
            }
        }

        internal override IEnumerable<Element> LogicalChildren => content == null ? Enumerable.Empty<Element>() : new[] { content };
    }

    public class Frame : ContentView
    {
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        private View content;

        public View Content
        {
            get { return content; }
            set
            {
                content = value;
                Adopt(value);
            }
        }

        internal override IEnumerable<Element> LogicalChildren => content == null ? Enumerable.Empty<Element>() : new[] { content };
    }

    [ContentProperty("Text")]
    public class Label : View
    {
        public string Text { get; set; }
        public FormattedString FormattedText { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; } = 14;
        public string FontFamily { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
    }

    [ContentProperty("Spans")]
    public class FormattedString
    {
        public IList<Span> Spans { get; } = new List<Span>();

        public override string ToString()
        {
            return string.Concat(Spans.Select(s => s.Text));
        }
    }

    public class Span : Element
    {
        public string Text { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public double FontSize { get; set; }
        public double LineHeight { get; set; }
    }

    public class Button : View
    {
        public string Text { get; set; }

        public event EventHandler Clicked;

        /// <summary>
        /// Raises Clicked even when IsEnabled is false, unlike Xamarin.Forms, where a disabled
        /// button raises no Clicked.
        /// </summary>
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ImageButton : View
    {
        public event EventHandler Clicked;

        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class InputView : View
    {
        public string Placeholder { get; set; }

        public string Text { get; set; }
    }

    public class Entry : InputView
    {
    }

    public class SearchBar : InputView
    {
        public event EventHandler SearchButtonPressed;

        public void OnSearchButtonPressed()
        {
            SearchButtonPressed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    public class Switch : View
    {
        private bool isToggled;

        public bool IsToggled
        {
            get { return isToggled; }
            set
            {
                if (isToggled != value)
                {
                    isToggled = value;
                    Toggled?.Invoke(this, new ToggledEventArgs(value));
                }
            }
        }

        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class Image : View
    {
        public ImageSource Source { get; set; }
    }

    public class BoxView : View
    {
    }

    public class ProgressBar : View
    {
        public double Progress { get; set; }
    }

    public class ActivityIndicator : View
    {
    }

    public class ImageSource : Element
    {
        public static implicit operator ImageSource(string source)
        {
            // Only an absolute URI whose scheme begins with http becomes a UriImageSource in this
            // stub; Xamarin.Forms makes one for any absolute URI that is not a file URI, so other
            // schemes become a FileImageSource here.
            return Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http") ? new UriImageSource { Uri = uri } : new FileImageSource { File = source };
        }
    }

    public class FileImageSource : ImageSource
    {
        public string File { get; set; }
    }

    public class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        public bool CachingEnabled { get; set; } = true;
        public TimeSpan CacheValidity { get; set; } = TimeSpan.FromDays(1);
    }

    public class FontImageSource : ImageSource
    {
        public string Glyph { get; set; }
    }

    public class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public event EventHandler Tapped;

        public void SendTapped(View sender)
        {
            Tapped?.Invoke(sender, EventArgs.Empty);
        }
    }

    public class DataTemplate
    {
        public DataTemplate(Func<object> loadTemplate)
        {
            LoadTemplate = loadTemplate;
        }

        public Func<object> LoadTemplate { get; }

        public object CreateContent()
        {
            return LoadTemplate();
        }
    }

    [ContentProperty("View")]
    public class ViewCell : Element
    {
        private View view;

        public View View
        {
            get { return view; }
            set
            {
                view = value;
                Adopt(value);
            }
        }

        internal override IEnumerable<Element> LogicalChildren => view == null ? Enumerable.Empty<Element>() : new[] { view };
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object item, int itemIndex)
        {
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class ListView : View
    {
        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        public object SelectedItem { get; set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public void NotifyRowTapped(int index)
        {
            var item = Items()[index];
            SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item, index));
        }

        internal List<object> Items()
        {
            return ItemsSource?.Cast<object>().ToList() ?? new List<object>();
        }

        internal IEnumerable<Element> Rows()
        {
            foreach (var item in Items())
            {
                // Without an ItemTemplate each row here is a Label showing the item's ToString
                // text, where Xamarin.Forms builds a TextCell.
                var row = ItemTemplate?.CreateContent() as Element ?? new Label { Text = item?.ToString() };
                row.Parent = this;
                row.BindingContext = item;
                yield return row;
            }
        }
    }

    public enum WebNavigationEvent
    {
        Back = 1,
        Forward = 2,
        NewPage = 3
    }

    public enum WebNavigationResult
    {
        Success = 1
    }

    public class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url)
        {
            return new UrlWebViewSource { Url = url };
        }
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }
    }

    public class WebNavigationEventArgs : EventArgs
    {
        protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url)
        {
            NavigationEvent = navigationEvent;
            Source = source;
            Url = url;
        }

        public WebNavigationEvent NavigationEvent { get; }
        public WebViewSource Source { get; }
        public string Url { get; }
    }

    public class WebNavigatingEventArgs : WebNavigationEventArgs
    {
        public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url)
        {
        }

        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : WebNavigationEventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) : base(navigationEvent, source, url)
        {
            Result = result;
        }

        public WebNavigationResult Result { get; }
    }

    public class WebView : View
    {
        private readonly List<string> history = new List<string>();
        private int position = -1;
        private WebViewSource source;

        public WebViewSource Source
        {
            get { return source; }
            set { Load(value, WebNavigationEvent.NewPage); }
        }

        public bool CanGoBack => position > 0;
        public bool CanGoForward => position < history.Count - 1;

        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        public bool Browse(string url)
        {
            return Load(url, WebNavigationEvent.NewPage);
        }

        public void GoBack()
        {
            if (CanGoBack)
            {
                Load(history[position - 1], WebNavigationEvent.Back);
            }
        }

        public void GoForward()
        {
            if (CanGoForward)
            {
                Load(history[position + 1], WebNavigationEvent.Forward);
            }
        }

        /// <summary>
        /// Passes the script to ConsolePhone.RunScript and returns its result, where Xamarin.Forms
        /// runs the script in the page the web view has loaded.
        /// </summary>
        public Task<string> EvaluateJavaScriptAsync(string script)
        {
            return Task.FromResult(ConsolePhone.RunScript(script));
        }

        private bool Load(WebViewSource target, WebNavigationEvent navigationEvent)
        {
            var url = (target as UrlWebViewSource)?.Url;
            if (url == null)
            {
                source = target;
                return true;
            }
            var navigating = new WebNavigatingEventArgs(navigationEvent, target, url);
            Navigating?.Invoke(this, navigating);
            // A cancelled navigation leaves Source at its old value in this stub; in Xamarin.Forms
            // the Source property already holds the new value and only the page load is cancelled.
            if (navigating.Cancel)
            {
                return false;
            }
            source = target;
            if (navigationEvent == WebNavigationEvent.NewPage)
            {
                history.RemoveRange(position + 1, history.Count - position - 1);
                history.Add(url);
            }
            position += navigationEvent == WebNavigationEvent.Back ? -1 : 1;
            Navigated?.Invoke(this, new WebNavigatedEventArgs(navigationEvent, target, url, WebNavigationResult.Success));
            return true;
        }
    }
}
