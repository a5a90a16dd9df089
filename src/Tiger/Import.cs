using System;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger
{
    /// <summary>
    /// Imports a preconfiguration file into an IED.
    /// </summary>
    public class Import
    {
        public void ImportPreConfiguration(IPCMNavigatorStructureObject nso, bool flag1, bool flag2, string fileName)
        {
            throw new NotImplementedException();
        }
    }
}
