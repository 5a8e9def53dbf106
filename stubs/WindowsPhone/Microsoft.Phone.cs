// Stands in for the Windows Phone 7.1 platform: the pages, frame and application service of
// Microsoft.Phone.
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Navigation;
using WindowsPhone;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        protected internal virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        /// <summary>
        /// The phone navigates the frame that the app makes to the manifest's first page.
        /// </summary>
        public PhoneApplicationFrame()
        {
            StandInPhone.Current.Frame = this;
        }

        public event EventHandler<NavigationEventArgs> Navigated;

        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        /// <summary>
        /// Creates the class that the page's XAML names in x:Class and shows it.
        /// </summary>
        public bool Navigate(Uri source)
        {
            var assembly = System.Windows.Application.Current.GetType().Assembly;
            var page = Xaml.Open(assembly, source.OriginalString.TrimStart('/'));
            if (page == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return false;
            }
            Content = Activator.CreateInstance(assembly.GetType(page.Attribute(Xaml.X + "Class").Value, true));
            Navigated?.Invoke(this, new NavigationEventArgs());
            return true;
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        /// <summary>
        /// The stand-in phone never sends the app to the background: Activated and Deactivated are
        /// bound from the XAML and never raised.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void RaiseClosing()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }
}
