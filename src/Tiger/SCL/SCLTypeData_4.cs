using System.Collections.Generic;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.SCL
{
    /// <summary>
    /// SCL type data for frame version 2.4, 2.8 and later.
    /// </summary>
    public class SCLTypeData_4 : SCLTypeData
    {
        public SCLTypeData_4(IPCMNavigatorStructureObject nso, ref List<string> tempFolders, XmlDocument adTypeData)
            : base(nso, ref tempFolders, adTypeData)
        {
        }
    }
}
