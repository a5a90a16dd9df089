// Stand-in for the host framework (not the real host): kernel, navigator, object type and verb contracts.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;

namespace DRAVEVIO.PCM.PCMInterfaces
{
    /// <summary>A node of a navigator structure.</summary>
    public interface IPCMNavigatorStructureObject
    {
        IDataStructureObject Dso { get; }
        IPCMKernel Kernel { get; }
        string Caption { get; }
        Guid GuidValue { get; }
        IPCMObjectTypeDescriptor PCMObjectType { get; }
        IPCMNavigatorStructureObject GetParent();
        IPCMNavigatorStructureObject[] GetAllNodesOnObject();
    }

    /// <summary>Name and kind of a node's object type.</summary>
    public interface IPCMObjectTypeDescriptor
    {
        DataStructureObjectType Type { get; }
        string Name { get; }
    }

    /// <summary>Whether a hook is called before or after the host's action.</summary>
    public enum HookPhase
    {
        Pre,
        Post
    }

    /// <summary>The host's kernel: product settings, navigator and services.</summary>
    public interface IPCMKernel
    {
        bool DebugModeEnabled { get; }
        object GetServiceTool(string name);
        object GetToolDescriptorInstance(string name);
        object GetObjectTypeDescriptorInstance(string name);
        IPCMNavigator Navigator { get; }
        string PCMDataLocation { get; }
        Version PCMFrameVersion { get; }
        string ProductID { get; }
        object ProjectDataServer { get; }
    }

    /// <summary>The project navigator: its structures and the active one.</summary>
    public interface IPCMNavigator
    {
        IPCMNavigatorStructure ActiveStructure { get; }
        IPCMNavigatorStructure GetStructure(DataStructureType structureType);
        IPCMNavigatorStructure[] GetStructures();
    }

    /// <summary>One tree of nodes in the navigator.</summary>
    public interface IPCMNavigatorStructure
    {
        DataStructureType StructureType { get; }
        IPCMNavigatorStructureObject SelectedObject { get; }
        IPCMNavigatorStructureObject GetObject(Guid guid);
        IPCMNavigatorStructureObject GetObject(IDataStructureObject dso);
        IPCMNavigatorStructureObject CreateObject(IPCMNavigatorStructureObject parent, string objectTypeName);
        void InsertObject(IPCMNavigatorStructureObject nso, IPCMNavigatorStructureObject parent);
        IPCMNavigatorStructureObject GetRoot();
        void DeleteObject(IPCMNavigatorStructureObject nso);
    }

    /// <summary>Localization contract of an object type.</summary>
    public interface IPCMLocalization
    {
    }

    /// <summary>Localization contract of an object type, version 2.</summary>
    public interface IPCMLocalization_v2
    {
    }

    /// <summary>Localization contract of an object type, version 3.</summary>
    public interface IPCMLocalization_v3
    {
    }

    /// <summary>An object type the host loads: it is initialized with the kernel and gives a node's properties.</summary>
    public interface IPCMObjectType
    {
        PropertyDescriptorCollection GetProperties(IPCMNavigatorStructureObject nso);
        void Initialize(IPCMKernel kernel);
    }

    /// <summary>Object type contract, version 2.</summary>
    public interface IPCMObjectType_v2
    {
    }

    /// <summary>Object type contract, version 3.</summary>
    public interface IPCMObjectType_v3
    {
    }

    /// <summary>Project hooks of an object type.</summary>
    public interface IPCMProjectHooks
    {
    }

    /// <summary>Structure hooks of an object type.</summary>
    public interface IPCMStructureHooks
    {
    }

    /// <summary>A host tool.</summary>
    public interface IPCMTool
    {
        string Name { get; }
    }

    /// <summary>The user management tool.</summary>
    public interface IPCMUserManagement
    {
        bool ShowWizards { get; }
    }

    /// <summary>Access level used when talking to a device.</summary>
    public enum OperatorLevels
    {
        ConfigurationDesigner
    }

    /// <summary>Arguments of a verb click: the node the verb was used on.</summary>
    public class PCMVerbEventArgs : EventArgs
    {
        public PCMVerbEventArgs(IPCMNavigatorStructureObject nso)
        {
            Nso = nso;
        }

        public IPCMNavigatorStructureObject Nso { get; }
    }

    /// <summary>A command of a node's context menu.</summary>
    public class PCMVerb
    {
        public PCMVerb(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public event EventHandler<PCMVerbEventArgs> Click;

        /// <summary>Raises <see cref="Click"/> for the given node, as the host does when the user picks the verb.</summary>
        public void PerformClick(IPCMNavigatorStructureObject nso)
        {
            Click?.Invoke(this, new PCMVerbEventArgs(nso));
        }
    }

    /// <summary>The verbs of a node.</summary>
    public class PCMVerbCollection : Collection<PCMVerb>
    {
    }

    /// <summary>A language the object type supports, with its terminology.</summary>
    public class PCMCultureInfo
    {
        public PCMCultureInfo(Terminology terminology, CultureInfo culture)
        {
            Terminology = terminology;
            Culture = culture;
        }

        public Terminology? Terminology { get; }

        public CultureInfo Culture { get; }
    }

    /// <summary>Naming standard of texts.</summary>
    public enum Terminology
    {
        ANSI,
        IEC,
        IEC61850
    }
}
