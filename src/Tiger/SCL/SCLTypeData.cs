using System.Collections.Generic;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.SCL
{
    /// <summary>
    /// SCL type data of an IED, read from its loaded AD document (frame version 2.0).
    /// </summary>
    public class SCLTypeData : ISCLTypeData
    {
        public SCLTypeData(IPCMNavigatorStructureObject nso, ref List<string> tempFolders, XmlDocument adTypeData)
        {
            Nso = nso;
            TempFolders = tempFolders;
            AdTypeData = adTypeData;
        }

        /// <summary>The node the type data belongs to.</summary>
        public IPCMNavigatorStructureObject Nso { get; }

        /// <summary>The owner's list of temporary folders; folders made for this type data go here so the owner can delete them.</summary>
        public List<string> TempFolders { get; }

        /// <summary>The node's AD document.</summary>
        public XmlDocument AdTypeData { get; }
    }
}
