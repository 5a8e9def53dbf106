// Stands in for what the Windows Phone SDK's markup compiler generates from App.xaml, and holds the
// entry point that hands the app to the stand-in phone.
using System;
using System.Windows;
using WindowsPhone;

namespace MazeBall
{
    public partial class App
    {
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/MazeBall;component/App.xaml", UriKind.Relative));
        }

        public static int Main()
        {
            return StandInPhone.Run(() => new App());
        }
    }
}
