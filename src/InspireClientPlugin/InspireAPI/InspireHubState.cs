/*
 * Keeps one process-wide copy of the UAV's status and pushes chosen parts of it to the Inspire hub
 * through InspireHubRestClient. Property setters wrap plain values (position, speeds, flags,
 * flight path, geofences) into the model's property objects inside a single UAVStatus, and getters
 * unwrap them; nothing reaches the hub until a Post method runs. Each Post method blocks on an
 * async send of its own subset of fields, then raises the static OnStateUpdate on success or
 * OnStateUpdateFailed on failure. Command and POI updates first read the current command entity
 * from the hub, change one part and write it back. GetAlarmStatus reads the last assigned mission
 * id and uses it to look up that mission's alarm.
 */
using InspireClientPlugin.InspireAPI.Config;
using InspireClientPlugin.InspireAPI.Model;
using gdGCS.MissionStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utilities;
using System.Configuration;
using Newtonsoft.Json;

namespace InspireClientPlugin.InspireAPI
{
    class InspireHubState
    {
        /// <summary>
        /// Created on the first read of Instance and reused afterwards; the constructor is private,
        /// so Instance is the only way in.
        /// </summary>
        private static InspireHubState _inspireHubState;

        /// <summary>
        /// The one status object that every setter writes into and every Send method reads from.
        /// </summary>
        private UAVStatus State;
        /// <summary>
        /// Sent as part of every media update; stays empty unless SESSION_NAME exists in app
        /// settings, and PostMediaStatusVideo replaces it.
        /// </summary>
        private String videoSessionName = "";
        /// <summary>
        /// Kept so that a video update resends the last snapshot name, just as a snapshot update
        /// resends the session name.
        /// </summary>
        private String snapshotName = "";


        private InspireHubState()
        {
            // Checking AllKeys first leaves the empty default in place when the key is absent,
            // instead of storing null.
            if (ConfigurationManager.AppSettings.AllKeys.Contains("SESSION_NAME"))
                videoSessionName = ConfigurationManager.AppSettings["SESSION_NAME"];

            State = new UAVStatus(InspireHubConfig.GetUavName());
        }

        public static InspireHubState Instance
        {

            get
            {
                if (_inspireHubState == null)
                {
                    _inspireHubState = new InspireHubState();
                }
                return _inspireHubState;
            }
        }

        #region Event Handling
        /// <summary>
        /// The events are static, so subscribers attach to the class, but the sender passed to
        /// handlers is the singleton instance.
        /// </summary>
        public static event EventHandler OnStateUpdate;
        public static event EventHandler OnStateUpdateFailed;

        protected virtual void onStateUpdate(EventArgs e)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            EventHandler handler = OnStateUpdate;
            if (handler != null)
                handler(this, e);
        }
        protected virtual void onStateUpdateFailed(EventArgs e)
        {
            EventHandler handler = OnStateUpdateFailed;
            if (handler != null)
                handler(this, e);
        }
        #endregion
        public PointLatLngAlt Location
        {
            get { 
                // GeoJSON stores points as [lng, lat, alt], so the getter swaps the first two;
                // coordinates {8.5, 47.3, 120} give Lat 47.3, Lng 8.5, Alt 120. An array of any
                // other length returns PointLatLngAlt.Zero.
                if (State.location.value.coordinates.Length == 3)
                {
                    return new PointLatLngAlt(State.location.value.coordinates[1],
                                              State.location.value.coordinates[0],
                                              State.location.value.coordinates[2]);
                }
                else
                {
                    return PointLatLngAlt.Zero;
                }
            }

            set
            {
                // Replaces the whole property object rather than editing it, and narrows each
                // double to float.
                State.location = new PropertyStructured()
                {
                    type = "geo:json",
                    value = new GeoJsonValue()
                    {
                        type = "Point",
                        coordinates = new float[] { (float)value.Lng, (float)value.Lat, (float)value.Alt }
                    }
                };
            }
        }
        public PointLatLngAlt HomePosition
        {
            get
            {
                // Home position keeps only [lng, lat], so altitude is lost on the way in and any
                // array not of length 2 reads back as Zero.
                if (State.homePosition.value.coordinates.Length == 2)
                {
                    return new PointLatLngAlt(State.homePosition.value.coordinates[1],
                                              State.homePosition.value.coordinates[0]);
                }
                else
                {
                    return PointLatLngAlt.Zero;
                }
            }

            set
            {
                // Typed "StructuredValue" here, while the location property uses "geo:json".
                State.homePosition = new PropertyStructured()
                {
                    type = "StructuredValue",
                    value = new GeoJsonValue()
                    {
                        type = "Point",
                        coordinates = new float[] { (float)value.Lng, (float)value.Lat }
                    }
                };
            }
        }

