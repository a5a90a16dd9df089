namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ICM
{
    /// <summary>
    /// IED configuration migration dispatcher of this object type.
    /// </summary>
    public class ICMDispatcher : IIEDConfigurationMigration
    {
    }
}
