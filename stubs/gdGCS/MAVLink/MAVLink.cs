// Stand-in for the host's MAVLink library: the command and frame enums that the plug-in uses,
// with MAVLink's own numbers.
namespace MAVLink
{
    public enum MAV_CMD : ushort
    {
        WAYPOINT = 16,
        LOITER_UNLIM = 17,
        LOITER_TIME = 19,
        LAND = 21,
        TAKEOFF = 22,
        LAST = 95,
        DO_REPOSITION = 192,
        DO_SET_ROI_LOCATION = 195,
        DO_SET_ROI_NONE = 197,
        DO_DIGICAM_CONTROL = 203,
        FENCE_POLYGON_VERTEX_INCLUSION = 5001,
        FENCE_POLYGON_VERTEX_EXCLUSION = 5002,
        FENCE_CIRCLE_INCLUSION = 5003,
        FENCE_CIRCLE_EXCLUSION = 5004
    }

    public enum MAV_FRAME : byte
    {
        GLOBAL_RELATIVE_ALT = 3
    }
}
