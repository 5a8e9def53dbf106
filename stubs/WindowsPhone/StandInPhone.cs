// Stands in for the Windows Phone 7.1 platform: the phone itself. It starts the app as the phone does,
// delivers accelerometer readings, taps and the back key, and prints the screen as text.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Audio;

namespace WindowsPhone
{
    public class StandInPhone
    {
        /// <summary>
        /// A Canvas prints one character for each square of this many pixels.
        /// </summary>
        const double CellSize = 25;

        internal static StandInPhone Current;

        internal readonly Dispatcher Dispatcher = new Dispatcher();
        internal readonly List<Accelerometer> Sensors = new List<Accelerometer>();
        internal readonly List<SoundEffect> Sounds = new List<SoundEffect>();
        internal readonly List<SoundEffect> Played = new List<SoundEffect>();
        internal PhoneApplicationFrame Frame;
        internal bool ExitRequested;

        readonly TextWriter screen;

        public StandInPhone(TextWriter screen)
        {
            this.screen = screen;
            Current = this;
        }

        /// <summary>
        /// Null while the app runs; 0 once it has closed, 1 after an exception that it left unhandled.
        /// </summary>
        public int? ExitCode { get; private set; }

        /// <summary>
        /// Starts the app and plays standard input to it, one action a line, until the app ends.
        /// </summary>
        public static int Run(Func<Application> createApp)
        {
            var phone = new StandInPhone(Console.Out);
            phone.Start(createApp);
            string line;
            while (phone.ExitCode == null && (line = Console.ReadLine()) != null)
            {
                phone.Act(line);
            }
            if (phone.ExitCode == null)
            {
                phone.run(() => phone.ExitRequested = true);
            }
            return phone.ExitCode.Value;
        }

        /// <summary>
        /// Creates the app, raises Launching, then navigates the frame that the app made to the
        /// manifest's first page.
        /// </summary>
        public void Start(Func<Application> createApp)
        {
            run(() =>
            {
                createApp();
                PhoneApplicationService.Current.RaiseLaunching();
                var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"));
                var task = manifest.Descendants().First(element => element.Name.LocalName == "DefaultTask");
                Frame.Navigate(new Uri("/" + task.Attribute("NavigationPage").Value, UriKind.Relative));
            });
        }

        /// <summary>
        /// Plays one line: "X Y" or "X Y N" (N readings, in g, to each started accelerometer),
        /// "tap NAME" (clicks the Button of that x:Name on the screen) or "back".
        /// </summary>
        public void Act(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            double x = 0, y = 0;
            int count = 1;
            bool reading = (words.Length == 2 || words.Length == 3 && int.TryParse(words[2], out count))
                && double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
            if (reading)
            {
                // All N readings reach the sensors before the app's Dispatcher runs, as a burst
                // does on the phone.
                run(() =>
                {
                    for (int i = 0; i < count; i++)
                    {
                        foreach (var sensor in Sensors.ToArray())
                        {
                            sensor.Deliver(x, y);
                        }
                    }
                });
            }
            else if (words.Length == 2 && words[0] == "tap")
            {
                var button = visible(Application.Current.RootVisual).OfType<Button>().FirstOrDefault(b => b.Name == words[1]);
                if (button == null)
                {
                    screen.WriteLine("no button on the screen is named " + words[1]);
                }
                else
                {
                    run(button.RaiseClick);
                }
            }
            else if (line.Trim() == "back")
            {
                run(() =>
                {
                    var e = new CancelEventArgs();
                    (Frame.Content as PhoneApplicationPage)?.OnBackKeyPress(e);
                    ExitRequested = !e.Cancel;
                });
            }
            else
            {
                screen.WriteLine("can't read: " + line);
            }
        }

