/*
 * Reports the plugin's name, menu path, host version string and widget flag to the host, and on
 * Run builds a single dockable tool window that later calls reuse.
 */
using GDPlugin;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Reflection;
using GMap.NET.WindowsForms;
using GMap.NET;
using System.Timers;
using MethodInvoker = System.Windows.Forms.MethodInvoker;
using Newtonsoft.Json;

using Dark = DarkUI.Controls;
using Darker = DarkUI.Docking;
using DarkUI.Docking;

namespace InspireClientPlugin {
    public class InspireClient : IPlugin {

        /// <summary>
        /// Stays null until Run first executes; after that it holds the one window that Run
        /// created.
        /// </summary>
        public DarkToolWindow pluginUI { get; set; }

        public string Name {
            get { return "Inspire Client"; }
        }

        public string MenuPath {
            get { return "View/Inspire Client"; }
        }

        public string gcsVersion {
            get { return "1.5.0.x"; }
        }

        public bool isWidget {
            get { return true; }
        }

        public bool isLicenseValidated { get; set; }

        public void Run() {
            // Only the first call builds the dock, so running the plugin again keeps the same
            // window.
            if (pluginUI == null) {

                pluginUI = new InspireClientDock();
                pluginUI.SerializationKey = "InspirePlugin";
            }
        }

        /// <summary>
        /// Empty, so closing and starting the host do no plugin work.
        /// </summary>
        public void RunOnClose() {
        }
        public void RunOnStart() {
        }
    }
}
