// Stand-in for Silverlight's XAML reader and data binding, as Application.LoadComponent runs them
// on the phone: builds a view's tree onto the component from the XAML embedded in its assembly,
// hooks its events, and binds {Binding} paths to the inherited DataContext.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace System.Windows.Markup
{
    /// <summary>
    /// Builds an object tree from XAML by reflection: Load finds the embedded resource and Apply
    /// walks each element. Apply registers keyed resources first, so later StaticResource lookups
    /// find them, then sets attributes and nests children, which Create makes. A {Binding}
    /// attribute becomes a BindingExpression stored on its element. Refresh follows the dotted path
    /// from the DataContext, watches each INotifyPropertyChanged on the way and reruns when any of
    /// them changes. WriteBack returns a two-way value to the last owner on the path.
    /// </summary>
    internal sealed class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media", "System.Windows.Media.Imaging"
        };

        private readonly object component;
        private readonly Dictionary<string, object> resources = new Dictionary<string, object>();

        private XamlLoader(object component)
        {
            this.component = component;
        }

        /// <summary>
        /// Reads "/Assembly;component/File.xaml" from that assembly's resources.
        /// </summary>
        public static void Load(object component, Uri resourceLocator)
        {
            var text = resourceLocator.OriginalString;
            var assemblyName = text.Substring(1, text.IndexOf(';') - 1);
            var file = text.Substring(text.IndexOf(";component/", StringComparison.Ordinal) + ";component/".Length);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == assemblyName);
            using (var stream = assembly.GetManifestResourceStream(file))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("No XAML resource " + file + " in " + assemblyName);
                }
                new XamlLoader(component).Apply(component, XElement.Load(stream));
            }
        }

        private object Create(XElement element)
        {
            var type = ResolveType(element.Name);
            if (type == typeof(DataTemplate))
            {
                var content = element.Elements().First();
                return new DataTemplate { Build = () => (UIElement)Create(content) };
            }
            var instance = Activator.CreateInstance(type);
            Apply(instance, element);
            return instance;
        }

        private void Apply(object target, XElement element)
        {
            var propertyElements = element.Elements().Where(e => e.Name.LocalName.Contains('.')).ToList();
            foreach (var resourcesElement in propertyElements.Where(e => e.Name.LocalName.EndsWith(".Resources")))
            {
                foreach (var entry in resourcesElement.Elements())
                {
                    var key = (string)entry.Attribute(XName.Get("Key", XamlNamespace));
                    var value = Create(entry);
                    resources[key] = value;
                    ((FrameworkElement)target).Resources[key] = value;
                }
            }
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                SetAttribute(target, attribute);
            }
            foreach (var child in element.Elements())
            {
                if (!child.Name.LocalName.Contains('.'))
                {
                    AddChild(target, Create(child));
                }
                else if (!child.Name.LocalName.EndsWith(".Resources"))
                {
                    SetPropertyElement(target, child);
                }
            }
        }

        private void SetAttribute(object target, XAttribute attribute)
        {
            if (attribute.Name.Namespace == XamlNamespace)
            {
                if (attribute.Name.LocalName == "Name")
                {
                    ((FrameworkElement)target).Name = attribute.Value;
                }
                return;
            }
            // Attached properties such as Grid.Row are dropped here, where Silverlight sets them
            // on the element.
            if (attribute.Name.LocalName.Contains('.'))
            {
                return;
            }
            var type = target.GetType();
            var eventInfo = type.GetEvent(attribute.Name.LocalName);
            if (eventInfo != null)
            {
                var method = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, component, method));
                return;
            }
            var property = type.GetProperty(attribute.Name.LocalName)
                ?? throw new InvalidOperationException(type.Name + " has no property " + attribute.Name.LocalName);
            var value = attribute.Value.Trim();
            if (value.StartsWith("{Binding"))
            {
                var binding = new BindingExpression((FrameworkElement)target, property, value.Substring(8, value.Length - 9), this);
                ((FrameworkElement)target).Bindings.Add(binding);
                binding.Refresh();
            }
            else if (value.StartsWith("{StaticResource"))
            {
                property.SetValue(target, Resource(value));
            }
            else
            {
                property.SetValue(target, ConvertValue(attribute.Value, property.PropertyType));
            }
        }

        /// <summary>
        /// Looks the key up only among resources this loader has read so far, wherever they were
        /// declared, and a missing key throws KeyNotFoundException; Silverlight instead searches
        /// the element's ancestors and the application's resources.
        /// </summary>
        internal object Resource(string markup)
        {
            return resources[markup.Trim('{', '}').Substring("StaticResource".Length).Trim()];
        }

        private void SetPropertyElement(object target, XElement element)
        {
            var property = target.GetType().GetProperty(element.Name.LocalName.Split('.')[1]);
            var current = property.GetValue(target);
            if (current is IList list && !(current is UIElementCollection))
            {
                foreach (var child in element.Elements())
                {
                    list.Add(Create(child));
                }
            }
            else
            {
                property.SetValue(target, Create(element.Elements().First()));
            }
        }

        /// <summary>
        /// Puts a child element into its container's content.
        /// </summary>
        private static void AddChild(object parent, object child)
        {
            switch (parent)
            {
                case Panel panel:
                    panel.Children.Add((UIElement)child);
                    break;
                case ItemsControl items:
                    items.Items.Add(child);
                    break;
                case ContentControl content:
                    content.Content = child;
                    break;
                case UserControl user:
                    user.Content = (UIElement)child;
                    break;
                case Popup popup:
                    popup.Child = (UIElement)child;
                    break;
                case ApplicationBar bar:
                    (child is ApplicationBarIconButton ? bar.Buttons : bar.MenuItems).Add(child);
                    break;
                default:
                    throw new InvalidOperationException(parent.GetType().Name + " takes no content");
            }
        }

        private static Type ResolveType(XName name)
        {
            var ns = name.NamespaceName;
            IEnumerable<string> namespaces = DefaultNamespaces;
            if (ns.StartsWith("clr-namespace:"))
            {
                namespaces = new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] };
            }
            else if (ns != Presentation)
            {
                throw new InvalidOperationException("Unknown XAML namespace " + ns);
            }
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            return namespaces.SelectMany(n => assemblies.Select(a => a.GetType(n + "." + name.LocalName))).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("Unknown XAML element " + name);
        }

        /// <summary>
        /// Turns a XAML string or a bound value into the property's type.
        /// </summary>
        internal static object ConvertValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            var text = value.ToString();
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(Thickness))
            {
                var parts = text.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                return parts.Length == 1 ? new Thickness(parts[0]) : new Thickness(parts[0], parts[1], parts[2], parts[3]);
            }
            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(ImageSource))
            {
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            }
            // Text for any other type goes to Convert.ChangeType, so values that Silverlight's
            // XAML converts, such as a color name for a Brush property, throw here.
            return Convert.ChangeType(text, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }
}

