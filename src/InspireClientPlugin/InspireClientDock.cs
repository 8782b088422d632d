/*
 * Turns the Inspire hub into the source of commands for the connected vehicle and keeps the hub
 * informed of the vehicle's state. After Start client, a background worker posts position, speed,
 * mode and battery to the hub every second, and a WebSocket client delivers commands that
 * InspireHubWssClient_OnMessage sends on to UAV, camera, snapshot, record and zoom handlers. UAV
 * commands either queue a single Accept/Decline task in TaskTray or plan a new mission with
 * PathPlanner, hold the vehicle in LOITER and, with AutoConfirm on, upload it and switch to
 * MISSION. The camera, command, alarm and home points are kept in fields, and every change to them
 * redraws the Inspire map overlay through UpdateMapMarkers. Messages from any thread are prepended
 * to a shared StringBuilder and shown in TB_Messages on the UI thread.
 */
using DarkUI.Controls;
using DarkUI.Docking;
using gdGCS;
using gdGCS.CurrentState;
using GMap.NET;
using GMap.NET.WindowsForms;
using gdGCS.Forms.Dialogs;
using gdGCS.MissionStorage;
using InspireClientPlugin.Corridors;
using InspireClientPlugin.InspireAPI;
using InspireClientPlugin.InspireAPI.Config;
using InspireClientPlugin.MapItems;
using MAVLink;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using Utilities;

namespace InspireClientPlugin
{
    public partial class InspireClientDock : DarkToolWindow
    {
        /// <summary>
        /// Runs InspireClientWorkerDoWork while the client is active; whether it is running drives
        /// the Start/Stop button text, the checkbox enablement and TransmitMissionToHub.
        /// </summary>
        private InspireWorker inspireClientWorker;
        /// <summary>
        /// Carries hub notifications in through OnMessage; it is opened with the configured URI on
        /// Start client and closed on Stop.
        /// </summary>
        private InspireHubWssClient inspireHubWssClient;

        /// <summary>
        /// Mirrors CHB_AutoConfirm; when true, queued tasks are accepted at once and planned
        /// RETURN/ALARM missions are uploaded and started without a user step. It is read from
        /// background tasks as well as the UI thread.
        /// </summary>
        private bool doAutoConfirm = false;
        /// <summary>
        /// Mirrors CHB_ZoomByFov and picks which zoom path runs: ChangeCameraZoom acts only when it
        /// is true, DoCameraZoom only when it is false.
        /// </summary>
        private bool zoomByFov = false;

        /// <summary>
        /// Corridor set loaded from a .corridor file; it is drawn by UpdateCorridor and passed to
        /// every PathPlanner.PlanMission call, so clearing it changes later plans.
        /// </summary>
        private PathPlannerCorridor corridor = new PathPlannerCorridor();
        public GMapOverlay corridorOverlay = new GMapOverlay("corridorOverlay");

        /// <summary>
        /// PointLatLng.Empty in the three marker fields and in homePosition means "not set", and
        /// UpdateMapMarkers skips drawing any of them that holds it.
        /// </summary>
        private PointLatLng cameraMarker = PointLatLng.Empty;
        private PointLatLng commandMarker = PointLatLng.Empty;
        private PointLatLng alarmMarker = PointLatLng.Empty;

        /// <summary>
        /// Tooltips are set to the command name just before the matching marker property is
        /// assigned, so the redraw picks up the new text.
        /// </summary>
        private string commandMarkerTooltip = string.Empty;
        private string alarmMarkerTooltip = string.Empty;

        private PointLatLng homePosition = PointLatLng.Empty;

        /// <summary>
        /// Cursor the map had when the dock was built; MainMap_MouseDown puts it back after the
        /// home point has been picked.
        /// </summary>
        private Cursor cursorState = gdGCS.MainView._dockMap.MainMap.Cursor;

        /// <summary>
        /// Message log with the newest line first; every access is under lock(sb) because writers
        /// include the status worker, thread-pool tasks and the UI thread.
        /// </summary>
        private StringBuilder sb = new StringBuilder();

        public GMapOverlay InspireOverlay = new GMapOverlay("Inspire");

        /// <summary>
        /// Yaw in radians for the next REPOSITION; it stays NaN until a FLY_TO_POI arrives while a
        /// camera marker is set, and is then passed on to GoToLocationAction.
        /// </summary>
        private float platformYaw = float.NaN;

        public InspireClientDock()
        {
            // Controls must exist before ReadConfiguration, because it writes the home and
            // altitude labels through the HomePosition setter and directly.
            InitializeComponent();
            ReadConfiguration();

            // The worker is created before HookEvents, which subscribes to its started and stopped
            // events.
            inspireClientWorker = new InspireWorker(InspireClientWorkerDoWork);
            this.CHB_AutoConfirm.Checked = doAutoConfirm;
            // Both checkboxes stay disabled until ToggleUI sees the worker running.
            CHB_AutoConfirm.Enabled = false;

            this.CHB_ZoomByFov.Checked = zoomByFov;
            CHB_ZoomByFov.Enabled = false;

            HookEvents();

            // The WebSocket client is set up last; none of the handlers above touch it until a
            // button is pressed.
            LBL_UavName.Text = InspireHubConfig.GetUavName();

            inspireHubWssClient = new InspireHubWssClient();
            inspireHubWssClient.OnMessage += InspireHubWssClient_OnMessage;
            inspireHubWssClient.OnAborted += InspireHubWssClient_OnWssReadFail;
            inspireHubWssClient.OnOpen += InspireHubWssClient_OnOpen;
            inspireHubWssClient.OnClose += InspireHubWssClient_OnClose;
        }

        /// <summary>
        /// Connection lifecycle events from the hub client only add a line to the message log.
        /// </summary>
        private void InspireHubWssClient_OnClose(object sender, EventArgs e)
        {
            UpdateMessageState("Inspire connection closed.");
        }

        private void InspireHubWssClient_OnOpen(object sender, EventArgs e)
        {
            UpdateMessageState("Inspire connection opened.");
        }

        private void InspireHubWssClient_OnWssReadFail(object sender, EventArgs e)
        {
            UpdateMessageState("Inspire connection aborted...");
        }

        /// <summary>
        /// Loads the hub configuration and applies the stored home point and planner altitude
        /// limits; at construction the map handle may not exist yet, and UpdateMapMarkers then
        /// returns without drawing.
        /// </summary>
        private void ReadConfiguration()
        {
            InspireHubConfig.LoadFromFile("");

            // Going through the property rather than the field also updates the latitude and
            // longitude labels and requests a marker redraw.
            HomePosition = new PointLatLng(
                InspireHubConfig.InspireHomeLatitude,
                InspireHubConfig.InspireHomeLongitude
            );

            LBL_PPMinAlt.Text = InspireHubConfig.PlannerMinAGL.ToString("0.0");
            LBL_PPMaxAlt.Text = InspireHubConfig.PlannerMaxAGL.ToString("0.0");
        }

