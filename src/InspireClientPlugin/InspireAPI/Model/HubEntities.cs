/*
 * Data shapes for hub entities as Newtonsoft reads them. UAVCommand, Command and CameraCommand
 * follow the REST form, in which each attribute wraps its content in a value object. The Ws
 * classes follow the flatter notification form, in which attributes carry their content directly.
 * The IsEquals methods let the WebSocket client detect changes between notifications, and
 * GeometryPoint converts GeoJSON-ordered coordinates into PointLatLngAlt.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using Utilities;

namespace InspireClientPlugin.InspireAPI.Model
{
    class AlarmEntity : DataEntity<AlarmEntity>
    {
        /// <summary>
        /// validFrom and validTo are properties, so DataEntity.ToString, which lists only fields,
        /// prints just id and type for an alarm.
        /// </summary>
        public PropertyValue validFrom { get; set; }
        public PropertyValue validTo { get; set; }
    }

    class DataEntity<T>
    {
        public string id;
        public string type;

        /// <summary>
        /// Reflects over the public fields of T, including the inherited id and type, and writes
        /// one "name : value" line for each; properties are not listed, and nested objects print
        /// through their own ToString.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Type t = typeof(T);

            foreach (FieldInfo pi in t.GetFields())
            {
                sb.AppendLine(string.Format("{0} : {1}", pi.Name, pi.GetValue(this)));
            }
            return sb.ToString();
        }
    }
    struct Property
    {
        /// <summary>
        /// The attribute does not assign the field, so type stays null in a new Property until it
        /// is set or deserialised.
        /// </summary>
        [DefaultValue("Property")]
        public string type;
        public object value;
        public object metadata;

        public List<T> GetValueList<T>()
        {
            List<T> list = null;
            try
            {
                // value is reparsed from its text form as a JSON array; a null value, or text that
                // is not a list of T, is swallowed and yields null.
                list = JsonConvert.DeserializeObject<List<T>>(value.ToString());
            }
            catch (Exception)
            {
            }
            return list;
        }
    }

    class UAVCommand : DataEntity<UAVCommand>
    {
        public CameraCommand cameraCommand;
        public Command command;
        public CameraRecording cameraRecording;
        /// <summary>
        /// Requested together with the command, but the WebSocket client does not copy it into its
        /// state.
        /// </summary>
        public Property dateModified;
    }

    class CameraCommand
    {
        public string type;
        public CameraCommandValue value;
        /// <summary>
        /// Compares name, image mode and each position coordinate exactly; zoomLevel is not
        /// compared here, unlike in WsCameraCommand.IsEquals.
        /// </summary>
        public bool IsEquals(CameraCommand c1)
        {
            if (!value.cameraCommandName.Equals(c1.value.cameraCommandName))
                return false;
            if (!value.cameraImageMode.Equals(c1.value.cameraImageMode))
                return false;
            if (value.cameraPosition.coordinates.Length != c1.value.cameraPosition.coordinates.Length)
                return false;
            for (int i = 0; i < value.cameraPosition.coordinates.Length; i++)
            {
                if (value.cameraPosition.coordinates[i] != c1.value.cameraPosition.coordinates[i])
                    return false;
            }
            return true;
        }
    }

    class CameraRecording
    {
        public string type;
        public string value;
    }


    class GeometryPoint
    {
        public string type;
        /// <summary>
        /// GeoJSON order: longitude, then latitude, then an optional altitude.
        /// </summary>
        public float[] coordinates;
        public GeometryPoint()
        {
            type = "";
            coordinates = null;
        }

        public PointLatLngAlt GetTargetPoint()
        {
            if (coordinates?.Length == 3)
            {
                // Swaps the order for PointLatLngAlt; for example, [12.5, 41.9, 100] gives
                // latitude 41.9, longitude 12.5 and altitude 100, two values give altitude 0, and
                // null or any other length gives PointLatLngAlt.Zero.
                return new PointLatLngAlt(coordinates[1], coordinates[0], coordinates[2]);
            }
            else if (coordinates?.Length == 2)
            {
                return new PointLatLngAlt(coordinates[1], coordinates[0], 0);
            }

            return PointLatLngAlt.Zero;
        }

        /// <summary>
        /// Returns true if the parameter is equal (based on value), false if not
        /// </summary>
        /// <param name="c1">reference to GeometryPoint object to compare</param>
        /// <returns></returns>
        public bool IsEquals(GeometryPoint c1)
        {
            if (c1 == null)
            {
                return false;
            }

            // Points with missing coordinates never compare equal, even to each other, so a
            // baseline position without coordinates always reads as changed.
            if (coordinates == null || c1.coordinates == null)
            {
                return false;
            }

            if (coordinates.Length != c1.coordinates.Length)
            {
                return false;
            }
            for (int i = 0; i < coordinates.Length; i++)
            {
                // keep in mind that we are not comparing precision (just lazy to implement at this time as we don't need)
                if (coordinates[i] != c1.coordinates[i])
                    return false;
            }
            return true;
        }


    }

    class CameraCommandValue
    {
        public string cameraCommandName;

        public string cameraImageMode;
        public GeometryPoint cameraPosition;
        public float zoomLevel;
    }
    class Command
    {
        public string type;
        public CommandValue value;

        /// <summary>
        /// Same comparison as WsCommand.IsEquals, but reached through value; names are compared
        /// case-sensitively.
        /// </summary>
        public bool IsEquals(Command c1)
        {
            if (!value.commandName.Equals(c1.value.commandName))
                return false;
            if (value.uavPosition.coordinates.Length != c1.value.uavPosition.coordinates.Length)
                return false;
            for (int i = 0; i < value.uavPosition.coordinates.Length; i++)
            {
                if (value.uavPosition.coordinates[i] != c1.value.uavPosition.coordinates[i])
                    return false;
            }
            return true;
        }
    }


    class CommandValue
    {
        public string commandName;
        public GeometryPoint uavPosition;
    }

    #region WSS MESSAGE

    class WsUAVCommand
    {
        /// <summary>
        /// Notification envelope: the subscription ID plus the matching entities in data.
        /// </summary>
        public string subscriptionId;
        public WsUAVCommandData[] data;
    }

    class WsUAVCommandData : DataEntity<WsUAVCommandData>
    {
        /// <summary>
        /// Here cameraRecording is a plain string, whereas the REST form wraps it in
        /// CameraRecording.
        /// </summary>
        public string cameraRecording;
        public bool doSnapshot;
        public WsCommand command;
        public WsCameraCommand cameraCommand;
    }

    class WsCommand
    {
        public string commandName;
        public GeometryPoint uavPosition;

        /// <summary>
        /// Compares the name, then the coordinate count, then each coordinate exactly.
        /// </summary>
        public bool IsEquals(WsCommand c1)
        {
            if (!commandName.Equals(c1.commandName))
                return false;
            if (uavPosition.coordinates.Length != c1.uavPosition.coordinates.Length)
                return false;
            for (int i = 0; i < uavPosition.coordinates.Length; i++)
            {
                if (uavPosition.coordinates[i] != c1.uavPosition.coordinates[i])
                    return false;
            }
            return true;
        }
    }

    class WsCameraCommand
    {
        public GeometryPoint cameraPosition;
        public string cameraCommandName;
        public string cameraImageMode;
        public float zoomLevel;

        public bool IsEquals(WsCameraCommand c1)
        {
            if (!cameraCommandName.Equals(c1.cameraCommandName))
                return false;
            if (!cameraImageMode.Equals(c1.cameraImageMode))
                return false;
            // Exact float equality, so any zoom change counts as a difference.
            if (!zoomLevel.Equals(c1.zoomLevel))
                return false;
            if (cameraPosition.coordinates.Length != c1.cameraPosition.coordinates.Length)
                return false;
            for (int i = 0; i < cameraPosition.coordinates.Length; i++)
            {
                if (cameraPosition.coordinates[i] != c1.cameraPosition.coordinates[i])
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Returns -1 when Zoom is Decreasing, 1 when Zoom is increasing, 0 when unchanged
        /// </summary>
        /// <param name="c1"></param>
        /// <returns></returns>
        public short GetZoomCommand(WsCameraCommand c1)
        {
            // Compares this level with the previous one in c1; for example, 5 against 2 returns 1,
            // and 1 against 2 returns -1.
            if (zoomLevel < c1.zoomLevel)
                return -1;
            if (zoomLevel > c1.zoomLevel)
                return 1;
            return 0;
        }
    }
    #endregion
}
