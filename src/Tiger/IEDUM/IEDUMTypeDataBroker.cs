using DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.IEDUM
{
    /// <summary>
    /// IED user management type data broker of this object type.
    /// </summary>
    public class IEDUMTypeDataBroker : IIEDUMTypeDataBroker
    {
    }
}
