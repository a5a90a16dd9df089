using DRAVEVIO.PCM.Tools.ACTInterfaces;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ACT
{
    /// <summary>
    /// ACT dispatcher of this object type.
    /// </summary>
    public class ACTDispatcher : IPCMACTDispatcher
    {
    }
}