namespace System.Windows.Data
{
    /// <summary>
    /// One {Binding Path, Mode=TwoWay, Converter={StaticResource key}}: the path is read against
    /// the element's DataContext and read again when any object along it changes.
    /// </summary>
    internal sealed class BindingExpression
    {
        private readonly FrameworkElement target;
        private readonly PropertyInfo property;
        private readonly string[] path = new string[0];
        private readonly bool twoWay;
        private readonly IValueConverter converter;
        private readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();
        private object leafOwner;
        private bool updating;

        public BindingExpression(FrameworkElement target, PropertyInfo property, string markup, Markup.XamlLoader loader)
        {
            this.target = target;
            this.property = property;
            // Only Path, Mode and Converter are read, and other Binding settings such as
            // ConverterParameter or ElementName are ignored here; the converter is always called
            // with a null parameter.
            foreach (var part in markup.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                var pair = part.Split('=', 2);
                if (pair.Length == 1 || pair[0] == "Path")
                {
                    path = pair[pair.Length - 1].Split('.');
                }
                else if (pair[0] == "Mode")
                {
                    twoWay = pair[1] == "TwoWay";
                }
                else if (pair[0] == "Converter")
                {
                    converter = (IValueConverter)loader.Resource(pair[1]);
                }
            }
        }

        public string TargetProperty
        {
            get { return property.Name; }
        }

        public void Refresh()
        {
            watched.ForEach(w => w.PropertyChanged -= SourceChanged);
            watched.Clear();
            object value = target.DataContext;
            leafOwner = null;
            if (value == null)
            {
                return;
            }
            for (var i = 0; i < path.Length && value != null; i++)
            {
                if (value is INotifyPropertyChanged notifying)
                {
                    notifying.PropertyChanged += SourceChanged;
                    watched.Add(notifying);
                }
                leafOwner = value;
                var next = value.GetType().GetProperty(path[i]);
                value = next != null && next.CanRead ? next.GetValue(value) : null;
            }
            if (converter != null)
            {
                value = converter.Convert(value, property.PropertyType, null, CultureInfo.CurrentCulture);
            }
            updating = true;
            try
            {
                property.SetValue(target, Markup.XamlLoader.ConvertValue(value, property.PropertyType));
            }
            finally
            {
                updating = false;
            }
        }

        /// <summary>
        /// A two-way binding carries the element's new value back to the source.
        /// </summary>
        public void WriteBack()
        {
            if (!twoWay || updating || leafOwner == null)
            {
                return;
            }
            var source = leafOwner.GetType().GetProperty(path[path.Length - 1]);
            source.SetValue(leafOwner, Markup.XamlLoader.ConvertValue(property.GetValue(target), source.PropertyType));
        }

        private void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || path.Contains(e.PropertyName))
            {
                Refresh();
            }
        }
    }
}
