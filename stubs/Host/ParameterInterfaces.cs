// Stand-in for the host framework (not the real host): parameter data server, parameter tool and communication contracts.
using System.Collections;
using System.Collections.Generic;

namespace DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer
{
    /// <summary>Hands out the parameter type data of an object type.</summary>
    public interface IPCMParameterTypeDataBroker
    {
    }

    /// <summary>Tells which version of the parameter type data interface an object type offers.</summary>
    public interface IPCMParameterTypeDataInterfaceVersionBroker
    {
    }

    /// <summary>Version of the parameter type data interface.</summary>
    public enum ParameterTypeDataInterfaceVersion
    {
        V3
    }

    /// <summary>One entry of a parameter menu tree: a sub-menu, or a leaf linked to a parameter.</summary>
    public interface IParameterMenu
    {
        string Name { get; }
        string Caption { get; }
        string LinkedParameter { get; }
        IParameterMenu Parent { get; }
        IList Menus { get; }
    }

    /// <summary>Type data of one parameter.</summary>
    public interface IParameterTypeData
    {
        string NativeName { get; }
    }

    /// <summary>Parameter type data with the parameter's function.</summary>
    public interface IParameterTypeData_v11 : IParameterTypeData
    {
        ParameterFunction Category { get; }
    }

    /// <summary>Function of a parameter; 0 (no member) means the parameter has none.</summary>
    public enum ParameterFunction
    {
        ACTIVE_SETTING = 1,
        NoGroups = 2,
        Setting = 3
    }

    /// <summary>Raised when an edited parameter value changes.</summary>
    public delegate void EditedParameterEventHandler(string nativeName, IPCMNavigatorStructureObject nso, object oldValue, object newValue, string userName, string computerName);

    /// <summary>The host's parameter data server.</summary>
    public interface IParameterDataServer
    {
        event EditedParameterEventHandler editedParameterChanged;

        IEditedParameter GetEditedParameter(IPCMNavigatorStructureObject nso, string nativeName, bool flag);

        Dictionary<string, List<string>> GetSourceSignals(IPCMNavigatorStructureObject iedNso);
    }

    /// <summary>The edited value of one parameter of one node.</summary>
    public interface IEditedParameter
    {
        object GetValue();

        void SetValue(object value);
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.PST
{
    /// <summary>Hands out the parameter dispatcher of an object type for an IED node.</summary>
    public interface IPCMParameterDispatcherBrokerWithIedNso
    {
    }

    /// <summary>Tells which version of the parameter dispatcher interface an object type offers.</summary>
    public interface IPCMParameterDispatcherInterfaceVersionBroker
    {
    }

    /// <summary>Version of the parameter dispatcher interface (an enum despite its name: src returns its members).</summary>
    public enum IPCMParameterDispatcherInterfaceVersion
    {
        V3
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Communication
{
    /// <summary>Marks an object type that describes its communication (protocols and ports).</summary>
    public interface IPCMCommunicationMode_v2
    {
    }

    /// <summary>How disturbance record files are transferred.</summary>
    public enum FileTransferType
    {
        COMTRADE_InManaged104FileTransfer
    }

    /// <summary>How parameters are read and written.</summary>
    public enum ParameterAccessType
    {
        AsciiTextBased_XY
    }

    /// <summary>A parameter name with a value, as read from or written to a device.</summary>
    public class PCMParameterDescription
    {
        public PCMParameterDescription(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    /// <summary>A communication port of a protocol.</summary>
    public class PCMCommunicationPortDefinition_v2
    {
        public PCMCommunicationPortDefinition_v2(string name, string caption)
        {
            Name = name;
            Caption = caption;
        }

        public string Name { get; }

        public string Caption { get; }
    }

    /// <summary>An IEC 61850 port with its default address and the parameter that holds the address.</summary>
    public class PCMIEC61850CommunicationPortDefinition_v2 : PCMCommunicationPortDefinition_v2
    {
        public PCMIEC61850CommunicationPortDefinition_v2(string name, bool flag1, string defaultIpAddress, bool flag2, string caption, bool flag3, string ipAddressParameter)
            : base(name, caption)
        {
            Flag1 = flag1;
            DefaultIpAddress = defaultIpAddress;
            Flag2 = flag2;
            Flag3 = flag3;
            IpAddressParameter = ipAddressParameter;
        }

        public bool Flag1 { get; }

        public string DefaultIpAddress { get; }

        public bool Flag2 { get; }

        public bool Flag3 { get; }

        public string IpAddressParameter { get; }
    }

    /// <summary>A protocol an object type supports, with its ports.</summary>
    public class PCMProtocolDefinition_v2
    {
        public PCMProtocolDefinition_v2(string protocolName, int protocolId, string version, FileTransferType fileTransfer, ParameterAccessType parameterAccess, PCMCommunicationPortDefinition_v2[] ports, bool flag, int value)
        {
            ProtocolName = protocolName;
            ProtocolId = protocolId;
            Version = version;
            FileTransfer = fileTransfer;
            ParameterAccess = parameterAccess;
            Ports = ports;
            Flag = flag;
            Value = value;
        }

        public string ProtocolName { get; }

        public int ProtocolId { get; }

        public string Version { get; }

        public FileTransferType FileTransfer { get; }

        public ParameterAccessType ParameterAccess { get; }

        public PCMCommunicationPortDefinition_v2[] Ports { get; }

        public bool Flag { get; }

        public int Value { get; }
    }
}
