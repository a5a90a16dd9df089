// The example host: does the host's part for the Tiger object type. It builds the stand-in kernel and
// a project from an XML file, creates TigerObject as a host does and runs one command.
//   mono TigerHost.exe <project.xml> <command> [args]
// A command "name-part" is the static method Cmd_name_part of Program (Commands*.cs).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.ObjectTypes.FI;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Services;

namespace TigerHost
{
    public static partial class Program
    {
        /// <summary>The stand-in kernel of the loaded project.</summary>
        public static PCMKernel Kernel { get; private set; }

        /// <summary>The object type, created and initialised as a host does.</summary>
        public static TigerObject ObjectType { get; private set; }
        /// <summary>
        /// Every structure built by Load, in file order; Node and StructureOf search only these,
        /// and Load clears the list so a second load keeps no old structures.
        /// </summary>
        static readonly List<PCMNavigatorStructure> structures = new List<PCMNavigatorStructure>();

        /// <summary>
        /// Windows Forms dialogs such as the file dialog need a single-threaded apartment on the UI
        /// thread.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Exit codes: 2 for a usage error or unknown command, 1 for a failed command, 0 for
            // success.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: TigerHost.exe <project.xml> <command> [args]");
                return 2;
            }
            // A command name maps to a method by prefix and dash replacement, e.g. "close-project"
            // → Cmd_close_project, private or public; the lookup happens before Load so an unknown
            // name loads nothing.
            MethodInfo command = typeof(Program).GetMethod("Cmd_" + args[1].Replace('-', '_'), BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            if (command == null)
            {
                Console.WriteLine("unknown command: " + args[1]);
                return 2;
            }
            // The project is loaded and the auto-answer timer started before the command runs, so
            // windows the command opens can be answered.
            Load(args[0]);
            StartAutoAnswer();
            try
            {
                // The remaining arguments go in as one array, so a command's args[0] is the third
                // program argument; an exception thrown inside the command arrives wrapped in
                // TargetInvocationException.
                command.Invoke(null, new object[] { args.Skip(2).ToArray() });
                // Keeps pumping messages after the command until no visible window is left.
                RunWindows();
            }
            catch (TargetInvocationException ex)
            {
                // Only exceptions from the invoked command are caught here; failures in Load or
                // RunWindows are not.
                Console.WriteLine("error: " + Helper.GetInnerErrors(ex.InnerException));
                return 1;
            }
            return 0;
        }

