// Stands in for the Windows Phone 7.1 platform: the Silverlight controls that the app's XAML and code
// use. They hold their values only; the stand-in phone prints them.
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty();
        public static readonly DependencyProperty TopProperty = new DependencyProperty();
    }

    public class StackPanel : Panel
    {
    }

    public class Grid : Panel
    {
    }

    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public BitmapImage Source { get; set; }
    }
}
