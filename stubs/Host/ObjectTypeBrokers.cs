// Stand-in for the host framework (not the real host): object type broker contracts.
using System.Collections;

namespace DRAVEVIO.PCM.ObjectTypes
{
    /// <summary>Host contract: the object type hands out language-mapped parameter data.</summary>
    public interface IPCMGetLanguageMappedParameterDataBroker
    {
    }

    /// <summary>Host contract: the object type lists the cultures it supports.</summary>
    public interface IPCMLanguageMappingBroker
    {
        ArrayList GetSupportedCultures();
    }

    /// <summary>Host contract: the object type hands out menus for communication.</summary>
    public interface IPCMMenuForCommunicationBroker
    {
    }

    /// <summary>Host contract: the object type hands out parameters for communication.</summary>
    public interface IPCMParameterForCommunicationBroker
    {
    }
}