        public float Heading
        {
            // Each getter casts the stored value straight back to the property's type; each setter
            // replaces the whole PropertyValue.
            get { return (float)State.heading.value; }
            set { State.heading = new PropertyValue { value = value}; }
        }

        public float GroundSpeed
        {
            get { return (float)State.groundSpeed.value; }
            set { State.groundSpeed = new PropertyValue { value = value }; }
        }

        public float VerticalSpeed
        {
            get { return (float)State.verticalSpeed.value; }
            set { State.verticalSpeed = new PropertyValue { value = value }; }
        }

        public int NextWaypoint
        {
            get { return (int)State.nextWaypoint.value;  }
            set { State.nextWaypoint = new PropertyValue { value = value }; }
        }

        public String FlightStatus
        {
            get { return (String)State.flightStatus.value; }
            set { State.flightStatus = new PropertyValue { value = value }; }
        }

        public bool IsRecording
        {
            get { return (bool)State.isRecordingVideo.value; }
            set { State.isRecordingVideo = new PropertyValue { value = value }; }
        }

        public bool IsArmed
        {
            get { return (bool)State.isArmed.value; }
            set { State.isArmed = new PropertyValue { value = value }; }
        }

        public float Fuel
        {
            get { return (float)State.fuel.value; }
            set { State.fuel = new PropertyValue { value = value }; }
        }
        /// <summary>
        /// Write-only. Only navigation commands are kept, but each is numbered by its index in the
        /// full list, so numbering can have gaps: if items 0, 1 and 3 are navigation commands, the
        /// waypoints get numbers 0, 1 and 3.
        /// </summary>
        public List<Utilities.Locationwp> CalculatedFligthPath
        {
            set
            {
                List<InspireClientPlugin.InspireAPI.Model.Waypoint> waypoints = new List<Model.Waypoint>();

                for (int i = 0; i < value.Count; i++)
                {
                    if (gdGCS.Common.isNavigationCommand(value[i]))
                    {
                        waypoints.Add(new Model.Waypoint()
                        {
                            waypointNo = i,
                            geometry = new GeoJsonValue()
                            {
                                type = "Point",
                                coordinates = new float[] { (float)value[i].lng, (float)value[i].lat, (float)value[i].alt }
                            }
                        });
                    }
                }

                State.calculatedFlightPath = new FlightPathStatus()
                {
                    type = "StructuredValue",
                    value = waypoints.ToArray()
                };
            }
        }

        /// <summary>
        /// Approximates a circle with 36 points, one every 10 degrees from 0 to 350, each placed
        /// radius away from the centre by newpos. The first point is not repeated at the end.
        /// </summary>
        private List<PointLatLngAlt> ConvertCircleToPoly(PointLatLngAlt middlePoint, float radius)
        {
            List<PointLatLngAlt> points = new List<PointLatLngAlt>();

            for (int i = 0; i < 360; i += 10)
            {
                PointLatLngAlt pos = middlePoint.newpos(i, radius);
                points.Add(pos);
            }
            return points;
        }
        /// <summary>
        /// Write-only. Turns every fence into a single-ring polygon of [lng, lat] pairs and flags
        /// it as inclusion or exclusion.
        /// </summary>
        public List<GeoFence> GeoFenceStatus
        {
            set
            {
                List<GeoFenceItem> geoFenceItems = new List<GeoFenceItem>();
                for (int i = 0; i < value.Count; i++)
                {
                    GeoFence fence = value[i];
                    // The array shape is [ring, vertex, axis]: one ring, one entry per vertex, and
                    // axis 0 = lng, 1 = lat.
                    float[,,] poly = new float[1, fence.Bounds.Count, 2];

                    if (fence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION ||
                        fence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION)
                    {
                        // Circle fences use the waypoint's position as centre and p1 as radius,
                        // and the poly array is reallocated to fit the 36 generated points.
                        List<PointLatLngAlt> points = ConvertCircleToPoly(fence.Waypoint.toLatLonAlt(), fence.Waypoint.p1);

                        poly = new float[1, points.Count, 2];

                        for (int j = 0; j < points.Count; j++)
                        {
                            poly[0, j, 0] = (float)points[j].Lng;
                            poly[0, j, 1] = (float)points[j].Lat;
                        }
                    }
                    else
                    {
                        for (int j = 0; j < fence.Bounds.Count; j++)
                        {
                            poly[0, j, 0] = (float)fence.Bounds[j].Lng;
                            poly[0, j, 1] = (float)fence.Bounds[j].Lat;
                        }
                    }

                    geoFenceItems.Add(new GeoFenceItem()
                    {
                        inclusion = fence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION ||
                                    fence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION,
                        geometry = new GeoJsonValuePolygon()
                        {
                            type = "Polygon",
                            coordinates = poly
                        }
                    });
                }

                State.geoFence = new GeoFenceStatus()
                {
                    type = "GeoFence",
                    value = geoFenceItems.ToArray()
                };
            }
        }

