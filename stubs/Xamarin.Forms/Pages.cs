// Stand-in for Xamarin.Forms (not served here): pages, navigation, Shell and Application.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Platform;

namespace Xamarin.Forms
{
    public class Page : VisualElement
    {
        private bool sized;

        public string Title { get; set; }
        public INavigation Navigation => PhoneNavigation.Instance;

        internal override IEnumerable<Element> LogicalChildren
        {
            get
            {
                var titleView = Shell.GetTitleView(this);
                return titleView == null ? Enumerable.Empty<Element>() : new[] { titleView };
            }
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return ConsolePhone.AskAsync(title + "\n" + message, cancel);
        }

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return await ConsolePhone.AskAsync(title + "\n" + message, accept, cancel) == accept;
        }

        public async Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var choices = buttons.Concat(new[] { destruction, cancel }).Where(c => c != null).ToArray();
            return await ConsolePhone.AskAsync(title, choices);
        }

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        protected virtual bool OnBackButtonPressed()
        {
            return false;
        }

        protected virtual void OnSizeAllocated(double width, double height)
        {
        }

        public bool SendBackButtonPressed()
        {
            return OnBackButtonPressed();
        }

        internal void SendAppearing()
        {
            if (!sized)
            {
                sized = true;
                // OnSizeAllocated runs just once, at the first appearing, with the console screen
                // size; Xamarin.Forms calls it again whenever a layout pass gives the page a new
                // size.
                OnSizeAllocated(ConsolePhone.ScreenWidth, ConsolePhone.ScreenHeight);
            }
            OnAppearing();
        }

        internal void SendDisappearing()
        {
            OnDisappearing();
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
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

        internal override IEnumerable<Element> LogicalChildren => content == null ? base.LogicalChildren : base.LogicalChildren.Append(content);
    }

    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
        Task PopToRootAsync();
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    internal sealed class PhoneNavigation : INavigation
    {
        internal static readonly PhoneNavigation Instance = new PhoneNavigation();

        private static Application App => Application.Current;
        /// <summary>
        /// Without a Shell, pushed pages go to a list kept by Application, so a plain MainPage can
        /// push; Xamarin.Forms on Android throws for PushAsync unless the page sits in a
        /// NavigationPage.
        /// </summary>
        private static List<Page> Pushed => App.MainPage is Shell shell ? shell.CurrentItem.CurrentItem.Pushed : App.Pushed;

        public IReadOnlyList<Page> NavigationStack => App.MainPage is Shell shell ? shell.CurrentItem.CurrentItem.Stack : new[] { App.MainPage }.Concat(App.Pushed).ToList();
        public IReadOnlyList<Page> ModalStack => App.Modal.ToList();

        public Task PushAsync(Page page)
        {
            ConsolePhone.Transition(() => Pushed.Add(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            return Task.FromResult(Pop(Pushed));
        }

        public Task PopToRootAsync()
        {
            ConsolePhone.Transition(() => Pushed.Clear());
            return Task.CompletedTask;
        }

        public Task PushModalAsync(Page page)
        {
            ConsolePhone.Transition(() => App.Modal.Add(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync()
        {
            return Task.FromResult(Pop(App.Modal));
        }

        private static Page Pop(List<Page> stack)
        {
            var page = stack.LastOrDefault();
            if (page != null)
            {
                ConsolePhone.Transition(() => stack.RemoveAt(stack.Count - 1));
            }
            return page;
        }
    }

    public class Application : Element
    {
        private Page mainPage;
        private ResourceDictionary resources;
        internal readonly List<Page> Pushed = new List<Page>();
        internal readonly List<Page> Modal = new List<Page>();

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        public Page MainPage
        {
            get { return mainPage; }
            set
            {
                ConsolePhone.Transition(() =>
                {
                    mainPage = value;
                    Pushed.Clear();
                    Adopt(value);
                });
            }
        }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnSleep()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnAppLinkRequestReceived(Uri uri)
        {
        }
    }

    /// <summary>
    /// Empty here, whereas Xamarin.Forms gives BackButtonBehavior properties such as Command,
    /// IsEnabled and TextOverride, none of which this stub has.
    /// </summary>
    public class BackButtonBehavior : BindableObject
    {
    }

    public static class Routing
    {
        private static readonly Dictionary<string, Type> routes = new Dictionary<string, Type>();

        public static void RegisterRoute(string route, Type type)
        {
            routes[route] = type;
        }

        internal static Page Create(string route)
        {
            if (!routes.TryGetValue(route, out var type))
            {
                throw new ArgumentException("No route registered for " + route);
            }
            return (Page)Activator.CreateInstance(type);
        }
    }

    public class ShellNavigationState
    {
        public ShellNavigationState(string location)
        {
            Location = location;
        }

        public string Location { get; }

        public static implicit operator ShellNavigationState(string location)
        {
            return new ShellNavigationState(location);
        }
    }

    public class BaseShellItem : Element
    {
        public string Title { get; set; }
        public string Route { get; set; }
    }

    [ContentProperty("Content")]
    public class ShellContent : BaseShellItem
    {
        private Page page;

        /// <summary>
        /// Content must itself be a Page for Page to find one; this stub has no ContentTemplate,
        /// which Xamarin.Forms ShellContent uses to create its page when first shown.
        /// </summary>
        public object Content { get; set; }

        internal Page Page
        {
            get
            {
                if (page == null)
                {
                    page = Content as Page;
                    Adopt(page);
                }
                return page;
            }
        }
    }

    [ContentProperty("Items")]
    public class ShellSection : BaseShellItem
    {
        private ShellContent current;
        internal readonly List<Page> Pushed = new List<Page>();

        public ShellSection()
        {
            Items = new ElementList<ShellContent>(this);
        }

        public IList<ShellContent> Items { get; }

        public ShellContent CurrentItem
        {
            get { return current ?? Items.FirstOrDefault(); }
            set { ConsolePhone.Transition(() => current = value); }
        }

        internal IReadOnlyList<Page> Stack => new[] { CurrentItem?.Page }.Concat(Pushed).ToList();

        public static implicit operator ShellSection(ShellContent content)
        {
            var section = new Tab { Title = content.Title };
            section.Items.Add(content);
            return section;
        }
    }

    public class Tab : ShellSection
    {
    }

    [ContentProperty("Items")]
    public class ShellItem : BaseShellItem
    {
        private ShellSection current;

        public ShellItem()
        {
            Items = new ElementList<ShellSection>(this);
        }

        public IList<ShellSection> Items { get; }

        public ShellSection CurrentItem
        {
            get { return current ?? Items.FirstOrDefault(); }
            set { ConsolePhone.Transition(() => current = value); }
        }
    }

    public class TabBar : ShellItem
    {
    }

    [ContentProperty("Items")]
    public class Shell : Page
    {
        private ShellItem current;

        public Shell()
        {
            Items = new ElementList<ShellItem>(this);
        }

        public static Shell Current => Application.Current?.MainPage as Shell;

        public IList<ShellItem> Items { get; }

        public ShellItem CurrentItem
        {
            get { return current ?? Items.FirstOrDefault(); }
            set { ConsolePhone.Transition(() => current = value); }
        }

        public async Task GoToAsync(ShellNavigationState state)
        {
            var location = state.Location;
            if (location.StartsWith("//"))
            {
                var route = location.Substring(2).Split('/')[0];
                // A section matches by Route or by Title, its own or one of its contents', whereas
                // Shell in Xamarin.Forms does not route by Title.
                var section = Items.SelectMany(i => i.Items).First(s => s.Route == route || s.Title == route || s.Items.Any(c => c.Route == route || c.Title == route));
                var item = Items.First(i => i.Items.Contains(section));
                ConsolePhone.Transition(() =>
                {
                    current = item;
                    item.CurrentItem = section;
                    section.Pushed.Clear();
                });
                location = location.Substring(2 + route.Length);
            }
            foreach (var part in location.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (part == "..")
                {
                    await Navigation.PopAsync();
                }
                else
                {
                    await Navigation.PushAsync(Routing.Create(part));
                }
            }
        }

        public static bool GetTabBarIsVisible(BindableObject obj)
        {
            return !obj.Values.TryGetValue("Shell.TabBarIsVisible", out var value) || (bool)value;
        }

        public static void SetTabBarIsVisible(BindableObject obj, bool value)
        {
            obj.Values["Shell.TabBarIsVisible"] = value;
        }

        public static View GetTitleView(BindableObject obj)
        {
            return obj.Values.TryGetValue("Shell.TitleView", out var value) ? (View)value : null;
        }

        public static void SetTitleView(BindableObject obj, View value)
        {
            obj.Values["Shell.TitleView"] = value;
            (obj as Element)?.Adopt(value);
        }
    }
}
