using DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.IEDUM
{
    /// <summary>
    /// IED user management dispatcher of this object type.
    /// </summary>
    public class IEDUMDispatcher : IIEDUMDispatcher
    {
    }
}
