using System.Collections.Generic;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.SCL
{
    /// <summary>
    /// SCL type data for frame versions other than 2.0 that are not served by SCLTypeData_4.
    /// </summary>
    public class SCLTypeData_2 : SCLTypeData
    {
        public SCLTypeData_2(IPCMNavigatorStructureObject nso, ref List<string> tempFolders, XmlDocument adTypeData)
            : base(nso, ref tempFolders, adTypeData)
        {
        }
    }
}
