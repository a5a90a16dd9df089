// Stand-in for the host framework (not the real host): the kernel, the navigator, its structures and nodes.
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;

namespace DRAVEVIO.PCM.PCMInterfaces
{
    /// <summary>The host kernel: product settings, the navigator, the project data server and registered services.</summary>
    public class PCMKernel : IPCMKernel
    {
        private readonly Dictionary<string, object> _serviceTools = new Dictionary<string, object>();
        private readonly Dictionary<string, object> _toolDescriptors = new Dictionary<string, object>();
        private readonly Dictionary<string, object> _objectTypes = new Dictionary<string, object>();
        private readonly Dictionary<string, PCMObjectTypeDescriptor> _objectTypeDescriptors = new Dictionary<string, PCMObjectTypeDescriptor>();

        public string ProductID { get; set; }

        public bool DebugModeEnabled { get; set; }

        public Version PCMFrameVersion { get; set; }

        public string PCMDataLocation { get; set; }

        public PCMNavigator Navigator { get; set; } = new PCMNavigator();

        IPCMNavigator IPCMKernel.Navigator => Navigator;

        public DRAVEVIO.PCM.Data.ProjectDataServer ProjectDataServer { get; } = new DRAVEVIO.PCM.Data.ProjectDataServer();

        object IPCMKernel.ProjectDataServer => ProjectDataServer;

        public void AddServiceTool(string name, object tool) => _serviceTools[name] = tool;

        public void AddToolDescriptor(string name, object tool) => _toolDescriptors[name] = tool;

        /// <summary>Registers a loaded object type instance under its name.</summary>
        public void AddObjectType(string name, object objectType) => _objectTypes[name] = objectType;

        /// <summary>Registers the descriptor that nodes created by type name get.</summary>
        public void AddObjectTypeDescriptor(PCMObjectTypeDescriptor descriptor) => _objectTypeDescriptors[descriptor.Name] = descriptor;

        public object GetServiceTool(string name) => Lookup(_serviceTools, name);

        public object GetToolDescriptorInstance(string name) => Lookup(_toolDescriptors, name);

        public object GetObjectTypeDescriptorInstance(string name) => Lookup(_objectTypes, name);

        /// <summary>The registered descriptor of an object type name, or null.</summary>
        public PCMObjectTypeDescriptor GetObjectTypeDescriptor(string name) => Lookup(_objectTypeDescriptors, name);

        private static T Lookup<T>(Dictionary<string, T> map, string name) where T : class
        {
            return map.TryGetValue(name, out T value) ? value : null;
        }
    }

    /// <summary>Name and kind of an object type.</summary>
    public class PCMObjectTypeDescriptor : IPCMObjectTypeDescriptor
    {
        public PCMObjectTypeDescriptor(string name, DataStructureObjectType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public DataStructureObjectType Type { get; }
    }

    /// <summary>The user management tool: whether wizards open for new objects.</summary>
    public class PCMUserManagement : IPCMUserManagement
    {
        public bool ShowWizards { get; set; }
    }

    /// <summary>The navigator: a list of structures, one of them active.</summary>
    public class PCMNavigator : IPCMNavigator
    {
        private readonly List<PCMNavigatorStructure> _structures = new List<PCMNavigatorStructure>();

        public IPCMNavigatorStructure ActiveStructure { get; set; }

        public void AddStructure(PCMNavigatorStructure structure) => _structures.Add(structure);

        public IPCMNavigatorStructure GetStructure(DataStructureType structureType)
        {
            return _structures.FirstOrDefault(s => s.StructureType == structureType);
        }

        public IPCMNavigatorStructure[] GetStructures() => _structures.ToArray();
    }

    /// <summary>One tree of nodes. Each data structure object records the structures it has a node in.</summary>
    public class PCMNavigatorStructure : IPCMNavigatorStructure
    {
        public PCMNavigatorStructure(DataStructureType structureType, PCMNavigatorStructureObject root)
        {
            StructureType = structureType;
            Root = root;
            Track(root, true);
        }

        public DataStructureType StructureType { get; }

        public PCMNavigatorStructureObject Root { get; }

