using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CMT
{
    /// <summary>
    /// Communication management (CMT) type data broker of this object type.
    /// </summary>
    public class CMTTypeDataBroker : ICMTTypeDataBroker
    {
    }
}
