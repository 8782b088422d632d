// Stand-in for GMap.NET (not served by the package registry here): a lat/lng point and a plain
// map control that draws its overlays' routes and markers on a flat projection around its centre.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GMap.NET
{
    public struct PointLatLng
    {
        public static readonly PointLatLng Empty = new PointLatLng();

        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }

        public static bool operator ==(PointLatLng p1, PointLatLng p2)
        {
            return p1.Lat == p2.Lat && p1.Lng == p2.Lng;
        }

        public static bool operator !=(PointLatLng p1, PointLatLng p2)
        {
            return !(p1 == p2);
        }

        public override bool Equals(object obj)
        {
            return obj is PointLatLng && this == (PointLatLng)obj;
        }

        public override int GetHashCode()
        {
            return Lat.GetHashCode() ^ Lng.GetHashCode();
        }
    }
}

namespace GMap.NET.WindowsForms
{
    public enum MarkerTooltipMode
    {
        Never,
        Always
    }

    public abstract class GMapMarker
    {
        protected GMapMarker(PointLatLng position)
        {
            Position = position;
        }

        public PointLatLng Position { get; set; }
        public GMapOverlay Overlay { get; internal set; }
        public Point LocalPosition { get; internal set; }
        public string ToolTipText { get; set; }
        public MarkerTooltipMode ToolTipMode { get; set; }

        public virtual void OnRender(Graphics g)
        {
        }
    }

    public class GMapRoute
    {
        public GMapRoute(IEnumerable<PointLatLng> points, string name)
        {
            Points = new List<PointLatLng>(points);
            Name = name;
        }

        public List<PointLatLng> Points { get; }
        public string Name { get; }
        public Pen Stroke { get; set; } = new Pen(Color.MidnightBlue, 4f);
    }

    public class GMapOverlay
    {
        public GMapOverlay(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public GMapControl Control { get; internal set; }
        public List<GMapMarker> Markers { get; } = new List<GMapMarker>();
        public List<GMapRoute> Routes { get; } = new List<GMapRoute>();
        public List<GMapRoute> Polygons { get; } = new List<GMapRoute>();

        public void Clear()
        {
            Markers.Clear();
            Routes.Clear();
            Polygons.Clear();
        }
    }

    public class GMapControl : UserControl
    {
        // pixels per degree of latitude: about 1 m per pixel
        private const double PixelsPerDegree = 111000.0;

        public GMapControl()
        {
            DoubleBuffered = true;
            BackColor = Color.FromArgb(40, 44, 46);
            Timer repaint = new Timer { Interval = 500 };
            repaint.Tick += (s, e) => Invalidate();
            repaint.Start();
        }

        public PointLatLng Position { get; set; }
        public List<GMapOverlay> Overlays { get; } = new List<GMapOverlay>();

        private double LngScale
        {
            get { return PixelsPerDegree * Math.Cos(Position.Lat * Math.PI / 180.0); }
        }

        /// <summary>
        /// The conversion here uses a flat scale around the centre with no zoom level; GMap.NET's
        /// control uses the Mercator projection of its map provider at the current zoom.
        /// </summary>
        public PointLatLng FromLocalToLatLng(int x, int y)
        {
            return new PointLatLng(Position.Lat - (y - Height / 2) / PixelsPerDegree, Position.Lng + (x - Width / 2) / LngScale);
        }

        public Point FromLatLngToLocal(PointLatLng point)
        {
            return new Point((int)Math.Round(Width / 2 + (point.Lng - Position.Lng) * LngScale),
                (int)Math.Round(Height / 2 - (point.Lat - Position.Lat) * PixelsPerDegree));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Only routes and markers are painted, on a plain background: the Polygons lists are
            // never drawn and no map tiles are loaded, while GMap.NET's control renders both.
            for (int i = Overlays.Count - 1; i >= 0; i--)
            {
                GMapOverlay overlay = Overlays[i];
                overlay.Control = this;
                foreach (GMapRoute route in overlay.Routes.ToArray())
                {
                    Point[] points = route.Points.ConvertAll(FromLatLngToLocal).ToArray();
                    if (points.Length > 1)
                        e.Graphics.DrawLines(route.Stroke, points);
                }
                foreach (GMapMarker marker in overlay.Markers.ToArray())
                {
                    marker.Overlay = overlay;
                    marker.LocalPosition = FromLatLngToLocal(marker.Position);
                    marker.OnRender(e.Graphics);
                    if (marker.ToolTipMode == MarkerTooltipMode.Always && !string.IsNullOrEmpty(marker.ToolTipText))
                        e.Graphics.DrawString(marker.ToolTipText, Font, Brushes.White, marker.LocalPosition.X + 20, marker.LocalPosition.Y + 14);
                }
            }
        }
    }
}
