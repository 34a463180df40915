// Stand-in for Microsoft.WindowsMobile.Location: the device's GPS receiver. The position comes
// from the environment variable FROTHER_GPS ("latitude,longitude" in decimal degrees); without
// it the receiver reports positions with no fix.
using System;
using System.Globalization;
using System.Threading;

namespace Microsoft.WindowsMobile.Location
{
    public delegate void LocationChangedEventHandler(object sender, LocationChangedEventArgs args);

    public delegate void DeviceStateChangedEventHandler(object sender, DeviceStateChangedEventArgs args);

    public class LocationChangedEventArgs : EventArgs
    {
        public LocationChangedEventArgs(GpsPosition position)
        {
            Position = position;
        }

        public GpsPosition Position { get; private set; }
    }

    public class DeviceStateChangedEventArgs : EventArgs
    {
        public DeviceStateChangedEventArgs(GpsDeviceState state)
        {
            DeviceState = state;
        }

        public GpsDeviceState DeviceState { get; private set; }
    }

    public class GpsDeviceState
    {
        /// <summary>
        /// The name is fixed, whereas the device library reports the receiver's own name.
        /// </summary>
        public string FriendlyName { get { return "FROTHER_GPS"; } }
    }

    public class Satellite
    {
    }

    public class DegreesMinutesSeconds
    {
        private readonly double _degrees;

        public DegreesMinutesSeconds(double decimalDegrees)
        {
            _degrees = decimalDegrees;
        }

        public double ToDecimalDegrees()
        {
            return _degrees;
        }
    }

    public class GpsPosition
    {
        private const int Satellites = 4;

        internal GpsPosition(bool fix, double latitude, double longitude)
        {
            LatitudeValid = LongitudeValid = fix;
            SatellitesInSolutionValid = SatellitesInViewValid = SatelliteCountValid = fix;
            Latitude = latitude;
            Longitude = longitude;
        }

        public bool LatitudeValid { get; private set; }
        public bool LongitudeValid { get; private set; }
        public bool SatellitesInSolutionValid { get; private set; }
        public bool SatellitesInViewValid { get; private set; }
        public bool SatelliteCountValid { get; private set; }

        /// <summary>
        /// With a fix the count is always 4, not the number of satellites a real receiver tracks.
        /// </summary>
        public int SatelliteCount { get { return SatelliteCountValid ? Satellites : 0; } }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }

        public DegreesMinutesSeconds LatitudeInDegreesMinutesSeconds
        {
            get { return new DegreesMinutesSeconds(Latitude); }
        }

        public DegreesMinutesSeconds LongitudeInDegreesMinutesSeconds
        {
            get { return new DegreesMinutesSeconds(Longitude); }
        }

        /// <summary>
        /// Both satellite arrays have SatelliteCount entries that are all null, whereas the device
        /// library fills them with Satellite objects that carry each satellite's data.
        /// </summary>
        public Satellite[] GetSatellitesInSolution()
        {
            return new Satellite[SatelliteCount];
        }

        public Satellite[] GetSatellitesInView()
        {
            return new Satellite[SatelliteCount];
        }
    }

    /// <summary>
    /// While open, reports the device state once and then a position every half second.
    /// </summary>
    public class Gps
    {
        private volatile bool _opened;

        public event LocationChangedEventHandler LocationChanged;

        public event DeviceStateChangedEventHandler DeviceStateChanged;

        public bool Opened
        {
            get { return _opened; }
        }

        public void Open()
        {
            if (_opened)
                return;
            _opened = true;
            new Thread(Run) { IsBackground = true }.Start();
        }

        public void Close()
        {
            _opened = false;
        }

        private void Run()
        {
            DeviceStateChangedEventHandler state = DeviceStateChanged;
            if (state != null && _opened)
                state(this, new DeviceStateChangedEventArgs(new GpsDeviceState()));
            while (_opened)
            {
                LocationChangedEventHandler handler = LocationChanged;
                if (handler != null)
                    handler(this, new LocationChangedEventArgs(ReadPosition()));
                Thread.Sleep(500);
            }
        }

        private static GpsPosition ReadPosition()
        {
            string setting = Environment.GetEnvironmentVariable("FROTHER_GPS");
            string[] parts = (setting ?? "").Split(',');
            double latitude, longitude;
            if (parts.Length == 2
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
            {
                return new GpsPosition(true, latitude, longitude);
            }
            return new GpsPosition(false, 0, 0);
        }
    }
}
