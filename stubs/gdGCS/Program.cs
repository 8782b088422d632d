// Stand-in for the gdGCS host program: makes ~/gdGCS and its plug-ins folder, shows the main
// window and loads the plug-ins. Arguments: the vehicle's start position "lat lng alt" and,
// optionally, its battery level in percent.
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Utilities;

namespace gdGCS
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Directory.CreateDirectory(Settings.GetUserPluginsDirectory());
            double[] start = { 46.0569, 14.5058, 50, 100 };
            for (int i = 0; i < args.Length && i < start.Length; i++)
                start[i] = double.Parse(args[i], CultureInfo.InvariantCulture);
            MainView.MavInterface.MAV.cs.VehicleBatteryRemaining = (float)start[3];

            Application.EnableVisualStyles();
            MainView view = new MainView(new PointLatLngAlt(start[0], start[1], start[2]));
            view.LoadPlugins(Settings.GetUserPluginsDirectory());
            Application.Run(view);
        }
    }
}