        /// <summary>Builds the kernel, its services and the structures of the project file, then loads the object type.</summary>
        public static void Load(string projectFile)
        {
            XmlElement project = LoadXml(projectFile);
            structures.Clear();
            // The data folder is relative to the project file's folder, e.g. /p/a.xml with
            // dataLocation="data" gives /p/data.
            string dataLocation = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(projectFile)), project.GetAttribute("dataLocation")));
            Directory.CreateDirectory(dataLocation);
            // Mono's file dialog opens the desktop folder when the folder it remembers is gone.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            // frameVersion must parse as a Version, and debugMode is on only for the exact text
            // "true".
            Kernel = new PCMKernel
            {
                ProductID = project.GetAttribute("productId"),
                DebugModeEnabled = project.GetAttribute("debugMode") == "true",
                PCMFrameVersion = new Version(project.GetAttribute("frameVersion")),
                PCMDataLocation = dataLocation
            };
            // Registered under the names that the Cds and Pds properties look up; CreateNode uses
            // both, so they must exist before any structure is built.
            Kernel.AddServiceTool("ConfigurationDataServer", new ConfigurationDataServer());
            Kernel.AddServiceTool("ParameterDataServer", new ParameterDataServer());
            // The communication server exists only when the project names a devices file; its path
            // is taken relative to the project file.
            if (project.HasAttribute("devices"))
                Kernel.AddServiceTool("CommunicationServer", new CommunicationServer(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(projectFile)), project.GetAttribute("devices"))));
            Kernel.AddToolDescriptor("UMS", new PCMUserManagement { ShowWizards = project.GetAttribute("showWizards") == "true" });
            foreach (XmlElement t in project.SelectNodes("ObjectType"))
                Kernel.AddObjectTypeDescriptor(new PCMObjectTypeDescriptor(t.GetAttribute("name"), (DataStructureObjectType)Enum.Parse(typeof(DataStructureObjectType), t.GetAttribute("dsoType"))));
            // Caption → node across all structures, so a later node can name an earlier one with
            // ref.
            var nodes = new Dictionary<string, PCMNavigatorStructureObject>();
            foreach (XmlElement s in project.SelectNodes("Structure"))
            {
                var type = (DataStructureType)Enum.Parse(typeof(DataStructureType), s.GetAttribute("type"));
                // Only the first Node child of a Structure becomes the root; AddChildren then adds
                // the rest beneath it.
                var structure = new PCMNavigatorStructure(type, CreateNode((XmlElement)s.SelectSingleNode("Node"), nodes));
                Kernel.Navigator.AddStructure(structure);
                AddChildren(structure, structure.Root, (XmlElement)s.SelectSingleNode("Node"), nodes);
                structures.Add(structure);
                // When several structures are marked active, the last one wins.
                if (s.GetAttribute("active") == "true")
                    Kernel.Navigator.ActiveStructure = structure;
            }
            // The object type is created and initialized last, once the kernel, its services and
            // every structure exist.
            ObjectType = new TigerObject();
            Kernel.AddObjectType(ObjectType.Name, ObjectType);
            ((IPCMObjectType)ObjectType).Initialize(Kernel);
        }

        static XmlElement LoadXml(string file)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            return doc.DocumentElement;
        }

        /// <summary>
        /// Recurses depth-first: each child is added to the structure before its own children.
        /// </summary>
        static void AddChildren(PCMNavigatorStructure structure, PCMNavigatorStructureObject parent, XmlElement element, Dictionary<string, PCMNavigatorStructureObject> nodes)
        {
            foreach (XmlElement child in element.SelectNodes("Node"))
            {
                PCMNavigatorStructureObject node = CreateNode(child, nodes);
                structure.AddChild(parent, node);
                AddChildren(structure, node, child, nodes);
            }
        }

        // A node with ref="caption" stands for the same data object as the node of that caption
        // in an earlier structure.
        static PCMNavigatorStructureObject CreateNode(XmlElement e, Dictionary<string, PCMNavigatorStructureObject> nodes)
        {
            // A ref node is a new navigator object that shares the original's type, data object,
            // caption and guid; an unknown or later caption throws KeyNotFoundException, and the
            // ref node itself is not added to the dictionary.
            if (e.HasAttribute("ref"))
            {
                PCMNavigatorStructureObject original = nodes[e.GetAttribute("ref")];
                return new PCMNavigatorStructureObject(Kernel, original.PCMObjectType, original.Dso, original.Caption, original.GuidValue);
            }
            var type = (DataStructureObjectType)Enum.Parse(typeof(DataStructureObjectType), e.GetAttribute("dsoType"));
            // An existing descriptor of that name is reused; otherwise one is made from the
            // attributes.
            var descriptor = Kernel.GetObjectTypeDescriptor(e.GetAttribute("objectType")) ?? new PCMObjectTypeDescriptor(e.GetAttribute("objectType"), type);
            Kernel.AddObjectTypeDescriptor(descriptor);
            var dso = new DataStructureObject(type);
            foreach (XmlElement p in e.SelectNodes("Property"))
            {
                // Without a type attribute a property is a string; default and value are converted
                // with Convert.ChangeType, e.g. System.Int32 with "5" gives 5.
                Type valueType = Type.GetType(p.HasAttribute("type") ? p.GetAttribute("type") : "System.String");
                var spec = new PropertySpec(p.GetAttribute("name"), valueType);
                if (p.HasAttribute("default"))
                    spec.DefaultValue = Convert.ChangeType(p.GetAttribute("default"), valueType);
                if (p.HasAttribute("browsable"))
                    spec.Attributes = new Attribute[] { new BrowsableAttribute(p.GetAttribute("browsable") == "true") };
                dso.CreatePropertySpec(spec, p.HasAttribute("table") ? p.GetAttribute("table") : DataStructureObject.DefaultTable);
                if (p.HasAttribute("value"))
                    dso.SetPropertyValue(spec.Name, Convert.ChangeType(p.GetAttribute("value"), valueType));
            }
            var node = new PCMNavigatorStructureObject(Kernel, descriptor, dso, e.GetAttribute("caption"), Guid.NewGuid());
            // Parameters and source signals are keyed by the node, so they are set only after the
            // node has been created.
            foreach (XmlElement p in e.SelectNodes("Parameter"))
                Pds.GetEditedParameter(node, p.GetAttribute("name"), true).SetValue(p.GetAttribute("value"));
            // Each IED node gets a fresh IEDObject as its root CDS object.
            if (type == DataStructureObjectType.DSO_IED)
                Cds.SetRootIEDObject(node, new IEDObject());
            foreach (XmlElement signal in e.SelectNodes("SourceSignal"))
                Pds.AddSourceSignal(node, signal.GetAttribute("source"), signal.GetAttribute("target"));
            // A later node with the same caption replaces the earlier one here, so a ref finds the
            // last of them.
            nodes[node.Caption] = node;
            return node;
        }

        /// <summary>The node of that caption, looked for in the active structure first.</summary>
        public static PCMNavigatorStructureObject Node(string caption)
        {
            // The active structure comes first; the stable OrderBy keeps the others in load order,
            // and the first caption match wins.
            PCMNavigatorStructureObject node = structures.OrderBy(s => s == Kernel.Navigator.ActiveStructure ? 0 : 1)
                .SelectMany(s => s.Root.Subtree()).FirstOrDefault(n => n.Caption == caption);
            if (node == null)
                throw new ArgumentException("no node " + caption);
            return node;
        }

        public static PCMNavigatorStructure StructureOf(IPCMNavigatorStructureObject node)
        {
            // First throws InvalidOperationException when the node is in no loaded structure.
            return structures.First(s => s.Root.Subtree().Contains(node));
        }

        static void Print(string name, object value)
        {
            // Collections other than strings are joined with ", ", e.g. ["a","b"] prints "name: a,
            // b"; strings are excluded because they are character sequences.
            Console.WriteLine(name + ": " + (value is System.Collections.IEnumerable e && !(value is string) ? string.Join(", ", e.Cast<object>()) : value));
        }

        // ---- describe, properties, verbs, tools and the create/delete hooks ----

        static void Cmd_describe(string[] args)
        {
            Print("Name", ObjectType.Name);
            Print("Type", ObjectType.Type);
            Print("Caption", ObjectType.Caption);
            Print("Description", ObjectType.Description);
            Print("Group", ObjectType.Group);
            // The icon is disposed once its size has been printed.
            using (System.Drawing.Image icon = ObjectType.Icon)
                Print("Icon", icon.Width + "x" + icon.Height);
            Print("Visible", ObjectType.Visible);
            Print("DataServers", ObjectType.DataServers);
            Print("MemberObjectType", ObjectType.GetMemberObjectType(null));
            Print("ParentControlByType", ObjectType.ParentControlByTypeEnabled);
            Print("ParentControlByName", ObjectType.ParentControlByNameEnabled);
            foreach (DataStructureType type in Enum.GetValues(typeof(DataStructureType)))
                Print("AcceptedParents " + type, ObjectType.GetAcceptedParentsByType(type));
            Print("AcceptedParentsByName", ObjectType.GetAcceptedParentsByName(DataStructureType.ENUM_PRODUCT_STRUCTURE));
            Print("SupportedProtocols", ObjectType.SupportedProtocols.Select(p => p.ProtocolName + " " + string.Join("/", p.Ports.Select(port => port.Caption))));
        }

        static void Cmd_properties(string[] args)
        {
            PCMNavigatorStructureObject node = Node(args[0]);
            Console.WriteLine("-- object type properties");
            foreach (PropertyDescriptor p in ((IPCMObjectType)ObjectType).GetProperties(node))
                Print(p.DisplayName + " [" + p.Category + "]", p.GetValue(ObjectType));
            Console.WriteLine("-- property handler");
            object handler = ObjectType.GetProperties(node);
            foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(handler))
                Print(p.DisplayName + " [" + p.Category + "]", p.GetValue(handler));
            Console.WriteLine("-- node properties (browsable after InitializePropertyAttributes)");
            // Called before the listing so that the hidden marks show the attributes the object
            // type set.
            ObjectType.InitializePropertyAttributes(node.Dso, ObjectType);
            foreach (PropertySpec spec in node.Dso.GetPropertyTable().Properties)
                Print(spec.Name + (spec.Attributes.Contains(BrowsableAttribute.No) ? " (hidden)" : ""), node.Dso.GetPropertyValue(spec.Name));
        }

        /// <summary>
        /// A rejection is printed, not rethrown, and the value printed afterwards is then the old
        /// one that was put back.
        /// </summary>
        static void Cmd_set_property(string[] args)
        {
            try
            {
                ChangeProperty(Node(args[0]), args[1], args[2]);
            }
            catch (Exception ex)
            {
                Console.WriteLine("rejected: " + ex.Message);
            }
            Print(args[1], Node(args[0]).Dso.GetPropertyValue(args[1]));
        }

        /// <summary>As a host's property grid does: stores the value, then lets the object type check the change; a rejected value is put back.</summary>
        public static void ChangeProperty(PCMNavigatorStructureObject node, string name, string value)
        {
            var dso = (DataStructureObject)node.Dso;
            string table = dso.GetPropertyTableName(name) ?? DataStructureObject.DefaultTable;
            object old = dso.GetPropertyValue(name);
            // Stored before PropertyChange so the node already holds the new value when it is
            // checked; on any exception the old value is restored and the exception rethrown.
            dso.SetPropertyValue(name, table, value);
            try
            {
                ObjectType.PropertyChange(table, name, old, value, node);
            }
            catch
            {
                dso.SetPropertyValue(name, table, old);
                throw;
            }
        }

        static void Cmd_verbs(string[] args)
        {
            foreach (PCMVerb verb in ObjectType.GetVerbs(Node(args[0])))
                Console.WriteLine(verb.Text);
        }

        static void Cmd_click(string[] args)
        {
            PCMNavigatorStructureObject node = Node(args[0]);
            // Verb text must match exactly; no match throws ArgumentException.
            PCMVerb verb = ObjectType.GetVerbs(node).FirstOrDefault(v => v.Text == args[1]);
            if (verb == null)
                throw new ArgumentException("no verb " + args[1] + " on " + args[0]);
            verb.PerformClick(node);
        }

        static void Cmd_tools(string[] args)
        {
            ((PCMNavigatorStructure)Kernel.Navigator.ActiveStructure).SelectedObject = Node(args[0]);
            Print("ObjectTools", ObjectType.ObjectTools);
        }

        static void Cmd_create(string[] args)
        {
            IPCMNavigatorStructureObject created = Create(Node(args[0]), args[1]);
            Console.WriteLine("created " + created.Caption + " under " + args[0]);
        }

        static void Cmd_delete(string[] args)
        {
            Delete(Node(args[0]));
            Console.WriteLine("deleted " + args[0]);
        }

        /// <summary>Creates a node of the object type under parent, with the create hooks around it.</summary>
        public static IPCMNavigatorStructureObject Create(PCMNavigatorStructureObject parent, string objectTypeName)
        {
            // The Pre hook gets null as the child, since it does not exist yet; the Post hook gets
            // the created node.
            ObjectType.ObjectCreate(parent, null, HookPhase.Pre);
            IPCMNavigatorStructureObject created = StructureOf(parent).CreateObject(parent, objectTypeName);
            ObjectType.ObjectCreate(parent, created, HookPhase.Post);
            return created;
        }

        /// <summary>Deletes the node from its structure, with the delete hooks around it.</summary>
        public static void Delete(PCMNavigatorStructureObject node)
        {
            // The parent is read before the delete, while the node is still in its structure.
            IPCMNavigatorStructureObject parent = node.GetParent();
            ObjectType.ObjectDelete(parent, node, HookPhase.Pre);
            StructureOf(node).DeleteObject(node);
            ObjectType.ObjectDelete(parent, node, HookPhase.Post);
        }
    }
}
