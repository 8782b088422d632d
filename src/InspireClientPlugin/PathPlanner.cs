/*
 * Plans a mission between two points by feeding start, target, the current mission's geofences and
 * any corridors into the shared native planner, then turning its output into a Locationwp list.
 * Inputs are pushed in order: GetInstance clears the planner, then waypoints, fences and corridors
 * are added before setPathType and getPoints run. It returns null when the limits are rejected or
 * fewer than two points come back; otherwise distance holds the summed leg lengths.
 */
using gdGCS.MissionStorage;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using InspireClientPlugin.Corridors;
using Utilities;

namespace InspireClientPlugin
{
    public static class PathPlanner
    {
        public static List<Locationwp> PlanMission(PointLatLngAlt startPosition, PointLatLngAlt targetPosition, out double distance, double maxAGL = 80, double minAGL = 50, PathPlannerCorridor corridor = null)
        {
            List<PointLatLngAlt> waylist = new List<PointLatLngAlt>(){startPosition,targetPosition};
            PathPlannerWrapper planner = PathPlannerWrapper.GetInstance();
            for (int i = 0; i < waylist.Count; i++)
            {
                double alt = waylist[i].Alt;
                double lat = waylist[i].Lat;
                double lng = waylist[i].Lng;

                planner.addWaypoint(lat, lng, alt);
            }

            pushGeofences(ref planner);
            pushCorridors(ref planner, corridor);

            int maxVeh = 5;
            int stepSize = 10000;
            int maxVehMin = 2;
            distance = 0;
            // Checked only after all inputs are already in the planner; they stay there until the
            // next GetInstance clears them. minAGL 10, for example, returns null with distance 0.
            // maxVeh, stepSize and maxVehMin are fixed here, so their checks always pass.
            if (maxAGL > 2000 || maxAGL<minAGL || minAGL < 20 || maxAGL < minAGL || maxVeh <= maxVehMin || stepSize < 1000 || waylist.Count <= 1) { return null; }

            // In the wrapper's signature stepSize fills the m_it position and maxVeh fills
            // step_size.
            planner.setPathType(true, minAGL, maxAGL, stepSize, maxVeh);
            planner.getPoints();
            if(planner.lats.Count() < 2)
            {
                return null;
            }
            List<Locationwp> waypoints = new List<Locationwp>();
            for (int i = 0; i < planner.lats.Length; i++)
            {
                Locationwp newLocation = new Locationwp();
                newLocation.lat = planner.lats[i];
                newLocation.lng = planner.lngs[i];
                // Altitude is truncated to an int, so 57.9 becomes 57; the distance sum below uses
                // these truncated values.
                newLocation.alt = (int)planner.alts[i];
                newLocation.p4 = float.NaN;
                newLocation.frame = (byte)MAVLink.MAV_FRAME.GLOBAL_RELATIVE_ALT;
                // The first point becomes TAKEOFF with p2 = 3 and the last becomes LOITER_UNLIM,
                // both keeping p4 = NaN. Every point between them is a WAYPOINT whose p4 is the
                // bearing toward the target.
                if (i == 0)
                {
                    newLocation.id = (ushort)MAVLink.MAV_CMD.TAKEOFF;
                    newLocation.p2 = 3;
                }
                else if (i == planner.lats.Length - 1)
                {
                    newLocation.id = (ushort)MAVLink.MAV_CMD.LOITER_UNLIM;
                }
                else
                {
                    newLocation.id = (ushort)MAVLink.MAV_CMD.WAYPOINT;
                    newLocation.p4 = (float)newLocation.toLatLonAlt().GetBearing(targetPosition);
                }
                waypoints.Add(newLocation);
                // Adds the distance from the previous point to this one, so the total covers every
                // leg in path order.
                if (i > 0)
                {
                    PointLatLngAlt p1 = new PointLatLngAlt(waypoints[i].lat, waypoints[i].lng, waypoints[i].alt);
                    distance += p1.GetDistance(new PointLatLngAlt(waypoints[i-1].lat, waypoints[i-1].lng, waypoints[i-1].alt));
                }
            }
            return waypoints;
        }

        /// <summary>
        /// Corridor i's points are all tagged with id i, so each corridor reaches the planner as
        /// one group.
        /// </summary>
        private static void pushCorridors(ref PathPlannerWrapper p, PathPlannerCorridor corridor)
        {
            if (corridor == null) return;
            if (corridor.CorridorsCount == 0) return;
            for (int i = 0; i < corridor.CorridorsCount; i++)
            {
                foreach (var point in corridor.GetCorridorPath(i).CorridorPoints)
                {
                    p.addCorridor(point.Lat, point.Lng, point.Alt, i);
                }
            }
        }

        /// <summary>
        /// Circle fences are sent as one addFence with their radius; polygon fences send one
        /// addFence per vertex, all with the same id and radius -1. Inclusion and exclusion ids are
        /// counted separately, each starting at 0: an exclusion circle, an inclusion polygon and an
        /// exclusion polygon get ids excl 0, incl 0 and excl 1. A fence of any other type sends
        /// nothing but still advances exclCnt.
        /// </summary>
        private static void pushGeofences(ref PathPlannerWrapper p)
        {
            int inclCnt = 0;
            int exclCnt = 0;
            bool inclusion = false;
            foreach (GeoFence geoFence in gdGCS.MainView.Mission.GetGeoFences())
            {

                if (geoFence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_EXCLUSION || geoFence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION)
                {
                    double lat = geoFence.Waypoint.toLatLonAlt().Lat;
                    double lng = geoFence.Waypoint.toLatLonAlt().Lng;
                    double alt = geoFence.Waypoint.toLatLonAlt().Alt;
                    double radius = geoFence.Waypoint.p1;

                    if (geoFence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_CIRCLE_INCLUSION)
                    {
                        inclusion = true;
                        p.addFence(lat, lng, alt, inclCnt, radius, inclusion);
                    }
                    else
                    {
                        p.addFence(lat, lng, alt, exclCnt, radius, inclusion);
                    }
                }
                else if (geoFence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION || geoFence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_EXCLUSION)
                {
                    foreach (PointLatLngAlt point in geoFence.Bounds)
                    {
                        double alt = point.Alt;
                        double lat = point.Lat;
                        double lng = point.Lng;

                        if (geoFence.Waypoint.id == (ushort)MAVLink.MAV_CMD.FENCE_POLYGON_VERTEX_INCLUSION)
                        {
                            inclusion = true;
                            p.addFence(lat, lng, alt, inclCnt, -1, inclusion);
                        }
                        else
                        {
                            p.addFence(lat, lng, alt, exclCnt, -1, inclusion);
                        }
                    }
                }



                if (inclusion)
                {
                    inclCnt++;
                }
                else
                {
                    exclCnt++;
                }

                // Reset so that the next fence is counted as an exclusion unless it sets the flag
                // again.
                inclusion = false;
            }
        }
    }
}
