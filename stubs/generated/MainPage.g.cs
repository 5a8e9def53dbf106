// Stands in for what the Windows Phone SDK's markup compiler generates from MainPage.xaml: the
// XAML's loading and a field for each x:Name.
using System;
using System.Windows;
using System.Windows.Controls;

namespace MazeBall
{
    public partial class MainPage
    {
        internal Grid LayoutRoot;
        internal StackPanel TitlePanel;
        internal TextBlock ApplicationTitle;
        internal TextBlock PageTitle;
        internal Grid ContentPanel;
        internal StackPanel maze;
        internal Canvas canvas;
        internal TextBlock time;
        internal StackPanel question;
        internal Button yes;
        internal Button no;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/MazeBall;component/MainPage.xaml", UriKind.Relative));
            LayoutRoot = (Grid)FindName("LayoutRoot");
            TitlePanel = (StackPanel)FindName("TitlePanel");
            ApplicationTitle = (TextBlock)FindName("ApplicationTitle");
            PageTitle = (TextBlock)FindName("PageTitle");
            ContentPanel = (Grid)FindName("ContentPanel");
            maze = (StackPanel)FindName("maze");
            canvas = (Canvas)FindName("canvas");
            time = (TextBlock)FindName("time");
            question = (StackPanel)FindName("question");
            yes = (Button)FindName("yes");
            no = (Button)FindName("no");
        }
    }
}