        /// <summary>
        /// Sends only the flight path and the geofences. Because it uses .Result, the caller is
        /// blocked until the REST call finishes.
        /// </summary>
        public void PostUavMissionStatus()
        {
            if (!SendUavMissionStatusAsync().Result)
            {
                this.onStateUpdateFailed(EventArgs.Empty);
            } 
            else 
            {
                this.onStateUpdate(EventArgs.Empty);
            }
        }

        private async Task<bool> SendUavMissionStatusAsync()
        {
            return await InspireHubRestClient.UpdateStatusAsync(new
            {
                calculatedFlightPath = State.calculatedFlightPath,
                geoFence = State.geoFence
            });
        }
        /// <summary>
        /// Sends the telemetry fields; the flight path, geofence and media are left out.
        /// </summary>
        public void PostUavStatus()
        {
            if (!SendStatusAsync().Result)
            {
                this.onStateUpdateFailed(EventArgs.Empty);
            }
            else
            {
                this.onStateUpdate(EventArgs.Empty);
            }
        }

        private async Task<bool> SendStatusAsync()
        {
            return await InspireHubRestClient.UpdateStatusAsync(new { 
                location = State.location,
                homePosition = State.homePosition,
                heading = State.heading,
                groundSpeed = State.groundSpeed,
                verticalSpeed = State.verticalSpeed,
                nextWaypoint = State.nextWaypoint,
                flightStatus = State.flightStatus,
                isRecordingVideo = State.isRecordingVideo,
                isArmed = State.isArmed,
                fuel = State.fuel
            });
        }

        /// <summary>
        /// Resets the hub's doSnapshot command to false; no local state is read or changed.
        /// </summary>
        public void PostSnapshotStatus()
        {
            if (!SendSnapshotStatusAsync().Result)
            {
                this.onStateUpdateFailed(EventArgs.Empty);
            }
            else
            {
                this.onStateUpdate(EventArgs.Empty);
            }
        }
        private async Task<bool> SendSnapshotStatusAsync()
        {
            return await InspireHubRestClient.UpdateCommandAsync(new
            {
                doSnapshot = new
                {
                    type = "Boolean",
                    value = false,
                    metadata = new { }
                }
            });
        }

        /// <summary>
        /// Passing null coordinates keeps the UAV position already stored in the hub's command.
        /// </summary>
        public void SendCommandAccepted(String value, float[] coordinates)
        {
            if (!SendCommandAcceptedStatusAsync(value, coordinates).Result)
            {
                this.onStateUpdateFailed(EventArgs.Empty);
            }
            else
            {
                this.onStateUpdate(EventArgs.Empty);
            }
        }
        private async Task<bool> SendCommandAcceptedStatusAsync(String value, float[] coordinates)
        {
            // Reads the current "command" entity by blocking on .Result inside the async method; a
            // null result ends with false and nothing is written.
            Object commandObj = InspireHubRestClient.GetCommandAsync("command").Result;

            if (commandObj != null)
            {
                // The entity is round-tripped through its string form, so every part of the
                // command except commandName and, optionally, uavPosition is sent back exactly as
                // it was read.
                UAVCommand uavCommand = JsonConvert.DeserializeObject<UAVCommand>(commandObj.ToString());
                uavCommand.command.value.commandName = value;

                if (coordinates != null)
                {
                    uavCommand.command.value.uavPosition.coordinates = coordinates;
                }

                return await InspireHubRestClient.UpdateCommandAsync(new
                {
                    command = uavCommand.command
                });
            }
            return false;
        }

        /// <summary>
        /// Returns (isActive, missionId), blocking until done. Any failed read, missing mission id
        /// or missing alarm gives (false, "").
        /// </summary>
        public Tuple<bool, String> GetAlarmStatus()
        {
            return GetAlarmStatusAsync().Result;
        }

