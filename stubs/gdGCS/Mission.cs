// Stand-in for the gdGCS host's mission storage: the mission's waypoints, its geofences (read
// from ~/gdGCS/geofence.json, a JSON list of GeoFence, when present) and the upload to the vehicle,
// which prints each waypoint on standard output.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GMap.NET.WindowsForms;
using Newtonsoft.Json;
using Utilities;

namespace gdGCS.MissionStorage
{
    public class GeoFence
    {
        public Locationwp Waypoint;
        public List<PointLatLngAlt> Bounds = new List<PointLatLngAlt>();
    }

    public class Mission
    {
        public enum Action
        {
            CHANGE_ALTITUDE
        }

        private readonly List<Locationwp> waypoints = new List<Locationwp>();

        public bool IsDirty { get; set; }
        public bool SyncInProgress { get; private set; }

        public List<GeoFence> GetGeoFences()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "gdGCS", "geofence.json");
            if (!File.Exists(file))
                return new List<GeoFence>();
            return JsonConvert.DeserializeObject<List<GeoFence>>(File.ReadAllText(file));
        }

        public void ClearWaypoints()
        {
            waypoints.Clear();
            IsDirty = true;
        }

        public void AddWPRange(List<Locationwp> range, bool update)
        {
            waypoints.AddRange(range);
            IsDirty = true;
        }

        public List<Locationwp> GeneratePlainMission()
        {
            return new List<Locationwp>(waypoints);
        }

        // redraws the mission's path on the map from the given waypoint on
        public void ForceMissionUpdate(int index, Action action)
        {
            GMapOverlay overlay = MainView._dockMap.MissionOverlay;
            overlay.Routes.Clear();
            overlay.Routes.Add(new GMapRoute(waypoints.Skip(index).Select(wp => wp.toLatLonAlt().ToPointLatLng()), "Mission")
            {
                Stroke = new Pen(Color.Yellow, 2f)
            });
        }

        public void UploadWPS(ProgressBar progress)
        {
            SyncInProgress = true;
            Console.WriteLine("UPLOAD " + waypoints.Count + " waypoints");
            for (int i = 0; i < waypoints.Count; i++)
            {
                Locationwp wp = waypoints[i];
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "WP {0} {1} {2:0.000000} {3:0.000000} {4} p1={5}",
                    i, (MAVLink.MAV_CMD)wp.id, wp.lat, wp.lng, wp.alt, wp.p1));
            }
            SyncInProgress = false;
            IsDirty = false;
        }
    }
}
