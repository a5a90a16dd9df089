using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.SMTCapability
{
    /// <summary>
    /// Signal matrix tool (SMT) capability of this object type.
    /// </summary>
    public class SMTCapability : IPCMSMTCapability
    {
    }
}
