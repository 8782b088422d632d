// Stand-in for the gdGCS plug-in contract (GDPlugin): what the host calls on a plug-in it loads.
using DarkUI.Docking;

namespace GDPlugin
{
    public interface IPlugin
    {
        string MenuPath { get; }

        DarkToolWindow pluginUI { get; set; }

        void Run();

        void RunOnStart();

        void RunOnClose();
    }
}
