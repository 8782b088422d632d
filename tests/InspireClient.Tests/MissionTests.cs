/*
 * Exercises mission planning in two ways: directly through PathPlanner.PlanMission, and through
 * the RETURN and ALARM hub commands. Those commands plan and hold the vehicle, and with
 * auto-confirm they upload and fly. Planned missions are read back from MainView.Mission.
 * Geofences are written as geofence.json in the GCS directory and deleted again in finally blocks.
 * Alarms are made current by patching the UAV status and the alarm's validFrom on the hub.
 * LoiterTime derives the loiter time the tests expect from two plans, for comparison with the
 * LOITER_TIME waypoint the client builds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using gdGCS;
using gdGCS.MissionStorage;
using GMap.NET;
using InspireClientPlugin;
using InspireClientPlugin.Corridors;
using InspireClientPlugin.InspireAPI.Config;
using MAVLink;
using Newtonsoft.Json;
using Utilities;
using Xunit;

namespace InspireClient.Tests
{
    [Collection("Host")]
    public class MissionTests
    {
        /// <summary>
        /// Target of most tests; the square exclusion fence below encloses it.
        /// </summary>
        private static readonly PointLatLngAlt Target = new PointLatLngAlt(46.0605, 14.5102, 60);
        private readonly Host host;

        public MissionTests(Host host)
        {
            this.host = host;
        }

        private static List<Locationwp> Mission
        {
            // Built anew on each read, so a test sees the mission as it stands after the last
            // command.
            get { return MainView.Mission.GeneratePlainMission(); }
        }

        private static PointLatLngAlt Vehicle
        {
            // Vehicle position read from the link's state at the moment of the call.
            get { return new PointLatLngAlt(MainView.MavInterface.MAV.cs.VehicleLatitude, MainView.MavInterface.MAV.cs.VehicleLongitude, MainView.MavInterface.MAV.cs.VehicleAltitude); }
        }

        private static MAV_CMD[] Ids(List<Locationwp> mission)
        {
            return mission.Select(wp => (MAV_CMD)wp.id).ToArray();
        }

        private static void WriteGeofences(params GeoFence[] fences)
        {
            // Replaces the whole file; tests delete it in finally so other tests plan without
            // fences.
            File.WriteAllText(Path.Combine(Host.GcsDirectory, "geofence.json"), JsonConvert.SerializeObject(fences));
        }

        private static GeoFence Circle(MAV_CMD id, PointLatLngAlt centre, float radius)
        {
            // A circle fence keeps its radius in p1.
            return new GeoFence { Waypoint = new Locationwp { id = (ushort)id, lat = centre.Lat, lng = centre.Lng, p1 = radius } };
        }

        private static GeoFence Polygon(MAV_CMD id, params PointLatLngAlt[] vertices)
        {
            return new GeoFence { Waypoint = new Locationwp { id = (ushort)id }, Bounds = vertices.ToList() };
        }

        [Fact]
        public void PlanMissionTakesOffFollowsTheCorridorFacingTheTargetAndLoitersThere()
        {
            PathPlannerCorridor corridor = new PathPlannerCorridor();
            // The plan visits the point pushed with id 5 before the one with id 2.
            corridor.PushCorridorPointById(5, new PointLatLngAlt(46.0590, 14.5060, 0));
            corridor.PushCorridorPointById(2, new PointLatLngAlt(46.0580, 14.5090, 0));
            PointLatLngAlt start = new PointLatLngAlt(46.0569, 14.5058, 50);

            double distance;
            // Max 90 and min 40 AGL; every item is then at 40, below the start's altitude of 50.
            List<Locationwp> plan = PathPlanner.PlanMission(start, Target, out distance, 90, 40, corridor);

            Assert.Equal(new[] { MAV_CMD.TAKEOFF, MAV_CMD.WAYPOINT, MAV_CMD.WAYPOINT, MAV_CMD.LOITER_UNLIM }, Ids(plan));
            Assert.Equal(new[] { 46.0569, 46.0590, 46.0580, 46.0605 }, plan.Select(wp => wp.lat));
            Assert.All(plan, wp => Assert.Equal(40, wp.alt));
            Assert.Equal(3, plan[0].p2);
            // The first corridor waypoint's p4 is the bearing from it to the target, to three
            // decimals.
            Assert.Equal(plan[1].toLatLonAlt().GetBearing(Target), plan[1].p4, 3);
            double expected = 0;
            // distance must equal the sum of the leg lengths from takeoff through each waypoint to
            // the loiter point.
            for (int i = 1; i < plan.Count; i++)
                expected += plan[i].toLatLonAlt().GetDistance(plan[i - 1].toLatLonAlt());
            Assert.Equal(expected, distance, 6);
        }

        [Fact]
        public void PlanMissionRefusesAltitudeLimitsOutOfRange()
        {
            PointLatLngAlt start = new PointLatLngAlt(46.0569, 14.5058, 50);
            double distance;
            // Refused: max below min (40, 60), a min of 15 and a max of 2500; a max of 2000 with a
            // min of 20 is accepted.
            Assert.Null(PathPlanner.PlanMission(start, Target, out distance, 40, 60));
            Assert.Null(PathPlanner.PlanMission(start, Target, out distance, 80, 15));
            Assert.Null(PathPlanner.PlanMission(start, Target, out distance, 2500, 50));
            Assert.NotNull(PathPlanner.PlanMission(start, Target, out distance, 2000, 20));
        }

        [Fact]
        public void PlanMissionKeepsOutOfExclusionFencesAndInsideInclusionFences()
        {
            PointLatLngAlt start = new PointLatLngAlt(46.0569, 14.5058, 50);
            double distance;
            try
            {
                // A start inside an exclusion circle gives no plan.
                WriteGeofences(Circle(MAV_CMD.FENCE_CIRCLE_EXCLUSION, start, 100));
                Assert.Null(PathPlanner.PlanMission(start, Target, out distance));

                // newpos(0, 300) puts the circle 300 m north of the start; the target inside the
                // square exclusion still makes planning fail.
                WriteGeofences(Circle(MAV_CMD.FENCE_CIRCLE_EXCLUSION, start.newpos(0, 300), 100),
                    Polygon(MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION, new PointLatLngAlt(46.0600, 14.5100), new PointLatLngAlt(46.0600, 14.5110), new PointLatLngAlt(46.0610, 14.5110), new PointLatLngAlt(46.0610, 14.5100)));
                Assert.Null(PathPlanner.PlanMission(start, Target, out distance));

                GeoFence area = Polygon(MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION, new PointLatLngAlt(46.05, 14.50), new PointLatLngAlt(46.05, 14.52), new PointLatLngAlt(46.07, 14.52), new PointLatLngAlt(46.07, 14.50));
                // Start and target lie inside the inclusion square, so the plan succeeds; a target
                // at 46.08 lies outside it and is refused.
                WriteGeofences(area, Circle(MAV_CMD.FENCE_CIRCLE_INCLUSION, start, 50));
                Assert.NotNull(PathPlanner.PlanMission(start, Target, out distance));
                Assert.Null(PathPlanner.PlanMission(start, new PointLatLngAlt(46.08, 14.51, 60), out distance));
            }
            finally
            {
                File.Delete(Path.Combine(Host.GcsDirectory, "geofence.json"));
            }
        }

        [Fact]
        public void ReturnPlansHomeThroughTheChosenCorridorHoldsAndWithAutoConfirmFliesIt()
        {
            PathPlannerCorridor made = new PathPlannerCorridor();
            made.PushCorridorPointById(0, new PointLatLngAlt(46.0590, 14.5070, 60));
            // A one-point corridor is saved for the RETURN path to use.
            Assert.True(made.SaveCorridorsToFile(Path.Combine(Host.GcsDirectory, "return.corridor")));
            host.StartClient();
            host.AutoConfirm(false);
            // The corridor is chosen with the vehicle disarmed, then armed for the command, both
            // here and in the finally block.
            host.Vehicle(true, armed: false, mode: "GUIDED");
            PluginTests.ChooseCorridor(host, "return.corridor");
            host.Vehicle(true, armed: true, mode: "GUIDED");
            PointLatLngAlt from = Vehicle;
            int seen = host.Messages.Length;
            try
            {
                // With auto-confirm off, RETURN plans, switches the vehicle to LOITER and reports
                // HOLD: instead of flying.
                host.Command("RETURN", 14.5201, 46.0701, 0);
                Host.WaitFor(() => host.MessagesSince(seen).Contains("HOLD:"), "hold");
                Assert.Equal("LOITER", MainView.MavInterface.MAV.cs.VehicleFlightMode);
            }
            finally
            {
                host.Vehicle(true, armed: false, mode: "LOITER");
                PluginTests.ChooseCorridor(host, "[None]");
                host.Vehicle(true, armed: true, mode: "GUIDED");
            }

            Assert.Contains("RETURN! Mission planned, please upload", host.MessagesSince(seen));
            List<Locationwp> mission = Mission;
            Assert.Equal(new[] { MAV_CMD.TAKEOFF, MAV_CMD.WAYPOINT, MAV_CMD.LAND }, Ids(mission));
            // Takeoff at the vehicle's own latitude, then the corridor point, then landing at the
            // configured home.
            Assert.Equal(new[] { Math.Round(from.Lat, 6), 46.0590 }, mission.Take(2).Select(wp => Math.Round(wp.lat, 6)));
            Assert.Equal(InspireHubConfig.InspireHomeLatitude, mission[2].lat, 1e-5);
            Assert.Equal(InspireHubConfig.InspireHomeLongitude, mission[2].lng, 1e-5);
            // The hub is answered with RETURN_ACC, whose uavPosition carries the home latitude.
            Host.WaitFor(() => (string)host.Get(host.UavCommandId)["command"]["value"]["commandName"] == "RETURN_ACC", "RETURN_ACC");
            Assert.Equal(InspireHubConfig.InspireHomeLatitude, (double)host.Get(host.UavCommandId)["command"]["value"]["uavPosition"]["coordinates"][1], 1e-5);

            int mark = host.Mark;
            seen = host.Messages.Length;
            host.AutoConfirm(true);
            try
            {
                // The finally block reset the corridor to [None], so this plan has only takeoff
                // and land, the two items the upload reports.
                host.Command("RETURN", 14.5202, 46.0702, 0);
                Host.WaitFor(() => host.MessagesSince(seen).Contains("Upload Success, resuming mission..."), "upload");
            }
            finally
            {
                host.AutoConfirm(false);
            }
            Assert.Contains("UPLOAD 2 waypoints", host.Printed(mark));
            // After a successful upload the vehicle is switched to MISSION.
            Assert.Equal("MISSION", MainView.MavInterface.MAV.cs.VehicleFlightMode);

            // without a link interface the hub is still answered: Home at altitude 0
            host.Vehicle(false);
            // The link interface is set to null and restored in finally.
            MavLinkInterface link = MainView.MavInterface;
            MainView.MavInterface = null;
            try
            {
                host.Command("RETURN", 14.5206, 46.0706, 0);
                Host.WaitFor(() => (string)host.Get(host.UavCommandId)["command"]["value"]["commandName"] == "RETURN_ACC", "RETURN_ACC without a link");
            }
            finally
            {
                MainView.MavInterface = link;
                host.Vehicle(true);
            }
            Assert.Equal(0, (double)host.Get(host.UavCommandId)["command"]["value"]["uavPosition"]["coordinates"][2]);
        }

        [Fact]
        public void ReturnOrAlarmFromInsideAnExclusionFenceIsNotPlanned()
        {
            host.StartClient();
            host.Vehicle(true, armed: true, mode: "GUIDED");
            // A current alarm is set up so ALARM gets as far as planning.
            host.Patch(host.UavStatusId, new { lastAssignedMissionId = new { type = "Text", value = "urn:ngsi-ld:Alarm:fenced" } });
            host.Patch("urn:ngsi-ld:Alarm:fenced", new { validFrom = new { type = "DateTime", value = DateTime.UtcNow.ToString("o") } });
            // The 200 m exclusion circle is centred on the vehicle, so every plan starts inside
            // it.
            WriteGeofences(Circle(MAV_CMD.FENCE_CIRCLE_EXCLUSION, Vehicle, 200));
            int seen = host.Messages.Length;
            try
            {
                host.Command("RETURN", 14.5203, 46.0703, 0);
                // RETURN reports a general planning failure, while ALARM names the geofence.
                Host.WaitFor(() => host.MessagesSince(seen).Contains("PP-mission failed"), "return refused");
                host.Command("ALARM", 14.5100, 46.0600, 60);
                Host.WaitFor(() => host.MessagesSince(seen).Contains("Start or End Point in Geofence"), "alarm refused");

                // planning that throws, here on a geofence file that cannot be read, is reported too
                File.WriteAllText(Path.Combine(Host.GcsDirectory, "geofence.json"), "[{");
                seen = host.Messages.Length;
                host.Command("RETURN", 14.5207, 46.0707, 0);
                Host.WaitFor(() => host.MessagesSince(seen).Contains("PP-mission failed"), "return failure");
                seen = host.Messages.Length;
                host.Command("ALARM", 14.5101, 46.0601, 60);
                Host.WaitFor(() => host.MessagesSince(seen).Contains("PP-mission failed"), "alarm failure");
            }
            finally
            {
                File.Delete(Path.Combine(Host.GcsDirectory, "geofence.json"));
            }
        }

        /// <summary>
        /// Plans the way out and the way back with the configured AGL limits and takes the first
        /// plan's takeoff altitude and both distances. It returns 1800 less the required amount
        /// plus 20 percent, truncated. For example, alt 30, there 600 and back 600 give 20 + 100 +
        /// 100 = 220, then 220 + 44 = 264, and 1800 - 264 = 1536.
        /// </summary>
        private static int LoiterTime(PointLatLngAlt from, PointLatLngAlt target, PointLatLngAlt home)
        {
            double there, back;
            double alt = PathPlanner.PlanMission(from, target, out there, InspireHubConfig.PlannerMaxAGL, InspireHubConfig.PlannerMinAGL)[0].alt;
            PathPlanner.PlanMission(target, home, out back, InspireHubConfig.PlannerMaxAGL, InspireHubConfig.PlannerMinAGL);
            double required = alt / 1.5 + (there / 6.0 + back / 6.0);
            return 1800 - (int)(required + required * 0.2);
        }

        [Fact]
        public void AlarmPlansTargetLoiterAndWayHomeHoldsAndWithAutoConfirmArmsAndFlies()
        {
            host.StartClient();
            host.AutoConfirm(false);
            // Disarmed, so with auto-confirm the client must also arm the vehicle.
            host.Vehicle(true, armed: false, mode: "GUIDED");
            // A validFrom of now makes the alarm current.
            host.Patch(host.UavStatusId, new { lastAssignedMissionId = new { type = "Text", value = "urn:ngsi-ld:Alarm:fire" } });
            host.Patch("urn:ngsi-ld:Alarm:fire", new { validFrom = new { type = "DateTime", value = DateTime.UtcNow.ToString("o") } });
            PointLatLngAlt from = Vehicle;
            PointLatLngAlt home = new PointLatLngAlt(InspireHubConfig.InspireHomeLatitude, InspireHubConfig.InspireHomeLongitude);

            int seen = host.Messages.Length;
            // ALARM places the A marker and, with auto-confirm off, holds in LOITER.
            host.Command("ALARM", Target.Lng, Target.Lat, Target.Alt);
            Host.WaitFor(() => MainView.MavInterface.MAV.cs.VehicleFlightMode == "LOITER", "hold");

            Assert.Contains("ALARM:urn:ngsi-ld:Alarm:fire", host.MessagesSince(seen));
            Assert.Contains("A", host.Markers);
            List<Locationwp> mission = Mission;
            Assert.Equal(new[] { MAV_CMD.TAKEOFF, MAV_CMD.LOITER_TIME, MAV_CMD.LAND }, Ids(mission));
            // The loiter point sits 25 m from the target with p3 20, and its p1 matches LoiterTime
            // for the vehicle's position.
            Assert.Equal(20, mission[1].p3);
            Assert.Equal(LoiterTime(from, Target, home), (int)mission[1].p1);
            Assert.Equal(25, mission[1].toLatLonAlt().GetDistance(Target), 0);
            // The mission lands at the configured home.
            Assert.Equal(home.Lat, mission[2].lat, 5);
            Host.WaitFor(() => (string)host.Get(host.UavCommandId)["command"]["value"]["commandName"] == "ALARM_ACC", "ALARM_ACC");

            // replanned after half an hour in the air: no time is left, so it loiters five minutes
            MainView.MavInterface.MAV.cs.timeInAir = 2000;
            try
            {
                host.Click("BTN_ReplanMission");
            }
            finally
            {
                // Reset so later plans in the shared fixture do not start from that time in air.
                MainView.MavInterface.MAV.cs.timeInAir = 0;
            }
            Assert.Equal(300, Mission[1].p1);

            host.AutoConfirm(true);
            try
            {
                // With auto-confirm on, a new ALARM arms the vehicle and switches to MISSION, and
                // the loiter time is computed for the new target.
                host.Command("ALARM", 14.5120, 46.0620, 60);
                Host.WaitFor(() => MainView.MavInterface.MAV.cs.IsVehicleArmed, "armed");
            }
            finally
            {
                host.AutoConfirm(false);
            }
            Assert.Equal("MISSION", MainView.MavInterface.MAV.cs.VehicleFlightMode);
            Assert.Equal(LoiterTime(from, new PointLatLngAlt(46.0620, 14.5120, 60), home), (int)Mission[1].p1);

            // with no Home set, the vehicle's home is taken, and shown by labels of the UI thread
            PropertyInfo homePosition = host.Dock.GetType().GetProperty("HomePosition", BindingFlags.Instance | BindingFlags.NonPublic);
            host.Ui(() => homePosition.SetValue(host.Dock, PointLatLng.Empty));
            // With the cross-thread check on, a label written from a worker thread would throw, so
            // a correct label proves it was written on the UI thread.
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                host.Vehicle(true, armed: true, mode: "GUIDED");
                host.Command("ALARM", 14.5130, 46.0630, 60);
                Host.WaitFor(() => MainView.MavInterface.MAV.cs.VehicleFlightMode == "LOITER", "hold without Home");
                PointLatLng vehicleHome = MainView.MavInterface.MAV.cs.VehicleHomeLatLon;
                // Latitude shown with four decimals, and the mission lands at the vehicle's home.
                Assert.Equal(vehicleHome.Lat.ToString("0.0000"), host.Ui(() => host.Control<Label>("LBL_HomeLat").Text));
                Assert.Equal(vehicleHome.Lat, Mission.Last().lat, 5);
            }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                // The configured home is put back for later tests.
                host.Ui(() => homePosition.SetValue(host.Dock, (PointLatLng)home));
            }
        }

        [Fact]
        public void AlarmIsRefusedOnLowBatteryAndDroppedWhenNoLongerCurrent()
        {
            host.StartClient();
            host.AutoConfirm(false);
            host.Vehicle(true, mode: "GUIDED");
            host.Patch(host.UavStatusId, new { lastAssignedMissionId = new { type = "Text", value = "urn:ngsi-ld:Alarm:smoke" } });
            // A validFrom an hour ago still counts as current while no validTo is set.
            host.Patch("urn:ngsi-ld:Alarm:smoke", new { validFrom = new { type = "DateTime", value = DateTime.UtcNow.AddHours(-1).ToString("o") } });

            // At 20 remaining the alarm is refused with a message, yet the A marker is placed.
            MainView.MavInterface.MAV.cs.VehicleBatteryRemaining = 20;
            try
            {
                int seen = host.Messages.Length;
                host.Command("ALARM", 14.5110, 46.0610, 60);
                Host.WaitFor(() => host.MessagesSince(seen).Contains("Battery is not enough for a new mission"), "battery refusal");
            }
            finally
            {
                MainView.MavInterface.MAV.cs.VehicleBatteryRemaining = 100;
            }
            Assert.Contains("A", host.Markers);

            // A validTo of now ends the alarm; waypoints are cleared first, so an empty mission
            // shows that nothing was planned, and the A marker goes.
            host.Patch("urn:ngsi-ld:Alarm:smoke", new { validTo = new { type = "DateTime", value = DateTime.UtcNow.ToString("o") } });
            MainView.Mission.ClearWaypoints();
            host.Command("ALARM", 14.5111, 46.0611, 60);
            Host.WaitFor(() => !host.Markers.Contains("A"), "A marker cleared");
            Assert.Empty(Mission);
        }

        [Fact]
        public void ReplanRepeatsTheLastPlanOnlyWhileLoitering()
        {
            host.StartClient();
            host.AutoConfirm(false);
            host.Vehicle(true, armed: true, mode: "GUIDED");
            int seen = host.Messages.Length;
            host.Command("RETURN", 14.5204, 46.0704, 0);
            Host.WaitFor(() => host.MessagesSince(seen).Contains("HOLD:"), "hold");
            List<Locationwp> planned = Mission;

            MainView.Mission.ClearWaypoints();
            // In GUIDED the replan button does nothing, so the cleared mission stays empty.
            host.Vehicle(true, armed: true, mode: "GUIDED");
            host.Click("BTN_ReplanMission");
            Assert.Empty(Mission);

            host.Vehicle(true, armed: true, mode: "LOITER");
            // Once loitering, replan rebuilds the same items as the earlier RETURN plan.
            host.Click("BTN_ReplanMission");
            Assert.Equal(planned, Mission);
        }
    }
}
