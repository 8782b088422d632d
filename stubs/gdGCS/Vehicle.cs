// Stand-in for the gdGCS host's vehicle link: there is no drone, so the "vehicle" is this state
// object; each command sent to it is printed on standard output and applied to the state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using gdGCS.CurrentState;
using GMap.NET;
using MAVLink;

namespace gdGCS.CurrentState
{
    public class ArmingStateEventArgs : EventArgs
    {
        public bool isArmed;
    }

    public class VehicleState
    {
        public event EventHandler<ArmingStateEventArgs> OnArmingStateChanged;
        public event EventHandler OnFlightModeChanged;

        public bool IsVehicleArmed;
        public string VehicleFlightMode = "STABILIZE";
        public double VehicleLatitude;
        public double VehicleLongitude;
        public float VehicleAltitude;
        public float VehicleYaw;
        public float VehicleGroundSpeed;
        public float VerticalSpeed;
        public float VehicleBatteryRemaining = 100;
        public int NextWaypoint;
        public int NV_Mode;
        public int NV_RecState;
        public int NV_SensorState;
        public int timeInAir;
        public PointLatLng VehicleHomeLatLon;
        public List<string> messages = new List<string>();

        public PointLatLng VehiclePosition
        {
            get { return new PointLatLng(VehicleLatitude, VehicleLongitude); }
        }

        internal void SetArmed(bool armed)
        {
            IsVehicleArmed = armed;
            OnArmingStateChanged?.Invoke(this, new ArmingStateEventArgs { isArmed = armed });
        }

        internal void SetFlightMode(string mode)
        {
            VehicleFlightMode = mode;
            OnFlightModeChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace gdGCS
{
    public class MAVState
    {
        public VehicleState cs = new VehicleState();
    }

    public class MavLinkInterface
    {
        public MAVState MAV = new MAVState();

        private static bool Connected
        {
            get { return MainView.GetInstance() != null && MainView.GetInstance().IsConnected; }
        }

        public void setFlightModeAndValidate(string mode)
        {
            if (!Connected)
                throw new InvalidOperationException("No vehicle connected");
            Console.WriteLine("MODE " + mode);
            MAV.cs.SetFlightMode(mode);
        }

        public bool doARM(bool armit)
        {
            if (!Connected)
                return false;
            Console.WriteLine("ARM " + armit);
            MAV.cs.SetArmed(armit);
            return true;
        }

        public bool doCommand(MAV_CMD actionid, float p1, float p2, float p3, float p4, float p5, float p6, float p7, bool requireack = true)
        {
            return doCommandFast(actionid, p1, p2, p3, p4, p5, p6, p7, requireack);
        }

        public bool doCommandFast(MAV_CMD actionid, float p1, float p2, float p3, float p4, float p5, float p6, float p7, bool requireack = false, bool noRetry = false)
        {
            if (!Connected)
                return false;
            float[] p = { p1, p2, p3, p4, p5, p6, p7 };
            Console.WriteLine("COMMAND " + actionid + " " + string.Join(" ", p.Select(v => v.ToString(CultureInfo.InvariantCulture))));
            VehicleState cs = MAV.cs;
            if (actionid == MAV_CMD.DO_DIGICAM_CONTROL)
            {
                if (p1 == 0)
                    cs.NV_Mode = (int)p2;
                else if (p1 == 2)
                    cs.NV_RecState = (int)p2;
                else if (p1 == 3)
                    cs.NV_SensorState = (int)p2;
            }
            else if (actionid == MAV_CMD.DO_REPOSITION)
            {
                if (!float.IsNaN(p4))
                    cs.VehicleYaw = (float)(p4 * 180.0 / Math.PI);
                if (!float.IsNaN(p5) && !float.IsNaN(p6))
                {
                    cs.VehicleLatitude = p5;
                    cs.VehicleLongitude = p6;
                }
                if (!float.IsNaN(p7))
                    cs.VehicleAltitude = p7;
            }
            return true;
        }
    }
}
