// Stand-in for Xamarin.Forms (not served here): the XAML loader that builds a page's tree from its embedded .xaml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions
    {
        Skip = 1,
        Compile = 2
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// The option is discarded, and the attribute exposes no XamlCompilationOptions property as
        /// it does in Xamarin.Forms.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message)
        {
        }
    }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, XamlLoader.Find(callingType), callingType.Assembly);
            return view;
        }
    }

    internal static class XamlConvert
    {
        /// <summary>
        /// Named font sizes map to fixed values here, for example Large to 22; Xamarin.Forms asks
        /// the running platform, so the real sizes vary by device.
        /// </summary>
        private static readonly Dictionary<string, double> namedSizes = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            ["Default"] = 14, ["Micro"] = 10, ["Small"] = 14, ["Medium"] = 17, ["Large"] = 22, ["Body"] = 16,
            ["Header"] = 96, ["Title"] = 24, ["Subtitle"] = 16, ["Caption"] = 12
        };

        internal static object To(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            var implicitOperator = type.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (implicitOperator != null)
            {
                return implicitOperator.Invoke(null, new[] { value });
            }
            if (!(value is string text))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            text = text.Trim();
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(double) && namedSizes.TryGetValue(text, out var size))
            {
                return size;
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            var member = (object)type.GetField(text, BindingFlags.Public | BindingFlags.Static) ?? type.GetProperty(text, BindingFlags.Public | BindingFlags.Static);
            if (member is FieldInfo field && field.FieldType == type)
            {
                return field.GetValue(null);
            }
            if (member is PropertyInfo property && property.PropertyType == type)
            {
                return property.GetValue(null);
            }
            if (type == typeof(Color))
            {
                return Color.FromHex(text);
            }
            var numbers = text.Split(',').Select(n => n.TrimEnd('*').Trim()).Select(n => double.Parse(n == "" ? "1" : n, CultureInfo.InvariantCulture)).ToArray();
            if (type == typeof(Thickness))
            {
                return numbers.Length == 1 ? new Thickness(numbers[0]) : numbers.Length == 2 ? new Thickness(numbers[0], numbers[1]) : new Thickness(numbers[0], numbers[1], numbers[2], numbers[3]);
            }
            if (type == typeof(GridLength))
            {
                return new GridLength(numbers[0], text.EndsWith("*") ? GridUnitType.Star : GridUnitType.Absolute);
            }
            throw new XamlParseException($"Cannot convert \"{text}\" to {type.Name}");
        }
    }

    internal sealed class XamlLoader
    {
        private const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        private static readonly string[] XNs = { "http://schemas.microsoft.com/winfx/2009/xaml", "http://schemas.microsoft.com/winfx/2006/xaml" };
        private static readonly Dictionary<Assembly, Dictionary<string, XElement>> documents = new Dictionary<Assembly, Dictionary<string, XElement>>();
        private static readonly object unset = new object();
        private readonly object root;
        private readonly Assembly assembly;
        private readonly List<object> parents;
        private readonly Dictionary<string, object> names = new Dictionary<string, object>();

        private XamlLoader(object root, Assembly assembly, List<object> parents)
        {
            this.root = root;
            this.assembly = assembly;
            this.parents = parents;
        }

        internal static XElement Find(Type type)
        {
            lock (documents)
            {
                if (!documents.TryGetValue(type.Assembly, out var byClass))
                {
                    byClass = new Dictionary<string, XElement>();
                    foreach (var name in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                    {
                        using (var stream = type.Assembly.GetManifestResourceStream(name))
                        {
                            var xaml = XDocument.Load(stream, LoadOptions.SetLineInfo).Root;
                            var cls = XNs.Select(ns => (string)xaml.Attribute(XName.Get("Class", ns))).FirstOrDefault(c => c != null);
                            if (cls != null)
                            {
                                byClass[cls] = xaml;
                            }
                        }
                    }
                    documents[type.Assembly] = byClass;
                }
                return byClass.TryGetValue(type.FullName, out var found) ? found : throw new XamlParseException("No embedded .xaml has x:Class " + type.FullName);
            }
        }

        internal static void Load(object target, XElement xaml, Assembly assembly)
        {
            var loader = new XamlLoader(target, assembly, new List<object>());
            loader.Fill(target, xaml);
            if (target is Element element)
            {
                element.NameScope = loader.names;
            }
        }

        private static bool IsX(string ns)
        {
            return XNs.Contains(ns);
        }

        private static XamlParseException Error(XObject node, string message)
        {
            var info = (IXmlLineInfo)node;
            return new XamlParseException($"Position {info.LineNumber}:{info.LinePosition}. {message}");
        }

        private void Fill(object target, XElement xaml)
        {
            parents.Add(target);
            foreach (var attribute in xaml.Attributes())
            {
                SetAttribute(target, xaml, attribute);
            }
            foreach (var node in xaml.Nodes())
            {
                if (node is XText text && text.Value.Trim() != "")
                {
                    SetContent(target, text.Value.Trim(), xaml);
                }
                else if (node is XElement child && child.Name.LocalName.Contains('.') && !IsX(child.Name.NamespaceName))
                {
                    SetPropertyElement(target, child);
                }
                else if (node is XElement content)
                {
                    SetContent(target, Create(content), content);
                }
            }
            parents.RemoveAt(parents.Count - 1);
        }

        private object Create(XElement xaml)
        {
            var name = xaml.Name.LocalName;
            if (IsX(xaml.Name.NamespaceName) && name == "Array")
            {
                var type = (Type)Evaluate((string)xaml.Attribute("Type"), xaml);
                var items = xaml.Elements().Select(e => Create(e)).ToArray();
                var array = Array.CreateInstance(type, items.Length);
                for (var i = 0; i < items.Length; i++)
                {
                    array.SetValue(XamlConvert.To(items[i], type), i);
                }
                return array;
            }
            var resolved = (IsX(xaml.Name.NamespaceName) ? Type.GetType("System." + name) : ResolveType(xaml.Name.NamespaceName, name)) ?? throw Error(xaml, "Unknown type " + xaml.Name);
            if (resolved == typeof(DataTemplate))
            {
                return Template(xaml.Elements().First());
            }
            if (resolved.IsValueType || resolved == typeof(string))
            {
                return XamlConvert.To(xaml.Value, resolved);
            }
            var created = Activator.CreateInstance(resolved);
            Fill(created, xaml);
            return created;
        }

        private DataTemplate Template(XElement content)
        {
            var scope = parents.ToList();
            return new DataTemplate(() =>
            {
                var loader = new XamlLoader(root, assembly, scope.ToList());
                var created = loader.Create(content);
                if (created is Element element)
                {
                    element.NameScope = loader.names;
                }
                return created;
            });
        }

        private void SetAttribute(object target, XElement xaml, XAttribute attribute)
        {
            var ns = attribute.Name.NamespaceName;
            var name = attribute.Name.LocalName;
            if (attribute.IsNamespaceDeclaration || (ns != "" && ns != FormsNs && !ns.StartsWith("clr-namespace:") && !IsX(ns)))
            {
                return;
            }
            if (IsX(ns))
            {
                if (name == "Name")
                {
                    names[attribute.Value] = target;
                    if (target is Element element)
                    {
                        element.StyleId = attribute.Value;
                    }
                }
                return;
            }
            var dot = name.IndexOf('.');
            if (dot > 0)
            {
                var owner = ResolveType(ns == "" ? FormsNs : ns, name.Substring(0, dot));
                if (owner == null || !owner.IsInstanceOfType(target))
                {
                    SetAttached(target, owner, name, Value(attribute.Value, xaml), xaml);
                    return;
                }
                name = name.Substring(dot + 1);
            }
            var eventInfo = target.GetType().GetEvent(name);
            if (eventInfo != null)
            {
                var method = Methods(root.GetType()).FirstOrDefault(m => m.Name == attribute.Value) ?? throw Error(attribute, "No handler " + attribute.Value);
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, root, method));
                return;
            }
            SetMember(target, name, Value(attribute.Value, xaml), attribute);
        }

        private static IEnumerable<MethodInfo> Methods(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return method;
                }
            }
        }

        private static PropertyInfo Property(Type type, string name)
        {
            return type.GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
        }

        private void SetMember(object target, string name, object value, XObject node)
        {
            if (value == unset)
            {
                return;
            }
            var property = Property(target.GetType(), name);
            if (value is Binding binding)
            {
                ((BindableObject)target).AddBinding(property ?? throw Error(node, "No property " + name), binding);
            }
            else if (property != null && property.CanWrite)
            {
                property.SetValue(target, Convert(value, property.PropertyType, node));
            }
            else if (target is BindableObject bindable)
            {
                // A name with no writable property is kept in Values instead of failing;
                // Xamarin.Forms raises a XamlParseException for a property it cannot assign.
                bindable.Values[name] = value;
            }
            else
            {
                throw Error(node, $"{target.GetType().Name} has no property {name}");
            }
        }

        private void SetAttached(object target, Type owner, string name, object value, XObject node)
        {
            if (value == unset)
            {
                return;
            }
            var property = name.Substring(name.IndexOf('.') + 1);
            var setter = owner?.GetMethod("Set" + property, BindingFlags.Public | BindingFlags.Static);
            if (setter != null)
            {
                setter.Invoke(null, new[] { target, Convert(value, setter.GetParameters()[1].ParameterType, node) });
            }
            else
            {
                ((BindableObject)target).Values[name] = value;
            }
        }

        private void SetPropertyElement(object target, XElement xaml)
        {
            var name = xaml.Name.LocalName;
            var owner = ResolveType(xaml.Name.NamespaceName, name.Substring(0, name.IndexOf('.')));
            if (owner == null || !owner.IsInstanceOfType(target))
            {
                SetAttached(target, owner, name, Create(xaml.Elements().Single()), xaml);
                return;
            }
            var property = Property(target.GetType(), name.Substring(name.IndexOf('.') + 1));
            if (property == null)
            {
                SetMember(target, name.Substring(name.IndexOf('.') + 1), Create(xaml.Elements().Single()), xaml);
                return;
            }
            var children = xaml.Elements().ToList();
            for (var i = 0; i < children.Count; i++)
            {
                var value = Create(children[i]);
                if (children.Count == 1 && property.CanWrite && (value == null || property.PropertyType.IsInstanceOfType(value)))
                {
                    property.SetValue(target, value);
                }
                else
                {
                    Add(property.GetValue(target), value, children[i]);
                }
            }
        }

        private void SetContent(object target, object value, XElement xaml)
        {
            if (target is ResourceDictionary || target is IList)
            {
                Add(target, value, xaml);
                return;
            }
            var type = target.GetType();
            var attribute = type.GetCustomAttributes<ContentPropertyAttribute>(true).FirstOrDefault() ?? throw Error(xaml, type.Name + " takes no content");
            var property = Property(type, attribute.Name);
            var current = property.GetValue(target);
            if (current is IList && !property.PropertyType.IsInstanceOfType(value))
            {
                Add(current, value, xaml);
            }
            else
            {
                SetMember(target, attribute.Name, value, xaml);
            }
        }

        private void Add(object collection, object value, XElement xaml)
        {
            if (value == unset)
            {
                return;
            }
            if (collection is ResourceDictionary dictionary)
            {
                var key = XNs.Select(ns => (string)xaml.Attribute(XName.Get("Key", ns))).FirstOrDefault(k => k != null) ?? throw Error(xaml, "Resource without x:Key");
                dictionary[key] = value;
                return;
            }
            var itemType = collection.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))?.GetGenericArguments()[0] ?? typeof(object);
            ((IList)collection).Add(Convert(value, itemType, xaml));
        }

        private object Convert(object value, Type type, XObject node)
        {
            try
            {
                return type == typeof(Type) && value is string name ? ResolveTypeName(name, node as XElement ?? node.Parent) : XamlConvert.To(value, type);
            }
            catch (Exception e) when (!(e is XamlParseException))
            {
                throw Error(node, e.Message);
            }
        }

        private object Value(string text, XElement xaml)
        {
            return text.StartsWith("{") ? Evaluate(text, xaml) : text;
        }

        private object Evaluate(string text, XElement xaml)
        {
            text = text.Trim();
            text = text.Substring(1, text.Length - 2).Trim();
            var space = text.IndexOfAny(new[] { ' ', ',' });
            var name = space < 0 ? text : text.Substring(0, space);
            var positional = new List<string>();
            var named = new Dictionary<string, string>();
            foreach (var argument in Split(space < 0 ? "" : text.Substring(space)))
            {
                var equals = argument.IndexOf('=');
                if (equals > 0 && !argument.StartsWith("{") && !argument.StartsWith("'"))
                {
                    named[argument.Substring(0, equals).Trim()] = argument.Substring(equals + 1).Trim().Trim('\'');
                }
                else
                {
                    positional.Add(argument.Trim('\''));
                }
            }
            var first = positional.FirstOrDefault();
            var prefix = name.Contains(':') ? xaml.GetNamespaceOfPrefix(name.Substring(0, name.IndexOf(':')))?.NamespaceName : FormsNs;
            switch (IsX(prefix) ? "x:" + name.Substring(name.IndexOf(':') + 1) : name)
            {
                case "x:Static":
                    var dot = first.LastIndexOf('.');
                    var owner = ResolveTypeName(first.Substring(0, dot), xaml);
                    var member = first.Substring(dot + 1);
                    return owner.GetField(member)?.GetValue(null) ?? owner.GetProperty(member)?.GetValue(null);
                case "x:Type":
                    return ResolveTypeName(first ?? named["TypeName"], xaml);
                case "StaticResource":
                    return Resource(first ?? named["Key"]) ?? throw Error(xaml, "No resource " + first);
                case "DynamicResource":
                    // A DynamicResource is looked up once, like StaticResource, and a missing key
                    // leaves the property unset; Xamarin.Forms keeps the property linked so later
                    // changes to the resource reach it.
                    return Resource(first ?? named["Key"]) ?? unset;
                case "Binding":
                    // Only Path, or the first positional argument, is read; Mode, Converter,
                    // StringFormat, Source and the other Binding settings Xamarin.Forms honours
                    // are dropped.
                    return new Binding(named.TryGetValue("Path", out var path) ? path : first ?? ".");
                case "OnPlatform":
                    return named.TryGetValue(Device.RuntimePlatform, out var value) || named.TryGetValue("Default", out value) ? Value(value, xaml) : unset;
                default:
                    // Extensions Xamarin.Forms supports but this switch lacks, such as x:Null,
                    // x:Reference or TemplateBinding, end here in a XamlParseException.
                    throw Error(xaml, "Unknown markup extension " + name);
            }
        }

        private static IEnumerable<string> Split(string arguments)
        {
            var depth = 0;
            var quoted = false;
            var start = 0;
            for (var i = 0; i <= arguments.Length; i++)
            {
                if (i == arguments.Length || (arguments[i] == ',' && depth == 0 && !quoted))
                {
                    var argument = arguments.Substring(start, i - start).Trim();
                    if (argument != "")
                    {
                        yield return argument;
                    }
                    start = i + 1;
                }
                else if (arguments[i] == '\'')
                {
                    quoted = !quoted;
                }
                else if (arguments[i] == '{' || arguments[i] == '}')
                {
                    depth += arguments[i] == '{' ? 1 : -1;
                }
            }
        }

        private object Resource(string key)
        {
            for (var i = parents.Count - 1; i >= 0; i--)
            {
                var dictionary = parents[i] as ResourceDictionary ?? (parents[i] as Application)?.Resources ?? (parents[i] as VisualElement)?.Resources;
                if (dictionary != null && dictionary.TryGetValue(key, out var value))
                {
                    return value;
                }
            }
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var found) ? found : null;
        }

        private Type ResolveTypeName(string name, XElement xaml)
        {
            var colon = name.IndexOf(':');
            var ns = colon < 0 ? xaml.GetDefaultNamespace().NamespaceName : xaml.GetNamespaceOfPrefix(name.Substring(0, colon))?.NamespaceName;
            var local = name.Substring(colon + 1);
            if (IsX(ns))
            {
                return Type.GetType("System." + local);
            }
            return ResolveType(ns, local) ?? throw Error(xaml, "Unknown type " + name);
        }

        private Type ResolveType(string ns, string name)
        {
            if (ns == FormsNs)
            {
                return typeof(Element).Assembly.GetType("Xamarin.Forms." + name);
            }
            if (ns == null || !ns.StartsWith("clr-namespace:"))
            {
                return null;
            }
            var parts = ns.Substring("clr-namespace:".Length).Split(';');
            var fullName = parts[0] + "." + name;
            var assemblies = new[] { assembly, typeof(Element).Assembly }.Concat(assembly.GetReferencedAssemblies().Select(Load)).Concat(AppDomain.CurrentDomain.GetAssemblies());
            return assemblies.Select(a => a?.GetType(fullName)).FirstOrDefault(t => t != null);
        }

        private static Assembly Load(AssemblyName name)
        {
            try
            {
                return Assembly.Load(name);
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
