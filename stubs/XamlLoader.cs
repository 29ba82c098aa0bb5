// Stand-in of the phone's XAML reader, behind Application.LoadComponent: it creates the elements,
// sets plain attributes, takes {StaticResource} from the application, wires events to the root's
// methods and fills Children, Items, Content and the property elements that hold collections.
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>Reads the XAML embedded in the app's assembly under the page's path.</summary>
        internal static XElement Read(Assembly assembly, string path)
        {
            var stream = assembly.GetManifestResourceStream(path.TrimStart('/'));
            return stream == null ? null : XDocument.Load(stream).Root;
        }

        /// <summary>The type that a page's XAML names in x:Class.</summary>
        internal static Type ClassOf(XElement root, Assembly assembly) => assembly.GetType((string)root.Attribute(X + "Class"));

        internal static void Load(object component, string path)
        {
            Apply(Read(component.GetType().Assembly, path), component, component);
        }

        static void Apply(XElement element, object target, object root)
        {
            var type = target.GetType();
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name == X + "Name" && root is FrameworkElement scope)
                {
                    scope.Names[attribute.Value] = target;
                    continue;
                }
                // x:Class, x:Key and layout-only attached properties (Grid.Row, shell:SystemTray.IsVisible)
                if (attribute.Name.Namespace == X || name.Contains('.'))
                    continue;
                var eventInfo = type.GetEvent(name);
                if (eventInfo != null)
                {
                    var handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, root, handler));
                    continue;
                }
                var property = type.GetProperty(name);
                if (property != null && property.CanWrite)
                    property.SetValue(target, Convert(attribute.Value, property.PropertyType));
            }

            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName.Contains('.'))
                {
                    // Property elements: Application.Resources by x:Key, Application.ApplicationLifetimeObjects
                    var property = type.GetProperty(child.Name.LocalName.Substring(child.Name.LocalName.IndexOf('.') + 1));
                    var collection = property?.GetValue(target);
                    foreach (var item in child.Elements())
                    {
                        if (collection is IDictionary dictionary)
                            dictionary[(string)item.Attribute(X + "Key")] = Create(item, root);
                        else if (collection is IList list)
                            list.Add(Create(item, root));
                    }
                    continue;
                }
                var created = Create(child, root);
                if (target is Panel panel)
                    panel.Children.Add((UIElement)created);
                else if (target is ItemsControl items)
                    items.Items.Add(created);
                else if (target is ContentControl content)
                    content.Content = created;
            }
        }

        static object Create(XElement element, object root)
        {
            var created = Activator.CreateInstance(Resolve(element.Name, root.GetType().Assembly));
            (root as FrameworkElement)?.Elements.Add(created);
            Apply(element, created, root);
            return created;
        }

        static Type Resolve(XName name, Assembly app)
        {
            string ns = name.NamespaceName;
            var namespaces = ns.StartsWith("clr-namespace:")
                ? new[] { ns.Substring(14).Split(';')[0] }
                : new[] { "System.Windows.Controls", "System.Windows.Shapes" };
            foreach (var candidate in namespaces)
                foreach (var assembly in new[] { typeof(XamlLoader).Assembly, app })
                {
                    var type = assembly.GetType(candidate + "." + name.LocalName);
                    if (type != null)
                        return type;
                }
            throw new InvalidOperationException("Unknown XAML element " + name);
        }

        static object Convert(string value, Type type)
        {
            // Only StaticResource is resolved here. Any other markup extension, such as {Binding},
            // reaches a string or object property as its literal text and fails for other types,
            // unlike the phone's parser.
            if (value.StartsWith("{StaticResource "))
                return Application.Current.Resources[value.Substring(16).TrimEnd('}').Trim()];
            if (type.IsEnum)
                return Enum.Parse(type, value);
            if (type == typeof(ImageSource))
                return new BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute));
            if (type == typeof(object) || type == typeof(string))
                return value;
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }
}
