using DRAVEVIO.PCM.PCMInterfaces.Connectivity;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.SCL
{
    /// <summary>
    /// SCL dispatcher of this object type.
    /// </summary>
    public class SCLDispatcher : ISCLDispatcher
    {
    }
}
