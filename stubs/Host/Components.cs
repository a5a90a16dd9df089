// Stand-in for the maker's separate components (not the real ones): configuration wizard, fault record tool,
// load profile tool, update tool, and the signal monitoring, disturbance record and event list dispatchers.
// The tools are plain windows captioned with the node; the dispatchers carry no behaviour of their own.
using System.Windows.Forms;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.FI.ConfigurationWizardTiger
{
    /// <summary>Configuration wizard component of the object type.</summary>
    public class ConfigurationWizardTiger : IPCMConfigurationWizard
    {
    }
}

namespace DRAVEVIO.FI.FaultRecordTool
{
    /// <summary>Fault record tool window of a node.</summary>
    public class faultForm1 : Form
    {
        public faultForm1(IPCMNavigatorStructureObject nso)
        {
            Text = "Fault record tool - " + nso.Caption;
        }
    }
}

namespace DRAVEVIO.FI.LoadProfileTool
{
    /// <summary>Load profile tool window of a node.</summary>
    public class LPRMain : Form
    {
        public LPRMain(IPCMNavigatorStructureObject nso)
        {
            Text = "Load profile tool - " + nso.Caption;
        }
    }
}

namespace DRAVEVIO.FI.Tiger.UpdateTool
{
    /// <summary>Update tool: starting it for a node reports the start.</summary>
    public class UpdateTool
    {
        public UpdateTool(IPCMNavigatorStructureObject nso)
        {
            Nso = nso;
            new PCMToolMessage("Update tool started for " + nso.Caption, Category.Information);
        }

        public IPCMNavigatorStructureObject Nso { get; }
    }
}

namespace DRAVEVIO.FI.SignalMonitoringDispatcher
{
    /// <summary>Signal monitoring dispatcher component.</summary>
    public class SignalMonitoringDispatcherTiger : IPCMSignalMonitoringDispatcher
    {
    }
}

namespace DRAVEVIO.FI.DRCommDispatcherTiger
{
    /// <summary>Disturbance record dispatcher component handed out for frame version 2.0 (or none).</summary>
    public class DRCommDispatcherTiger : IPCMDRDispatcher
    {
    }

    /// <summary>Disturbance record dispatcher component for the other frame versions.</summary>
    public class DRCommDispatcherTiger_2 : IPCMDRDispatcher
    {
    }
}

namespace DRAVEVIO.FI.EventDispatcher.Tiger
{
    /// <summary>Event list dispatcher component of a node.</summary>
    public class EventDispatcher : IPCMEventListDispatcher
    {
        public EventDispatcher(IPCMNavigatorStructureObject nso)
        {
            Nso = nso;
        }

        public IPCMNavigatorStructureObject Nso { get; }
    }
}
