/*
 * Payload shapes for the UAV status entity, with GeoJSON points for location and home position and
 * GeoJSON polygons for the geofence. The UAVStatus constructor gives every attribute a non-null
 * wrapper, so callers can fill it in field by field without null checks. The defaults chosen in
 * the smaller constructors keep a fresh status well-formed: points start at zero, and waypoint and
 * geofence lists start empty.
 */
namespace InspireClientPlugin.InspireAPI.Model
{

    class PropertyValue
    {
        /// <summary>
        /// Untyped, so whatever is assigned here is written out in its own JSON form.
        /// </summary>
        public object value;
    }
    
    class PropertyStructured
    {
        public string type;
        public GeoJsonValue value;

        public PropertyStructured()
        {
            type = "StructuredValue";
            // Starts as a Point at [0, 0, 0], so location and home position are never null.
            value = new GeoJsonValue();
        }
    }

    class GeoJsonValue
    {
        public string type { get; set; }
        public float[] coordinates { get; set; }
        public GeoJsonValue()
        {
            type = "Point";
            // Three entries in GeoJSON order: longitude, latitude, altitude.
            coordinates = new float[3];
        }
    }
    class FlightPathStatus
    {
        public string type { get; set; }
        public Waypoint[] value {get;set;}

        public FlightPathStatus()
        {
            type = "StructuredValue";
            // An empty array, so a path with no waypoints appears as an empty list rather than
            // null.
            value = new Waypoint[0];
        }
    }

    class Waypoint
    {
        public int waypointNo { get; set; }
        public GeoJsonValue geometry { get; set; }

    }

    class GeoFenceStatus
    {
        public string type { get; set; }
        public GeoFenceItem[] value { get; set; }

        public GeoFenceStatus()
        {
            type = "GeoFence";
            value = new GeoFenceItem[0];
        }
    }
    class GeoFenceItem
    {
        public bool inclusion { get; set; }
        public GeoJsonValuePolygon geometry { get; set; }

    }

    class GeoJsonValuePolygon
    {
        public string type { get; set; }
        /// <summary>
        /// A rectangular array of rings × points × coordinates, so every ring must hold the same
        /// number of points; the constructor leaves it null.
        /// </summary>
        public float[,,] coordinates { get; set; }
        public GeoJsonValuePolygon()
        {
            type = "Polygon";
        }
    }

    class UAVStatus: DataEntity<UAVStatus>
    {
        // initialized on constructor
        public PropertyValue name { get; set; }
        // initialized on constructor
        public PropertyStructured location { get; set; }
        // initialized on constructor
        public PropertyStructured homePosition { get; set; }
        // initialized on constructor
        public PropertyValue heading { get; set; }
        // initialized on constructor
        public PropertyValue groundSpeed { get; set; }
        // initialized on constructor
        public PropertyValue nextWaypoint { get; set; }

        // initialized on constructor
        public PropertyValue verticalSpeed { get; set; }
        // initialized on constructor
        public PropertyValue flightStatus { get; set; }       
        // initialized on constructor
        public PropertyValue isRecordingVideo { get; set; }
        // initialized on constructor
        public PropertyValue isArmed { get; set; }
        // initialized on constructor
        public PropertyValue fuel { get; set; }
        // initialized on constructor
        public PropertyValue lastAssignedMissionId { get; set; }

        // initialized on constructor
        public FlightPathStatus calculatedFlightPath { get; set; }
        // initialized on constructor
        public GeoFenceStatus geoFence { get; set; }


        
        public UAVStatus(string Name)
        {
            // Only name receives a value; every other wrapper starts with a null value or the
            // zeroed defaults above, and there is no parameterless constructor.
            name = new PropertyValue() { value = Name};
            location = new PropertyStructured();
            homePosition = new PropertyStructured();
            heading = new PropertyValue();
            groundSpeed = new PropertyValue();
            verticalSpeed = new PropertyValue();
            nextWaypoint = new PropertyValue();
            flightStatus = new PropertyValue();
            isRecordingVideo = new PropertyValue();
            isArmed = new PropertyValue();
            fuel = new PropertyValue();
            lastAssignedMissionId = new PropertyValue();
            calculatedFlightPath = new FlightPathStatus();
            geoFence = new GeoFenceStatus();
        }
    }
}