        private async Task<Tuple<bool,String>> GetAlarmStatusAsync()
        {
            Object statusObj = await InspireHubRestClient.GetStatusAsync("lastAssignedMissionId");

            if (statusObj != null)
            {
                UAVStatus status = JsonConvert.DeserializeObject<UAVStatus>(statusObj.ToString());

                if (status.lastAssignedMissionId.value == null) // No Mission Yet
                {
                    return new Tuple<bool, String>(false, "");
                }

                String alarmName = status.lastAssignedMissionId.value.ToString();

                if (String.IsNullOrEmpty(alarmName)) //No Mission Yet
                {
                    return new Tuple<bool, String>(false, "");
                }

                Object alarmObj = await InspireHubRestClient.GetAlarmStatus(alarmName);

                if (alarmObj != null)
                {
                    AlarmEntity alarm = JsonConvert.DeserializeObject<AlarmEntity>(alarmObj.ToString());

                    // validFrom is parsed before validTo is checked, so text that DateTime.Parse
                    // cannot read throws here in both branches.
                    DateTime validFrom = DateTime.Parse(alarm.validFrom.value.ToString());


                    if (alarm.validTo == null) //It is the current alarm
                    {
                        return new Tuple<bool, String>(true, alarmName);
                    }
                    else
                    {
                        DateTime validTo = DateTime.Parse(alarm.validTo.value.ToString());
                        // Active when validTo is earlier than validFrom: a validTo one hour before
                        // validFrom gives true, and one hour after gives false.
                        return new Tuple<bool, String>(validTo < validFrom, alarmName); //Valid to not yet updated
                    }


                }
                return new Tuple<bool, String>(false, "");
            }
            return new Tuple<bool, String>(false, "");

        }


        /// <summary>
        /// Points the camera command on the hub at the given position; the outcome is reported
        /// through the same two events.
        /// </summary>
        public void PostPOIStatus(float ptc_lat, float ptc_lon, float ptc_alt)
        {
            if (!SendPOIStatusAsync(ptc_lat, ptc_lon, ptc_alt).Result)
            {
                this.onStateUpdateFailed(EventArgs.Empty);
            }
            else
            {
                this.onStateUpdate(EventArgs.Empty);
            }
        }
        private async Task<bool> SendPOIStatusAsync(float ptc_lat, float ptc_lon, float ptc_alt)
        {
            // NaN latitude or longitude fails before any hub call, which raises
            // OnStateUpdateFailed. Altitude is not checked.
            if (Single.IsNaN(ptc_lat) || Single.IsNaN(ptc_lon))
            {
                return false;
            }

            Object commandObj = InspireHubRestClient.GetCommandAsync("cameraCommand").Result;

            if (commandObj != null)
            {
                UAVCommand uavCommand = JsonConvert.DeserializeObject<UAVCommand>(commandObj.ToString());

                // Stored in GeoJSON order [lon, lat, alt], the reverse of this method's parameter
                // order.
                uavCommand.cameraCommand.value.cameraPosition.coordinates = new float[] { ptc_lon, ptc_lat, ptc_alt };

                return await InspireHubRestClient.UpdateCommandAsync(new
                {
                    cameraCommand = uavCommand.cameraCommand
                });
            }
            return false;
        }

        /// <summary>
        /// Updates the stored snapshot name, then sends it together with the current video session
        /// name.
        /// </summary>
        public void PostMediaStatusSnapshot(String snapshotName)
        {
            this.snapshotName = snapshotName;

            if (!SendMediaStatusAsync(videoSessionName, this.snapshotName).Result)
            {
                this.onStateUpdateFailed(EventArgs.Empty);
            }
            else
            {
                this.onStateUpdate(EventArgs.Empty);
            }
        }
        public void PostMediaStatusVideo(String sessionName)
        {
            this.videoSessionName = sessionName;

            if (!SendMediaStatusAsync(this.videoSessionName, this.snapshotName).Result)
            {
                this.onStateUpdateFailed(EventArgs.Empty);
            }
            else
            {
                this.onStateUpdate(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sends a media list with exactly two entries: a video stream whose URI ends with the
        /// session name, and an image whose URI is the snapshot name, or "" when that is null.
        /// </summary>
        private async Task<bool> SendMediaStatusAsync(String sessionName, String snapshotName)
        {
            return await InspireHubRestClient.UpdateStatusAsync(new
            {
                media = new
                {
                    type = "StructuredValue",
                    value = new[] {
                        new { 
                            // The URI is a fixed prefix followed by the session name, so an empty
                            // session name sends the bare prefix.
                            type = "VIDEOSTREAM",
                            uri = "https://video.example/#/" + sessionName
                        },
                        new { 
                            type = "IMAGE",
                            uri = snapshotName == null ? "" : snapshotName
                        }
                    },
                    metadata = new { }
                }
            });
        }
    }
}
