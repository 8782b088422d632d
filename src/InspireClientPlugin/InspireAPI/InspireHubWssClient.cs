/*
 * Keeps a WebSocket open to the hub, reassembles message frames, and turns changes in the UAV
 * command entity into OnMessage events. OpenConnection first resets the remembered command state
 * and starts a background REST poll that fills it in, then connects and loops on ReceiveAsync
 * until the socket leaves the Open state. Each complete message that names the command entity goes
 * to ParseWssMessage. That method compares the message with the remembered flight command, camera
 * command and recording state, raises events for what changed, and stores the new values as the
 * baseline. The poll and the parser share this state under _stateLock, and events are raised from
 * the receive loop while the lock is held.
 */
using InspireClientPlugin.InspireAPI.Config;
using InspireClientPlugin.InspireAPI.Model;
using Newtonsoft.Json;
using System;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static InspireClientPlugin.InspireAPI.InspireHubWssClient;

namespace InspireClientPlugin.InspireAPI
{
    public class InspireHubWssClient
    {
        /// <summary>
        /// Null until OpenConnection runs, so CloseConnection may only be called after it.
        /// </summary>
        private ClientWebSocket wss = null;

        private WsCommand _wsCommandState = null;
        private WsCameraCommand _wsCameraCommandState = null;
        /// <summary>
        /// Last known recording text, compared by value with each notification's cameraRecording.
        /// </summary>
        private string _wsCameraRecording = null;
        private readonly object _stateLock = new object();

        /// <summary>
        /// Command holds a WsCommand for flight commands or a WsCameraCommand for camera commands,
        /// and handlers tell them apart by type; CameraZoomCommand is -1, 0 or 1 and is always 0
        /// for flight commands.
        /// </summary>
        public class HubNotificationEventArgs : EventArgs
        {
            public object Command = null;
            public string CameraRecording = null;
            public bool DoSnapshot = false;
            public short CameraZoomCommand = 0;
        }
        public event EventHandler<HubNotificationEventArgs> OnMessage;
        public event EventHandler OnClose;
        public event EventHandler OnOpen;
        public event EventHandler OnAborted;

        protected virtual void onMessage(HubNotificationEventArgs e)
        {
            OnMessage?.Invoke(this, e);
        }

        public InspireHubWssClient()
        {
        }

        public async void OpenConnection(string wssUri)
        {
            Uri serverUri = new Uri(wssUri);
            CancellationTokenSource cts = new CancellationTokenSource();
            // The state is reset before connecting and the poll runs in parallel, so a
            // notification can arrive before the poll has filled in the baseline.
            SendInitialStateRequest();
            // Open connection to WSS
            wss = new ClientWebSocket();
            wss.Options.KeepAliveInterval = TimeSpan.FromSeconds(30);

            try
            {
                // A failed connect returns silently without raising any event; cts is never
                // cancelled, so ReceiveAsync waits until data or a close arrives.
                await wss.ConnectAsync(serverUri, cts.Token);
            }
            catch
            {
                // WSS connection failed, do nothing.
                return;
            }

            // Messages longer than 4096 bytes arrive over several reads and are appended to
            // messageBuffer until EndOfMessage; for example, a 10,000-byte message takes at least
            // three reads.
            byte[] receiveBuffer = new byte[4096];
            System.IO.MemoryStream messageBuffer = new System.IO.MemoryStream();
            if (wss.State == WebSocketState.Open)
            {
                // Notify that the connection has opened
                if (OnOpen != null)
                {
                    OnOpen(this, EventArgs.Empty);
                }
            }

            // Listen Indefinitely for Messages from the HUB and raise the onMessage event
            while (wss.State == WebSocketState.Open)
            {
                try
                {
                    ArraySegment<byte> bytesReceived = new ArraySegment<byte>(receiveBuffer);
                    WebSocketReceiveResult result = await wss.ReceiveAsync(bytesReceived, cts.Token);
                    messageBuffer.Write(receiveBuffer, 0, result.Count);
                    if (!result.EndOfMessage)
                        continue;

                    var message = Encoding.UTF8.GetString(messageBuffer.ToArray());
                    // Resetting the length empties the stream so it can be reused for the next
                    // message.
                    messageBuffer.SetLength(0);
                    // A plain text check: only messages that contain the command entity ID are
                    // parsed, and all others are dropped.
                    if (message.Contains(InspireHubConfig.GetUavId("UAVCommand")))
                    {
                        lock (_stateLock)
                            ParseWssMessage(message);
                    }
                }
                catch
                {
                    // Any exception lands here, including one from ParseWssMessage or an event
                    // handler; the message is dropped and reading continues while the socket stays
                    // open, and only an Aborted socket raises OnAborted, after which the loop
                    // ends.
                    if (wss.State == WebSocketState.Aborted)
                    {
                        if (OnAborted != null)
                        {
                            OnAborted(this, EventArgs.Empty);
                        }
                    }
                }
            }

            //Notify that the Tracker has closed the connection
            if (wss.State == WebSocketState.Closed || wss.State == WebSocketState.CloseReceived)
            {
                // Raised only for Closed or CloseReceived, so a socket that ends Aborted does not
                // raise OnClose.
                if (OnClose != null)
                {
                    OnClose(this, EventArgs.Empty);
                }
            }
        }

        private void SendInitialStateRequest()
        {
            // Fresh objects with null names and positions make the first notification differ from
            // the baseline, so it raises events unless the poll has already copied in the hub's
            // current values.
            _wsCommandState = new WsCommand();
            _wsCameraCommandState = new WsCameraCommand();
            _wsCameraRecording = "OFF";
            SendPollStateRequestAsync();
        }

