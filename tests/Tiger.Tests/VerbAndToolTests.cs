/*
 * Checks which context menu verbs and tools the object type offers, and its create hook. Verbs and
 * tools depend on the kernel's product id, debug mode and frame version, which Configure sets.
 * They also depend on the IED's order code and, for tools, on the active structure and its
 * selected node. A verb click is checked through the message its handler logs, and creation
 * through the parent's child count.
 */
using System;
using System.Linq;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using TigerHost;
using Xunit;

namespace Tiger.Tests
{
    /// <summary>Context-menu verbs, tools and the create hook (the delete hook: DeviceTests).</summary>
    public class VerbAndToolTests
    {
        /// <summary>
        /// Verbs expected for IED1 in debug mode on frame 2.5; IED2 also gets Fault records...,
        /// Load profile... and Logical Device Tool.
        /// </summary>
        static readonly string[] DebugVerbsOfVersionB =
        {
            "IED Manager", "Populate CDS", "Get CDS typedata", "Enable Engineering Access...", "Update IED...",
            "Add Type Data", "GDE Read Test", "GDE Write Test", "Load ACT layout..", "Save ACT layout.."
        };

        static string[] Verbs(string node) => Program.ObjectType.GetVerbs(Program.Node(node)).Select(v => v.Text).ToArray();

        /// <summary>
        /// Sets all three kernel values together, so none is left over from an earlier Configure
        /// call.
        /// </summary>
        static void Configure(string productId, bool debug, string frameVersion)
        {
            Program.Kernel.ProductID = productId;
            Program.Kernel.DebugModeEnabled = debug;
            Program.Kernel.PCMFrameVersion = new Version(frameVersion);
        }

        [Fact]
        public void VerbsFollowOrderCodeProductDebugModeAndFrameVersion()
        {
            Sample.Load();
            Configure("PCM600", true, "2.5");
            Assert.Equal(DebugVerbsOfVersionB, Verbs("IED1"));
            Assert.Equal(new[] { "IED Manager", "Populate CDS", "Get CDS typedata", "Enable Engineering Access...", "Update IED...",
                "Fault records...", "Load profile...", "Add Type Data", "Logical Device Tool", "GDE Read Test", "GDE Write Test",
                "Load ACT layout..", "Save ACT layout.." }, Verbs("IED2"));

            // Without debug mode the debug-only verbs go: IED2 with an order code ending in D
            // keeps three. Frame 2.1 with one ending in E keeps only Enable Engineering Access...,
            // and the other product id keeps only IED Manager.
            Configure("PCM600", false, "2.5");
            Program.Node("IED2").Dso.SetPropertyValue("OrderCode", "HBTBAAAANNBA1BBN1D");
            Assert.Equal(new[] { "Enable Engineering Access...", "Update IED...", "Fault records..." }, Verbs("IED2"));

            Configure("PCM600", false, "2.1");
            Program.Node("IED2").Dso.SetPropertyValue("OrderCode", "HBMAAAAANNBA1BBN1E");
            Assert.Equal(new[] { "Enable Engineering Access..." }, Verbs("IED2"));

            Configure("COM600", false, "2.5");
            Program.Node("IED2").Dso.SetPropertyValue("OrderCode", "HBTBAAAANNBA1BBN1E");
            Assert.Equal(new[] { "IED Manager" }, Verbs("IED2"));
        }

        [Fact]
        public void ClickingAVerbRunsItsHandler()
        {
            Sample.Load();
            PCMVerb update = Program.ObjectType.GetVerbs(Program.Node("IED1")).Single(v => v.Text == "Update IED...");

            update.PerformClick(Program.Node("IED1"));

            Assert.Contains(PCMToolMessage.Messages, m => m.Message == "Update tool started for IED1");
        }

        /// <summary>
        /// ObjectTools takes no node, so the node is first made the selected object of the active
        /// structure.
        /// </summary>
        static string[] Tools(string node)
        {
            ((PCMNavigatorStructure)Program.Kernel.Navigator.ActiveStructure).SelectedObject = Program.Node(node);
            return Program.ObjectType.ObjectTools;
        }

        [Fact]
        public void ToolsFollowStructureOrderCodeVersionDebugModeAndFrameVersion()
        {
            Sample.Load();
            Configure("PCM600", true, "2.5");
            Assert.Equal(new[] { "PST", "Signal Monitoring", "DRHToolPCM600", "ICM", "SMT", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" }, Tools("IED1"));

            // With this order code ICM drops out of IED1's tools.
            Program.Node("IED1").Dso.SetPropertyValue("OrderCode", "HBTBAAAANNBA1BBN1A");
            Assert.Equal(new[] { "PST", "Signal Monitoring", "DRHToolPCM600", "SMT", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" }, Tools("IED1"));

            Configure("PCM600", false, "2.8");
            Program.Node("IED1").Dso.SetPropertyValue("OrderCode", "HBTBAAAANNBA1BBN1D");
            // Without debug mode on frame 2.8, ACTMain and GDE appear, and IED2 also gets Event
            // Viewer.
            Assert.Equal(new[] { "PST", "Signal Monitoring", "DRHToolPCM600", "ACTMain", "SMT", "GDE", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" }, Tools("IED1"));
            Assert.Equal(new[] { "PST", "Signal Monitoring", "Event Viewer", "DRHToolPCM600", "ACTMain", "SMT", "GDE", "CommunicationManagmentTool", "IedUmConfigurationTool", "CMTFor61850" }, Tools("IED2"));

            // In the SCL structure only LNWizard is offered, and in the parameter structure
            // ObjectTools is null.
            var scl = new PCMNavigatorStructure(DataStructureType.ESTRUCTURE_SCL, Program.Node("IED1"));
            Program.Kernel.Navigator.ActiveStructure = scl;
            Assert.Equal(new[] { "LNWizard" }, Program.ObjectType.ObjectTools);
            Program.Kernel.Navigator.ActiveStructure = Program.Kernel.Navigator.GetStructure(DataStructureType.ParameterBase);
            Assert.Null(Program.ObjectType.ObjectTools);
        }

        [Fact]
        public void CreateHookOpensNoWizardWhenUserManagementHidesWizards()
        {
            Sample.Load();
            PCMNavigatorStructureObject bay = Program.Node("Bay1");

            // Creating the type under Bay1 leaves the bay with three children and logs no wizard
            // window handle, so no wizard was opened.
            Program.Create(bay, "RET620A");

            Assert.DoesNotContain(PCMToolMessage.Messages, m => m.Message.StartsWith("Got wizard window handle"));
            Assert.Equal(3, bay.Children.Count);
        }
    }
}
