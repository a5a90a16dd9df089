using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CRW
{
    /// <summary>
    /// Common read/write transaction dispatcher of this object type.
    /// </summary>
    public class TransactionDispatcher : ITransactionDispatcher
    {
    }
}
