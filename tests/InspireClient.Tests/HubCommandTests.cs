/*
 * Drives hub commands end to end through the shared Host fixture. Each test starts the client and
 * sets the vehicle's state. It then writes a command to the hub's UAV command entity with
 * host.Command and waits for the effect. Effects are read in three places: the dock's task list
 * and map markers, the text printed after a mark taken with host.Mark, and the hub entities read
 * back with host.Get. Every class in the "Host" collection shares one fixture, and xUnit runs them
 * one at a time. So any switch a test flips, such as auto-confirm, the vehicle link or the zoom
 * checkbox, is flipped back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using gdGCS;
using InspireClientPlugin.InspireAPI;
using InspireClientPlugin.InspireAPI.Config;
using InspireClientPlugin.InspireAPI.Model;
using Xunit;

namespace InspireClient.Tests
{
    [Collection("Host")]
    public class HubCommandTests
    {
        /// <summary>
        /// Fixture that xUnit builds once for the "Host" collection and passes to the constructor
        /// of each test class in it.
        /// </summary>
        private readonly Host host;

        public HubCommandTests(Host host)
        {
            this.host = host;
        }

        private string HubCommandName
        {
            // Read fresh from the hub on each access, so WaitFor can poll it until the client's
            // answer replaces the command name the test wrote.
            get { return (string)host.Get(host.UavCommandId)["command"]["value"]["commandName"]; }
        }

        [Fact]
        public void FlyToPoiAsksForAcceptanceThenFliesThereAndAnswersTheHub()
        {
            host.StartClient();
            // With auto-confirm off, a received command becomes a task in the dock that waits for
            // Accept or Decline.
            host.AutoConfirm(false);
            host.Vehicle(true, armed: true, mode: "GUIDED");

            // Arguments go longitude, latitude, altitude, the same order as the hub's coordinates
            // arrays checked below.
            host.Command("FLY_TO_POI", 14.5141, 46.0641, 70);
            Host.WaitFor(() => host.Tasks == "FLY_TO_POI-> 70.00", "task");
            Assert.Contains("L", host.Markers);
            // Taking the mark just before the click limits Printed to what the acceptance sent.
            int mark = host.Mark;
            host.ClickTask("Accept");
            // \S+ skips the fourth parameter, whose value the test does not fix; the link prints
            // latitude before longitude, and here the altitude as NaN.
            Assert.Matches(@"COMMAND DO_REPOSITION -1 1 0 \S+ 46.0641 14.5141 NaN", host.Printed(mark));
            Assert.Equal("", host.Tasks);
            // The client answers by rewriting the hub command as FLY_TO_POI_ACC, with uavPosition
            // holding the accepted point.
            Host.WaitFor(() => HubCommandName == "FLY_TO_POI_ACC", "FLY_TO_POI_ACC");
            Assert.Equal(new[] { 14.5141f, 46.0641f, 70f }, host.Get(host.UavCommandId)["command"]["value"]["uavPosition"]["coordinates"].Select(c => (float)c));

            host.Command("FLY_TO_POI", 14.5142, 46.0642, 70);
            Host.WaitFor(() => host.Tasks != "", "second task");
            // Declining drops the task and removes the L marker as well.
            host.ClickTask("Decline");
            Assert.Equal("", host.Tasks);
            Assert.DoesNotContain("L", host.Markers);

            host.Vehicle(true, armed: true, mode: "LOITER");
            mark = host.Mark;
            // In LOITER with auto-confirm on, the command is flown with no task, and here the
            // altitude 65 reaches the reposition command.
            host.AutoConfirm(true);
            try
            {
                host.Command("FLY_TO_POI", 14.5143, 46.0643, 65);
                Host.WaitFor(() => Regex.IsMatch(host.Printed(mark), @"COMMAND DO_REPOSITION -1 1 0 \S+ 46.0643 14.5143 65"), "auto-confirmed flight");
            }
            finally
            {
                // Reset so later tests in the shared fixture get tasks again.
                host.AutoConfirm(false);
            }
        }

        [Fact]
        public void LandAsksForAcceptanceThenLandsOrLogsTheFailureAndAnswersTheHub()
        {
            host.StartClient();
            host.AutoConfirm(false);
            host.Vehicle(true, armed: true, mode: "GUIDED");

            host.Command("LAND", 14.5151, 46.0651, 0);
            // For LAND the task text is only the command name, with no altitude.
            Host.WaitFor(() => host.Tasks == "LAND", "task");
            host.ClickTask("Accept");
            // Accepting switches the vehicle's mode to LAND at once, before the hub answer is
            // awaited.
            Assert.Equal("LAND", MainView.MavInterface.MAV.cs.VehicleFlightMode);
            Host.WaitFor(() => HubCommandName == "LAND_ACC", "LAND_ACC");

            // With the vehicle link down the task is still shown and can be accepted; the failure
            // only appears as the last status message.
            host.Vehicle(false);
            try
            {
                host.Command("LAND", 14.5152, 46.0652, 0);
                Host.WaitFor(() => host.Tasks == "LAND", "task without vehicle");
                host.ClickTask("Accept");
                Assert.EndsWith("Emergency land command failed", MainView.MavInterface.MAV.cs.messages.Last());
            }
            finally
            {
                host.Vehicle(true);
            }
        }

        [Fact]
        public void PoiCameraCommandMarksThePointTurnsTowardItAndPointsTheCamera()
        {
            host.StartClient();
            host.Vehicle(true, armed: true, mode: "LOITER");
            // the drone turns from where it was last sent toward the point of interest
            Utilities.PointLatLngAlt from = new Utilities.PointLatLngAlt(46.0662f, 14.5162f);
            Utilities.PointLatLngAlt poi = new Utilities.PointLatLngAlt(46.0661f, 14.5161f, 10f);
            int mark = host.Mark;

            // camera POI with a cameraPosition adds a second point, drawn as the C marker.
            host.Command("FLY_TO_POI", 14.5162, 46.0662, 70, camera: "POI", cameraPosition: new[] { 14.5161f, 46.0661f, 10f });
            Host.WaitFor(() => host.Printed(mark).Contains("DO_SET_ROI_LOCATION"), "camera pointed");

            Assert.Contains("C", host.Markers);
            // GetBearing gives degrees, and multiplying by pi/180 turns them into the radians the
            // reposition yaw carries; InvariantCulture keeps the decimal point as the link prints
            // it.
            string yaw = ((float)(from.GetBearing(poi) * 0.017453292519943295)).ToString(System.Globalization.CultureInfo.InvariantCulture);
            Assert.Contains("COMMAND DO_REPOSITION NaN NaN NaN " + yaw + " 46.0662 14.5162 NaN", host.Printed(mark));
            // The ROI command carries the camera point, latitude first, with its altitude of 10.
            Assert.Contains("COMMAND DO_SET_ROI_LOCATION 0 0 0 0 46.0661 14.5161 10", host.Printed(mark));
        }

        [Fact]
        public void CameraModesRecordingZoomAndSnapshotReachTheVehicle()
        {
            host.StartClient();
            // The vehicle is disarmed, yet the camera settings still reach it.
            host.Vehicle(true, armed: false, mode: "GUIDED");
            var cs = MainView.MavInterface.MAV.cs;

            host.Command("FLY_TO_POI", 14.5171, 46.0671, 70, camera: "LOOK_TO_GROUND", imageMode: "INFRARED", recording: "ON");
            // LOOK_TO_GROUND, INFRARED and ON each set one of the three camera state fields to 1,
            // and STOW, VISIBLE and OFF bring them back to 0.
            Host.WaitFor(() => cs.NV_Mode == 1 && cs.NV_SensorState == 1 && cs.NV_RecState == 1, "ground, infrared, recording");

            host.Command("FLY_TO_POI", 14.5171, 46.0671, 70, camera: "STOW", imageMode: "VISIBLE", recording: "OFF");
            Host.WaitFor(() => cs.NV_Mode == 0 && cs.NV_SensorState == 0 && cs.NV_RecState == 0, "stowed, visible, not recording");

            int mark = host.Mark;
            host.Command("FLY_TO_POI", 14.5171, 46.0671, 70, zoom: 40);
            // A step zoom to 40 sends one 23 1 step and counts as done once two 23 0 0 commands
            // appear; the pattern does not match the 23 1 line.
            Host.WaitFor(() => Regex.Matches(host.Printed(mark), "DO_DIGICAM_CONTROL 23 0 0").Count == 2, "zoom step stopped");
            Assert.Contains("COMMAND DO_DIGICAM_CONTROL 23 1 0 0 0 0 0", host.Printed(mark));

            // OnClick is raised on the UI thread to flip zoom-by-field-of-view without a mouse;
            // the finally block raises it again to flip it back.
            host.Ui(() => Host.Raise(host.Control<CheckBox>("CHB_ZoomByFov"), "OnClick", EventArgs.Empty));
            try
            {
                mark = host.Mark;
                host.Command("FLY_TO_POI", 14.5171, 46.0671, 70, zoom: 50);
                // In that mode one parameter-4 command is sent and no step commands.
                Host.WaitFor(() => host.Printed(mark).Contains("COMMAND DO_DIGICAM_CONTROL 4 30.75 0 0 0 0 0"), "zoom by field of view");
                Assert.DoesNotContain("DO_DIGICAM_CONTROL 23", host.Printed(mark));
            }
            finally
            {
                host.Ui(() => Host.Raise(host.Control<CheckBox>("CHB_ZoomByFov"), "OnClick", EventArgs.Empty));
            }

            // seen counts the messages already shown, so MessagesSince looks only at newer ones.
            int seen = host.Messages.Length;
            mark = host.Mark;
            host.Command("FLY_TO_POI", 14.5171, 46.0671, 70, camera: "LOOK_TO_GROUND", snapshot: true);
            Host.WaitFor(() => host.MessagesSince(seen).Contains("CAM Snapshot"), "snapshot");
            // The client clears doSnapshot on the hub after taking the picture.
            Host.WaitFor(() => !(bool)host.Get(host.UavCommandId)["doSnapshot"]["value"], "snapshot reset on the hub");
            // The pause gives any repeated snapshot time to be printed before the test asserts
            // that exactly one was sent.
            Thread.Sleep(1000);
            Assert.Single(Regex.Matches(host.Printed(mark), "DO_DIGICAM_CONTROL 1 0 0 0 0 0 0").Cast<Match>());
            host.Command("FLY_TO_POI", 14.5171, 46.0671, 70);
        }

        [Fact]
        public void HubMessagesRaiseOnlyNewCommandsForThisDroneAndRepeatStowAndLookToGround()
        {
            host.StartClient();
            host.Command("FLY_TO_POI", 14.5181, 46.0681, 70);
            List<string> raised = new List<string>();
            // A second client, apart from the one StartClient runs, lets the test see which hub
            // messages are raised as events.
            InspireHubWssClient client = new InspireHubWssClient();
            ManualResetEventSlim opened = new ManualResetEventSlim();
            client.OnOpen += (s, e) => opened.Set();
            client.OnMessage += (s, e) =>
            {
                // Events arrive off the test thread, so the list is locked on both sides; commands
                // come as WsCommand, camera commands as WsCameraCommand.
                lock (raised)
                    raised.Add((e.Command as WsCommand)?.commandName ?? ((WsCameraCommand)e.Command).cameraCommandName);
            };
            // every message then outgrows the client's receive buffer and arrives in parts
            host.Patch(host.UavCommandId, new { note = new { type = "Text", value = new string('x', 5000) } });
            client.OpenConnection(InspireHubConfig.GetWebSocketUri());
            Assert.True(opened.Wait(15000), "not opened");
            Thread.Sleep(500); // the first state poll

            // Same values as the command written before connecting, so it is not new.
            host.Command("FLY_TO_POI", 14.5181, 46.0681, 70);
            host.Command("RETURN_ACC", 14.5182, 46.0682, 0);
            // An id with another suffix is a different drone's entity and must not be raised.
            host.Command("FLY_TO_POI", 14.5183, 46.0683, 70, id: "urn:ngsi-ld:UAVCommand:" + Host.UavId + "7");
            // The STOW camera command is sent twice, and both are expected to be raised.
            host.Command("RETURN_ACC", 14.5182, 46.0682, 0, camera: "STOW");
            host.Command("RETURN_ACC", 14.5182, 46.0682, 0, camera: "STOW");
            host.Command("FLY_TO_POI", 14.5184, 46.0684, 70);
            // Four entries end the wait; the expected order shows the last FLY_TO_POI raising its
            // command and then a NONE camera command, while the repeated FLY_TO_POI, the other
            // drone's command and the RETURN_ACC command names raise nothing.
            Host.WaitFor(() => { lock (raised) return raised.Count == 4; }, "raised commands");
            client.CloseConnection();
            // The long note is cleared so later messages are back to normal size.
            host.Patch(host.UavCommandId, new { note = new { type = "Text", value = "" } });
            Assert.Equal(new[] { "STOW", "STOW", "FLY_TO_POI", "NONE" }, raised);
        }

        [Fact]
        public void AlarmStatusIsCurrentOnlyForTheLastAssignedMissionThatHasNotEnded()
        {
            string alarm = "urn:ngsi-ld:Alarm:status";
            // An empty lastAssignedMissionId gives (false, "").
            host.Patch(host.UavStatusId, new { lastAssignedMissionId = new { type = "Text", value = "" } });
            Assert.Equal(Tuple.Create(false, ""), InspireHubState.Instance.GetAlarmStatus());

            // With a validFrom and no validTo, the assigned alarm is current.
            host.Patch(host.UavStatusId, new { lastAssignedMissionId = new { type = "Text", value = alarm } });
            host.Patch(alarm, new { validFrom = new { type = "DateTime", value = "2026-12-10T10:00:00Z" } });
            Assert.Equal(Tuple.Create(true, alarm), InspireHubState.Instance.GetAlarmStatus());

            // A validTo earlier than validFrom does not end the alarm.
            host.Patch(alarm, new { validTo = new { type = "DateTime", value = "2026-12-10T09:00:00Z" } });
            Assert.Equal(Tuple.Create(true, alarm), InspireHubState.Instance.GetAlarmStatus());

            // A validTo after validFrom does, and the alarm id is still returned alongside false.
            host.Patch(alarm, new { validTo = new { type = "DateTime", value = "2026-12-10T11:00:00Z" } });
            Assert.Equal(Tuple.Create(false, alarm), InspireHubState.Instance.GetAlarmStatus());
        }
    }
}
