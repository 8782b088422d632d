/*
 * Wraps one native instance from PathPlanner.dll behind a lazily created singleton whose
 * GetInstance also clears the previous inputs. Callers add waypoints, fences and corridors, set
 * the path type, then call getPoints, which copies three native arrays into the public lats, lngs
 * and alts fields. The finalizer deletes the native instance once mDelete is set, which the
 * constructor always does.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Utilities;

namespace InspireClientPlugin
{
    public sealed class PathPlannerWrapper
    {
        private IntPtr mInstance;
        private bool mDelete;
        /// <summary>
        /// Filled only by getPoints and replaced as a whole on each call; index i in lats, lngs and
        /// alts describes the same point.
        /// </summary>
        public double[] lats;
        public double[] lngs;
        public double[] alts;
        public int zone;

        #region library imports
        [DllImport("PathPlanner.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr p_initInstance(string srtmPath);

        [DllImport("PathPlanner.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void p_deleteInstance(IntPtr instance);

        [DllImport("PathPlanner.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void p_cleanup(IntPtr instance);

        [DllImport("PathPlanner.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr p_getLats(IntPtr instance);

        [DllImport("PathPlanner.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr p_getArray(IntPtr instance, out int length, out IntPtr array);

        [DllImport("PathPlanner.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr p_getLongs(IntPtr instance);

        [DllImport("PathPlanner.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr p_addWaypoint(IntPtr instance, double x, double y, double z);

        [DllImport("PathPlanner.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr p_addFence(IntPtr instance, double x, double y, double z, int id, double radius, bool inclusion);

        [DllImport("PathPlanner.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr p_addCorridor(IntPtr instance, double x, double y, double z, int id);

        [DllImport("PathPlanner.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr p_setPathType(IntPtr instance, bool type, double clearence, double max_agl, int m_it, int step_size);

        [DllImport("PathPlanner.dll", CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr p_getPoints(IntPtr instance, out int length, out IntPtr array1, out IntPtr array2, out IntPtr array3);

        #endregion
        private PathPlannerWrapper()
        {
            // Changes the whole process's current directory to the plugins directory before the
            // first native call, which is the point where PathPlanner.dll gets loaded.
            Directory.SetCurrentDirectory(Settings.GetUserPluginsDirectory());
            // Gives the native planner the SRTM data directory with a trailing separator.
            mInstance = p_initInstance(srtm.datadirectory + Path.DirectorySeparatorChar);
            mDelete = true;
        }

        ~PathPlannerWrapper()
        {
            if (mDelete == true)
            {
                p_deleteInstance(this.mInstance);
            }
        }

        private static PathPlannerWrapper _instance = null;

        /// <summary>
        /// Returns an instance of this singleton.
        /// </summary>
        public static PathPlannerWrapper GetInstance()
        {
            // Every call clears the native inputs, even when the instance is reused, so a caller
            // must get the instance first and then add all its data; a second caller getting it
            // would wipe the first caller's input.
            if (_instance == null)
                 _instance = new PathPlannerWrapper();

            _instance.Cleanup();
            return _instance;
        }


        

        public void addWaypoint(double x, double y, double z)
        {
            p_addWaypoint(mInstance, x, y, z);
        }
        public void addFence(double x, double y, double z, int id,double radius, bool inclusion)
        {
            p_addFence(mInstance, x, y, z, id, radius,inclusion);
        }

        public void addCorridor(double x, double y, double z, int id)
        {
            p_addCorridor(mInstance, x, y, z, id);
        }

        public void setPathType(bool type, double clearence, double max_agl, int m_it, int step_size)
        {
            p_setPathType(mInstance, type, clearence, max_agl, m_it, step_size);
        }

        public void Cleanup()
        {
            p_cleanup(mInstance);
        }
        
        public void getPoints()
        {
            int length;
            IntPtr array1;
            IntPtr array2;
            IntPtr array3;
            // The native side returns one length for all three arrays.
            p_getPoints(mInstance, out length, out array1, out array2, out array3);
            // Each call copies into new managed arrays, so results held by a caller are not
            // changed by later native calls.
            lats = new double[length];
            Marshal.Copy(array1,lats, 0,length);
            lngs = new double[length];
            Marshal.Copy(array2, lngs, 0, length);
            alts = new double[length];
            Marshal.Copy(array3, alts, 0, length);
        }
    }
}
