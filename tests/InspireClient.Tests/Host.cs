/*
 * Gives the xunit tests one running host and one hub, plus helpers to drive and read them. The
 * constructor wipes ~/gdGCS and starts the hub on a free loopback port. It then writes
 * inspireConfig.xml pointing at that port and sends Console output into a buffer. Last, it runs
 * MainView on its own STA thread, loads the plug-ins and clicks View > Inspire Client to dock the
 * plug-in's window. Tests reach that window only through Ui, which runs code on the UI thread, and
 * find its controls by name. They send REST calls to the hub with the bearer token and poll with
 * WaitFor. Dispose closes the window and kills the hub.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using gdGCS;
using InspireClientPlugin;
using InspireClientPlugin.MapItems;
using Newtonsoft.Json.Linq;
using Utilities;
using Xunit;

namespace InspireClient.Tests
{
    /// <summary>
    /// xunit builds a single Host for every test class in the "Host" collection and disposes it
    /// after the last of them, so those tests share the window, the hub, the vehicle state and the
    /// output buffer.
    /// </summary>
    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<Host>
    {
    }

    // The host stand-in as its Main makes it (plug-ins loaded from a folder, the menu item clicked),
    // on a UI thread of its own, beside a hub stand-in on a free port.
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// The hub gets this token on its command line and the config carries it, and Send puts it
        /// in the Authorization header, so all three match.
        /// </summary>
        public const string Token = "test-token";
        public const string UavId = "UAV7";
        public static readonly string GcsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "gdGCS");
        public static readonly PointLatLngAlt Start = new PointLatLngAlt(46.0569, 14.5058, 50);

        private readonly Process hub;
        private readonly StringBuilder output = new StringBuilder();

        public Host()
        {
            // Deleting the whole folder drops anything left by an earlier run; the next line
            // recreates it with its plugins subfolder, which WriteConfig needs to exist.
            if (Directory.Exists(GcsDirectory))
                Directory.Delete(GcsDirectory, true);
            Directory.CreateDirectory(Settings.GetUserPluginsDirectory());
            // The hub starts first because its port has to be written into the config before the
            // plug-in is created.
            hub = StartHub(out Port);
            WriteConfig(Port, Token);
            // Console.SetOut is process-wide, so whatever the stubs print with Console.WriteLine,
            // from either thread, ends up in output.
            Console.SetOut(TextWriter.Synchronized(new StringWriter(output)));

            // The constructor blocks until Shown fires, so the window's handle and message loop
            // exist before the first Invoke.
            ManualResetEventSlim shown = new ManualResetEventSlim();
            Thread ui = new Thread(() =>
            {
                View = new MainView(Start);
                // Plug-ins come from the test's own output folder rather than the user plugins
                // folder, so the built plug-in assembly next to the tests is picked up.
                View.LoadPlugins(AppDomain.CurrentDomain.BaseDirectory);
                View.Shown += (s, e) => shown.Set();
                Application.Run(View);
            });
            // WinForms needs an STA thread; making it a background thread keeps it from holding
            // the test process open.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(shown.Wait(30000), "host window not shown");
            // AddPlugin split the plug-in's MenuPath on '/', so its item sits under "View";
            // clicking it runs the plug-in and docks its window, which Single then requires to be
            // the only InspireClientDock.
            Ui(() => MenuItem("View", "Inspire Client").PerformClick());
            Dock = Ui(() => View.Controls.OfType<InspireClientDock>().Single());
        }

        public int Port;
        public MainView View { get; private set; }
        public InspireClientDock Dock { get; }

        /// <summary>
        /// Entity ids are built from UavId, e.g. "urn:ngsi-ld:UAVStatus:UAV7".
        /// </summary>
        public string UavStatusId
        {
            get { return "urn:ngsi-ld:UAVStatus:" + UavId; }
        }

        public string UavCommandId
        {
            get { return "urn:ngsi-ld:UAVCommand:" + UavId; }
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose a free port, which is read and released for the hub
        /// to take. The repository root is found by walking up to the folder that holds
        /// InspireClient.slnx. The build configuration is the name of the parent of the test's base
        /// directory.
        /// </summary>
        public static Process StartHub(out int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "InspireClient.slnx")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            string hubDll = Path.Combine(root, "stubs", "InspireHub", "bin", configuration, "net10.0", "InspireHub.dll");
            Process process = Process.Start(new ProcessStartInfo("dotnet", "\"" + hubDll + "\" --urls http://127.0.0.1:" + port + " --Token=" + Token)
            {
                UseShellExecute = false
            });
            // The loop tries a TCP connect up to 300 times, 100 ms apart (about 30 s), and returns
            // as soon as the hub accepts.
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return process;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("hub stand-in did not start");
        }

        public static void WriteConfig(int port, string token)
        {
            // Both the REST endpoint and the WebSocket URI point at the hub's port; the planner's
            // altitude limits are 40 and 90.
            File.WriteAllText(Path.Combine(GcsDirectory, "inspireConfig.xml"),
                "<InspireClientConfig><UAV_NAME>Test UAV</UAV_NAME><UAV_ID>" + UavId + "</UAV_ID>" +
                "<BASE_ENDPOINT>http://127.0.0.1:" + port + "</BASE_ENDPOINT><BEARER_TOKEN>" + token + "</BEARER_TOKEN>" +
                "<WSS_URI>ws://127.0.0.1:" + port + "/ws</WSS_URI><InspireHomeLatitude>46.0561</InspireHomeLatitude>" +
                "<InspireHomeLongitude>14.5049</InspireHomeLongitude><InspirePlannerMaxAGL>90</InspirePlannerMaxAGL>" +
                "<InspirePlannerMinAGL>40</InspirePlannerMinAGL></InspireClientConfig>");
        }

        /// <summary>
        /// Control.Invoke runs the delegate on the UI thread and blocks until it ends; an exception
        /// thrown there is rethrown here.
        /// </summary>
        public void Ui(Action action)
        {
            View.Invoke(action);
        }

        public T Ui<T>(Func<T> func)
        {
            return (T)View.Invoke(func);
        }

        /// <summary>
        /// This searches one menu level only; Single throws when the menu or the item is missing or
        /// appears twice.
        /// </summary>
        public ToolStripMenuItem MenuItem(string menu, string item)
        {
            ToolStripMenuItem parent = View.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == menu);
            return parent.DropDownItems.OfType<ToolStripMenuItem>().Single(m => m.Text == item);
        }

        /// <summary>
        /// The search is recursive over the dock's controls by Name; callers run it inside Ui, and
        /// Single demands exactly one match.
        /// </summary>
        public T Control<T>(string name) where T : Control
        {
            return (T)Dock.Controls.Find(name, true).Single();
        }

        public void Click(string name)
        {
            Ui(() => Control<Button>(name).PerformClick());
        }

        public string Messages
        {
            get { return Ui(() => Control<TextBox>("TB_Messages").Text); }
        }

        // the messages added since the box held that many characters (new ones come first)
        public string MessagesSince(int seen)
        {
            // New messages are put in front, so the new part is the prefix: if the box held 40
            // characters and now holds 55, this returns the first 15.
            string all = Messages;
            return all.Substring(0, all.Length - seen);
        }

        public string Tasks
        {
            // The label texts of every task panel in TaskTray are joined with '|', in control
            // order.
            get { return Ui(() => string.Join("|", Control<Panel>("TaskTray").Controls.Cast<Control>().SelectMany(t => t.Controls.OfType<Label>()).Select(l => l.Text))); }
        }

        public void ClickTask(string button)
        {
            // This assumes exactly one task is shown and clicks that task's button with the given
            // text.
            Ui(() => Control<Panel>("TaskTray").Controls.Cast<Control>().Single().Controls.OfType<Button>().Single(b => b.Text == button).PerformClick());
        }

        public string[] Markers
        {
            // Only GMapMarkerInspireInfo markers count; the result is their captions.
            get { return Ui(() => Dock.InspireOverlay.Markers.OfType<GMapMarkerInspireInfo>().Select(m => m.Caption).ToArray()); }
        }

        // what the host printed on standard output since the mark
        public int Mark
        {
            // This is the buffer length right now; passing it to Printed later gives only the text
            // written after it.
            get { lock (output) return output.Length; }
        }

        public string Printed(int mark)
        {
            lock (output)
                return output.ToString(mark, output.Length - mark);
        }

        public static void Raise(object target, string method, params object[] args)
        {
            // Reflection reaches protected handlers such as a CheckBox's OnClick; GetMethod gives
            // null when no such method exists, and the Invoke on it then throws.
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 15)
        {
            // The condition is polled every 50 ms, seconds * 20 times (300 for the default 15 s).
            // It is then checked once more, so a failure names what was awaited.
            for (int i = 0; i < seconds * 20 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition(), "timed out waiting for " + what);
        }

        public void StartClient()
        {
            // It clicks only while the button reads "Start client". Because newest messages come
            // first, the wait needs the text to have grown and to begin with the opening message.
            if (Ui(() => Control<Button>("BTN_StartInspireClient").Text) == "Start client")
            {
                int mark = Messages.Length;
                Click("BTN_StartInspireClient");
                WaitFor(() => Messages.Length > mark && Messages.StartsWith("Inspire connection opened."), "connection opened");
            }
        }

        public void Vehicle(bool connected, bool armed = false, string mode = "LOITER")
        {
            Ui(() =>
            {
                // Connection changes only when asked, because ConnectVehicle resets the vehicle to
                // the start position every time it runs.
                if (connected != View.IsConnected)
                {
                    if (connected)
                        View.ConnectVehicle();
                    else
                        View.DisconnectVehicle();
                }
                if (connected)
                {
                    if (armed != MainView.MavInterface.MAV.cs.IsVehicleArmed)
                        MainView.MavInterface.doARM(armed);
                    // The mode is set only when connected, because setFlightModeAndValidate throws
                    // when no vehicle is connected.
                    MainView.MavInterface.setFlightModeAndValidate(mode);
                }
            });
            if (!armed)
                Thread.Sleep(300); // disarming sends the camera marker to the hub: let it land before the next command
        }

        public void AutoConfirm(bool on)
        {
            Ui(() =>
            {
                // CheckBox has no PerformClick; calling OnClick toggles it and raises Click as a
                // mouse click would, and it only happens when the state differs.
                if (Control<CheckBox>("CHB_AutoConfirm").Checked != on)
                    Raise(Control<CheckBox>("CHB_AutoConfirm"), "OnClick", EventArgs.Empty);
            });
        }

        public JObject Get(string id)
        {
            return JObject.Parse(Send("GET", "/v2/entities/" + id, null));
        }

        public void Patch(string id, object attributes)
        {
            Send("PATCH", "/v2/entities/" + id + "/attrs", JObject.FromObject(attributes).ToString());
        }

        private string Send(string method, string path, string body)
        {
            // KeepAlive is off, so each request opens its own connection. GetResponse throws a
            // WebException on an error status, so a rejected call fails the test.
            HttpWebRequest request = WebRequest.CreateHttp("http://127.0.0.1:" + Port + path);
            request.Method = method;
            request.KeepAlive = false;
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + Token;
            if (body != null)
            {
                request.ContentType = "application/json";
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                    writer.Write(body);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        // what an operator sends to the drone: all four attributes of its UAVCommand entity
        public void Command(string name, double lng, double lat, double alt, string camera = "NONE", string imageMode = "VISIBLE",
            float zoom = 0, string recording = "OFF", bool snapshot = false, float[] cameraPosition = null, string id = null)
        {
            // Coordinates go in longitude, latitude, altitude order, as in a GeoJSON Point.
            // cameraPosition defaults to zeros, and id lets a test patch some other entity.
            Patch(id ?? UavCommandId, new
            {
                command = new { type = "StructuredValue", value = new { commandName = name, uavPosition = new { type = "Point", coordinates = new[] { lng, lat, alt } } } },
                cameraCommand = new
                {
                    type = "StructuredValue",
                    value = new { cameraCommandName = camera, cameraImageMode = imageMode, zoomLevel = zoom, cameraPosition = new { type = "Point", coordinates = cameraPosition ?? new float[] { 0, 0, 0 } } }
                },
                cameraRecording = new { type = "Text", value = recording },
                doSnapshot = new { type = "Boolean", value = snapshot }
            });
        }

        public void Dispose()
        {
            // Closing the view ends Application.Run, and its OnFormClosed runs each plug-in's
            // RunOnClose; the hub is killed after that.
            Ui(() => View.Close());
            hub.Kill();
        }
    }
}
