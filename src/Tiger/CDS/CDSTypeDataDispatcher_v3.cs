namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CDS
{
    /// <summary>
    /// CDS type data for frame version 2.4 and later.
    /// </summary>
    public class CDSTypeDataDispatcher_v3 : CDSTypeDataDispatcher
    {
    }
}
