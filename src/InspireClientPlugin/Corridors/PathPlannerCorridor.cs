/*
 * Keeps an in-memory list of corridors, each a numbered sequence of points, and moves it to and
 * from an indented JSON file wrapped in a CorridorPlan header. PushCorridorPointById builds
 * corridors one point at a time, keyed by the Corridor ID. GetCorridorColor and GetCorridorPath
 * instead look corridors up by their position in the list, so an ID and a list index only coincide
 * when corridors were added with IDs 0, 1, 2 in that order. Loading replaces the whole collection,
 * and saving writes whatever it currently holds.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utilities;

namespace InspireClientPlugin.Corridors
{

    public sealed class PathPlannerCorridor
    {

        List<Corridor> CorridorCollection;

        public int CorridorsCount => CorridorCollection.Count();

        public PathPlannerCorridor()
        {
            CorridorCollection = new List<Corridor>();
        }

        public bool LoadCorridorsFromFile(string filename)
        {
            try
            {
                // Deserialisation and the list copy both happen before Clear, so a missing file,
                // bad JSON, a null plan or a null Corridors list throws here, is swallowed, and
                // returns false with the existing corridors left in place.
                CorridorPlan savedCorridors = JsonConvert.DeserializeObject<CorridorPlan>(File.ReadAllText(filename));
                List<Corridor> loadedCorridors = new List<Corridor>(savedCorridors.Corridors);
                Clear();
                CorridorCollection = loadedCorridors;
                return true;
            }
            catch
            {
            }
            return false;
        }

        public bool SaveCorridorsToFile(string filename)
        {
            // fileType and version are written on every save, but LoadCorridorsFromFile does not
            // check them.
            CorridorPlan cp = new CorridorPlan
            {
                fileType = "Corridors",
                version = 1,
                Corridors = CorridorCollection,
            };
            try
            {
                string json = JsonConvert.SerializeObject(cp, Formatting.Indented);
                File.WriteAllText(filename, json);
                return true;
            }
            catch
            {
            }
            return false;
        }

        public void PushCorridorPointById(int id, PointLatLngAlt corridorPoint)
        {

            // Corridor is a struct, so Find returns a copy; the copy shares the same
            // CorridorPoints list, which is why adding to it updates the stored corridor.
            if (CorridorCollection.Any(x => x.ID == id))
            {
                Corridor corridor = CorridorCollection.Find(x => x.ID == id);
                corridor.CorridorPoints.Add(corridorPoint);
            }
            else
            {
                // A first point for an unknown ID appends a new corridor at the end of the list;
                // for example, pushing to ID 7 in an empty collection places that corridor at
                // index 0.
                CorridorCollection.Add(new Corridor
                {
                    ID = id,
                    CorridorPoints = new List<PointLatLngAlt>()
                });

                Corridor corridor = CorridorCollection.Find(x => x.ID == id);
                corridor.CorridorPoints.Add(corridorPoint);
            }

            return;
        }

        public System.Drawing.Color GetCorridorColor(int id)
        {

            // id is used as the list index, not as Corridor.ID; a corridor with no points reports
            // white, and an index outside 0..Count-1 throws IndexOutOfRangeException.
            if (id >= 0 && id < CorridorCollection.Count)
            {
                if (CorridorCollection[id].CorridorPoints.Count > 0)
                {
                    // The colour comes from the first point only.
                    return CorridorCollection[id].CorridorPoints[0].color;
                }
                else
                {
                    return System.Drawing.Color.White;
                }
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        public Corridor GetCorridorPath(int id)
        {

            if (id >= 0 && id < CorridorCollection.Count)
            {
                // Returns a struct copy whose CorridorPoints list is still shared with the stored
                // corridor.
                return CorridorCollection[id];
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        public bool Clear()
        {
            CorridorCollection.Clear();
            // Always true once List.Clear has run.
            return CorridorCollection.Count == 0;
        }
    }

    class CorridorPlan
    {
        public string fileType { get; set; }
        public int version { get; set; }
        public List<Corridor> Corridors { get; set; }
    };

    public struct Corridor
    {
        public int ID { get; set; }
        public List<PointLatLngAlt> CorridorPoints { get; set; }

        /// <summary>
        /// Converts each point with ToPointLatLng and keeps their order; a default Corridor, whose
        /// CorridorPoints is null, throws from the foreach.
        /// </summary>
        public List<GMap.NET.PointLatLng> ToPLL()
        {
            List<GMap.NET.PointLatLng> list = new List<GMap.NET.PointLatLng>();
            foreach (PointLatLngAlt i in CorridorPoints)
            {
                list.Add(i.ToPointLatLng());
            }
            return list;
        }
    }
}
