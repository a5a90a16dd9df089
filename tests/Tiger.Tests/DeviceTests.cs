/*
 * Exercises the logical device tool, which fills an XML template with IED2's setting groups and
 * fault records, plus the fault record and load profile forms. Each test starts with Sample.Load
 * and drives the host through Program.Click. It then checks the message boxes the click returns,
 * the written XML, and the device's parameters and connection state afterwards. CreateLDToolFile
 * skips the verb and calls the private creator by reflection after setting the order code, so each
 * case can choose how fault records are read. The tests share process-wide state: the output file
 * under the data folder, PCMToolMessage.Messages and Application.OpenForms.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using DRAVEVIO.PCM.ObjectTypes.FI;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Services;
using DRAVEVIO.PCM.Utility.Exceptions;
using TigerHost;
using Xunit;

namespace Tiger.Tests
{
    /// <summary>Fault record tool, load profile tool and the LD tool with the device stand-in.</summary>
    public class DeviceTests
    {
        /// <summary>
        /// Resolves a name against the folder of the sample project file; GdeActTests uses it too
        /// for the same sample inputs.
        /// </summary>
        public static string SampleFile(string name) => Path.Combine(Path.GetDirectoryName(Sample.ProjectFile), name);

        /// <summary>
        /// Path the tool writes for a template: the template's base name plus _LD.xml under the
        /// Differential Characteristics Tool folder of the data location. For example, ld-tool.xml
        /// gives ld-tool_LD.xml.
        /// </summary>
        static string LdFile(string template) => Path.Combine(Sample.DataLocation, "Differential Characteristics Tool", Path.GetFileNameWithoutExtension(template) + "_LD.xml");

        static List<XElement> CreateLDToolFile(string template, string orderCode)
        {
            // The order code is set on the node first, because the tests below tell the read modes
            // apart only by it, varying its third and last characters.
            Program.Node("IED2").Dso.SetPropertyValue("OrderCode", orderCode);
            // The creator is a non-public instance method of TigerObject, so it is found by
            // reflection and invoked on Program.ObjectType with the template path and the node. It
            // returns the written file's path, from which every FaultRecord element is collected
            // in document order.
            MethodInfo create = typeof(TigerObject).GetMethod("CreateLDToolFile", BindingFlags.NonPublic | BindingFlags.Instance);
            string file = (string)create.Invoke(Program.ObjectType, new object[] { template, Program.Node("IED2") });
            return XDocument.Load(file).Descendants("FaultRecord").ToList();
        }

        [Fact]
        public void LdToolWritesTheParametersSettingGroupsAndTheDevicesFaultRecords()
        {
            Sample.Load();
            Device device = Program.DeviceOf("IED2");
            // Deleting the output first means the load below can only read what this run wrote.
            File.Delete(LdFile("ld-tool.xml"));

            // An empty list of message boxes is the success signal; any error would appear there
            // as text.
            Assert.Empty(Program.Click("IED2", "Logical Device Tool", SampleFile("ld-tool.xml")).MessageBoxes);

            XDocument doc = XDocument.Load(LdFile("ld-tool.xml"));
            // All leaf values under SettingGroups in document order, whatever their nesting depth.
            Assert.Equal(new[] { "10", "5", "31", "151", "20", "10", "32", "152" }, doc.Root.Element("SettingGroups").Descendants().Where(e => !e.HasElements).Select(e => e.Value));
            List<XElement> records = doc.Descendants("FaultRecord").ToList();
            Assert.Equal(2, records.Count);
            // Times come out as ISO 8601 with a -00:00 offset, in the order the device holds the
            // records.
            Assert.Equal(new[] { "2024-03-05T10:30:15-00:00", "2024-03-06T14:05:42-00:00" }, records.Select(r => r.Element("Time").Value));
            Assert.Equal(new[] { "65.5", "148", "64", "146.2" }, records[1].Element("PhaseA").Elements().Select(e => e.Value));
            Assert.Equal("99.5", records[0].Element("PhaseC").Element("BiasCurrent").Value);
            // Setting group 1 was made active; row 1 is selected and configuration edit off again; disconnected.
            Assert.Equal(1, device.Parameters["LD0.LLN0.SGCB.EditSG"]);
            Assert.Equal(1, device.Parameters["LD0.FLTMSTA1.SelRow.Oper.ctlVal"]);
            Assert.Equal(0, device.Parameters["LD0.LLN0.SGCB.CnfEdit"]);
            Assert.False(device.Connected);
            // The final progress text goes to the shared PCMToolMessage.Messages list rather than
            // to a message box.
            Assert.Contains(PCMToolMessage.Messages, m => m.Message == "100% Ready.");
        }

        [Fact]
        public void FaultRecordsAreReadAsTheProductTypeAndPhaseLetterSay()
        {
            Sample.Load();
            Device device = Program.DeviceOf("IED2");
            // A minimal template: only the listed elements get filled, so PhaseA holds two values
            // and PhaseC one.
            string template = Path.Combine(Path.GetTempPath(), "tiger-ld-da.xml");
            File.WriteAllText(template, "<RED615Tool><SettingGroups/><FaultRecords><FaultRecord><Time/><PhaseA><MaxDiffCurrent/><MinBiasCurrent/></PhaseA>"
                + "<PhaseC><MinBiasCurrent/></PhaseC></FaultRecord></FaultRecords></RED615Tool>");
            // Suffixes of each record's parameters; the loop below starts at k = 1, so OpCnt.t at
            // index 0 gets a timestamp instead of a number.
            string[] names = { "OpCnt.t", "MaxDifA1.mag.f", "MaxRstA1.mag.f", "MinRstA1.mag.f", "MaxDifA2.mag.f", "MaxRstA2.mag.f", "MinRstA2.mag.f", "MaxDifA3.mag.f", "MaxRstA3.mag.f", "MinRstA3.mag.f" };
            for (int i = 1; i <= 3; i++)
                for (int k = 1; k < names.Length; k++)
                    device.Parameters["LD0.FLTMSTA" + i + "." + names[k]] = (i + k / 100.0).ToString(CultureInfo.InvariantCulture);
            for (int i = 1; i <= 4; i++)
                device.Parameters["LD0.FLTMSTA" + i + ".OpCnt.t"] = "0" + i + ".01.2024 08:00:00.0000";

            // D with phase letter A: each record from its own FLTMSTA<n>, as many as recorded but at most SelRow.maxVal.
            device.Parameters["LD0.FLTMSTA1.OpCnt.stVal"] = "5";
            // Five are recorded but the maximum is three, so exactly three records come out.
            device.Parameters["LD0.FLTMSTA1.SelRow.maxVal"] = "3";
            List<XElement> records = CreateLDToolFile(template, "HBDBAAAANNBA1BBN1A");
            Assert.Equal(new[] { "2024-01-01T08:00:00-00:00", "2024-01-02T08:00:00-00:00", "2024-01-03T08:00:00-00:00" }, records.Select(r => r.Element("Time").Value));
            Assert.Equal(new[] { "201", "203" }, records[1].Element("PhaseA").Elements().Select(e => e.Value));
            // Record 3's MinRstA3 is names[9], so 3 + 9/100 = 3.09, written as 309.
            Assert.Equal("309", records[2].Element("PhaseC").Element("MinBiasCurrent").Value);

            // T with phase letter C: four records, each from its own FLTMSTA<n>; the count is not read from the device.
            device.Parameters.Remove("LD0.FLTMSTA1.OpCnt.stVal");
            string[] clc = { "MxDifAClcA", "MxRstAClcA", "DifAmpsA", "RstAmpsA", "MxDifAClcB", "MxRstAClcB", "DifAmpsB", "RstAmpsB", "MxDifAClcC", "MxRstAClcC", "DifAmpsC", "RstAmpsC" };
            for (int i = 1; i <= 4; i++)
                for (int k = 0; k < clc.Length; k++)
                    device.Parameters["LD0.FLTMSTA" + i + "." + clc[k] + ".mag.f"] = (i + (k + 1) / 100.0).ToString(CultureInfo.InvariantCulture);
            records = CreateLDToolFile(SampleFile("ld-tool.xml"), "HBTBAAAANNBA1BBN1C");
            Assert.Equal(4, records.Count);
            Assert.Equal(new[] { "401", "402", "403", "404" }, records[3].Element("PhaseA").Elements().Select(e => e.Value));
            // Both runs of the creator must leave the device disconnected.
            Assert.False(device.Connected);
        }

        [Fact]
        public void LdToolRefusesAnOfflineDeviceAndRestoresAccessOnErrors()
        {
            Sample.Load();
            Device device = Program.DeviceOf("IED2");
            File.Delete(LdFile("ld-tool.xml"));

            // The offline check happens before any connection, and its message names the node.
            device.Online = false;
            Assert.Equal(new[] { "IED is offline: IED2." }, Program.Click("IED2", "Logical Device Tool", SampleFile("ld-tool.xml")).MessageBoxes);

            // A fault record the device cannot give: access restored, disconnected, no file.
            device.Online = true;
            // Configuration edit is switched on beforehand, so the later reset to 0 proves access
            // was restored despite the error.
            device.Parameters["LD0.LLN0.SGCB.CnfEdit"] = 1;
            device.Parameters.Remove("LD0.FLTMSTA1.RstAmpsC.mag.f");
            // The value is removed from both the device's parameters and fault record 1, so
            // neither can supply it.
            device.FaultRecords["1"].Remove("LD0.FLTMSTA1.RstAmpsC.mag.f");
            // Two boxes in order: the read error, then the creation failure carrying the tool's
            // task message.
            Assert.Equal(new[] { "Error: IED2 has no parameter LD0.FLTMSTA1.RstAmpsC.mag.f", "File creation failed: Could not initialize the task. Did not process request." },
                Program.Click("IED2", "Logical Device Tool", SampleFile("ld-tool.xml")).MessageBoxes);
            Assert.Equal(1, device.Parameters["LD0.FLTMSTA1.SelRow.Oper.ctlVal"]);
            Assert.Equal(0, device.Parameters["LD0.LLN0.SGCB.CnfEdit"]);
            Assert.False(device.Connected);

            // A fault record value that is no number: access restored and disconnected too.
            device.Parameters["LD0.LLN0.SGCB.CnfEdit"] = 1;
            // The parameter now exists but holds text that does not parse as a number; only the
            // restore and disconnect are asserted.
            device.FaultRecords["1"]["LD0.FLTMSTA1.RstAmpsC.mag.f"] = "n/a";
            Program.Click("IED2", "Logical Device Tool", SampleFile("ld-tool.xml"));
            Assert.Equal(0, device.Parameters["LD0.LLN0.SGCB.CnfEdit"]);
            Assert.False(device.Connected);

            // The number of fault records cannot be read: the connection ends too.
            device.Parameters.Remove("LD0.FLTMSTA1.OpCnt.stVal");
            // A missing record count fails the whole creation with a single box.
            Assert.Equal(new[] { "File creation failed: IED2 has no parameter LD0.FLTMSTA1.OpCnt.stVal" }, Program.Click("IED2", "Logical Device Tool", SampleFile("ld-tool.xml")).MessageBoxes);
            Assert.False(device.Connected);
            // None of the failing runs leaves an output file behind, since it was deleted at the
            // start.
            Assert.False(File.Exists(LdFile("ld-tool.xml")));
        }

        [Fact]
        public void FaultRecordAndLoadProfileToolsOpenForTheNodeAndTheLoadProfileToolCloses()
        {
            Sample.Load();
            // Both verbs open non-modal forms titled with the node name; only visible forms are
            // collected.
            Program.Click("IED2", "Fault records...");
            Program.Click("IED2", "Load profile...");
            Form[] open = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray();
            Assert.Contains(open, f => f.Text == "Fault record tool - IED2");
            Form loadProfile = open.Single(f => f.Text == "Load profile tool - IED2");

            // Deleting another node, IED1, is enough to dispose IED2's load profile form.
            Program.Delete(Program.Node("IED1"));
            Assert.True(loadProfile.IsDisposed);

            Program.Click("IED2", "Load profile...");
            loadProfile = Application.OpenForms.Cast<Form>().Single(f => f.Text == "Load profile tool - IED2");
            // Closing the project disposes the reopened load profile form as well.
            Program.Kernel.ProjectDataServer.RaiseCloseProjectPost();
            Assert.True(loadProfile.IsDisposed);
            // The fault record form is still open after both events, so it is closed here to keep
            // Application.OpenForms empty for other tests.
            Application.OpenForms.Cast<Form>().Single(f => f.Text == "Fault record tool - IED2").Close();
        }
    }
}
