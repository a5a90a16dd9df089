using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities
{
    /// <summary>
    /// Reads and writes parameters and files of the IED through the host's communication.
    /// </summary>
    public class CommunicationHelper
    {
        public void BeginSession(IPCMNavigatorStructureObject iedNso)
        {
            throw new NotImplementedException();
        }

        public void EndSession()
        {
            throw new NotImplementedException();
        }

        public bool? IsDeviceOnline(IPCMNavigatorStructureObject nso)
        {
            throw new NotImplementedException();
        }

        public bool ReadFileFromIED(IPCMNavigatorStructureObject nso, string localPath, string user, string password, bool flag)
        {
            throw new NotImplementedException();
        }

        public bool WriteFileToIED(IPCMNavigatorStructureObject nso, string remotePath, string localPath, string user, string password, bool flag)
        {
            throw new NotImplementedException();
        }

        public PCMParameterDescription[] ReadParameter(IPCMNavigatorStructureObject nso, List<string> parameterNames, OperatorLevels level)
        {
            throw new NotImplementedException();
        }

        public bool WriteParameter(IPCMNavigatorStructureObject nso, List<PCMParameterDescription> parameters, OperatorLevels level)
        {
            throw new NotImplementedException();
        }
    }
}
