// Stand-in for the gdGCS ground control station's main window: a map, a "View" menu for the
// plug-ins it loads, a "Vehicle" menu standing in for a drone link, the mission upload controls,
// and the docking of a plug-in's tool window on the right.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DarkUI.Docking;
using GDPlugin;
using gdGCS.MissionStorage;
using GMap.NET;
using GMap.NET.WindowsForms;
using Utilities;

namespace gdGCS
{
    public static class Common
    {
        public static bool isNavigationCommand(Locationwp wp)
        {
            return wp.id < (ushort)MAVLink.MAV_CMD.LAST;
        }
    }

    public class GDMap
    {
        public GMapControl MapControl { get; } = new GMapControl { Dock = DockStyle.Fill };
    }

    public class DockMap
    {
        public GDMap GDMap { get; } = new GDMap();
        public GMapOverlay MissionOverlay { get; } = new GMapOverlay("mission");

        public GMapControl MainMap
        {
            get { return GDMap.MapControl; }
        }

        public void GoToLocationAction(PointLatLng location, bool askConfirmation, bool fromMenu, float altitude, float yaw)
        {
            MainView.MavInterface.doCommand(MAVLink.MAV_CMD.DO_REPOSITION, -1, 1, 0, yaw, (float)location.Lat, (float)location.Lng, altitude);
        }

        public void PointCameraAction(PointLatLngAlt target, bool fromMenu)
        {
            MainView.MavInterface.doCommand(MAVLink.MAV_CMD.DO_SET_ROI_LOCATION, 0, 0, 0, 0, (float)target.Lat, (float)target.Lng, (float)target.Alt);
        }
    }

    public class MainView : Form
    {
        private static MainView instance;

        public static DockMap _dockMap;
        public static MavLinkInterface MavInterface = new MavLinkInterface();
        public static Mission Mission = new Mission();

        public static event EventHandler Connected;
        public static event EventHandler Disconnected;

        private readonly PointLatLngAlt startPosition;
        private readonly List<IPlugin> plugins = new List<IPlugin>();
        private readonly MenuStrip menu = new MenuStrip();

        public Button BTN_Upload = new Button { Text = "Upload", AutoSize = true };
        public Label MissionWarning = new Label { Text = "Mission not uploaded", AutoSize = true, ForeColor = Color.Orange, Padding = new Padding(0, 6, 0, 0) };
        public ProgressBar MainProgressBar = new ProgressBar { Width = 150 };

        public MainView(PointLatLngAlt startPosition)
        {
            instance = this;
            this.startPosition = startPosition;
            _dockMap = new DockMap();
            _dockMap.MainMap.Position = startPosition;
            _dockMap.MainMap.Overlays.Add(_dockMap.MissionOverlay);

            Text = "gdGCS";
            Size = new Size(1100, 700);

            ToolStripMenuItem vehicle = new ToolStripMenuItem("Vehicle");
            vehicle.DropDownItems.Add("Connect", null, (s, e) => ConnectVehicle());
            vehicle.DropDownItems.Add("Disconnect", null, (s, e) => DisconnectVehicle());
            vehicle.DropDownItems.Add("Arm", null, (s, e) => MavInterface.doARM(true));
            vehicle.DropDownItems.Add("Disarm", null, (s, e) => MavInterface.doARM(false));
            vehicle.DropDownItems.Add("LOITER", null, (s, e) => MavInterface.setFlightModeAndValidate("LOITER"));
            menu.Items.Add(new ToolStripMenuItem("View"));
            menu.Items.Add(vehicle);

            FlowLayoutPanel toolbar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            toolbar.Controls.AddRange(new Control[] { BTN_Upload, MissionWarning, MainProgressBar });
            BTN_Upload.Click += (s, e) => Mission.UploadWPS(MainProgressBar);
            MissionWarning.Click += (s, e) => Mission.UploadWPS(MainProgressBar);

            Controls.Add(_dockMap.MainMap);
            Controls.Add(toolbar);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        public static MainView GetInstance()
        {
            return instance;
        }

        public bool IsConnected { get; private set; }

        public void ConnectVehicle()
        {
            MavInterface.MAV.cs.VehicleLatitude = startPosition.Lat;
            MavInterface.MAV.cs.VehicleLongitude = startPosition.Lng;
            MavInterface.MAV.cs.VehicleAltitude = (float)startPosition.Alt;
            MavInterface.MAV.cs.VehicleHomeLatLon = startPosition;
            IsConnected = true;
            Console.WriteLine("CONNECTED");
            Connected?.Invoke(this, EventArgs.Empty);
        }

        public void DisconnectVehicle()
        {
            IsConnected = false;
            Console.WriteLine("DISCONNECTED");
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        // loads every IPlugin found in the assemblies of the folder
        public void LoadPlugins(string directory)
        {
            foreach (string file in Directory.GetFiles(directory, "*.dll"))
            {
                try
                {
                    foreach (Type type in Assembly.LoadFrom(file).GetTypes().Where(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract))
                        AddPlugin((IPlugin)Activator.CreateInstance(type));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Plug-in not loaded from " + file + ": " + ex.Message);
                }
            }
        }

        // starts the plug-in and lists it in the menu at its MenuPath; the menu item runs and docks it
        public void AddPlugin(IPlugin plugin)
        {
            plugins.Add(plugin);
            plugin.RunOnStart();
            ToolStripItemCollection items = menu.Items;
            string[] path = plugin.MenuPath.Split('/');
            for (int i = 0; i < path.Length - 1; i++)
            {
                ToolStripMenuItem parent = items.OfType<ToolStripMenuItem>().FirstOrDefault(m => m.Text == path[i]);
                if (parent == null)
                {
                    parent = new ToolStripMenuItem(path[i]);
                    items.Add(parent);
                }
                items = parent.DropDownItems;
            }
            items.Add(path[path.Length - 1], null, (s, e) =>
            {
                plugin.Run();
                if (plugin.pluginUI != null && !Controls.Contains(plugin.pluginUI))
                {
                    plugin.pluginUI.Dock = DockStyle.Right;
                    Controls.Add(plugin.pluginUI);
                    _dockMap.MainMap.BringToFront();
                }
            });
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            foreach (IPlugin plugin in plugins)
            {
                plugin.RunOnClose();
                plugin.pluginUI?.Close();
            }
            base.OnFormClosed(e);
        }
    }
}
