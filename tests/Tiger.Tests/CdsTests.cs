/*
 * Tests the Tiger object type's CDS behaviour through the TigerHost program: populating the
 * configuration data server with instances, showing type data read from AD and device files,
 * choosing the type data dispatcher by frame version, Add Type Data, project-open and resync
 * hooks, and copying edited source parameters to their targets. Each test begins with
 * Sample.Load() and then works on nodes found by caption through Program.Node. The tests share
 * static state such as PCMToolMessage.Messages, Program.Cds and Program.Pds, and the assembly runs
 * them one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CDS;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.Services;
using DRAVEVIO.PCM.Utility.Exceptions;
using TigerHost;
using Xunit;

namespace Tiger.Tests
{
    /// <summary>CDS type data and instances, Add Type Data, project hooks and events.</summary>
    public class CdsTests
    {
        [Fact]
        public void PopulateCdsCreatesEachRequestedInstanceOnceFromTheTypeData()
        {
            Sample.Load();
            // The click is expected to show the confirmation text first and the success text
            // second. IED7 then holds 18 instances, each mapping an instance name to a type name,
            // for example LD0.XGGIO120 to AIM0006 and CSWI1 to CSWI1.
            Assert.Equal(new[] { "Create HW modules: Clicking OK will create HW modules to CDS.\nOnly for development purposes.", ": Success :)" }, Program.Click("IED7", "Populate CDS").MessageBoxes);
            IDictionary<string, string> held = Program.Cds.GetInstances(Program.Node("IED7"));
            Assert.Equal(18, held.Count);
            Assert.Equal("AIM0006", held["LD0.XGGIO120"]);
            Assert.Equal("CSWI1", held["CSWI1"]);

            // Overwriting CSWI1's type checks that a later populate leaves an existing instance
            // alone: the count stays 18 and the value stays "kept". LD0.PDIF9 has no type in the
            // RET620A data, so the call returns false and posts that message.
            held["CSWI1"] = "kept";
            var cpu = new ConPackUtilities();
            Assert.False(cpu.PopulateCDSWithPreConfiguration(Program.Node("IED7"), new List<string> { "CSWI1", "LD0.PDIF9" }, "RET620A", null, null, true, true));
            Assert.Equal(18, held.Count);
            Assert.Equal("kept", held["CSWI1"]);
            Assert.Contains(PCMToolMessage.Messages, m => m.Message == "RET620A type data has no type for LD0.PDIF9.");

            // This list of instances for IED7 is expected to raise ArgumentException.
            Assert.Throws<ArgumentException>(() => cpu.CreateHWModules(Program.Node("IED7"), new List<string> { "CSWI1" }, "RET620A"));
            // A failed populate on IED1 adds nothing, so IED1 still has no instances afterwards.
            Assert.False(cpu.PopulateCDSWithPreConfiguration(Program.Node("IED1"), new List<string> { "CSWI1" }, "RET620A", null, null, true, true));
            Assert.Empty(Program.Cds.GetInstances(Program.Node("IED1")));
        }

        [Fact]
        public void GetCdsTypedataShowsTheTypeDataAndReportsCollidingIdentifiers()
        {
            Sample.Load();
            // One minimal XML file serves as both the AD file and the device file. Signal BI1 and
            // module BIO share one GUID, and the window is expected to list that pair among the
            // collisions.
            string dir = Path.Combine(Path.GetTempPath(), "cds-typedata");
            string resources = Path.Combine(dir, "Language Support", "EN", "IEC");
            Directory.CreateDirectory(resources);
            string id = Guid.NewGuid().ToString();
            File.WriteAllText(Path.Combine(dir, "device.xml"),
                "<Device xmlns:commonSA='urn:x'><commonSA:Object type='FUNCTION'><commonSA:Name>CSWI1</commonSA:Name></commonSA:Object>" +
                "<commonSA:Object type='FUNCTION'><commonSA:Name>XCBR1</commonSA:Name></commonSA:Object>" +
                "<Function name='XGGIO110'><Input name='BI1' id='" + id + "'/></Function>" +
                "<Module name='BIO' id='" + id + "' functionType='XGGIO110'><Input name='X110-BI1'/><Output name='X110-SO1' internalTypeName='X110-BI1'/></Module>" +
                "<Housing name='H' description='half' numberOfSlots='2'><Slot position='X110' module='BIO'/></Housing></Device>");
            // ResourceWriter writes the file when it is disposed. Only CSWI1 gets a description,
            // so XCBR1 and XGGIO110 end the window under "Missing FB descs".
            using (var writer = new ResourceWriter(Path.Combine(resources, "ad.resources")))
                writer.AddResource("CSWI1", "Circuit breaker control");
            IPCMNavigatorStructureObject ied = Program.Node("IED7");
            ConPackUtilities.SetADFilePath(ied, Path.Combine(dir, "device.xml"));
            ConPackUtilities.SetDeviceFilePath(ied, Path.Combine(dir, "device.xml"));

            // The type data text is the last window the click opens.
            string window = Program.Click("IED7", "Get CDS typedata").Windows.Last();

            Assert.Contains(PCMToolMessage.Messages, m => m.Message.StartsWith("File access took: "));
            Assert.Contains("Name: H, Desc: half, NumberOfSLots: 2\n\tModuleTypes:\n\tName: BIO,", window);
            Assert.Contains("\tHWModuleType: BIO, Position: X110\n", window);
            Assert.Contains("Name: CSWI1, Desc: Circuit breaker control, InternalTypeName: CSWI1,", window);
            Assert.Contains("\tSignal name: BI1, Desc: , InternalTypeName: BI1, Direction: Input,", window);
            Assert.Contains("Following guids collided:\nSame guids in HWChannel X110-BI1 and HWChannel X110-BI1\nSame guids in Signal BI1 and HWModule BIO\n", window);
            Assert.EndsWith("Missing FB descs:\nXCBR1\nXGGIO110\n", window);
        }

        [Fact]
        public void TheTypeDataDispatcherFollowsTheFrameVersion()
        {
            Sample.Load();
            // A frame version of 2.3 must give exactly CDSTypeDataDispatcher, and 2.4 must give
            // CDSTypeDataDispatcher_v3. Both checks compare exact types, so a subclass would not
            // pass either one.
            Program.Kernel.PCMFrameVersion = new Version(2, 3);
            Assert.Equal(typeof(CDSTypeDataDispatcher), Program.ObjectType.GetCDSTypeData(Program.Node("IED7")).GetType());
            Program.Kernel.PCMFrameVersion = new Version(2, 4);
            Assert.IsType<CDSTypeDataDispatcher_v3>(Program.ObjectType.GetCDSTypeData(Program.Node("IED7")));
        }

        [Fact]
        public void AddTypeDataSetsTheFilesPlacesTheNodeInTheParameterBaseAndStoresTheModules()
        {
            Sample.Load();
            PCMNavigatorStructureObject ied = Program.Node("IED7");
            string device = ConPackUtilities.GetDeviceFilePath(ied), designs = Path.GetDirectoryName(device);
            try
            {
                // Two clicks with the same device file must still leave a single chain of root,
                // computer, OPC server and subnetwork, because Single() below throws if any level
                // has more than one child.
                Program.Click("IED7", "Add Type Data", device);
                Program.Click("IED7", "Add Type Data", device);

                // The new files are named from the node's GUID plus "_Substation_new". The AD and
                // device files stay in the designs directory, and a copy of the AD file goes one
                // directory up.
                string name = ied.GuidValue + "_Substation_new";
                Assert.Equal(Path.Combine(designs, name + "AD.xml"), ConPackUtilities.GetADFilePath(ied));
                Assert.Equal(Path.Combine(designs, name + "Device.xml"), ConPackUtilities.GetDeviceFilePath(ied));
                Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(designs), name + "AD.xml")));
                // These property values come from the device file.
                Assert.Equal(new object[] { "XXX", "XXXXXXXXXXXXXXXXXB", "1.0" }, new[] { "ProductTypeCode", "OrderCode", "IEDVersion" }.Select(ied.Dso.GetPropertyValue));
                IPCMNavigatorStructureObject root = Program.Kernel.Navigator.GetStructure(DataStructureType.ParameterBase).GetRoot();
                IPCMNavigatorStructureObject subnetwork = root.GetAllNodesOnObject().Single().GetAllNodesOnObject().Single().GetAllNodesOnObject().Single();
                Assert.Equal(new[] { "PCM Computer Node", "IEC61850 OPC Server", "IEC61850 Subnetwork" },
                    new[] { root.GetAllNodesOnObject()[0], root.GetAllNodesOnObject()[0].GetAllNodesOnObject()[0], subnetwork }.Select(n => n.Caption));
                // Every node under the subnetwork must share IED7's data object, so a repeated add
                // must not bring in a node for some other object.
                Assert.All(subnetwork.GetAllNodesOnObject(), n => Assert.Same(ied.Dso, n.Dso));
                // The stored copy holds only the four hardware module instances, listed in
                // SortedDictionary key order.
                Assert.Equal(new[] { "LD0.LEDGGIO1", "LD0.XGGIO100", "LD0.XGGIO110", "LD0.XGGIO120" }, Program.Cds.GetStoredInstances(ied).Keys);
            }
            finally
            {
                // Removes every *_new*.xml under the parent directory, in all subdirectories, so
                // files made by Add Type Data do not carry over into other tests.
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(designs), "*_new*.xml", SearchOption.AllDirectories))
                    File.Delete(file);
            }
        }

        [Fact]
        public void ProjectOpenUpdatesBaysAndAnActResyncBringsTheCdsFunctionsInLineWithThePlant()
        {
            Sample.Load();
            PCMNavigatorStructureObject ied = Program.Node("IED7");
            IDictionary<string, string> held = Program.Cds.GetInstances(ied);
            // Set-up: XCBR1 becomes a CDS instance, a UsedLogicalSignals property is added, and
            // XCBR1's plant node is deleted, so the CDS no longer matches the plant.
            held.Add("XCBR1", "XCBR1");
            held.Add("LD0.XGGIO120", "AIM0006");
            ((DataStructureObject)ied.Dso).CreatePropertySpec(new PropertySpec("UsedLogicalSignals", typeof(string)), "SCLTypeDataTable");
            Program.StructureOf(Program.Node("XCBR1")).DeleteObject(Program.Node("XCBR1"));

            // Opening the project sets ConPackRevision to "4.0" and CRWOngoing to false on the
            // first bay of the logical structure.
            Program.OpenProject();
            IPCMNavigatorStructureObject bay = Program.Kernel.Navigator.GetStructure(DataStructureType.Logical).GetRoot().GetAllNodesOnObject()[0];
            Assert.Equal("4.0", bay.Dso.GetPropertyValue("ConPackRevision"));
            Assert.Equal(false, bay.Dso.GetPropertyValue("CRWOngoing"));

            // A resync from PST keeps the instances as they are but removes the UsedLogicalSignals
            // property.
            Program.Cds.Raise(new Program.Tool("PST"), ied.GuidValue);
            Assert.Equal(new[] { "LD0.XGGIO120", "XCBR1" }, held.Keys);
            Assert.False(ied.Dso.HasProperty("UsedLogicalSignals", "SCLTypeDataTable"));

            // A resync from ACT brings the instances in line with the plant: XCBR1, whose node was
            // deleted, is dropped, and CSWI1 is added.
            Program.Cds.Raise(new Program.Tool("ACT"), ied.GuidValue);
            Assert.Equal(new[] { "CSWI1", "LD0.XGGIO120" }, held.Keys);
        }

        [Fact]
        public void AnEditedSourceParameterIsCopiedToItsTargetsWhileTheProjectIsOpen()
        {
            Sample.Load();
            PCMNavigatorStructureObject ied = Program.Node("IED7");
            Program.Pds.AddSourceSignal(ied, "XCBR1.BlkCls", "Chained");
            Func<string, object> value = name => Program.Pds.GetEditedParameter(ied, name, true).GetValue();

            // Before the project is opened, an edit of the source is not copied, so IED7's
            // XCBR1.BlkCls stays null.
            Program.Pds.GetEditedParameter(Program.Node("CSWI1"), "BlkCls", true).SetValue("1");
            Assert.Null(value("XCBR1.BlkCls"));

            Program.OpenProject();
            // After opening, CSWI1's BlkCls value is copied to IED7 under both XCBR1.BlkCls and
            // CSWI1.BlkCls. The copy itself does not go on to reach Chained on Bay3.
            Program.Pds.GetEditedParameter(Program.Node("CSWI1"), "BlkCls", true).SetValue("2");
            Assert.Equal(new object[] { "2", "2" }, new[] { value("XCBR1.BlkCls"), value("CSWI1.BlkCls") });
            Assert.Null(Program.Pds.GetEditedParameter(Program.Node("Bay3"), "Chained", true).GetValue());
            // Writing the source directly on IED7 copies the value to Chained, which Bay3 holds.
            Program.Pds.GetEditedParameter(ied, "XCBR1.BlkCls", true).SetValue("3");
            Assert.Equal("3", Program.Pds.GetEditedParameter(Program.Node("Bay3"), "Chained", true).GetValue());

            // Once the project is closed, edits are no longer copied, so XCBR1.BlkCls keeps "3".
            Program.Kernel.ProjectDataServer.RaiseCloseProjectPost();
            Program.Pds.GetEditedParameter(Program.Node("CSWI1"), "BlkCls", true).SetValue("4");
            Assert.Equal("3", value("XCBR1.BlkCls"));

            // A target no node up the tree holds does not stop the search for the next one.
            Program.Kernel.AddServiceTool("ParameterDataServer", new ServerWithoutMissing());
            Program.Pds.AddSourceSignal(ied, "BlkCls", "Missing");
            Program.Pds.AddSourceSignal(ied, "BlkCls", "XCBR1.BlkCls");
            Program.OpenProject();
            Program.Pds.GetEditedParameter(Program.Node("CSWI1"), "BlkCls", true).SetValue("5");
            Assert.Equal("5", value("XCBR1.BlkCls"));
        }

        /// <summary>A parameter data server whose nodes have no parameter "Missing".</summary>
        class ServerWithoutMissing : ParameterDataServer, IParameterDataServer
        {
            /// <summary>
            /// Calls made through IParameterDataServer return null for "Missing". The unqualified
            /// call inside binds to the inherited public method rather than to this explicit
            /// implementation, so it does not recurse.
            /// </summary>
            IEditedParameter IParameterDataServer.GetEditedParameter(IPCMNavigatorStructureObject nso, string nativeName, bool flag)
            {
                return nativeName == "Missing" ? null : GetEditedParameter(nso, nativeName, flag);
            }
        }
    }
}
