// Stand-in for the host's Utilities library: geographic points, mission items, the host's folders
// and a number mapping helper, with the members that the Inspire Client plug-in calls.
using System;
using System.Drawing;
using System.IO;
using GMap.NET;

namespace Utilities
{
    public class PointLatLngAlt
    {
        private const double EarthRadius = 6378137.0;

        public static readonly PointLatLngAlt Zero = new PointLatLngAlt();

        public PointLatLngAlt()
        {
        }

        public PointLatLngAlt(double lat, double lng, double alt = 0)
        {
            Lat = lat;
            Lng = lng;
            Alt = alt;
        }

        public PointLatLngAlt(PointLatLng point) : this(point.Lat, point.Lng)
        {
        }

        public PointLatLngAlt(PointLatLngAlt point) : this(point.Lat, point.Lng, point.Alt)
        {
        }

        public double Lat { get; set; }
        public double Lng { get; set; }
        public double Alt { get; set; }
        public Color color { get; set; } = Color.White;

        public static implicit operator PointLatLng(PointLatLngAlt point)
        {
            return point.ToPointLatLng();
        }

        public static explicit operator PointLatLngAlt(PointLatLng point)
        {
            return new PointLatLngAlt(point);
        }

        public static bool operator ==(PointLatLngAlt p1, PointLatLngAlt p2)
        {
            if (ReferenceEquals(p1, p2))
                return true;
            if (ReferenceEquals(p1, null) || ReferenceEquals(p2, null))
                return false;
            return p1.Lat == p2.Lat && p1.Lng == p2.Lng && p1.Alt == p2.Alt;
        }

        public static bool operator !=(PointLatLngAlt p1, PointLatLngAlt p2)
        {
            return !(p1 == p2);
        }

        public override bool Equals(object obj)
        {
            return this == obj as PointLatLngAlt;
        }

        public override int GetHashCode()
        {
            return Lat.GetHashCode() ^ Lng.GetHashCode() ^ Alt.GetHashCode();
        }

        public PointLatLng ToPointLatLng()
        {
            return new PointLatLng(Lat, Lng);
        }

        // initial great-circle bearing toward the point, in degrees 0..360
        public double GetBearing(PointLatLngAlt p2)
        {
            double lat1 = Lat * Math.PI / 180.0;
            double lat2 = p2.Lat * Math.PI / 180.0;
            double dLng = (p2.Lng - Lng) * Math.PI / 180.0;
            double y = Math.Sin(dLng) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLng);
            return (Math.Atan2(y, x) * 180.0 / Math.PI + 360.0) % 360.0;
        }

        // great-circle distance to the point, in metres
        public double GetDistance(PointLatLngAlt p2)
        {
            double lat1 = Lat * Math.PI / 180.0;
            double lat2 = p2.Lat * Math.PI / 180.0;
            double dLat = lat2 - lat1;
            double dLng = (p2.Lng - Lng) * Math.PI / 180.0;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }

        // the point at that bearing (degrees) and distance (metres) from this one
        public PointLatLngAlt newpos(double bearing, double distance)
        {
            double lat1 = Lat * Math.PI / 180.0;
            double lng1 = Lng * Math.PI / 180.0;
            double brg = bearing * Math.PI / 180.0;
            double d = distance / EarthRadius;
            double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(brg));
            double lng2 = lng1 + Math.Atan2(Math.Sin(brg) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
            return new PointLatLngAlt(lat2 * 180.0 / Math.PI, lng2 * 180.0 / Math.PI, Alt);
        }
    }

    public struct Locationwp
    {
        public ushort id;
        public float p1;
        public float p2;
        public float p3;
        public float p4;
        public double lat;
        public double lng;
        public float alt;
        public byte frame;

        public PointLatLngAlt toLatLonAlt()
        {
            return new PointLatLngAlt(lat, lng, alt);
        }
    }

    public static class Settings
    {
        public static string GetUserPluginsDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "gdGCS", "plugins") + Path.DirectorySeparatorChar;
        }
    }

    public static class srtm
    {
        public static string datadirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "gdGCS", "srtm");
    }

    public static class MathHelper
    {
        // maps the value linearly from the range [fromLow, fromHigh] onto [toLow, toHigh]
        public static float map(float value, float fromLow, float fromHigh, float toLow, float toHigh)
        {
            return (value - fromLow) * (toHigh - toLow) / (fromHigh - fromLow) + toLow;
        }
    }
}
