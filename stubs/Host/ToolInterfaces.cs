// Stand-in for the host framework (not the real host): tool, dispatcher and broker contracts, and document verbs.
using System.Collections;
using System.Collections.Generic;

namespace DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces
{
    /// <summary>Hands out the CMT dispatcher and type data broker of an object type.</summary>
    public interface ICMTBrokers
    {
    }

    /// <summary>CMT dispatcher of an object type.</summary>
    public interface ICMTDispatcher
    {
    }

    /// <summary>CMT type data broker of an object type.</summary>
    public interface ICMTTypeDataBroker
    {
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools
{
    /// <summary>Marks an object type that offers documents for its nodes.</summary>
    public interface IPCMDocumentViewer
    {
    }

    /// <summary>A document offered on a node: menu text and the document's path.</summary>
    public class PCMDocumentVerb
    {
        public PCMDocumentVerb(string text, string documentPath)
        {
            Text = text;
            DocumentPath = documentPath;
        }

        public string Text { get; }

        public string DocumentPath { get; }
    }

    /// <summary>The document verbs of a node, in the order they were added.</summary>
    public class PCMDocumentVerbCollection : IEnumerable<PCMDocumentVerb>
    {
        private readonly List<PCMDocumentVerb> verbs = new List<PCMDocumentVerb>();

        public int Count => verbs.Count;

        public PCMDocumentVerb this[int index] => verbs[index];

        public void Add(PCMDocumentVerb verb)
        {
            verbs.Add(verb);
        }

        public IEnumerator<PCMDocumentVerb> GetEnumerator()
        {
            return verbs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.CRW
{
    /// <summary>Hands out the common read/write transaction dispatcher of an object type.</summary>
    public interface IPCMTransactionDispatcherBroker
    {
    }

    /// <summary>Common read/write transaction dispatcher.</summary>
    public interface ITransactionDispatcher
    {
    }

    /// <summary>Marks an object type that takes part in common read/write.</summary>
    public interface IPCMCommonReadWriteEnabled
    {
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces
{
    /// <summary>Hands out the disturbance record dispatcher of an object type.</summary>
    public interface IPCMDRDispatcherBroker
    {
    }

    /// <summary>Disturbance record dispatcher.</summary>
    public interface IPCMDRDispatcher
    {
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability
{
    /// <summary>Hands out the graphical display editor capability of an object type.</summary>
    public interface IPCMGDECapabilityBroker
    {
    }

    /// <summary>Graphical display editor capability.</summary>
    public interface IPCMGDECapability
    {
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM
{
    /// <summary>Hands out the IED user management dispatcher of an object type.</summary>
    public interface IIEDUMDispatcherBroker
    {
    }

    /// <summary>IED user management dispatcher.</summary>
    public interface IIEDUMDispatcher
    {
    }

    /// <summary>IED user management type data broker.</summary>
    public interface IIEDUMTypeDataBroker
    {
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces
{
    /// <summary>Hands out the signal monitoring dispatcher of an object type.</summary>
    public interface IPCMSignalMonitoringDispatcherBroker
    {
    }

    /// <summary>Signal monitoring dispatcher.</summary>
    public interface IPCMSignalMonitoringDispatcher
    {
    }

    /// <summary>Hands out the event list dispatcher of an object type.</summary>
    public interface IPCMEventListDispatcherBroker
    {
    }

    /// <summary>Event list dispatcher.</summary>
    public interface IPCMEventListDispatcher
    {
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability
{
    /// <summary>Hands out the signal matrix tool capability of an object type.</summary>
    public interface IPCMSMTCapabilityBroker
    {
    }

    /// <summary>Signal matrix tool capability.</summary>
    public interface IPCMSMTCapability
    {
    }
}

namespace DRAVEVIO.PCM.Tools.ACTInterfaces
{
    /// <summary>Hands out the application configuration dispatchers of an object type.</summary>
    public interface IPCMACTDispatcherBroker
    {
    }

    /// <summary>Application configuration dispatcher.</summary>
    public interface IPCMACTDispatcher
    {
    }

    /// <summary>Configuration dispatcher.</summary>
    public interface IPCMConfigurationDispatcher
    {
    }
}

namespace DRAVEVIO.PCM.Tools.ICMInterfaces
{
    /// <summary>Hands out the IED configuration migration of an object type.</summary>
    public interface ICMBroker
    {
    }
}

namespace DRAVEVIO.PCM.Tools.LCT
{
    /// <summary>Hands out the LCT dispatcher of an object type.</summary>
    public interface ILCTDispatcherBroker
    {
    }

    /// <summary>LCT dispatcher.</summary>
    public interface ILCTDispatcher
    {
    }
}
