// Stand-in for Xamarin.Forms (not served here): base objects, bindings, resources, values and MessagingCenter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public class BindableObject
    {
        private object bindingContext;
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        private readonly List<(PropertyInfo Property, Binding Binding)> bindings = new List<(PropertyInfo, Binding)>();

        public object BindingContext
        {
            get { return bindingContext ?? (this as Element)?.Parent?.BindingContext; }
            set
            {
                bindingContext = value;
                ApplyBindings();
            }
        }

        internal void AddBinding(PropertyInfo property, Binding binding)
        {
            bindings.Add((property, binding));
            Apply(property, binding);
        }

        internal void ApplyBindings()
        {
            foreach (var (property, binding) in bindings)
            {
                Apply(property, binding);
            }
            if (this is Element element)
            {
                foreach (var child in element.LogicalChildren)
                {
                    child.ApplyBindings();
                }
            }
        }

        /// <summary>
        /// Values are copied only when a binding is added or a BindingContext is set on this
        /// element or an ancestor; later changes on the source object are not watched and nothing
        /// flows back, unlike Xamarin.Forms bindings.
        /// </summary>
        private void Apply(PropertyInfo property, Binding binding)
        {
            var source = BindingContext;
            if (source == null)
            {
                return;
            }
            var value = binding.Evaluate(source);
            property.SetValue(this, XamlConvert.To(value, property.PropertyType));
        }
    }

    public class Element : BindableObject
    {
        internal Dictionary<string, object> NameScope;

        public Element Parent { get; set; }
        public string StyleId { get; set; }

        internal virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        public object FindByName(string name)
        {
            for (var e = this; e != null; e = e.Parent)
            {
                if (e.NameScope != null)
                {
                    return e.NameScope.TryGetValue(name, out var found) ? found : null;
                }
            }
            return null;
        }

        internal void Adopt(Element child)
        {
            if (child != null)
            {
                child.Parent = this;
                child.ApplyBindings();
            }
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            return (T)element.FindByName(name);
        }
    }

    internal sealed class ElementList<T> : Collection<T>
    {
        private readonly Element owner;

        public ElementList(Element owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.Adopt(item as Element);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
    }

    public sealed class Binding
    {
        public Binding()
        {
        }

        public Binding(string path)
        {
            Path = path;
        }

        public string Path { get; set; }

        internal object Evaluate(object source)
        {
            var value = source;
            foreach (var part in (Path ?? ".").Split('.', StringSplitOptions.RemoveEmptyEntries))
            {
                value = value == null ? null : Step(value, part.Trim());
            }
            return value;
        }

        private static object Step(object value, string part)
        {
            if (!part.StartsWith("["))
            {
                return value.GetType().GetProperty(part)?.GetValue(value);
            }
            var list = (IList)value;
            var index = int.Parse(part.Trim('[', ']'), CultureInfo.InvariantCulture);
            return index < list.Count ? list[index] : null;
        }
    }

    public struct Color
    {
        private readonly string hex;

        private Color(string hex)
        {
            this.hex = hex;
        }

        public static readonly Color Transparent = new Color("#00FFFFFF");
        public static readonly Color White = FromHex("#FFFFFF");
        public static readonly Color Black = FromHex("#000000");
        public static readonly Color Red = FromHex("#FF0000");
        public static readonly Color Green = FromHex("#008000");
        public static readonly Color Blue = FromHex("#0000FF");
        public static readonly Color Gray = FromHex("#808080");
        public static readonly Color LightGray = FromHex("#D3D3D3");
        public static readonly Color DarkSlateGray = FromHex("#2F4F4F");

        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#').ToUpperInvariant();
            if (hex.Length <= 4)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }
            uint.Parse(hex, NumberStyles.HexNumber);
            return new Color("#" + (hex.Length == 6 ? "FF" : "") + hex);
        }

        /// <summary>
        /// Returns the #AARRGGBB text the stub keeps, and null for default(Color); Xamarin.Forms
        /// Color.ToString gives a bracketed list of the A, R, G, B, hue, saturation and luminosity
        /// values.
        /// </summary>
        public override string ToString()
        {
            return hex;
        }
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform)
        {
        }

        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct LayoutOptions
    {
        private readonly string name;

        private LayoutOptions(string name)
        {
            this.name = name;
        }

        public static readonly LayoutOptions Start = new LayoutOptions("Start");
        public static readonly LayoutOptions Center = new LayoutOptions("Center");
        public static readonly LayoutOptions End = new LayoutOptions("End");
        public static readonly LayoutOptions Fill = new LayoutOptions("Fill");
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions("StartAndExpand");
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions("CenterAndExpand");
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions("EndAndExpand");
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions("FillAndExpand");
    }

    public enum GridUnitType
    {
        Absolute,
        Star,
        Auto
    }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type = GridUnitType.Absolute)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; } = GridLength.Star;
    }

    [Flags]
    public enum FontAttributes
    {
        None = 0,
        Bold = 1,
        Italic = 2
    }

    public enum TextAlignment
    {
        Start,
        Center,
        End
    }

    public static class MessagingCenter
    {
        /// <summary>
        /// Subscribers are held by strong references until Unsubscribe, whereas Xamarin.Forms holds
        /// them weakly, so a collected subscriber there stops receiving messages.
        /// </summary>
        private static readonly List<(object Subscriber, string Message, Type Sender, Action<object> Callback)> subscriptions = new List<(object, string, Type, Action<object>)>();

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) where TSender : class
        {
            lock (subscriptions)
            {
                subscriptions.Add((subscriber, message, typeof(TSender), s => callback((TSender)s)));
            }
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
        {
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Message == message && s.Sender == typeof(TSender));
            }
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            List<Action<object>> callbacks;
            lock (subscriptions)
            {
                callbacks = subscriptions.Where(s => s.Message == message && s.Sender == typeof(TSender)).Select(s => s.Callback).ToList();
            }
            foreach (var callback in callbacks)
            {
                callback(sender);
            }
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public enum SeparatorStyle
    {
        Default,
        FullWidth
    }
}
