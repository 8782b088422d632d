/*
 * Checks the hub link itself. It covers the WebSocket client against a hub process that dies, the
 * status upload built from the vehicle's current state and the media and snapshot reset done on
 * start. It also covers the mission and geofence upload, the point of interest reported on
 * disarming, and the REST client's attribute selection and error results. Tests write vehicle
 * fields directly on MainView.MavInterface.MAV.cs and read results back from hub entities with
 * host.Get, using Host.WaitFor where the client sends on its own schedule. Tokens, event handlers,
 * recording state and the geofence file are put back in finally blocks, because the Host fixture
 * is shared with the other test classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using gdGCS;
using gdGCS.MissionStorage;
using InspireClientPlugin.InspireAPI;
using InspireClientPlugin.InspireAPI.Config;
using MAVLink;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utilities;
using Xunit;

namespace InspireClient.Tests
{
    [Collection("Host")]
    public class HubLinkTests
    {
        private readonly Host host;

        public HubLinkTests(Host host)
        {
            this.host = host;
        }

        [Fact]
        public void ConnectionToAHubThatGoesAwayEndsAbortedOrClosed()
        {
            int port;
            // A hub process of its own, on the port it reports, so killing it leaves the fixture's
            // hub running.
            System.Diagnostics.Process hub = Host.StartHub(out port);
            InspireHubWssClient client = new InspireHubWssClient();
            ManualResetEventSlim opened = new ManualResetEventSlim(), ended = new ManualResetEventSlim();
            client.OnOpen += (s, e) => opened.Set();
            // Both handlers set the same event, so either ending satisfies the final wait.
            client.OnAborted += (s, e) => ended.Set();
            client.OnClose += (s, e) => ended.Set();
            try
            {
                client.OpenConnection("ws://127.0.0.1:" + port + "/ws");
                Assert.True(opened.Wait(15000), "not opened");
            }
            finally
            {
                // Killed in finally so the process does not outlive a failed open.
                hub.Kill();
            }
            Assert.True(ended.Wait(15000), "no aborted or closed");
        }

        [Fact]
        public void StatusIsReportedEverySecondAndAWrongTokenFailsWithoutStoppingTheClient()
        {
            host.StartClient();
            host.Vehicle(true, armed: true, mode: "LOITER");
            // Values the status must echo: 123.4 arrives as heading 123, and waypoint 3 is
            // reported as 2.
            MainView.MavInterface.MAV.cs.VehicleYaw = 123.4f;
            MainView.MavInterface.MAV.cs.NextWaypoint = 3;
            MainView.MavInterface.MAV.cs.NV_RecState = 1;
            PointLatLngAlt at = new PointLatLngAlt(MainView.MavInterface.MAV.cs.VehicleLatitude, MainView.MavInterface.MAV.cs.VehicleLongitude, MainView.MavInterface.MAV.cs.VehicleAltitude);

            // The heading is the sign that a status round after these writes has reached the hub.
            Host.WaitFor(() => (float?)host.Get(host.UavStatusId)["heading"]?["value"] == 123, "status");
            JObject status = host.Get(host.UavStatusId);
            // Coordinates are longitude, latitude, then the altitude truncated to an integer.
            Assert.Equal(new[] { (float)at.Lng, (float)at.Lat, (int)at.Alt }, status["location"]["value"]["coordinates"].Select(c => (float)c));
            Assert.Equal(2, status["homePosition"]["value"]["coordinates"].Count());
            Assert.Equal(2, (int)status["nextWaypoint"]["value"]);
            Assert.Equal("LOITER", (string)status["flightStatus"]["value"]);
            Assert.True((bool)status["isRecordingVideo"]["value"]);
            Assert.True((bool)status["isArmed"]["value"]);
            // Fuel 100 and both speeds 0 are expected for this vehicle state.
            Assert.Equal(100, (float)status["fuel"]["value"]);
            Assert.Equal(0, (float)status["groundSpeed"]["value"]);
            Assert.Equal(0, (float)status["verticalSpeed"]["value"]);

            ManualResetEventSlim failed = new ManualResetEventSlim();
            EventHandler onFailed = (s, e) => failed.Set();
            InspireHubState.OnStateUpdateFailed += onFailed;
            // With a wrong token the next status round fails and raises OnStateUpdateFailed; the
            // button still reading Stop client afterwards shows the client kept running.
            InspireHubConfig.SetToken("wrong-token");
            try
            {
                Assert.True(failed.Wait(5000), "no failed update");
            }
            finally
            {
                // Token, handler and recording flag are restored for the tests that follow.
                InspireHubConfig.SetToken(Host.Token);
                InspireHubState.OnStateUpdateFailed -= onFailed;
                MainView.MavInterface.MAV.cs.NV_RecState = 0;
            }
            Assert.Equal("Stop client", host.Ui(() => host.Control<Button>("BTN_StartInspireClient").Text));
        }

        [Fact]
        public void StartSendsTheMediaStatusAndResetsTheSnapshotCommand()
        {
            // Start is tested from a stopped client, so a running one is stopped first.
            if (host.Ui(() => host.Control<Button>("BTN_StartInspireClient").Text) == "Stop client")
            {
                host.Click("BTN_StartInspireClient");
                Thread.Sleep(1200); // the worker ends at its next round
            }
            // Plain values are written first so the test can tell when start has replaced them.
            host.Patch(host.UavStatusId, new { media = new { type = "Text", value = "none" } });
            host.Patch(host.UavCommandId, new { doSnapshot = new { type = "Boolean", value = true } });

            host.StartClient();
            // media turns from Text into StructuredValue once the client sends it: a VIDEOSTREAM
            // entry whose uri ends with the session fragment, then an IMAGE entry.
            Host.WaitFor(() => host.Get(host.UavStatusId)["media"]["type"].ToString() == "StructuredValue", "media");
            JToken media = host.Get(host.UavStatusId)["media"]["value"];
            Assert.Equal("VIDEOSTREAM", (string)media[0]["type"]);
            Assert.EndsWith("/#/test-session", (string)media[0]["uri"]);
            Assert.Equal("IMAGE", (string)media[1]["type"]);
            Host.WaitFor(() => !(bool)host.Get(host.UavCommandId)["doSnapshot"]["value"], "snapshot reset");
        }

        [Fact]
        public void UploadSendsTheMissionsNavigationWaypointsAndGeofencesToTheHub()
        {
            host.StartClient();
            PointLatLngAlt centre = new PointLatLngAlt(46.0569, 14.5058);
            // The geofence file is read from the GCS directory: an inclusion circle with radius
            // 500 in p1 and an exclusion polygon of three vertices.
            File.WriteAllText(Path.Combine(Host.GcsDirectory, "geofence.json"), JsonConvert.SerializeObject(new[]
            {
                new GeoFence { Waypoint = new Locationwp { id = (ushort)MAV_CMD.FENCE_CIRCLE_INCLUSION, lat = centre.Lat, lng = centre.Lng, p1 = 500 } },
                new GeoFence { Waypoint = new Locationwp { id = (ushort)MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION }, Bounds = new List<PointLatLngAlt> { new PointLatLngAlt(46.06, 14.50), new PointLatLngAlt(46.06, 14.51), new PointLatLngAlt(46.07, 14.51) } }
            }));
            try
            {
                host.Ui(() =>
                {
                    MainView.Mission.ClearWaypoints();
                    // The DO_DIGICAM_CONTROL in the middle has no position, so the uploaded flight
                    // path holds waypoint numbers 0 and 2 only.
                    MainView.Mission.AddWPRange(new List<Locationwp>
                    {
                        new Locationwp { id = (ushort)MAV_CMD.TAKEOFF, lat = 46.01, lng = 14.01, alt = 40 },
                        new Locationwp { id = (ushort)MAV_CMD.DO_DIGICAM_CONTROL },
                        new Locationwp { id = (ushort)MAV_CMD.LAND, lat = 46.03, lng = 14.03 }
                    }, true);
                    MainView.GetInstance().BTN_Upload.PerformClick();
                });
                Host.WaitFor(() => host.Get(host.UavStatusId)["calculatedFlightPath"]?["value"].Select(w => (int)w["waypointNo"]).SequenceEqual(new[] { 0, 2 }) == true, "flight path");
                JObject status = host.Get(host.UavStatusId);
                // The takeoff point goes up as longitude, latitude, altitude.
                Assert.Equal(new[] { 14.01f, 46.01f, 40f }, status["calculatedFlightPath"]["value"][0]["geometry"]["coordinates"].Select(c => (float)c));

                JToken fences = status["geoFence"]["value"];
                Assert.True((bool)fences[0]["inclusion"]);
                Assert.False((bool)fences[1]["inclusion"]);
                JToken circle = fences[0]["geometry"]["coordinates"][0];
                // The circle is sent as 36 points, each 500 m from the centre to the nearest
                // metre.
                Assert.Equal(36, circle.Count());
                Assert.All(circle, p => Assert.Equal(500, centre.GetDistance(new PointLatLngAlt((float)p[1], (float)p[0])), 0));
                // Polygon vertices keep their order and are written longitude first: the third is
                // 46.07, 14.51.
                Assert.Equal(new[] { 14.51f, 46.07f }, fences[1]["geometry"]["coordinates"][0][2].Select(c => (float)c));

                host.Ui(() =>
                {
                    MainView.Mission.ClearWaypoints();
                    // Raising the mission warning's OnClick with an empty mission uploads an empty
                    // flight path.
                    Host.Raise(MainView.GetInstance().MissionWarning, "OnClick", EventArgs.Empty);
                });
                Host.WaitFor(() => !host.Get(host.UavStatusId)["calculatedFlightPath"]["value"].Any(), "mission warning upload");
            }
            finally
            {
                // Removed so later plans in the shared fixture see no fences.
                File.Delete(Path.Combine(Host.GcsDirectory, "geofence.json"));
            }
        }

        [Fact]
        public void DisarmingSendsTheCameraMarkerAsThePointOfInterest()
        {
            host.StartClient();
            host.Vehicle(true, armed: true, mode: "GUIDED");
            // The camera point is sent with altitude 30.
            host.Command("FLY_TO_POI", 14.5131, 46.0631, 70, camera: "POI", cameraPosition: new[] { 14.5077f, 46.0588f, 30f });
            Host.WaitFor(() => host.Markers.Contains("C"), "camera marker");

            host.Vehicle(true, armed: false, mode: "GUIDED");
            // After disarming, the client writes the camera marker as cameraCommand's position
            // with altitude 0, which is what the wait looks for.
            Host.WaitFor(() => (float)host.Get(host.UavCommandId)["cameraCommand"]["value"]["cameraPosition"]["coordinates"][2] == 0, "POI status");
            Assert.Equal(new[] { 14.5077f, 46.0588f, 0f }, host.Get(host.UavCommandId)["cameraCommand"]["value"]["cameraPosition"]["coordinates"].Select(c => (float)c));
        }

        [Fact]
        public void RestClientAsksForTheNamedAttributesAndReportsMissingEntitiesAndWrongTokens()
        {
            // Two attributes are set so the reply can show that only the named one comes back.
            host.Patch(host.UavCommandId, new { command = new { type = "StructuredValue", value = new { commandName = "NONE" } }, cameraRecording = new { type = "Text", value = "OFF" } });

            JObject command = JObject.Parse((string)InspireHubRestClient.GetCommandAsync("cameraRecording").Result);
            Assert.Equal(new[] { "id", "type", "cameraRecording" }, command.Properties().Select(p => p.Name));
            // An unknown alarm id yields null rather than an exception.
            Assert.Null(InspireHubRestClient.GetAlarmStatus("urn:ngsi-ld:Alarm:unknown").Result);

            InspireHubConfig.SetToken("wrong-token");
            try
            {
                // With a wrong token the update returns false and the read returns null.
                Assert.False(InspireHubRestClient.UpdateStatusAsync(new { fuel = new { value = 1 } }).Result);
                Assert.Null(InspireHubRestClient.GetStatusAsync("fuel").Result);
            }
            finally
            {
                InspireHubConfig.SetToken(Host.Token);
            }
        }
    }
}
