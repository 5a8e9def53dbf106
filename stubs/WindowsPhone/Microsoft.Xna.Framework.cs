// Stands in for the Windows Phone 7.1 platform: the part of XNA that the app calls, to open its
// files, play its sounds on the stand-in phone's speaker and exit.
using System;
using System.IO;
using System.Text;
using WindowsPhone;

namespace Microsoft.Xna.Framework
{
    public static class TitleContainer
    {
        /// <summary>
        /// Opens a file that ships with the app, from the app's folder.
        /// </summary>
        public static Stream OpenStream(string name)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, name));
        }
    }

    public static class FrameworkDispatcher
    {
        /// <summary>
        /// Nothing to pump: the stand-in speaker plays at once.
        /// </summary>
        public static void Update()
        {
        }
    }

    public class Game
    {
        /// <summary>
        /// Ends the app once the phone has run the action that called it.
        /// </summary>
        public void Exit()
        {
            StandInPhone.Current.ExitRequested = true;
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public class SoundEffect : IDisposable
    {
        internal TimeSpan Duration;
        internal bool Disposed;

        /// <summary>
        /// Reads a RIFF/WAVE stream: its length is the data chunk's size over the format's bytes
        /// per second.
        /// </summary>
        public static SoundEffect FromStream(Stream stream)
        {
            using (var reader = new BinaryReader(stream))
            {
                string header = Encoding.ASCII.GetString(reader.ReadBytes(12));
                if (header.Length < 12 || !header.StartsWith("RIFF") || !header.EndsWith("WAVE"))
                {
                    throw new ArgumentException("The stream is not a RIFF/WAVE file.", nameof(stream));
                }
                int bytesPerSecond = 0;
                while (true)
                {
                    string chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    int size = reader.ReadInt32();
                    if (chunk == "fmt ")
                    {
                        reader.ReadBytes(8);
                        bytesPerSecond = reader.ReadInt32();
                        reader.ReadBytes(size - 12);
                    }
                    else if (chunk == "data" && bytesPerSecond > 0)
                    {
                        var sound = new SoundEffect { Duration = TimeSpan.FromMilliseconds(size * 1000L / bytesPerSecond) };
                        StandInPhone.Current.Sounds.Add(sound);
                        return sound;
                    }
                    else
                    {
                        reader.ReadBytes(size + size % 2);
                    }
                }
            }
        }

        public bool Play()
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(nameof(SoundEffect));
            }
            StandInPhone.Current.Played.Add(this);
            return true;
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }
}
