using DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.GDE
{
    /// <summary>
    /// Graphical display editor (GDE) capability of this object type.
    /// </summary>
    public class GDECapability : IPCMGDECapability
    {
    }
}
