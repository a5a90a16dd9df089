using DRAVEVIO.PCM.Tools.ACTInterfaces;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CDS
{
    /// <summary>
    /// Configuration (CDS) dispatcher of this object type.
    /// </summary>
    public class CDSDispatcher : IPCMConfigurationDispatcher
    {
    }
}
