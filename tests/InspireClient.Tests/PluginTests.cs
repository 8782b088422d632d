/*
 * Runs xUnit tests against the Inspire plugin docked inside a running ground-station host. Each
 * test reads, clicks and fires events on the dock's controls through the shared Host fixture. Most
 * control access goes through host.Ui, which runs the delegate on the UI thread and returns its
 * result. The host, its settings file and the map are shared by every test, so tests that change
 * planner limits or corridors restore or clear them afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using gdGCS;
using gdGCS.Forms.Dialogs;
using GMap.NET;
using GMap.NET.WindowsForms;
using InspireClientPlugin.Corridors;
using InspireClientPlugin.InspireAPI.Config;
using Utilities;
using Xunit;

namespace InspireClient.Tests
{
    /// <summary>
    /// Every test class in the "Host" collection receives the same Host instance, and xUnit does
    /// not run tests of one collection in parallel, so the UI state stays consistent between steps.
    /// </summary>
    [Collection("Host")]
    public class PluginTests
    {
        private readonly Host host;

        public PluginTests(Host host)
        {
            this.host = host;
        }

        /// <summary>
        /// Reads an instance field of the dock, public or not, by reflection; it reaches members
        /// such as the status-bar label that host.Control does not return; a wrong name makes
        /// GetField yield null and the call fails.
        /// </summary>
        private T Field<T>(string name)
        {
            return (T)host.Dock.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(host.Dock);
        }

        [Fact]
        public void HostListsThePluginUnderItsMenuPathAndDocksItOnTheRight()
        {
            Assert.Equal("Inspire Client", host.Ui(() => host.MenuItem("View", "Inspire Client").Text));
            Assert.Equal(DockStyle.Right, host.Ui(() => host.Dock.Dock));
            Assert.True(host.Ui(() => host.Dock.Visible));
            // SerializationKey is read without host.Ui, unlike the control properties above.
            Assert.Equal("InspirePlugin", host.Dock.SerializationKey);
        }

        [Fact]
        public void SettingsAreReadWhenTheDockIsMadeAndWrittenWhenTheHostCloses()
        {
            Assert.Equal("Test UAV", host.Ui(() => host.Control<Label>("LBL_UavName").Text));
            Assert.Equal("ws://127.0.0.1:" + host.Port + "/ws", InspireHubConfig.GetWebSocketUri());

            // The current maximum is kept so that memory and file can both be put back after 95
            // has been checked.
            double max = InspireHubConfig.PlannerMaxAGL;
            InspireHubConfig.PlannerMaxAGL = 95;
            // The handler cancels the close, so the settings are still written but the view stays
            // open for later tests; it is added after any existing FormClosing handlers, so those
            // run first.
            FormClosingEventHandler keepOpen = (s, e) => e.Cancel = true;
            host.Ui(() =>
            {
                host.View.FormClosing += keepOpen;
                host.View.Close();
                host.View.FormClosing -= keepOpen;
            });
            // The in-memory value is restored here while the file still holds 95; loading the
            // default file below must therefore bring 95 back, which proves the value came from
            // disk.
            InspireHubConfig.PlannerMaxAGL = max;

            string saved = File.ReadAllText(Path.Combine(Host.GcsDirectory, "inspireConfig.xml"));
            Assert.Contains("<InspirePlannerMaxAGL>95</InspirePlannerMaxAGL>", saved);
            Assert.Contains("<UAV_ID>" + Host.UavId + "</UAV_ID>", saved);
            Assert.True(InspireHubConfig.LoadFromFile(""));
            Assert.Equal(95, InspireHubConfig.PlannerMaxAGL);
            // Restoring and saving again leaves the default settings file as it was before this
            // test.
            InspireHubConfig.PlannerMaxAGL = max;
            Assert.True(InspireHubConfig.SaveToFile(""));
        }

        [Fact]
        public void SettingsFileThatIsMissingEmptyOrBrokenIsNotRead()
        {
            // An empty file and a truncated XML element give two different parse failures,
            // alongside the missing file below; LoadFromFile must return false for all three.
            File.WriteAllText(Path.Combine(Host.GcsDirectory, "empty.xml"), "");
            File.WriteAllText(Path.Combine(Host.GcsDirectory, "broken.xml"), "<InspireClientConfig><UAV_NAME>x</UAV");

            Assert.False(InspireHubConfig.LoadFromFile("missing.xml"));
            Assert.False(InspireHubConfig.LoadFromFile("empty.xml"));
            Assert.False(InspireHubConfig.LoadFromFile("broken.xml"));
        }

        [Fact]
        public void StartButtonTogglesTheClientAndItsCheckBoxes()
        {
            host.StartClient();
            Assert.Equal("Stop client", host.Ui(() => host.Control<Button>("BTN_StartInspireClient").Text));
            Assert.Equal("Active", host.Ui(() => Field<ToolStripStatusLabel>("LBL_StatusText").Text));
            Assert.True(host.Ui(() => host.Control<CheckBox>("CHB_AutoConfirm").Enabled && host.Control<CheckBox>("CHB_ZoomByFov").Enabled));

            // While auto-confirm is on, manual replanning is disabled; turning it off enables the
            // button again.
            host.AutoConfirm(true);
            Assert.False(host.Ui(() => host.Control<Button>("BTN_ReplanMission").Enabled));
            host.AutoConfirm(false);
            Assert.True(host.Ui(() => host.Control<Button>("BTN_ReplanMission").Enabled));

            // A second click on the same button stops the client; the assertions wait for the
            // close message, because shutdown finishes asynchronously.
            host.Click("BTN_StartInspireClient");
            Host.WaitFor(() => host.Messages.StartsWith("Inspire connection closed."), "connection closed");
            Assert.Equal("Start client", host.Ui(() => host.Control<Button>("BTN_StartInspireClient").Text));
            Assert.Equal("Inactive", host.Ui(() => Field<ToolStripStatusLabel>("LBL_StatusText").Text));
            Assert.False(host.Ui(() => host.Control<CheckBox>("CHB_AutoConfirm").Enabled || host.Control<CheckBox>("CHB_ZoomByFov").Enabled));
            System.Threading.Thread.Sleep(1200); // the worker ends at its next round
        }

        [Fact]
        public void SetHomeTakesTheClickedMapPointIntoLabelsMarkerAndSettings()
        {
            GMapControl map = MainView._dockMap.MainMap;
            // The expected coordinate is computed with the map's own projection before the click,
            // so the test does not depend on the current zoom or position.
            PointLatLng expected = host.Ui(() => map.FromLocalToLatLng(100, 80));

            host.Click("BTN_SetHome");
            Assert.Equal(Cursors.Cross, host.Ui(() => map.Cursor));
            // Passes the map's protected OnMouseDown handler by name to deliver a left click at
            // the same pixel (100, 80).
            host.Ui(() => Host.Raise(map, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, 80, 0)));

            Assert.NotEqual(Cursors.Cross, host.Ui(() => map.Cursor));
            // Labels show four decimals, e.g. a latitude of 46.0571234 displays as "46.0571",
            // while the settings store the value as a float.
            Assert.Equal(expected.Lat.ToString("0.0000"), host.Ui(() => host.Control<Label>("LBL_HomeLat").Text));
            Assert.Equal(expected.Lng.ToString("0.0000"), host.Ui(() => host.Control<Label>("LBL_HomeLon").Text));
            Assert.Equal((float)expected.Lat, InspireHubConfig.InspireHomeLatitude);
            Assert.Equal((float)expected.Lng, InspireHubConfig.InspireHomeLongitude);
            Assert.Contains("H", host.Markers);
        }

        /// <summary>
        /// PerformClick opens a modal dialog and does not return until it closes, so it is posted
        /// with BeginInvoke; a synchronous host.Ui call would block until the dialog closed, and
        /// the steps that fill in and confirm it could not run. done is set only after the dialog
        /// is dismissed.
        /// </summary>
        private void EnterAltitude(string button, string value)
        {
            System.Threading.ManualResetEventSlim done = new System.Threading.ManualResetEventSlim();
            host.View.BeginInvoke(new Action(() =>
            {
                host.Control<Button>(button).PerformClick();
                done.Set();
            }));
            // Polls until a visible ValueInputDialog exists, then types the value into its single
            // TextBox and presses Confirm.
            Host.WaitFor(() => host.Ui(() => Application.OpenForms.OfType<ValueInputDialog>().Any(d => d.Visible)), "altitude dialog");
            host.Ui(() =>
            {
                ValueInputDialog dialog = Application.OpenForms.OfType<ValueInputDialog>().Single(d => d.Visible);
                dialog.Controls.OfType<TextBox>().Single().Text = value;
                dialog.Controls.OfType<Button>().Single(b => b.Text == "Confirm").PerformClick();
            });
            Assert.True(done.Wait(15000), "dialog not closed");
        }

        [Fact]
        public void AltitudeDialogsSetThePlannerLimitsAndRefuseBadValues()
        {
            double min = InspireHubConfig.PlannerMinAGL, max = InspireHubConfig.PlannerMaxAGL;
            try
            {
                // Accepted values appear in the labels with one decimal, so 42 becomes "42.0".
                EnterAltitude("BTN_SetPPMinAlt", "42");
                EnterAltitude("BTN_SetPPMaxAlt", "120");
                Assert.Equal("42.0", host.Ui(() => host.Control<Label>("LBL_PPMinAlt").Text));
                Assert.Equal("120.0", host.Ui(() => host.Control<Label>("LBL_PPMaxAlt").Text));
                Assert.Equal(42, InspireHubConfig.PlannerMinAGL);
                Assert.Equal(120, InspireHubConfig.PlannerMaxAGL);

                // Neither the non-numeric "abc" nor "5" may replace the stored minimum, so the
                // label still reads "42.0" afterwards.
                EnterAltitude("BTN_SetPPMinAlt", "abc");
                EnterAltitude("BTN_SetPPMinAlt", "5");
                Assert.Equal("42.0", host.Ui(() => host.Control<Label>("LBL_PPMinAlt").Text));
                Assert.Equal(42, InspireHubConfig.PlannerMinAGL);
            }
            finally
            {
                // The limits are shared settings, so they are restored even if an assertion fails.
                InspireHubConfig.PlannerMinAGL = min;
                InspireHubConfig.PlannerMaxAGL = max;
            }
        }

        /// <summary>
        /// Shared with other test classes; the menu is a non-public field, and the item is matched
        /// by the end of its text because the entry may carry more than the file name. Single fails
        /// if no item, or more than one, matches.
        /// </summary>
        internal static void ChooseCorridor(Host host, string name)
        {
            host.Click("BTN_Corridor");
            ContextMenuStrip menu = (ContextMenuStrip)host.Dock.GetType().GetField("CorridorMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Dock);
            host.Ui(() =>
            {
                ToolStripItem item = menu.Items.Cast<ToolStripItem>().Single(i => i.Text.EndsWith(name));
                Host.Raise(menu, "OnItemClicked", new ToolStripItemClickedEventArgs(item));
                menu.Close();
            });
        }

        [Fact]
        public void CorridorMenuListsCorridorFilesAndDrawsTheChosenOne()
        {
            // Builds two corridors, id 0 in red and id 1 in lime, with two points each, and saves
            // them so the menu can list the file.
            PathPlannerCorridor made = new PathPlannerCorridor();
            made.PushCorridorPointById(0, new PointLatLngAlt(46.057, 14.506, 60) { color = Color.Red });
            made.PushCorridorPointById(0, new PointLatLngAlt(46.058, 14.507, 60) { color = Color.Red });
            made.PushCorridorPointById(1, new PointLatLngAlt(46.059, 14.508, 60) { color = Color.Lime });
            made.PushCorridorPointById(1, new PointLatLngAlt(46.060, 14.509, 60) { color = Color.Lime });
            Assert.True(made.SaveCorridorsToFile(Path.Combine(Host.GcsDirectory, "drawn.corridor")));

            GMapOverlay overlay = host.Dock.corridorOverlay;
            ChooseCorridor(host, "drawn.corridor");
            // Routes are expected in corridor-id order, each keeping its own color.
            Assert.Equal(new[] { Color.Red.ToArgb(), Color.Lime.ToArgb() }, host.Ui(() => overlay.Routes.Select(r => r.Stroke.Color.ToArgb()).ToArray()));
            Assert.Equal(2, host.Ui(() => overlay.Routes[1].Points.Count));
            Assert.Contains(overlay, host.Ui(() => MainView._dockMap.GDMap.MapControl.Overlays.ToArray()));

            // The "[None]" entry clears every route but leaves the overlay object in place.
            ChooseCorridor(host, "[None]");
            Assert.Empty(host.Ui(() => overlay.Routes.ToArray()));
        }

        [Fact]
        public void CorridorFileThatIsBrokenIsNotLoadedAndIndexesOutOfRangeThrow()
        {
            File.WriteAllText(Path.Combine(Host.GcsDirectory, "broken.corridor"), "{ not json");
            PathPlannerCorridor corridor = new PathPlannerCorridor();
            // Pushing to id 3 still yields a single corridor, so index 0 is valid while 1 and -1
            // are out of range.
            corridor.PushCorridorPointById(3, new PointLatLngAlt(46, 14, 50));

            // The failed load must leave the corridor already held in memory unchanged.
            Assert.False(corridor.LoadCorridorsFromFile(Path.Combine(Host.GcsDirectory, "broken.corridor")));
            Assert.Equal(1, corridor.CorridorsCount);
            Assert.Throws<IndexOutOfRangeException>(() => corridor.GetCorridorPath(1));
            Assert.Throws<IndexOutOfRangeException>(() => corridor.GetCorridorColor(-1));
        }

        [Fact]
        public void ArmingLocksHomeAndCorridorAndLeavingLoiterDropsTheCommandMarker()
        {
            host.StartClient();
            host.Vehicle(true, armed: true);
            // While the vehicle is armed, neither home nor corridor can be changed; disarming
            // enables both again.
            Assert.False(host.Ui(() => host.Control<Button>("BTN_SetHome").Enabled || host.Control<Button>("BTN_Corridor").Enabled));
            host.Vehicle(true, armed: false);
            Assert.True(host.Ui(() => host.Control<Button>("BTN_SetHome").Enabled && host.Control<Button>("BTN_Corridor").Enabled));

            // The command places an "L" marker; switching the vehicle mode to GUIDED must remove
            // it.
            host.Command("FLY_TO_POI", 14.5101, 46.0601, 70);
            Host.WaitFor(() => host.Markers.Contains("L"), "L marker");
            host.Vehicle(true, mode: "GUIDED");
            Assert.DoesNotContain("L", host.Markers);
        }

        [Fact]
        public void MarkersAreDrawnOnTheMap()
        {
            GMapControl map = MainView._dockMap.MainMap;
            // Relies on the "H" home marker already being present in the shared host.
            PointLatLng home = new PointLatLng(InspireHubConfig.InspireHomeLatitude, InspireHubConfig.InspireHomeLongitude);
            Assert.Contains("H", host.Markers);
            Color[] pixels = host.Ui(() =>
            {
                Point at = map.FromLatLngToLocal(home);
                using (Bitmap bitmap = new Bitmap(map.Width, map.Height))
                {
                    map.DrawToBitmap(bitmap, new Rectangle(0, 0, map.Width, map.Height));
                    // Samples three pixels around the home point: 9 px to the left, and 20 px up
                    // and to each side; the colors expected below show that the marker is actually
                    // drawn, not only listed.
                    return new[] { bitmap.GetPixel(at.X - 9, at.Y), bitmap.GetPixel(at.X - 20, at.Y - 20), bitmap.GetPixel(at.X + 20, at.Y - 20) };
                }
            });
            Assert.Equal(Color.DarkBlue.ToArgb(), pixels[0].ToArgb());
            Assert.Equal(Color.Gray.ToArgb(), pixels[1].ToArgb());
            Assert.Equal(Color.Gray.ToArgb(), pixels[2].ToArgb());
        }
    }
}
