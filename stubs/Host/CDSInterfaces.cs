// Stand-in for the host framework (not the real host): configuration data server and connectivity contracts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;

namespace DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces
{
    /// <summary>Raised when the configuration data server asks tools to resynchronise with a root object.</summary>
    public delegate void CDSResyncControlsEventHandler(IPCMTool originatorTool, Guid rootObjectId);

    /// <summary>The host's configuration data server.</summary>
    public interface IPCMConfigurationDataServer
    {
        event CDSResyncControlsEventHandler CDSResyncControlsEvent;

        IIED GetRootIEDObject(IPCMNavigatorStructureObject nso);

        IDictionary<string, string> GetInstances(IPCMNavigatorStructureObject iedNso);

        void Store(IPCMNavigatorStructureObject iedNso);
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData
{
    /// <summary>An IED instance in the configuration data server.</summary>
    public interface IIED
    {
        object LHMIDisplay { get; }
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData
{
    /// <summary>Type description of a whole IED.</summary>
    public interface IIEDTypeDescriptor
    {
        Bitmap IedBitmap { get; }
    }

    /// <summary>Type of a binary input or output channel of a hardware module.</summary>
    public interface IChannelType
    {
        string Name { get; }
        string Description { get; }
        string InternalTypeName { get; }
        object Direction { get; }
        Guid TypeObjectId { get; }
    }

    /// <summary>Type of a function block.</summary>
    public interface IFunctionBlockType
    {
        string Name { get; }
        string Description { get; }
        string InternalTypeName { get; }
        object Visibility { get; }
        string StructurePath { get; }
        string CategoryName { get; }
        object Version { get; }
        bool IsSystemFunction { get; }
        Guid TypeObjectId { get; }
        IEnumerable SignalTypeDescriptors { get; }
    }

    /// <summary>Type of a hardware module.</summary>
    public interface IHardwareModuleType
    {
        string Name { get; }
        string Description { get; }
        string InternalTypeName { get; }
        IFunctionBlockType FunctionType { get; }
        string VariantName { get; }
        object Type { get; }
        Guid TypeObjectId { get; }
        Bitmap HwModuleBitmapBinaryInputs { get; }
        Bitmap HwModuleBitmapBinaryOutputs { get; }
        IEnumerable BinaryInputChannelTypeDescriptors { get; }
        IEnumerable BinaryOutputChannelTypeDescriptors { get; }
    }

    /// <summary>Type of a housing.</summary>
    public interface IHousingType
    {
        string Name { get; }
        string Description { get; }
        int NumberOfSlots { get; }
        IEnumerable ModuleTypes { get; }
        IEnumerable ValidHousingConfigurations { get; }
    }

    /// <summary>Type of a function block signal.</summary>
    public interface ISignalType
    {
        string Name { get; }
        string Description { get; }
        string InternalTypeName { get; }
        object Direction { get; }
        object Visibility { get; }
        object Quantity { get; }
        Guid TypeObjectId { get; }
    }

    /// <summary>One module placed in one slot of a housing configuration.</summary>
    public interface ISlotConfigurationDescriptor
    {
        object HwModuleType { get; }
        object Position { get; }
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS
{
    /// <summary>Hands out the configuration dispatcher of an object type.</summary>
    public interface IPCMCDSDispatcherBroker
    {
    }

    /// <summary>Hands out the configuration type data of an object type.</summary>
    public interface IPCMCDSTypeDataBroker
    {
    }

    /// <summary>Configuration type data of one IED.</summary>
    public interface IPCMCDSTypeData
    {
        void InitializeTypeData(IPCMNavigatorStructureObject nso);

        IDictionary FunctionBlockTypes { get; }

        IDictionary HardwareModuleTypes { get; }

        IDictionary HousingTypes { get; }

        IIEDTypeDescriptor IEDTypeDescriptor { get; }
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling
{
    /// <summary>Lets the parameter data server release cached type data.</summary>
    public interface IPCMPaDSMemoryHandling
    {
        void ReleaseTypedataReferences(IPCMNavigatorStructureObject nso);
    }

    /// <summary>Lets the configuration data server release cached type data.</summary>
    public interface IPCMCDSMemoryHandling
    {
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Connectivity
{
    /// <summary>Hands out the SCL dispatcher of an object type.</summary>
    public interface ISCLDispatcherBroker
    {
    }

    /// <summary>SCL dispatcher of an object type.</summary>
    public interface ISCLDispatcher
    {
    }

    /// <summary>Hands out the SCL type data of an object type.</summary>
    public interface ISCLTypeDataBroker
    {
    }

    /// <summary>SCL type data of one IED.</summary>
    public interface ISCLTypeData
    {
    }
}
