// Commands of the configuration data server (CDS), project open and close, edited
// parameters. `cds <node> <verb>... [<file>]` clicks the CDS verbs without a user: their dialogs are answered
// by code (message boxes with Yes or OK, the file dialog with <file>, the type data window printed and closed).
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Services;

namespace TigerHost
{
    public static partial class Program
    {
        static readonly string[] CdsVerbs = { "Populate CDS", "Get CDS typedata", "Add Type Data" };

        public static ConfigurationDataServer Cds => (ConfigurationDataServer)Kernel.GetServiceTool("ConfigurationDataServer");

        public static ParameterDataServer Pds => (ParameterDataServer)Kernel.GetServiceTool("ParameterDataServer");

        /// <summary>`open-project`: the open hooks and event; then the bays of this type in the logical structure.</summary>
        static void Cmd_open_project(string[] args)
        {
            OpenProject();
            foreach (IPCMNavigatorStructureObject bay in Kernel.Navigator.GetStructure(DataStructureType.Logical).GetRoot().GetAllNodesOnObject())
                Print(bay.Caption, "ConPackRevision " + bay.Dso.GetPropertyValue("ConPackRevision") + ", CRWOngoing " + bay.Dso.GetPropertyValue("CRWOngoing"));
        }

        /// <summary>`close-project [<node> <name> <value>]`: opens and closes the project, then edits the parameter if given.</summary>
        static void Cmd_close_project(string[] args)
        {
            OpenProject();
            ObjectType.ProjectClose("server", "project", "", HookPhase.Pre);
            Kernel.ProjectDataServer.RaiseCloseProjectPost();
            ObjectType.ProjectClose("server", "project", "", HookPhase.Post);
            Console.WriteLine("project closed");
            if (args.Length == 3)
                EditParameter(args);
        }

        /// <summary>`edit-parameter <node> <name> <value>`: in the opened project, edits the node's parameter and prints the IED's source signal targets.</summary>
        static void Cmd_edit_parameter(string[] args)
        {
            OpenProject();
            EditParameter(args);
        }

        /// <summary>`cds <node> [<verb caption>... [<file>]]`: clicks the CDS verbs on the node, then prints the node's CDS instances.</summary>
        static void Cmd_cds(string[] args)
        {
            PCMNavigatorStructureObject node = Node(args[0]);
            using (new DialogAnswers(args.Skip(1).Where(a => !CdsVerbs.Contains(a))))
                foreach (string verb in args.Skip(1).Where(CdsVerbs.Contains))
                    ObjectType.GetVerbs(node).First(v => v.Text == verb).PerformClick(node);
            Console.Write(Cds.Print(node));
        }

        /// <summary>`resync <node> <tool name>`: in the opened project, the CDS asks for a resync of the IED from that tool; then the CDS instances.</summary>
        static void Cmd_resync(string[] args)
        {
            OpenProject();
            Cds.Raise(new Tool(args[1]), Node(args[0]).GuidValue);
            Console.Write(Cds.Print(Node(args[0])));
        }

        /// <summary>Opens the project as a host does: the open hooks around the open event.</summary>
        public static void OpenProject()
        {
            ObjectType.ProjectOpen("server", "project", "", HookPhase.Pre);
            Kernel.ProjectDataServer.RaiseOpenProjectPost();
            ObjectType.ProjectOpen("server", "project", "", HookPhase.Post);
        }

        static void EditParameter(string[] args)
        {
            PCMNavigatorStructureObject node = Node(args[0]);
            Pds.GetEditedParameter(node, args[1], true).SetValue(args[2]);
            IPCMNavigatorStructureObject ied = node;
            while (ied.Dso.DataStructureObjectType != DataStructureObjectType.IED)
                ied = ied.GetParent();
            foreach (var source in Pds.GetSourceSignals(ied))
                foreach (string target in source.Value)
                    Print(node.GetParent().Caption + " " + target, Pds.GetEditedParameter(node.GetParent(), target, true).GetValue());
        }

        /// <summary>A host tool of the given name.</summary>
        public class Tool : IPCMTool
        {
            public Tool(string name) => Name = name;

            public string Name { get; }
        }
    }
}
