// Stands in for the Windows Phone 7.1 platform: reads the app's embedded XAML into its objects, as the
// phone does for Application.LoadComponent. Attributes that no stand-in type holds are left unset.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace WindowsPhone
{
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// The root element of the XAML embedded in the assembly under that name, or null.
        /// </summary>
        internal static XElement Open(Assembly assembly, string name)
        {
            using (var stream = assembly.GetManifestResourceStream(name))
            {
                return stream == null ? null : XDocument.Load(stream).Root;
            }
        }

        /// <summary>
        /// Sets the root element's attributes and children on the component; x:Names are
        /// registered with the component and event attributes bound to its methods.
        /// </summary>
        internal static void Load(object component, XElement root)
        {
            fill(component, root, component);
        }

        static void fill(object target, XElement element, object component)
        {
            var type = target.GetType();
            foreach (var attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                var property = type.GetProperty(name);
                var handler = type.GetEvent(name);
                if (attribute.Name == X + "Name")
                {
                    ((FrameworkElement)target).Name = attribute.Value;
                    ((FrameworkElement)component).Names[attribute.Value] = target;
                }
                else if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace == X || attribute.Value.StartsWith("{"))
                {
                    continue;
                }
                else if (handler != null)
                {
                    var method = component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, component, method));
                }
                else if (property != null && property.CanWrite)
                {
                    var propertyType = property.PropertyType;
                    property.SetValue(target, propertyType.IsEnum ? Enum.Parse(propertyType, attribute.Value)
                        : Convert.ChangeType(attribute.Value, propertyType == typeof(object) ? typeof(string) : propertyType, CultureInfo.InvariantCulture));
                }
            }
            foreach (var child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    // A property element: its children go into the list that property holds, where
                    // the stand-in has one.
                    var list = type.GetProperty(name.Substring(name.IndexOf('.') + 1))?.GetValue(target) as IList;
                    foreach (var item in list == null ? new XElement[0] : child.Elements())
                    {
                        list.Add(create(item, component));
                    }
                }
                else if (target is Panel)
                {
                    ((Panel)target).Children.Add((UIElement)create(child, component));
                }
                else
                {
                    ((ContentControl)target).Content = create(child, component);
                }
            }
        }

        /// <summary>
        /// The presentation namespace's elements are the controls; a clr-namespace names its own.
        /// </summary>
        static object create(XElement element, object component)
        {
            string space = element.Name.NamespaceName;
            space = space == Presentation ? "System.Windows.Controls" : space.Substring(space.IndexOf(':') + 1).Split(';')[0];
            var type = typeof(Xaml).Assembly.GetType(space + "." + element.Name.LocalName);
            if (type == null)
            {
                throw new NotSupportedException("The stand-in phone has no " + element.Name.LocalName + ".");
            }
            object instance = Activator.CreateInstance(type);
            fill(instance, element, component);
            return instance;
        }
    }
}
