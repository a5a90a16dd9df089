using System;
using System.Collections.Generic;
using System.IO;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities
{
    /// <summary>
    /// Reads and writes parameters and files of the IED through the host's communication service
    /// ("CommunicationServer"). A file on the IED has the name of the local file it is read to.
    /// </summary>
    public class CommunicationHelper
    {
        private const string CommunicationService = "CommunicationServer";

        // The node connected to, or null.
        private IPCMNavigatorStructureObject connectedNso;

        public void BeginSession(IPCMNavigatorStructureObject iedNso)
        {
            Server(iedNso).Connect(iedNso);
            connectedNso = iedNso;
        }

        /// <summary>Ends the connection made last; without one it does nothing.</summary>
        public void EndSession()
        {
            if (connectedNso != null)
                Server(connectedNso).Disconnect(connectedNso);
            connectedNso = null;
        }

        /// <summary>True or false as the device answers; null when the host has no device for the node.</summary>
        public bool? IsDeviceOnline(IPCMNavigatorStructureObject nso)
        {
            IPCMCommunicationServer server = Server(nso);
            return server != null ? server.IsOnline(nso) : null;
        }

        /// <summary>Copies the IED file named like localPath's file name to localPath; false when that fails.</summary>
        public bool ReadFileFromIED(IPCMNavigatorStructureObject nso, string localPath, string user, string password, bool flag)
        {
            try
            {
                File.WriteAllBytes(localPath, Server(nso).ReadFile(nso, Path.GetFileName(localPath)));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Copies localPath to remotePath on the IED; false when that fails.</summary>
        public bool WriteFileToIED(IPCMNavigatorStructureObject nso, string remotePath, string localPath, string user, string password, bool flag)
        {
            try
            {
                Server(nso).WriteFile(nso, remotePath, File.ReadAllBytes(localPath));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The values of the named parameters, in order; throws when the device cannot give them.</summary>
        public PCMParameterDescription[] ReadParameter(IPCMNavigatorStructureObject nso, List<string> parameterNames, OperatorLevels level)
        {
            return Server(nso).ReadParameters(nso, parameterNames);
        }

        /// <summary>Writes the values; throws when the device cannot take them.</summary>
        public bool WriteParameter(IPCMNavigatorStructureObject nso, List<PCMParameterDescription> parameters, OperatorLevels level)
        {
            Server(nso).WriteParameters(nso, parameters);
            return true;
        }

        private static IPCMCommunicationServer Server(IPCMNavigatorStructureObject nso)
        {
            return (IPCMCommunicationServer)nso.Kernel.GetServiceTool(CommunicationService);
        }
    }
}