        public IPCMNavigatorStructureObject SelectedObject { get; set; }

        public IPCMNavigatorStructureObject GetRoot() => Root;

        public IPCMNavigatorStructureObject GetObject(Guid guid)
        {
            return Root.Subtree().FirstOrDefault(n => n.GuidValue == guid);
        }

        public IPCMNavigatorStructureObject GetObject(IDataStructureObject dso)
        {
            return Root.Subtree().FirstOrDefault(n => n.Dso == dso);
        }

        /// <summary>Adds a new node of the named object type (registered on the kernel) under the parent.</summary>
        public IPCMNavigatorStructureObject CreateObject(IPCMNavigatorStructureObject parent, string objectTypeName)
        {
            PCMObjectTypeDescriptor type = ((PCMKernel)parent.Kernel).GetObjectTypeDescriptor(objectTypeName);
            PCMNavigatorStructureObject node = new PCMNavigatorStructureObject(
                parent.Kernel, type, new DataStructureObject(type.Type), objectTypeName, Guid.NewGuid());
            AddChild(parent, node);
            return node;
        }

        /// <summary>Puts the object of an existing node into this structure, as a new node under the parent.</summary>
        public void InsertObject(IPCMNavigatorStructureObject nso, IPCMNavigatorStructureObject parent)
        {
            AddChild(parent, new PCMNavigatorStructureObject(nso.Kernel, nso.PCMObjectType, nso.Dso, nso.Caption, nso.GuidValue));
        }

        /// <summary>Removes the node and its subtree from its parent.</summary>
        public void DeleteObject(IPCMNavigatorStructureObject nso)
        {
            PCMNavigatorStructureObject node = (PCMNavigatorStructureObject)nso;
            node.Parent?.Children.Remove(node);
            node.Parent = null;
            Track(node, false);
        }

        /// <summary>Hangs a node (with its subtree) under the parent.</summary>
        public void AddChild(IPCMNavigatorStructureObject parent, PCMNavigatorStructureObject child)
        {
            PCMNavigatorStructureObject parentNode = (PCMNavigatorStructureObject)parent;
            child.Parent = parentNode;
            parentNode.Children.Add(child);
            Track(child, true);
        }

        private void Track(PCMNavigatorStructureObject node, bool inStructure)
        {
            foreach (PCMNavigatorStructureObject n in node.Subtree())
            {
                if (!(n.Dso is DataStructureObject dso))
                    continue;
                dso.DataStructureTypeCollection.Remove(StructureType);
                if (inStructure)
                    dso.DataStructureTypeCollection.Add(StructureType);
            }
        }
    }

    /// <summary>A node: caption, guid, object type, data structure object, parent and children.</summary>
    public class PCMNavigatorStructureObject : IPCMNavigatorStructureObject
    {
        public PCMNavigatorStructureObject(IPCMKernel kernel, IPCMObjectTypeDescriptor objectType, IDataStructureObject dso, string caption, Guid guid)
        {
            Kernel = kernel;
            PCMObjectType = objectType;
            Dso = dso;
            Caption = caption;
            GuidValue = guid;
        }

        public string Caption { get; set; }

        public Guid GuidValue { get; }

        public IPCMKernel Kernel { get; }

        public IPCMObjectTypeDescriptor PCMObjectType { get; }

        public IDataStructureObject Dso { get; }

        public PCMNavigatorStructureObject Parent { get; internal set; }

        public List<PCMNavigatorStructureObject> Children { get; } = new List<PCMNavigatorStructureObject>();

        public IPCMNavigatorStructureObject GetParent() => Parent;

        /// <summary>The nodes directly below this one (the callers walk and create children through it).</summary>
        public IPCMNavigatorStructureObject[] GetAllNodesOnObject() => Children.ToArray();

        /// <summary>This node and all nodes below it, parents first.</summary>
        public IEnumerable<PCMNavigatorStructureObject> Subtree()
        {
            yield return this;
            foreach (PCMNavigatorStructureObject child in Children)
                foreach (PCMNavigatorStructureObject n in child.Subtree())
                    yield return n;
        }

        public override string ToString() => Caption;
    }
}
