// Stand-in for the host framework (not the real host): an IED instance of the configuration data server
// and its local HMI display, which keeps the display configuration as files hold it.
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;

namespace DRAVEVIO.PCM.Services
{
    /// <summary>The root IED object of a node in the configuration data server.</summary>
    public class IEDObject : IIED
    {
        public object LHMIDisplay { get; } = new LHMIDisplay();
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData
{
    /// <summary>The IED's local HMI display: its display configuration file and satellite SLD files.</summary>
    public class LHMIDisplay
    {
        /// <summary>Name of the display configuration file, as read.</summary>
        public string FileName { get; set; }

        /// <summary>What the display configuration file holds; null until one is read.</summary>
        public byte[] Configuration { get; set; }

        /// <summary>Satellite SLD files by file name.</summary>
        public Dictionary<string, byte[]> Satellites { get; } = new Dictionary<string, byte[]>();
    }
}
