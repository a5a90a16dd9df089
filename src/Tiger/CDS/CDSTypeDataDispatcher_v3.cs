namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CDS
{
    /// <summary>
    /// CDS type data for frame version 2.4 and later (TigerObject.GetCDSTypeData picks it); it reads
    /// the same files as the older dispatcher.
    /// </summary>
    public class CDSTypeDataDispatcher_v3 : CDSTypeDataDispatcher
    {
    }
}