        /// <summary>
        /// Runs the action and all that the app queued on the Dispatcher, then closes the app if it
        /// asked to exit, or prints the screen. An exception is raised as UnhandledException.
        /// </summary>
        void run(Action action)
        {
            try
            {
                action();
                runDispatcher();
                if (ExitRequested)
                {
                    PhoneApplicationService.Current.RaiseClosing();
                    screen.WriteLine("closed");
                    ExitCode = 0;
                    return;
                }
            }
            catch (Exception exception)
            {
                var e = new ApplicationUnhandledExceptionEventArgs(exception is TargetInvocationException ? exception.InnerException : exception);
                Application.Current?.RaiseUnhandledException(e);
                if (!e.Handled)
                {
                    screen.WriteLine(e.ExceptionObject);
                    ExitCode = 1;
                    return;
                }
            }
            print();
        }

        void runDispatcher()
        {
            while (Dispatcher.Queue.Count > 0)
            {
                Dispatcher.Queue.Dequeue()();
            }
        }

        /// <summary>
        /// The sounds played since the last screen, then the screen: a line for each visible
        /// TextBlock, Button and Canvas row in tree order, and a blank line.
        /// </summary>
        void print()
        {
            foreach (var sound in Played)
            {
                screen.WriteLine("sound " + (int)sound.Duration.TotalMilliseconds + " ms");
            }
            Played.Clear();
            foreach (var element in visible(Application.Current.RootVisual))
            {
                if (element is TextBlock)
                {
                    screen.WriteLine(((TextBlock)element).Text);
                }
                else if (element is Button)
                {
                    screen.WriteLine("[" + ((Button)element).Content + "]");
                }
                else if (element is Canvas)
                {
                    printCanvas((Canvas)element);
                }
            }
            screen.WriteLine();
        }

        /// <summary>
        /// Each visible Image whose picture ships with the app covers the squares it overlaps with
        /// the first letter of the picture's file name, later children over earlier ones.
        /// </summary>
        void printCanvas(Canvas canvas)
        {
            int columns = (int)Math.Ceiling(canvas.Width / CellSize);
            var rows = new char[(int)Math.Ceiling(canvas.Height / CellSize)][];
            for (int row = 0; row < rows.Length; row++)
            {
                rows[row] = new string(' ', columns).ToCharArray();
            }
            foreach (var image in canvas.Children.OfType<Image>())
            {
                string file = image.Source == null ? "" : Path.Combine(AppContext.BaseDirectory, image.Source.UriSource.OriginalString);
                if (image.Visibility != Visibility.Visible || !File.Exists(file))
                {
                    continue;
                }
                // A PNG holds its width and height at bytes 16 and 20 of its header.
                var header = new byte[24];
                using (var stream = File.OpenRead(file))
                {
                    stream.ReadExactly(header);
                }
                double left = (double)(image.GetValue(Canvas.LeftProperty) ?? 0.0);
                double top = (double)(image.GetValue(Canvas.TopProperty) ?? 0.0);
                double right = left + BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(16));
                double bottom = top + BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(20));
                for (int row = 0; row < rows.Length; row++)
                {
                    for (int column = 0; column < columns; column++)
                    {
                        if (left < (column + 1) * CellSize && right > column * CellSize && top < (row + 1) * CellSize && bottom > row * CellSize)
                        {
                            rows[row][column] = Path.GetFileName(file)[0];
                        }
                    }
                }
            }
            foreach (var row in rows)
            {
                screen.WriteLine(new string(row));
            }
        }

        /// <summary>
        /// The element and its children, in tree order, leaving out what is collapsed.
        /// </summary>
        static IEnumerable<UIElement> visible(UIElement element)
        {
            if (element == null || element.Visibility != Visibility.Visible)
            {
                yield break;
            }
            yield return element;
            var children = element is Panel ? ((Panel)element).Children : new List<UIElement> { (element as ContentControl)?.Content as UIElement };
            foreach (var child in children)
            {
                foreach (var inner in visible(child))
                {
                    yield return inner;
                }
            }
        }
    }
}
