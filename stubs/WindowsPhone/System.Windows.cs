// Stands in for the Windows Phone 7.1 platform: the part of Silverlight's System.Windows that the app
// calls. Nothing is drawn; the stand-in phone prints the visual tree instead.
using System;
using System.Collections;
using System.Collections.Generic;
using WindowsPhone;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        /// <summary>
        /// XAML adds the PhoneApplicationService here.
        /// </summary>
        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Reads the XAML embedded in the component's assembly under the path that follows
        /// ";component/" into the component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            Xaml.Load(component, Xaml.Open(component.GetType().Assembly, path.Substring(path.IndexOf(";component/") + 11)));
        }

        internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            UnhandledException?.Invoke(this, e);
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exceptionObject)
        {
            ExceptionObject = exceptionObject;
        }

        public Exception ExceptionObject { get; private set; }

        public bool Handled { get; set; }
    }

    public class DependencyProperty
    {
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Threading.Dispatcher Dispatcher
        {
            get { return StandInPhone.Current.Dispatcher; }
        }

        public void SetValue(DependencyProperty property, object value)
        {
            values[property] = value;
        }

        public object GetValue(DependencyProperty property)
        {
            object value;
            return values.TryGetValue(property, out value) ? value : null;
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class UIElement : DependencyObject
    {
        public double Opacity { get; set; } = 1;

        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        /// <summary>
        /// The x:Names of the XAML this element was loaded from, when it is that XAML's root.
        /// </summary>
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        public string Name { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public object FindName(string name)
        {
            object element;
            return Names.TryGetValue(name, out element) ? element : null;
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal readonly Queue<Action> Queue = new Queue<Action>();

        /// <summary>
        /// Queues the work; the phone runs the queue after each action it delivers.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            Queue.Enqueue(a);
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; private set; }
    }
}
