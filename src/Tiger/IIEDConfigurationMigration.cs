namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger
{
    /// <summary>
    /// Migrates an IED configuration between versions.
    /// </summary>
    public interface IIEDConfigurationMigration
    {
    }
}
