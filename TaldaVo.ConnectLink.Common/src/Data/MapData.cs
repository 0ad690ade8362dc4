using System;
using System.Collections.Generic;
using System.Globalization;

namespace TaldaVo.ConnectLink.Common.Data
{
    /// <summary>
    /// The content of a locator data log: the device that wrote it, its time span and one data
    /// point per logged line that had a GPS fix.
    /// </summary>
    public class MapData
    {
        public MapData()
        {
            DataPoints = new List<DataPoint>();
        }

        public List<DataPoint> DataPoints { get; private set; }
        public string Product { get; set; }
        public string Serial { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    /// <summary>
    /// One logged line: the fix and the sensor readings logged with it.
    /// </summary>
    public class DataPoint
    {
        public DataPoint()
        {
            SatellitesInView = new List<Satellite>();
            ActiveSatellites = new ActiveSatellites();
            Barometer = new Barometer();
            Fix = new Fix();
            InertialProcessed = new InertialProcessed();
            InertialRaw = new InertialRaw();
            LCD = new LCD();
            Reading = new Reading();
            Signal = new Signal();
            Track = new TrackInfo();
        }

        public string Name { get; set; }
        public int Sequence { get; set; }
        public int Ticks { get; set; }
        public DateTime TimeStamp { get; set; }
        public List<Satellite> SatellitesInView { get; private set; }
        public ActiveSatellites ActiveSatellites { get; private set; }
        public Barometer Barometer { get; private set; }
        public Fix Fix { get; private set; }
        public InertialProcessed InertialProcessed { get; private set; }
        public InertialRaw InertialRaw { get; private set; }
        public LCD LCD { get; private set; }
        public Reading Reading { get; private set; }
        public Signal Signal { get; private set; }
        public TrackInfo Track { get; private set; }

        /// <summary>
        /// True when the line carried a position fix (a latitude and a longitude).
        /// </summary>
        public bool IsValidGPS
        {
            get { return !string.IsNullOrEmpty(Fix.Latitude) && !string.IsNullOrEmpty(Fix.Longitude); }
        }
    }

    public class Satellite
    {
        public int Prn { get; set; }
        public int Elevation { get; set; }
        public int Azimuth { get; set; }
        public int Snr { get; set; }
    }

    public class ActiveSatellites
    {
        public string Mode { get; set; }
        public string Fix { get; set; }
        public int SV1 { get; set; }
        public int SV2 { get; set; }
        public int SV3 { get; set; }
        public int SV4 { get; set; }
        public int SV5 { get; set; }
        public int SV6 { get; set; }
        public int SV7 { get; set; }
        public int SV8 { get; set; }
        public int SV9 { get; set; }
        public int SV10 { get; set; }
        public int SV11 { get; set; }
        public int SV12 { get; set; }
        public int Pdop { get; set; }
        public int Hdop { get; set; }
        public int Vdop { get; set; }
    }

    public class Barometer
    {
        public int Pressure { get; set; }
        public int Temperature { get; set; }
        public int Coeff1 { get; set; }
        public int Coeff2 { get; set; }
        public int Coeff3 { get; set; }
        public int Coeff4 { get; set; }
    }

    public class Fix
    {
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }

    public class InertialProcessed
    {
        public float LinX { get; set; }
        public float LinY { get; set; }
        public float LinZ { get; set; }
        public float DT { get; set; }
        public int Ticks { get; set; }
    }

    public class InertialRaw
    {
        public int AccelerationX { get; set; }
        public int AccelerationY { get; set; }
        public int AccelerationZ { get; set; }
        public int GyroX { get; set; }
        public int GyroY { get; set; }
        public int GyroZ { get; set; }
        public int MagnitudeX { get; set; }
        public int MagnitudeY { get; set; }
        public int MagnitudeZ { get; set; }
        public int Temperature { get; set; }
        public float Yaw { get; set; }
        public float Pitch { get; set; }
        public float Roll { get; set; }
        public float Tilt { get; set; }
        public float Q0 { get; set; }
        public float Q1 { get; set; }
        public float Q2 { get; set; }
        public float Q3 { get; set; }
        public int Ticks { get; set; }
    }

    public class LCD
    {
        public int Magnitude { get; set; }
        public int Proximity { get; set; }
        public int Fuzziness { get; set; }
        public int DepthMM { get; set; }
        public float COA { get; set; }
        public int GPSError { get; set; }
        public int LineX1 { get; set; }
        public int LineY1 { get; set; }
        public int LineX2 { get; set; }
        public int LineY2 { get; set; }
        public int SondeX { get; set; }
        public int SondeY { get; set; }
        public int Filter { get; set; }
        public int FilterType { get; set; }
        public int DisplayState { get; set; }
    }

    public class Reading
    {
        public string Latitude { get; set; }
        public string NorthOrSouth { get; set; }
        public string Longitude { get; set; }
        public string EastOrWest { get; set; }
    }

    public class Signal
    {
        public int Frequency { get; set; }
        public int BottomMagnitude { get; set; }
        public float BottomAzimuth { get; set; }
        public float BottomElevation { get; set; }
        public int TopMagnitude { get; set; }
        public float TopAzimuth { get; set; }
        public float TopElevation { get; set; }
        public int Gradient { get; set; }
        public float DepthCM { get; set; }
        public float DepthIn { get; set; }
        public int Current { get; set; }
    }

    public class TrackInfo
    {
        public float Track { get; set; }
        public char TrackReference { get; set; }
        public float Course { get; set; }
        public char CourseReference { get; set; }
        public float SpeedKnots { get; set; }
        public float SpeedKph { get; set; }
    }

    /// <summary>
    /// The map data as GeoJSON-style point features for the map page: one feature per data
    /// point, at [longitude, latitude], with its name, sequence, time and readings.
    /// </summary>
    public class JsonMapData
    {
        public JsonMapData(MapData mapData)
        {
            Points = new List<object>();
            foreach (DataPoint point in mapData.DataPoints)
            {
                Points.Add(new
                {
                    type = "Feature",
                    geometry = new
                    {
                        type = "Point",
                        coordinates = new[] { ToDouble(point.Fix.Longitude), ToDouble(point.Fix.Latitude) }
                    },
                    properties = new
                    {
                        name = point.Name,
                        sequence = point.Sequence,
                        time = point.TimeStamp,
                        depthCm = point.Signal.DepthCM,
                        frequency = point.Signal.Frequency,
                        magnitude = point.LCD.Magnitude
                    }
                });
            }
        }

        public List<object> Points { get; private set; }

        private static double ToDouble(string text)
        {
            double value;
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            return value;
        }
    }
}
