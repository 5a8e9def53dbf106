// Stands in for the Windows Phone 7.1 platform: the accelerometer, a device. Its readings are the
// ones the stand-in phone delivers.
using System;
using WindowsPhone;

namespace Microsoft.Devices.Sensors
{
    public class AccelerometerReadingEventArgs : EventArgs
    {
        internal AccelerometerReadingEventArgs(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }

        public double Y { get; private set; }
    }

    public class Accelerometer : IDisposable
    {
        internal bool Started, Disposed;

        public Accelerometer()
        {
            StandInPhone.Current.Sensors.Add(this);
        }

        public event EventHandler<AccelerometerReadingEventArgs> ReadingChanged;

        public void Start()
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(nameof(Accelerometer));
            }
            Started = true;
        }

        public void Stop()
        {
            Started = false;
        }

        public void Dispose()
        {
            Started = false;
            Disposed = true;
        }

        /// <summary>
        /// Raises ReadingChanged, only while the sensor is started.
        /// </summary>
        internal void Deliver(double x, double y)
        {
            if (Started)
            {
                ReadingChanged?.Invoke(this, new AccelerometerReadingEventArgs(x, y));
            }
        }
    }
}
