using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CMT
{
    /// <summary>
    /// Communication management (CMT) dispatcher of this object type.
    /// </summary>
    public class CMTDispatcher : ICMTDispatcher
    {
        public CMTDispatcher(IPCMKernel kernel)
        {
            Kernel = kernel;
        }

        /// <summary>The kernel the dispatcher works with.</summary>
        public IPCMKernel Kernel { get; }
    }
}