        /// <summary>
        /// Task.Run returns at once, so the poll's blocking .Result runs on a pool thread rather
        /// than on the caller.
        /// </summary>
        private void SendPollStateRequestAsync()
        {
            // fire-and-forget async method inside, cannot await in constructor
            Task.Run(() => PollStateOnce());
        }

        private void PollStateOnce()
        {

            // Requests the four attributes in REST entity form, which nests each under value, so
            // the result is read as UAVCommand rather than WsUAVCommand.
            var json = InspireHubRestClient.GetCommandAsync(new string[] {
                    "cameraCommand",
                    "command",
                    "cameraRecording",
                    "dateModified"
            }).Result;

            // On a non-200 response json is null, and the baseline keeps its reset values.
            if (json != null)
            {
                var uavCommand = JsonConvert.DeserializeObject<UAVCommand>(ReplaceNullValues(json.ToString()));
                lock (_stateLock)
                {
                    _wsCommandState.commandName = uavCommand.command.value.commandName;
                    _wsCommandState.uavPosition = uavCommand.command.value.uavPosition;
                    _wsCameraCommandState.cameraCommandName = uavCommand.cameraCommand.value.cameraCommandName;
                    _wsCameraCommandState.cameraImageMode = uavCommand.cameraCommand.value.cameraImageMode;
                    _wsCameraCommandState.cameraPosition = uavCommand.cameraCommand.value.cameraPosition;
                    _wsCameraCommandState.zoomLevel = uavCommand.cameraCommand.value.zoomLevel;
                    _wsCameraRecording = uavCommand.cameraRecording.value;
                }
            }
        }

        // JSON null values become 0, text inside strings stays as it is
        private static string ReplaceNullValues(string json)
        {
            // The pattern matches either a whole quoted string, escapes included, or a bare null
            // token; strings are returned unchanged and bare nulls become 0, so
            // {"zoomLevel":null,"name":"null"} becomes {"zoomLevel":0,"name":"null"} and float
            // fields can be deserialised.
            return Regex.Replace(json, @"""(?:[^""\\]|\\.)*""|\bnull\b", m => m.Value == "null" ? "0" : m.Value);
        }

        private void ParseWssMessage(string message)
        {
            message = ReplaceNullValues(message);
            var uavCommand = JsonConvert.DeserializeObject<WsUAVCommand>(message);
            // Only the first entry of data is considered.
            if (uavCommand == null || uavCommand.data.Length == 0)
                return;
            if (!uavCommand.data[0].id.Equals(InspireHubConfig.GetUavId("UAVCommand")))
                return;

            WsUAVCommandData data = uavCommand.data[0];

            // These fallbacks adopt the incoming values when no baseline exists, so that message
            // is compared against itself.
            if (_wsCommandState == null)
            {
                _wsCommandState = data.command;
            }
            if (_wsCameraCommandState == null)
            {
                _wsCameraCommandState = data.cameraCommand;
            }

            // raise event for new commands sent from HUB                    
            switch (data.command.commandName)
            {
                case "ALARM_ACC":
                case "RETURN_ACC":
                    break;
                case "ALARM":
                    onMessage(new HubNotificationEventArgs()
                    {
                        Command = data.command,
                        CameraRecording = data.cameraRecording,
                        DoSnapshot = data.doSnapshot,
                        CameraZoomCommand = 0                        
                    });
                    break;
                case "RETURN":
                case "LAND":
                default:
                    if (data.command.uavPosition.IsEquals(_wsCommandState.uavPosition) == false)
                    {
                        onMessage(new HubNotificationEventArgs()
                        {
                            Command = data.command,
                            CameraRecording = data.cameraRecording,
                            DoSnapshot = data.doSnapshot,
                            CameraZoomCommand = 0
                        });
                    }
                    break;
            }

            // Compares zoom with the previous baseline before it is replaced; for example, a
            // previous level of 2 and a new level of 5 gives 1, and a new level of 1 gives -1.
            short zoomComand = data.cameraCommand.GetZoomCommand(_wsCameraCommandState);
            switch (data.cameraCommand.cameraCommandName)
            {
                // STOW and LOOK_TO_GROUND are reported on every notification; other camera
                // commands are reported only when name, image mode, zoom, position or recording
                // text differ from the baseline, which starts as "OFF" for recording.
                case "STOW":
                case "LOOK_TO_GROUND":
                    onMessage(new HubNotificationEventArgs()
                    {
                        Command = data.cameraCommand,
                        CameraRecording = data.cameraRecording,
                        DoSnapshot = data.doSnapshot,
                        CameraZoomCommand = zoomComand
                    });
                    break;
                default:
                    if ((data.cameraCommand.IsEquals(_wsCameraCommandState) == false) ||
                        _wsCameraRecording.Equals(data.cameraRecording) == false)
                    {
                        onMessage(new HubNotificationEventArgs()
                        {
                            Command = data.cameraCommand,
                            CameraRecording = data.cameraRecording,
                            DoSnapshot = data.doSnapshot,
                            CameraZoomCommand = zoomComand
                        });
                    }
                    break;
            }

            // The baseline is updated after both checks, so the next notification is compared with
            // this one whether or not events were raised.
            _wsCommandState = data.command;
            _wsCameraCommandState = data.cameraCommand;
            _wsCameraRecording = data.cameraRecording;

            return;
        }

        /// <summary>
        /// async void, so callers cannot await the close; the method does nothing once the socket
        /// is already Closed.
        /// </summary>
        public async void CloseConnection()
        {
            // Close the connection if it is still open
            if (wss.State != WebSocketState.Closed)
            {
                CancellationTokenSource cts = new CancellationTokenSource();

                await wss.CloseAsync(WebSocketCloseStatus.NormalClosure, "Finished", cts.Token);
            }
        }
    }
}