        /// <summary>
        /// Wires the buttons, checkboxes, worker, vehicle connection, map and main-window events;
        /// it also creates the corridor overlay, so it must run after InitializeComponent and after
        /// the worker exists.
        /// </summary>
        private void HookEvents()
        {
            inspireClientWorker.WorkerStarted += InspireClientWorker_WorkerStarted;
            inspireClientWorker.WorkerStoped += InspireClientWorker_WorkerStoped;

            BTN_StartInspireClient.Click += BTN_StartInspireWorkers_Click;
            BTN_ReplanMission.Click += BTN_ReplanMission_Click;
            BTN_SetPPMinAlt.Click += BTN_SetPPMinAlt_Click;
            BTN_SetPPMaxAlt.Click += BTN_SetPPMaxAlt_Click;

            // Closing the dock stops the status worker; the WebSocket connection is not closed
            // here.
            WindowClosed += (object sender, EventArgs e) =>
            {
                inspireClientWorker.StopWorker();
            };

            // AutoConfirm and manual Replan exclude each other: with auto-confirm on, the Replan
            // button is disabled.
            CHB_AutoConfirm.CheckStateChanged += (object sender, EventArgs e) =>
            {
                this.doAutoConfirm = CHB_AutoConfirm.Checked;
                BTN_ReplanMission.Enabled = !doAutoConfirm;
            };

            CHB_ZoomByFov.CheckStateChanged += (object sender, EventArgs e) =>
            {
                this.zoomByFov = CHB_ZoomByFov.Checked;
            };

            BTN_SetHome.Click += BTN_SetHome_Click;

            MainView.Connected += MainView_Connected;
            MainView.Disconnected += MainView_Disconnected;
            // Connected may already have fired before this dock was built, so the handler is
            // called directly to attach the vehicle events, and the Set Home button reflects the
            // current arm state.
            if (MainView.GetInstance().IsConnected)
            {
                this.MainView_Connected(null, EventArgs.Empty);

                BTN_SetHome.Enabled = !MainView.MavInterface.MAV.cs.IsVehicleArmed;
            }

            // Markers set before the map control had a handle are dropped by UpdateMapMarkers, so
            // they are drawn again once the handle exists.
            gdGCS.MainView._dockMap.MainMap.HandleCreated += (object s, EventArgs e) =>
            {
                UpdateMapMarkers();
            };


            // Configuration, including the home point and planner limits changed in this dock, is
            // written when the main window closes.
            MainView.GetInstance().FormClosing += (object sender, FormClosingEventArgs e) =>
            {
                InspireHubConfig.SaveToFile("");
            };

            // A mission warning click or an upload in the main window also sends the current
            // mission to the hub, when the worker is running.
            MainView.GetInstance().MissionWarning.Click += (object s, EventArgs e) =>
            {
                TransmitMissionToHub();
            };

            MainView.GetInstance().BTN_Upload.Click += (object s, EventArgs e) =>
            {
                TransmitMissionToHub();
            };


            HookCorridorSelectMenu();
            CreateCorridorOverlay();
        }

        /// <summary>
        /// Asks for a new minimum planner altitude and stores it in the hub configuration, which
        /// later PlanMission calls read; the dialog gets the current value plus 10 and
        /// float.MaxValue.
        /// </summary>
        private void BTN_SetPPMinAlt_Click(object sender, EventArgs e)
        {
            ValueInputDialog dlg = new ValueInputDialog(
                "Enter minimal allowed PP altitude:",
                InspireHubConfig.PlannerMinAGL.ToString(),
                10f, float.MaxValue, true, false,
                "Confirm", "Cancel");

            if(dlg.Result == DialogResult.OK)
            {
                // float.Parse uses the current culture and throws on text it cannot parse.
                InspireHubConfig.PlannerMinAGL = float.Parse(dlg.Value);
                LBL_PPMinAlt.Text = InspireHubConfig.PlannerMinAGL.ToString("0.0");
            }
        }

        /// <summary>
        /// Same flow as BTN_SetPPMinAlt_Click, for the maximum planner altitude.
        /// </summary>
        private void BTN_SetPPMaxAlt_Click(object sender, EventArgs e)
        {
            ValueInputDialog dlg = new ValueInputDialog(
                "Enter maximal allowed PP altitude:",
                InspireHubConfig.PlannerMaxAGL.ToString(),
                10f, float.MaxValue, true, false,
                "Confirm", "Cancel");

            if (dlg.Result == DialogResult.OK)
            {
                InspireHubConfig.PlannerMaxAGL = float.Parse(dlg.Value);
                LBL_PPMaxAlt.Text = InspireHubConfig.PlannerMaxAGL.ToString("0.0");
            }
        }

        /// <summary>
        /// Detaches the vehicle handlers that MainView_Connected attached; a MavInterface that is
        /// null at that moment leaves them as they are.
        /// </summary>
        void MainView_Disconnected(object sender, EventArgs e)
        {
            if (MainView.MavInterface != null)
            {
                MainView.MavInterface.MAV.cs.OnArmingStateChanged -= Cs_OnArmingStateChanged;
                MainView.MavInterface.MAV.cs.OnFlightModeChanged -= Cs_OnFlightModeChanged;
            }

        }
        /// <summary>
        /// Attaches arm-state and flight-mode handlers for the current vehicle connection; it runs
        /// on every Connected event and once from HookEvents when the vehicle is already connected.
        /// </summary>
        void MainView_Connected(object sender, EventArgs e)
        {
            if (MainView.MavInterface != null)
            {
                MainView.MavInterface.MAV.cs.OnArmingStateChanged += Cs_OnArmingStateChanged;
                MainView.MavInterface.MAV.cs.OnFlightModeChanged += Cs_OnFlightModeChanged;
            }

        }

        /// <summary>
        /// Every flight mode other than LOITER clears the pending command marker, so the map stops
        /// showing a reposition target.
        /// </summary>
        private void Cs_OnFlightModeChanged(object sender, EventArgs e)
        {
            if (MainView.MavInterface.MAV.cs.VehicleFlightMode.Equals("LOITER") == false)
            {
                this.CommandMarker = PointLatLng.Empty;
            }
        }

        /// <summary>
        /// While armed, the home point and corridor cannot be changed; on disarm the camera point
        /// is posted to the hub as POI status. Nothing happens until the dock has a handle.
        /// </summary>
        private void Cs_OnArmingStateChanged(object sender, ArmingStateEventArgs e)
        {
            if (IsHandleCreated)
            {
                // The event can arrive off the UI thread, so the button changes are marshalled
                // with Invoke.
                BTN_SetHome.Invoke(new MethodInvoker(() =>
                {
                    BTN_SetHome.Enabled = !MainView.MavInterface.MAV.cs.IsVehicleArmed;
                    BTN_Corridor.Enabled = !MainView.MavInterface.MAV.cs.IsVehicleArmed;
                }));

                if (e.isArmed == false)
                {
                    // Posted on the thread pool so the hub call does not block the thread that
                    // raised the event.
                    Task.Run(() =>
                    {
                        InspireHubState.Instance.PostPOIStatus(
                            (float)cameraMarker.Lat,
                            (float)cameraMarker.Lng,
                            0f
                        );
                    });
                }
            }
        }

        #region Corridor handling

        /// <summary>
        /// Adds the corridor overlay to the map control only once, at index 0, ahead of any
        /// overlays already present.
        /// </summary>
        void CreateCorridorOverlay()
        {
            if (!gdGCS.MainView._dockMap.GDMap.MapControl.Overlays.Contains(corridorOverlay))
            {
                gdGCS.MainView._dockMap.GDMap.MapControl.Overlays.Insert(0, corridorOverlay);
            }
        }

        /// <summary>
        /// Rebuilds the corridor drawing from scratch: the overlay is emptied, then one 5-pixel
        /// route per corridor is added, named by its index and coloured by GetCorridorColor. With
        /// no corridors loaded the overlay stays empty.
        /// </summary>
        private void UpdateCorridor()
        {
            corridorOverlay.Markers.Clear();
            corridorOverlay.Polygons.Clear();
            corridorOverlay.Routes.Clear();

            for (int i = 0; i < corridor.CorridorsCount; i++)
            {
                GMapRoute route = new GMapRoute(
                    corridor.GetCorridorPath(i).ToPLL(),
                    string.Format("CorridorNr.{0}", i));

                Color color = corridor.GetCorridorColor(i);
                route.Stroke = new Pen(color, 5f);

                corridorOverlay.Routes.Add(route);
            }
        }

        private void HookCorridorSelectMenu()
        {
            CorridorMenu.ItemClicked += CorridorMenu_ItemClicked;
            BTN_Corridor.Click += BTN_Corridor_Click;
        }

        /// <summary>
        /// The menu is rebuilt on every click, so files added to the folder appear without a
        /// restart; it opens just below the button.
        /// </summary>
        private void BTN_Corridor_Click(object sender, EventArgs e)
        {
            InitCorridorMenu();
            DarkButton Button = (DarkButton)sender;
            Point Location = new Point(0, Button.Height);
            Location = Button.PointToScreen(Location);
            CorridorMenu.Show(Location);
        }

