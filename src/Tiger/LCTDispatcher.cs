using DRAVEVIO.PCM.Tools.LCT;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger
{
    /// <summary>
    /// LCT dispatcher of this object type.
    /// </summary>
    public class LCTDispatcher : ILCTDispatcher
    {
    }
}