        /// <summary>
        /// "[None]" clears the corridor set; any other item is loaded from the gdGCS folder in the
        /// user's Personal folder. The corridor is redrawn in both cases, and also after a failed
        /// load.
        /// </summary>
        private void CorridorMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripItem item = e.ClickedItem;

            if (item.Text.Contains("[None]"))
            {
                corridor.Clear();
            } else
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                    System.IO.Path.DirectorySeparatorChar + "gdGCS" +
                    System.IO.Path.DirectorySeparatorChar;

                path = System.IO.Path.Combine(path, item.Text);

                if (!corridor.LoadCorridorsFromFile(path))
                    UpdateMessageState("Corridor file could not be loaded");
            }

            UpdateCorridor();
        }

        /// <summary>
        /// Lists "[None]" first, then each *.corridor file in the gdGCS folder under Personal.
        /// Directory.GetFiles throws if that folder does not exist.
        /// </summary>
        private void InitCorridorMenu()
        {
            CorridorMenu.Items.Clear();
            CorridorMenu.Items.Add("[None]");

            string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                    System.IO.Path.DirectorySeparatorChar + "gdGCS" +
                    System.IO.Path.DirectorySeparatorChar;

            string[] files = System.IO.Directory.GetFiles(path, "*.corridor");
            foreach (string file in files)
            {
                // Only the part after the last backslash is shown, and CorridorMenu_ItemClicked
                // joins that name to the same folder again.
                string _file = file.Split('\\').Last();
                CorridorMenu.Items.Add(_file);
            }
        }

        #endregion

        /// <summary>
        /// Home point used for RETURN planning, for the second half of ALARM plans and for the
        /// status the worker sends. The setter writes label text, so it has to run on the UI
        /// thread.
        /// </summary>
        private PointLatLng HomePosition
        {
            get { return homePosition; }
            set
            {
                homePosition = value;
                LBL_HomeLat.Text = homePosition.Lat.ToString("0.0000");
                LBL_HomeLon.Text = homePosition.Lng.ToString("0.0000");
                UpdateMapMarkers();
            }
        }

        /// <summary>
        /// Arms a one-shot pick: the cursor becomes a cross and the next mouse-down on the map sets
        /// the home point.
        /// </summary>
        private void BTN_SetHome_Click(object sender, EventArgs e)
        {
            gdGCS.MainView._dockMap.MainMap.Cursor = Cursors.Cross;
            gdGCS.MainView._dockMap.MainMap.MouseDown += MainMap_MouseDown;
        }

        /// <summary>
        /// Unsubscribes first so only this click is used, then restores the cursor, converts the
        /// click's pixel position to latitude and longitude and stores it in the configuration as
        /// floats.
        /// </summary>
        private void MainMap_MouseDown(object sender, MouseEventArgs e)
        {
            gdGCS.MainView._dockMap.MainMap.MouseDown -= MainMap_MouseDown;
            gdGCS.MainView._dockMap.MainMap.Cursor = cursorState;

            HomePosition = gdGCS.MainView._dockMap.GDMap.MapControl.FromLocalToLatLng(e.X, e.Y);

            InspireHubConfig.InspireHomeLatitude = (float)HomePosition.Lat;
            InspireHubConfig.InspireHomeLongitude = (float)HomePosition.Lng;
        }

        /// <summary>
        /// Toggles the client. Start opens the WebSocket before starting the worker; Stop stops the
        /// worker and closes the socket. ToggleUI updates the UI afterwards through the worker
        /// events.
        /// </summary>
        private void BTN_StartInspireWorkers_Click(object sender, EventArgs e)
        {
            if (inspireClientWorker.WorkerRunning)
            {
                inspireClientWorker.StopWorker();
                inspireHubWssClient.CloseConnection();
            }
            else
            {
                inspireHubWssClient.OpenConnection(InspireHubConfig.GetWebSocketUri());
                inspireClientWorker.StartWorker();

                // Media and snapshot status are posted on start only when the SESSION_NAME app
                // setting exists; each post runs on its own BackgroundWorker so the click handler
                // returns at once.
                if (System.Configuration.ConfigurationManager.AppSettings.AllKeys.Contains("SESSION_NAME"))
                {
                    string videoSessionName = System.Configuration.ConfigurationManager.AppSettings["SESSION_NAME"];

                    BackgroundWorker mediaStatusWorker = new BackgroundWorker();
                    mediaStatusWorker.DoWork += (object bwSender, DoWorkEventArgs bwEventArgs) =>
                    {
                        InspireHubState.Instance.PostMediaStatusVideo(videoSessionName);
                    };
                    mediaStatusWorker.RunWorkerAsync();

                    BackgroundWorker snapshotStatusWorker = new BackgroundWorker();
                    snapshotStatusWorker.DoWork += (object bwSender, DoWorkEventArgs bwEventArgs) =>
                    {
                        InspireHubState.Instance.PostSnapshotStatus();
                    };
                    snapshotStatusWorker.RunWorkerAsync();
                }
            }
        }

        private void InspireClientWorker_WorkerStarted(object sender, EventArgs e)
        {
            ToggleUI();
        }

        private void InspireClientWorker_WorkerStoped(object sender, EventArgs e)
        {
            ToggleUI();
        }

        /// <summary>
        /// Sets the button text, status label and checkbox enablement from WorkerRunning; Invoke
        /// makes it work whichever thread raises the worker events.
        /// </summary>
        private void ToggleUI()
        {
            this.Invoke(new MethodInvoker(() =>
            {
                if (inspireClientWorker.WorkerRunning)
                {
                    BTN_StartInspireClient.Text = "Stop client";
                    LBL_StatusText.Text = "Active";
                }
                else
                {
                    BTN_StartInspireClient.Text = "Start client";
                    LBL_StatusText.Text = "Inactive";
                }

                CHB_AutoConfirm.Enabled = inspireClientWorker.WorkerRunning;
                CHB_ZoomByFov.Enabled = inspireClientWorker.WorkerRunning;
            }));
        }

        /// <summary>
        /// Status loop of the worker: about once a second, while the vehicle is connected, copies
        /// its telemetry into the shared hub state and posts it. The loop ends only when
        /// cancellation is requested.
        /// </summary>
        private void InspireClientWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker _sender = sender as BackgroundWorker;
            while (!_sender.CancellationPending)
            {
                if (MainView.GetInstance().IsConnected)
                {
                    PointLatLngAlt UAVPosition = new PointLatLngAlt(MainView.MavInterface.MAV.cs.VehicleLatitude,
                                                                MainView.MavInterface.MAV.cs.VehicleLongitude,
                                                                MainView.MavInterface.MAV.cs.VehicleAltitude);

                    InspireHubState.Instance.Location = UAVPosition;
                    // HomePosition is read from the worker thread here.
                    InspireHubState.Instance.HomePosition = (PointLatLngAlt)HomePosition;
                    InspireHubState.Instance.Heading = (float)Math.Round(MainView.MavInterface.MAV.cs.VehicleYaw, 0);
                    InspireHubState.Instance.GroundSpeed = (float)Math.Round(MainView.MavInterface.MAV.cs.VehicleGroundSpeed, 2);
                    InspireHubState.Instance.VerticalSpeed = (float)Math.Round(MainView.MavInterface.MAV.cs.VerticalSpeed, 2);
                    // The hub gets the vehicle's NextWaypoint minus one; for example 3 is sent as
                    // 2.
                    InspireHubState.Instance.NextWaypoint = MainView.MavInterface.MAV.cs.NextWaypoint - 1;
                    InspireHubState.Instance.FlightStatus = MainView.MavInterface.MAV.cs.VehicleFlightMode;
                    // Recording is reported as true only when NV_RecState equals 1.
                    InspireHubState.Instance.IsRecording = MainView.MavInterface.MAV.cs.NV_RecState == 1;
                    InspireHubState.Instance.IsArmed = MainView.MavInterface.MAV.cs.IsVehicleArmed;
                    InspireHubState.Instance.Fuel = MainView.MavInterface.MAV.cs.VehicleBatteryRemaining;

                    InspireHubState.Instance.PostUavStatus();
                }

                // The one-second sleep sets the post rate, and cancellation is noticed only once
                // per pass.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Prepends the line so the newest message is on top, then copies the whole log into the
        /// text box on the UI thread. Invoke blocks the calling thread until the UI thread has run
        /// the update.
        /// </summary>
        void UpdateMessageState(string message)
        {
            lock (sb)
                sb.Insert(0, message + "\r\n");
            this.Invoke(new MethodInvoker(() =>
            {
                lock (sb)
                    TB_Messages.Text = sb.ToString();
            }));
        }

        /// <summary>
        /// Builds one task row: a label with the text and Accept and Decline buttons that call the
        /// given actions. The caller decides what each action does and whether the row is removed.
        /// </summary>
        private Control CreateTask(string taskText, Action accept, Action decline)
        {
            Panel singleTask = new Panel()
            {
                Dock = DockStyle.Top,
                Height = 30,
                Margin = new Padding(0, 3, 0, 3),

                BorderStyle = BorderStyle.FixedSingle
            };

            Label label = new Label() {
                Dock = DockStyle.Fill,
                Text = taskText,
                TextAlign = ContentAlignment.MiddleLeft
            };

            DarkButton accept_button = new DarkButton() {
                Text = "Accept",
                Dock = DockStyle.Right,
                Width  = 70,
                BackColor = Color.Green
            };

            DarkButton decline_button = new DarkButton() {
                Text = "Decline",
                Dock = DockStyle.Right,
                Width = 70,
                BackColor = Color.Red
            };

            accept_button.Click += (s,e) =>
            {
                accept();
            };

            decline_button.Click += (s, e) =>
            {
                decline();
            };

            singleTask.Controls.AddRange(new Control[] {  decline_button, accept_button, label });

            return singleTask;
        }

        /// <summary>
        /// Kinds of queued task; InsertTask's accept action has cases only for REPOSITION and LAND,
        /// so for RETURN accepting just removes the row.
        /// </summary>
        enum TASK_TYPE
        {
            REPOSITION,
            RETURN,
            LAND
        }

        /// <summary>
        /// Shows a single pending task in TaskTray, replacing any earlier one, and runs accept at
        /// once when AutoConfirm is on. The work is marshalled to the UI thread because hub
        /// commands arrive on other threads.
        /// </summary>
        void InsertTask(string taskText, TASK_TYPE type, PointLatLngAlt coordinate)
        {
            this.Invoke(new MethodInvoker(delegate () {

                if (TaskTray.Controls.Count > 0)
                    TaskTray.Controls.Clear();

                // Declared before the actions so that both lambdas capture the variable; it is
                // assigned by CreateTask below, before either action can run.
                Control singleTask = null;

                Action acc = new Action(delegate ()
                {
                    switch (type)
                    {
                        case TASK_TYPE.REPOSITION:
                            // A zero coordinate or a disarmed vehicle turns REPOSITION into a
                            // no-op, apart from removing the row.
                            if (coordinate != PointLatLngAlt.Zero)
                            {
                                if (MainView.MavInterface.MAV.cs.IsVehicleArmed)
                                {
                                    // In LOITER the target altitude is passed on; in any other
                                    // mode NaN is passed in its place. platformYaw goes with the
                                    // move in both cases.
                                    if (MainView.MavInterface.MAV.cs.VehicleFlightMode.Equals("LOITER"))
                                    {
                                        gdGCS.MainView._dockMap.GoToLocationAction((PointLatLng)coordinate, false, false, (float)coordinate.Alt, platformYaw);
                                    }
                                    else
                                    {
                                        gdGCS.MainView._dockMap.GoToLocationAction((PointLatLng)coordinate, false, false, float.NaN, platformYaw);
                                    }

                                    // The hub acknowledgement carries longitude, latitude and
                                    // altitude, in that order, and is sent only after the move was
                                    // issued.
                                    Task.Run(() =>
                                    {
                                        InspireHubState.Instance.SendCommandAccepted("FLY_TO_POI_ACC",
                                            new float[] { (float)coordinate.Lng, (float)coordinate.Lat, (float)coordinate.Alt });
                                    });
                                }
                            }
                            break;

                        case TASK_TYPE.LAND:
                            try
                            {
                            // A failed LAND switch is logged to the vehicle message list instead
                            // of being thrown into the UI.
                            MainView.MavInterface.setFlightModeAndValidate("LAND");
                            }
                            catch
                            {
                                MainView.MavInterface.MAV.cs.messages.Add(DateTime.Now.ToLongTimeString() + "\t[GCS]:\tEmergency land command failed");
                            }
                            break;
                    }

                    if (singleTask != null)
                        TaskTray.Controls.Remove(singleTask);
                });

                // Declining removes the row and also clears the command marker; accepting leaves
                // the marker in place.
                Action dec = new Action(() =>
                {
                    if (singleTask != null)
                    {
                        TaskTray.Controls.Remove(singleTask);
                        CommandMarker = PointLatLng.Empty;
                    }
                });

                singleTask = CreateTask(taskText, acc, dec);
                // The tray grows to fit the row plus 10 pixels of padding.
                TaskTray.Height = singleTask.Height + 10;
                TaskTray.Controls.Add(singleTask);

                if(doAutoConfirm)
                    acc();
            }));
        }

        /// <summary>
        /// Every hub notification runs through all four handlers: a command only when one is
        /// present, while snapshot, record mode and zoom run each time with whatever values the
        /// message carries.
        /// </summary>
        private void InspireHubWssClient_OnMessage(object sender, InspireHubWssClient.HubNotificationEventArgs e)
        {
            if (e.Command != null)
            {
                Update(e.Command);
            }

            ExecuteDoSnapshot(e.DoSnapshot);
            ChangeCameraRecordMode(e.CameraRecording);
            DoCameraZoom(e.CameraZoomCommand);
        }

        /// <summary>
        /// Dispatches a hub object by its runtime type to the UAV or camera handler; any other
        /// type, and null, is ignored.
        /// </summary>
        public void Update(object notificationObject)
        {
            if (notificationObject != null)
            {
                if (notificationObject is InspireAPI.Model.WsCommand)
                {
                    InspireAPI.Model.WsCommand cmdFromServer = notificationObject as InspireAPI.Model.WsCommand;
                    if (cmdFromServer != null)
                    {
                        HandleUAVCommand(cmdFromServer);
                    }
                    return;
                }
                if (notificationObject is InspireAPI.Model.WsCameraCommand)
                {
                    InspireAPI.Model.WsCameraCommand cmdFromServer = notificationObject as InspireAPI.Model.WsCameraCommand;
                    if (cmdFromServer != null)
                    {
                        HandleCameraCommand(cmdFromServer);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Acts on a camera command only while the vehicle is connected: first the named action
        /// (POI, LOOK_TO_GROUND, STOW), then the image mode, then the FOV zoom. The retry loops
        /// sleep, so this blocks its calling thread for up to about 250 ms per loop.
        /// </summary>
        private void HandleCameraCommand(InspireAPI.Model.WsCameraCommand cameraCommand)
        {
            
                if (MainView.GetInstance().IsConnected)
                {
                    switch (cameraCommand.cameraCommandName)
                    {
                        case "POI":
                            if (cameraCommand.cameraPosition != null)
                                if (cameraCommand.cameraPosition.coordinates?.Length > 0)
                                {
                                    PointLatLngAlt targetPointAltitude = cameraCommand.cameraPosition.GetTargetPoint();
                                    // Marks the target on the map; the same point is used later
                                    // for FLY_TO_POI yaw and for the POI status posted on disarm.
                                    CameraMarker = new PointLatLng(targetPointAltitude.Lat, targetPointAltitude.Lng);

                                    if (MainView.MavInterface.MAV.cs.VehicleFlightMode.Equals("LOITER"))
                                    {
                                        PointLatLng start = MainView.MavInterface.MAV.cs.VehiclePosition;
                                        // Only an armed vehicle in LOITER with a known position is
                                        // turned toward the POI.
                                        if (MainView.MavInterface.MAV.cs.IsVehicleArmed && start != PointLatLng.Empty && start != PointLatLngAlt.Zero)
                                        {
                                            // When a reposition target is pending, the yaw is
                                            // computed from that point, where the vehicle is
                                            // heading, instead of from where it is now.
                                            if (CommandMarker != PointLatLng.Empty && CommandMarker != PointLatLngAlt.Zero)
                                                start = CommandMarker;

                                            double yawBearing = new PointLatLngAlt(start).GetBearing(targetPointAltitude);

                                            // DO_REPOSITION is sent with the start point's
                                            // latitude and longitude and only a yaw, converted
                                            // from degrees to radians; for example a bearing of 90
                                            // is sent as about 1.5708.
                                            bool sucess = MainView.MavInterface.doCommand(MAV_CMD.DO_REPOSITION, float.NaN, float.NaN, float.NaN, (float)(yawBearing * 0.017453292519943295),
                                                (float)start.Lat, (float)start.Lng, float.NaN, true);

                                            UpdateMessageState(string.Format("POI YAW: {0} {1}", yawBearing, sucess));
                                        }
                                    }

                                    gdGCS.MainView._dockMap.PointCameraAction(targetPointAltitude, true);
                                    gdGCS.MainView._dockMap.PointCameraAction(targetPointAltitude, true);
                                }
                            break;
                        case "LOOK_TO_GROUND":
                            // Sends the command up to 5 times, 50 ms apart, until NV_Mode reads 1,
                            // then DO_SET_ROI_NONE is sent in every case.
                            for (int i = 5; i > 0; i--)
                            {
                                MainView.MavInterface.doCommandFast(MAV_CMD.DO_DIGICAM_CONTROL, 0, 1, 0, 0, 0, 0, 0);
                                if (MainView.MavInterface.MAV.cs.NV_Mode == 1)
                                    break;
                                Thread.Sleep(50);
                            }
                            MainView.MavInterface.doCommandFast(MAV_CMD.DO_SET_ROI_NONE, 0, 0, 0, 0, 0, 0, 0);
                            break;
                        case "STOW":
                            // Same retry pattern as LOOK_TO_GROUND, waiting for NV_Mode to read 0.
                            for (int i = 5; i > 0; i--)
                            {
                                MainView.MavInterface.doCommandFast(MAV_CMD.DO_DIGICAM_CONTROL, 0, 0, 0, 0, 0, 0, 0);
                                if (MainView.MavInterface.MAV.cs.NV_Mode == 0)
                                    break;
                                Thread.Sleep(50);
                            }
                                MainView.MavInterface.doCommandFast(MAV_CMD.DO_SET_ROI_NONE, 0, 0, 0, 0, 0, 0, 0);
                            break;
                    }

                    // "INFRARED" retries until NV_SensorState reads 1; every other mode value
                    // retries until it reads 0.
                    if (cameraCommand.cameraImageMode.Equals("INFRARED"))
                    {
                        for (int i = 5; i > 0; i--)
                        {
                                MainView.MavInterface.doCommandFast(MAV_CMD.DO_DIGICAM_CONTROL, 3, 1, 0, 0, 0, 0, 0);
                                if (MainView.MavInterface.MAV.cs.NV_SensorState == 1)
                                    break;
                            Thread.Sleep(50);
                        }
                    }
                    else
                    {
                        for (int i = 5; i > 0; i--)
                        {
                                MainView.MavInterface.doCommandFast(MAV_CMD.DO_DIGICAM_CONTROL, 3, 0, 0, 0, 0, 0, 0);
                                if (MainView.MavInterface.MAV.cs.NV_SensorState == 0)
                                    break;
                            Thread.Sleep(50);
                        }
                    }

                // The zoom level is applied only when zoomByFov is on; ChangeCameraZoom returns
                // otherwise.
                ChangeCameraZoom((int)cameraCommand.zoomLevel);
                }


        }

        /// <summary>
        /// Handles one hub UAV command. The command marker is cleared first for every command,
        /// including unknown ones, so only FLY_TO_POI leaves one on the map.
        /// </summary>
        private void HandleUAVCommand(InspireAPI.Model.WsCommand uavCommand)
        {
            CommandMarker = PointLatLng.Empty;

            switch (uavCommand.commandName)
            {
                case "RETURN":
                    if (MainView.MavInterface != null)
                        if (MainView.GetInstance().IsConnected)
                        {
                            PointLatLngAlt UavPosition = new PointLatLngAlt(MainView.MavInterface.MAV.cs.VehicleLatitude,
                                                                            MainView.MavInterface.MAV.cs.VehicleLongitude,
                                                                            MainView.MavInterface.MAV.cs.VehicleAltitude);

                            // Planning starts only when both the vehicle position and the home
                            // point are non-zero.
                            if (UavPosition != PointLatLngAlt.Zero && HomePosition != PointLatLngAlt.Zero)
                            {
                                try
                                {
                                    UpdateMessageState("RETURN Requested...");

                                    // Planning, the hold and the optional upload run on the thread
                                    // pool; the ContinueWith logs "PP-mission failed" if that task
                                    // throws, while the surrounding catch only sees errors from
                                    // starting it.
                                    Task.Run(() =>
                                    {
                                        if (PlanMissionReturn(UavPosition, (PointLatLngAlt)HomePosition))
                                        {
                                            if (doAutoConfirm == false)
                                            {
                                                UpdateMessageState("RETURN! Mission planned, please upload");
                                            }
                                            else
                                            {
                                                UpdateMessageState("RETURN! Mission planned...");
                                            }
                                            // Marking the mission dirty means the upload below
                                            // counts as a success only if it clears the flag
                                            // again.
                                            MainView.Mission.IsDirty = true;

                                            UpdateMessageState("Hold...");
                                            // The vehicle is put into LOITER at its current
                                            // position before any upload, and waits there a
                                            // second.
                                            HoldImmediatelly();

                                            System.Threading.Thread.Sleep(1000);

                                            if (doAutoConfirm)
                                            {
                                                UpdateMessageState("Uploading mission...");
                                                MainView.Mission.UploadWPS(MainView.GetInstance().MainProgressBar);

                                                // With AutoConfirm on, a successful upload leaves
                                                // SyncInProgress and IsDirty both false; only then
                                                // is MISSION mode set.
                                                if (!MainView.Mission.SyncInProgress && !MainView.Mission.IsDirty)
                                                {
                                                    UpdateMessageState("Upload Success, resuming mission...");
                                                    MainView.MavInterface.setFlightModeAndValidate("MISSION");
                                                }
                                                else
                                                {
                                                    UpdateMessageState("Upload Failed");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            UpdateMessageState("PP-mission failed");
                                        }
                                    }).ContinueWith(t => UpdateMessageState("PP-mission failed"), TaskContinuationOptions.OnlyOnFaulted);
                                }
                                catch
                                {
                                    UpdateMessageState("PP-mission failed");
                                }

                            }
                        }

                    // The RETURN acknowledgement is sent whether or not planning started. It
                    // carries the home longitude and latitude with the vehicle's current altitude,
                    // or 0 when there is no MavInterface.
                    float[] homePos = { (float)HomePosition.Lng, (float)HomePosition.Lat,
                        MainView.MavInterface?.MAV.cs.VehicleAltitude ?? 0 };

                    Task.Run(() =>
                    {
                        InspireHubState.Instance.SendCommandAccepted("RETURN_ACC", homePos);
                    });
                    break;
                case "LAND":
                    // LAND is never run directly: it is queued as a task and needs Accept, or
                    // AutoConfirm, to switch the mode.
                    InsertTask("LAND", TASK_TYPE.LAND, PointLatLngAlt.Zero);

                    Task.Run(() =>
                    {
                        InspireHubState.Instance.SendCommandAccepted("LAND_ACC", null);
                    });
                    UpdateMessageState("LAND");
                    break;
                case "FLY_TO_POI":
                    if (uavCommand.uavPosition != null)
                        if (uavCommand.uavPosition.coordinates?.Length > 0)
                        {
                            PointLatLngAlt targetPointAltitude = uavCommand.uavPosition.GetTargetPoint();

                            if (targetPointAltitude != PointLatLngAlt.Zero)
                            {
                                // A target at 0,0 keeps its altitude but takes the vehicle's
                                // current position, so the command becomes an altitude-only change
                                // in place.
                                if (targetPointAltitude.Lat == 0.0 && targetPointAltitude.Lng == 0.0)
                                {
                                    targetPointAltitude.Lat = MainView.MavInterface.MAV.cs.VehicleLatitude;
                                    targetPointAltitude.Lng = MainView.MavInterface.MAV.cs.VehicleLongitude;
                                }

                                // With a camera target set, the yaw for the reposition faces from
                                // the new position toward the camera marker; it is stored in
                                // radians for InsertTask's accept action.
                                if (CameraMarker != PointLatLng.Empty)
                                {
                                    platformYaw = (float)(new PointLatLngAlt(targetPointAltitude).GetBearing((PointLatLngAlt)CameraMarker));
                                    platformYaw = (float)(platformYaw * 0.017453292519943295); //radians
                                }

                                commandMarkerTooltip = uavCommand.commandName;
                                CommandMarker = new PointLatLng(targetPointAltitude.Lat, targetPointAltitude.Lng);
                                InsertTask("FLY_TO_POI-> " + targetPointAltitude.Alt.ToString("0.00"),
                                    TASK_TYPE.REPOSITION, targetPointAltitude);
                                UpdateMessageState("MOVE: " + targetPointAltitude.Lat.ToString("0.0000") + " " + targetPointAltitude.Lng.ToString("0.0000"));
                            }
                        }
                    break;
                case "ALARM":
                    Tuple<bool, string> alarmStatus = new Tuple<bool, string>(false, string.Empty);
                    // The alarm status is fetched on the thread pool, but Wait blocks this handler
                    // until it returns.
                    Task.Run(() => { alarmStatus = InspireHubState.Instance.GetAlarmStatus();}).Wait();

                    // The ALARM acknowledgement is sent whatever the alarm status says.
                    Task.Run(() =>
                    {
                        InspireHubState.Instance.SendCommandAccepted("ALARM_ACC", null);
                    });

                    if (uavCommand.uavPosition != null)
                        if (uavCommand.uavPosition.coordinates?.Length > 0 && alarmStatus.Item1)
                        {
                            PointLatLngAlt targetPointAltitude = uavCommand.uavPosition.GetTargetPoint();

                            if (targetPointAltitude != PointLatLngAlt.Zero)
                            {
                                alarmMarkerTooltip = uavCommand.commandName;
                                AlarmMarker = new PointLatLng(targetPointAltitude.Lat, targetPointAltitude.Lng);

                                if (MainView.MavInterface != null)
                                    if (MainView.GetInstance().IsConnected)
                                    {
                                        PointLatLngAlt UavPosition = new PointLatLngAlt(MainView.MavInterface.MAV.cs.VehicleLatitude,
                                                                                        MainView.MavInterface.MAV.cs.VehicleLongitude,
                                                                                        MainView.MavInterface.MAV.cs.VehicleAltitude);

                                        PointLatLngAlt TargetPosition = new PointLatLngAlt(targetPointAltitude.Lat,
                                                                                        targetPointAltitude.Lng,
                                                                                        targetPointAltitude.Alt);

                                        // Below 25 remaining battery no mission is planned; the
                                        // break leaves the switch at once, so the inactive-alarm
                                        // check below is not reached.
                                        if (MainView.MavInterface.MAV.cs.VehicleBatteryRemaining < 25)
                                        {
                                            UpdateMessageState("Battery is not enough for a new mission");
                                            break;
                                        }

                                        if (UavPosition != PointLatLngAlt.Zero && TargetPosition != PointLatLngAlt.Zero)
                                        {
                                            UpdateMessageState("Hold...");
                                            UpdateMessageState("ALARM:" + alarmStatus.Item2);

                                            try
                                            {
                                                Task.Run(() =>
                                                {
                                                    // A false from PlanMissionAlarm is reported as an
                                                    // endpoint inside a geofence, and a missing home
                                                    // point also returns false here.
                                                    if (PlanMissionAlarm(UavPosition, TargetPosition))
                                                    {
                                                        MainView.Mission.IsDirty = true;

                                                        HoldImmediatelly();

                                                        System.Threading.Thread.Sleep(1000);

                                                        if (doAutoConfirm)
                                                        {
                                                            UpdateMessageState("Uploading mission...");
                                                            MainView.Mission.UploadWPS(MainView.GetInstance().MainProgressBar);

                                                            if (!MainView.Mission.SyncInProgress && !MainView.Mission.IsDirty)
                                                            {
                                                                UpdateMessageState("Upload Success, resuming mission...");
                                                                MainView.MavInterface.setFlightModeAndValidate("MISSION");

                                                                // After switching to MISSION, an alarm mission also
                                                                // arms the vehicle if it is still disarmed a second
                                                                // later.
                                                                System.Threading.Thread.Sleep(1000);
                                                                if (!MainView.MavInterface.MAV.cs.IsVehicleArmed)
                                                                    MainView.MavInterface.doARM(true);
                                                            }
                                                            else
                                                            {
                                                                UpdateMessageState("Upload Failed");
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        UpdateMessageState("Start or End Point in Geofence");
                                                    }
                                                }).ContinueWith(t => UpdateMessageState("PP-mission failed"), TaskContinuationOptions.OnlyOnFaulted);
                                            }
                                            catch
                                            {
                                                UpdateMessageState("PP-mission failed");
                                            }
                                        }
                                    }

                            }
                        }

                    // An inactive alarm clears the alarm marker.
                    if (alarmStatus.Item1 == false)
                    {
                        AlarmMarker = new PointLatLng();
                    }

                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// For a snapshot request, triggers the camera when connected, posts snapshot status in
        /// every case and logs it; false does nothing.
        /// </summary>
        private void ExecuteDoSnapshot(bool state)
        {
            if (state)
            {
                if (MainView.GetInstance().IsConnected)
                    MainView.MavInterface.doCommandFast(MAV_CMD.DO_DIGICAM_CONTROL, 1, 0, 0, 0, 0, 0, 0, false, true);

                Task.Run(() =>
                {
                    InspireHubState.Instance.PostSnapshotStatus();
                });

                UpdateMessageState("CAM Snapshot");
            }
        }

        /// <summary>
        /// "ON" and "OFF" each resend the record command up to 5 times, 50 ms apart, until
        /// NV_RecState confirms it; any other value sends nothing.
        /// </summary>
        private void ChangeCameraRecordMode(string state)
        {

                if (MainView.GetInstance().IsConnected)
                {
                    if (state.Equals("ON"))
                    {
                        for (int i = 5; i > 0;i--)
                        {
                            MainView.MavInterface.doCommandFast(MAV_CMD.DO_DIGICAM_CONTROL, 2, 1, 0, 0, 0, 0, 0);

                            if (MainView.MavInterface.MAV.cs.NV_RecState == 1)
                                break;

                            Thread.Sleep(50);
                        };
                    }

                    if (state.Equals("OFF"))
                    {
                        for (int i = 5; i > 0; i--)
                        {
                            MainView.MavInterface.doCommandFast(MAV_CMD.DO_DIGICAM_CONTROL, 2, 0, 0, 0, 0, 0, 0);

                            if (MainView.MavInterface.MAV.cs.NV_RecState != 1)
                            break;

                            Thread.Sleep(50);
                    };
                }
            }
        }

        /// <summary>
        /// Used only in FOV mode: the hub zoom level is passed to MathHelper.map with the range
        /// 100..0 and the focal limits of the active sensor, and the result goes out as the second
        /// DO_DIGICAM_CONTROL parameter.
        /// </summary>
        private void ChangeCameraZoom(int zoomLevel)
        {
            if (!zoomByFov)
                return;

            float focalLenghtTrs = 1.5f;
            float focalLenghtMax = 60f;

            // When NV_SensorState reads 1 the limits 8 and 32 replace 1.5 and 60.
            if (MainView.MavInterface.MAV.cs.NV_SensorState == 1) // IR
            {
                focalLenghtTrs = 8f;
                focalLenghtMax = 32f;
            }

            float conversionFactor = MathHelper.map(zoomLevel, 100, 0, focalLenghtTrs, focalLenghtMax);

            MainView.MavInterface.doCommandFast(MAV_CMD.DO_DIGICAM_CONTROL, 4, conversionFactor, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// Puts the vehicle into LOITER. When armed, it first commands a reposition to its own
        /// position and altitude so it stops where it is, and logs the hold point. The LOITER
        /// switch happens armed or not.
        /// </summary>
        private void HoldImmediatelly()
        {
            if (MainView.MavInterface.MAV.cs.IsVehicleArmed)
            {
                PointLatLngAlt UavPosition = new PointLatLngAlt(MainView.MavInterface.MAV.cs.VehicleLatitude,
                                                                MainView.MavInterface.MAV.cs.VehicleLongitude,
                                                                MainView.MavInterface.MAV.cs.VehicleAltitude);

                if (UavPosition != PointLatLngAlt.Zero && MainView.MavInterface.MAV.cs.IsVehicleArmed)
                {
                    gdGCS.MainView._dockMap.GoToLocationAction((PointLatLng)UavPosition, false, false, (float)UavPosition.Alt, float.NaN);
                }

                UpdateMessageState("HOLD: " + UavPosition.Lat.ToString("0.0000") + " " + UavPosition.Lng.ToString("0.0000") + " " + UavPosition.Alt.ToString("0.00"));
            }
            MainView.MavInterface.setFlightModeAndValidate("LOITER");
        }

        public delegate void dZoomCommand(float zoom);
        /// <summary>
        /// Manual zoom, used only when FOV mode is off: a positive command sends direction 1, a
        /// negative one direction 2, and 0 does nothing. After 500 ms the timer sends 0 twice and
        /// stops, so each command gives a zoom pulse of about half a second.
        /// </summary>
        private void DoCameraZoom(short zoomCommand)
        {
            if (zoomByFov)
                return;

            if(zoomCommand == 0)
                return;

            float direction = (zoomCommand > 0) ? 1f : 2f;

            dZoomCommand innerDelegate = (float value) => {
                MainView.MavInterface.doCommandFast(MAV_CMD.DO_DIGICAM_CONTROL, 23,
                    value, 0, 0, 0, 0, 0);
            };

            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Interval = 500.0;
            timer.Start();
            // Elapsed runs on a thread-pool thread, not the UI thread.
            timer.Elapsed += (object sender, ElapsedEventArgs e) => {

                MainView.MavInterface.doCommandFast(MAV_CMD.DO_DIGICAM_CONTROL, 23, 
                    0, 0, 0, 0, 0, 0);

                MainView.MavInterface.doCommandFast(MAV_CMD.DO_DIGICAM_CONTROL, 23,
                    0, 0, 0, 0, 0, 0);

                timer.Stop();
            };

            innerDelegate(direction);
        }

        /// <summary>
        /// The setters of the three marker properties redraw only when the value actually changes,
        /// so assigning the same point again costs nothing.
        /// </summary>
        private PointLatLng CameraMarker
        {
            get
            {
                return cameraMarker;
            }
            set
            {
                if (cameraMarker != value)
                {
                    cameraMarker = value;
                    UpdateMapMarkers();
                }
            }
        }

        private PointLatLng CommandMarker
        {
            get
            {
                return commandMarker;
            }
            set
            {
                if (commandMarker != value)
                {
                    commandMarker = value;
                    UpdateMapMarkers();
                }
            }
        }

        private PointLatLng AlarmMarker
        {
            get
            {
                return alarmMarker;
            }
            set
            {
                if (alarmMarker != value)
                {
                    alarmMarker = value;
                    UpdateMapMarkers();
                }
            }
        }

        /// <summary>
        /// Redraws the Inspire overlay from the four point fields on the map's UI thread; it does
        /// nothing before the map has a handle. The overlay is emptied and re-added at index 0 when
        /// missing, and each point that is not Empty gets a marker: L command, A alarm, C camera, H
        /// home.
        /// </summary>
        private void UpdateMapMarkers()
        {
            if (gdGCS.MainView._dockMap.MainMap.IsHandleCreated == false)
                return;

            gdGCS.MainView._dockMap.MainMap.Invoke(new MethodInvoker(() =>
            {
                InspireOverlay.Clear();
                if (!gdGCS.MainView._dockMap.GDMap.MapControl.Overlays.Contains(InspireOverlay))
                    gdGCS.MainView._dockMap.GDMap.MapControl.Overlays.Insert(0, InspireOverlay);

                if (commandMarker != PointLatLng.Empty)
                {
                    InspireOverlay.Markers.Add(
                        new GMapMarkerInspireInfo(commandMarker, "L", commandMarkerTooltip, Color.Blue)
                    );
                }

                if (alarmMarker != PointLatLng.Empty)
                {
                    InspireOverlay.Markers.Add(
                        new GMapMarkerInspireInfo(alarmMarker, "A", alarmMarkerTooltip, Color.Red)
                    );
                }

                if (cameraMarker != PointLatLng.Empty)
                {
                    InspireOverlay.Markers.Add(
                        new GMapMarkerInspireInfo(cameraMarker, "C", string.Empty, Color.White)
                    );
                }

                if (homePosition != PointLatLng.Empty)
                {
                    InspireOverlay.Markers.Add(
                        new GMapMarkerInspireInfo(homePosition, "H", "Home", Color.Gray)
                    );
                }
            }));
        }

        /// <summary>
        /// Runs the last plan again with the same start and target, but only after a plan has been
        /// made and while the vehicle is in LOITER; the result is not uploaded here.
        /// </summary>
        private void BTN_ReplanMission_Click(object sender, EventArgs e)
        {
            if (plannerSettings.startPosition == null)
                return;

            if(plannerSettings.targetPosition == null)
                return;

            if (MainView.MavInterface.MAV.cs.VehicleFlightMode.Equals("LOITER"))
            {
                if (plannerSettings.isAlarm)
                {
                    PlanMissionAlarm(plannerSettings.startPosition, plannerSettings.targetPosition);
                }
                else
                {
                    PlanMissionReturn(plannerSettings.startPosition, plannerSettings.targetPosition);
                }
            }
        }

        /// <summary>
        /// Plans a return from startPosition to home and replaces the vehicle mission with it.
        /// Returns false when PathPlanner gives null. Also records the inputs so Replan can repeat
        /// the plan.
        /// </summary>
        private bool PlanMissionReturn(PointLatLngAlt startPosition, PointLatLngAlt homePosition)
        {
            plannerSettings = new LastPlannerSettings()
            {
                startPosition = startPosition,
                targetPosition = homePosition,
                isAlarm = false
            };

            double missionLength;
            List<Locationwp> plannedMission = PathPlanner.PlanMission(startPosition, homePosition, out missionLength,
                InspireHubConfig.PlannerMaxAGL, InspireHubConfig.PlannerMinAGL, corridor);
            // The planner's last waypoint is dropped and a LAND at the home point is added, with
            // altitude 0 relative to home; for example a 6-point plan ends as 5 planner points
            // plus LAND.
            if (plannedMission != null)
            {
                // replace final dummy waypoint with real landing position
                plannedMission.RemoveAt(plannedMission.Count - 1);
                plannedMission.Add(new Locationwp()
                {
                    id = (ushort)MAV_CMD.LAND,
                    lat = homePosition.Lat,
                    lng = homePosition.Lng,
                    alt = 0,
                    frame = (byte)MAV_FRAME.GLOBAL_RELATIVE_ALT
                });

                List<Locationwp> corridorPath = new List<Locationwp>();
                corridorPath.AddRange(plannedMission);

                if (corridorPath != null)
                {
                    MainView.Mission.ClearWaypoints();
                    MainView.Mission.AddWPRange(corridorPath, true);

                    // The new waypoints are pushed to the mission view and sent to the hub;
                    // uploading to the vehicle is left to the callers.
                    MainView.Mission.ForceMissionUpdate(0, Mission.Action.CHANGE_ALTITUDE);
                    TransmitMissionToHub();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loiter time in seconds for an alarm mission: the 1800 s flight budget, minus time in
        /// air, minus the estimated mission time with 20% added. Example with alt_dif 50, dist1
        /// 600, dist2 0: (33.3 + 100) × 2 × 1.2 = 320, so 300 s in the air leaves 1500 − 320 =
        /// 1180.
        /// </summary>
        private int GetLoiterMaxAvailableTime(double alt_dif, double dist1, double dist2)
        {
            double uavSpeedDown = 1.5; // m/s
            double uavSpeedHorizontal = 6.0; // m/s
            int totalFlightTime = 1800;

            if (MainView.MavInterface.MAV.cs.timeInAir > 1)
                totalFlightTime -= MainView.MavInterface.MAV.cs.timeInAir;

            int remainingTime = 300;

            double requiredTimeForMission;
            // A dist2 of 0 is treated as an out-and-back over dist1; otherwise the descent and
            // both legs are counted once. For example 50, 600 and 900 give (33.3 + 100 + 150) ×
            // 1.2 = 340.
            if (dist2 == 0)
                requiredTimeForMission =
                    (alt_dif / uavSpeedDown) * 2 + (dist1 / uavSpeedHorizontal) * 2 +
                    ((alt_dif / uavSpeedDown) * 2 + (dist1 / uavSpeedHorizontal) * 2) * 0.2;
            else
                requiredTimeForMission =
                    (alt_dif / uavSpeedDown) + ((dist1 / uavSpeedHorizontal) + (dist2 / uavSpeedHorizontal)) +
                    ((alt_dif / uavSpeedDown) + ((dist1 / uavSpeedHorizontal) + (dist2 / uavSpeedHorizontal))) * 0.2;

            int result = totalFlightTime - (int)requiredTimeForMission;
            // A budget already used up falls back to 300 s instead of returning zero or a negative
            // time.
            if(result <= 0)
                result = remainingTime;

            return result;
        }

        /// <summary>
        /// Plans start → alarm target → home, loitering at the target, and replaces the vehicle
        /// mission with it. When the home point is empty it is taken from the vehicle, or the
        /// method fails if not connected; it also fails if either half cannot be planned.
        /// </summary>
        private bool PlanMissionAlarm(PointLatLngAlt startPosition, PointLatLngAlt targetPosition)
        {
            plannerSettings = new LastPlannerSettings()
            {
                startPosition = startPosition,
                targetPosition = targetPosition,
                isAlarm = true
            };

            if (HomePosition.Equals(PointLatLng.Empty))
                if (MainView.GetInstance().IsConnected)
                    this.Invoke(new MethodInvoker(() => HomePosition = MainView.MavInterface.MAV.cs.VehicleHomeLatLon));
                else
                {
                    UpdateMessageState("Home position was not set!!!");
                    return false;
                }

            double missionLength1;
            List<Locationwp> firstHalf = PathPlanner.PlanMission(startPosition, targetPosition, out missionLength1,
                InspireHubConfig.PlannerMaxAGL, InspireHubConfig.PlannerMinAGL, corridor);
            double missionLength2;
            List<Locationwp> secondHalf = PathPlanner.PlanMission(targetPosition, (PointLatLngAlt)HomePosition, out missionLength2,
                InspireHubConfig.PlannerMaxAGL, InspireHubConfig.PlannerMinAGL, corridor);
            if(firstHalf != null && secondHalf != null)
            {
                // replace final dummy waypoint with loiter position
                Locationwp lastWaypointOfPart1 = firstHalf[firstHalf.Count - 1];
                // When the first half has at least two points, the loiter point is moved 25 from
                // the final waypoint along the bearing toward the one before it.
                PointLatLngAlt loiterPosition = lastWaypointOfPart1.toLatLonAlt();

                if (firstHalf.Count - 2 >= 0)
                {
                    PointLatLngAlt pt1 = firstHalf[firstHalf.Count - 2].toLatLonAlt();
                    double bearing = lastWaypointOfPart1.toLatLonAlt().GetBearing(pt1);
                    loiterPosition = loiterPosition.newpos(bearing, 25);
                }

                // The first waypoint's altitude is used as the altitude difference, and the two
                // planned lengths as the two distances.
                int loiterTime = GetLoiterMaxAvailableTime(firstHalf[0].alt, missionLength1, missionLength2);

                firstHalf.RemoveAt(firstHalf.Count - 1);

                // The final waypoint of the first half is turned into LOITER_TIME, with p1 as the
                // computed time and p3 set to 20, and is appended back after the planner's version
                // is removed.
                lastWaypointOfPart1.id = (ushort)MAV_CMD.LOITER_TIME;
                lastWaypointOfPart1.p1 = loiterTime;
                lastWaypointOfPart1.p3 = 20;
                if (loiterPosition != PointLatLngAlt.Zero)
                {
                    lastWaypointOfPart1.lat = loiterPosition.Lat;
                    lastWaypointOfPart1.lng = loiterPosition.Lng;
                }

                firstHalf.Add(lastWaypointOfPart1);

                List<Locationwp> corridorPath = new List<Locationwp>();

                corridorPath.AddRange(firstHalf);

                // Index 0 of the second half is not copied, and its final waypoint becomes LAND;
                // with 4 waypoints, indices 1 to 3 are added and index 3 lands.
                for(int i=1;i<secondHalf.Count; i++) // skip first waypoint
                {
                    Locationwp waypoint = secondHalf[i];
                    if(i == secondHalf.Count - 1) // last waypoint
                    {
                        waypoint.id = (ushort)MAV_CMD.LAND;
                    }

                    corridorPath.Add(waypoint);
                }

                if (corridorPath != null)
                {
                    MainView.Mission.ClearWaypoints();
                    MainView.Mission.AddWPRange(corridorPath, true);
                    MainView.Mission.ForceMissionUpdate(0, Mission.Action.CHANGE_ALTITUDE);

                    TransmitMissionToHub();
                    return true;
                }
            }

            return false;
        }

        private void PlanPostCheck(ref List<Locationwp> plannedMission)
        {
            foreach(Locationwp point in plannedMission)
            {

            }
        }

        /// <summary>
        /// Sends the current mission and geofences to the hub, only while the client worker is
        /// running. Both are read on the calling thread, and only the post runs on the thread pool.
        /// </summary>
        private void TransmitMissionToHub()
        {
            if (inspireClientWorker.WorkerRunning)
            {
                InspireHubState.Instance.CalculatedFligthPath = MainView.Mission.GeneratePlainMission();
                InspireHubState.Instance.GeoFenceStatus = MainView.Mission.GetGeoFences();
                Task.Run(() =>
                {
                    InspireHubState.Instance.PostUavMissionStatus();
                });
            }
        }

        /// <summary>
        /// Inputs of the last plan, written by both planners and read by Replan; until the first
        /// plan its positions are null, and Replan does nothing.
        /// </summary>
        private LastPlannerSettings plannerSettings;

        private struct LastPlannerSettings
        {
            public PointLatLngAlt startPosition { get; set; }
            public PointLatLngAlt targetPosition { get; set; }
            public bool isAlarm { get; set; }
        }
    }
}
