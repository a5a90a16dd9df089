/*
 * Tests the graphical display read and write verbs and the ACT layout load and save on the sample
 * nodes. The read verb takes a file, unpacking it when it is gzip, and stores the bytes, the file
 * name and, for an online device, its satellite files on the IED's LHMIDisplay. The write verb
 * then sends those stored bytes to the device. Ied and Display fetch that object again from the
 * CDS root IED on each call. The ACT layout verbs act only when the node offers ACT, and otherwise
 * log a tool message.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.Utility.Exceptions;
using TigerHost;
using Xunit;

namespace Tiger.Tests
{
    /// <summary>GDE read and write tests and the ACT layout, with the device stand-in.</summary>
    public class GdeActTests
    {
        /// <summary>
        /// Created once and shared by the tests, which overwrite or delete their fixed file names
        /// in it.
        /// </summary>
        static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tiger-gde")).FullName;

        static IIED Ied(string node) => Program.Cds.GetRootIEDObject(Program.Node(node));

        static LHMIDisplay Display(string node) => (LHMIDisplay)Ied(node).LHMIDisplay;

        [Fact]
        public void GdeReadKeepsAGzipOrPlainFileAndReadsSatellitesOnlyWhenOnline()
        {
            Sample.Load();
            byte[] sld = File.ReadAllBytes(DeviceTests.SampleFile("display.xml"));
            string gz = Path.Combine(Folder, "sld.xml.gz");
            // The sample is compressed into sld.xml.gz so that the read verb gets a real gzip file
            // to unpack.
            using (var output = new GZipStream(File.Create(gz), CompressionMode.Compress))
                output.Write(sld, 0, sld.Length);

            Assert.Empty(Program.Click("IED2", "GDE Read Test", gz).MessageBoxes);
            // The stored name drops the .gz extension, and the configuration is the decompressed
            // bytes.
            Assert.Equal("sld.xml", Display("IED2").FileName);
            Assert.Equal(sld, Display("IED2").Configuration);
            // Satellites are keyed by file name and hold the device's file contents.
            Assert.Equal(new[] { "Satellite1.sld", "Satellite2.sld" }, Display("IED2").Satellites.Keys);
            Assert.Equal(Program.DeviceOf("IED2").Files["Satellite2.sld"], Display("IED2").Satellites["Satellite2.sld"]);

            // Plain input is kept as it is, without a decompressed copy; the offline IED gives no satellites.
            string plain = Path.Combine(Folder, "plain");
            File.WriteAllBytes(plain, sld);
            // Plain input gives a warning naming the file, yet it is still taken as the
            // configuration, and the file is left unchanged.
            Assert.Equal(new[] { "Invalid .gz file: Can't unzip file: " + plain + "." }, Program.Click("IED1", "GDE Read Test", plain).MessageBoxes);
            Assert.Equal(sld, File.ReadAllBytes(plain));
            Assert.Equal(sld, Display("IED1").Configuration);
            Assert.Empty(Display("IED1").Satellites);
        }

        [Fact]
        public void GdeWriteSendsTheReadConfigurationAndIsRefusedWithoutOneOrOffline()
        {
            Sample.Load();
            var cpu = new ConPackUtilities();
            IPCMNavigatorStructureObject ied2 = Program.Node("IED2");
            // Before any read the display has no configuration, so the write returns false.
            Assert.False(cpu.DoWriteDisplayConfigurationToIED(ied2, Display("IED2"), Ied("IED2"), true));

            // A read followed by a write leaves the device with a file named after the read input,
            // holding identical bytes.
            Program.Click("IED2", "GDE Read Test", DeviceTests.SampleFile("display.xml"));
            Program.Click("IED2", "GDE Write Test");
            Assert.Equal(File.ReadAllBytes(DeviceTests.SampleFile("display.xml")), Program.DeviceOf("IED2").Files["display.xml"]);

            Program.DeviceOf("IED2").Online = false;
            // An offline device makes the write fail even with a configuration in place.
            Assert.False(cpu.DoWriteDisplayConfigurationToIED(ied2, Display("IED2"), Ied("IED2"), true));
        }

        [Fact]
        public void ActLayoutRoundTripsAndIsRefusedWhenActIsNotAmongTheTools()
        {
            Sample.Load();
            var structure = (PCMNavigatorStructure)Program.Kernel.Navigator.ActiveStructure;
            string saved = Path.Combine(Folder, "saved-layout.xml");
            File.Delete(saved);

            // The node is selected in the active structure before its verbs run.
            structure.SelectedObject = Program.Node("IED2");
            Program.Click("IED2", "Load ACT layout..", DeviceTests.SampleFile("act-layout.xml"));
            Program.Click("IED2", "Save ACT layout..", saved);
            // Saving right after loading reproduces the sample byte for byte.
            Assert.Equal(File.ReadAllBytes(DeviceTests.SampleFile("act-layout.xml")), File.ReadAllBytes(saved));

            // Order-code version B offers no ACT: neither verb opens its dialog.
            File.Delete(saved);
            structure.SelectedObject = Program.Node("IED1");
            Program.Click("IED1", "Load ACT layout..", DeviceTests.SampleFile("act-layout.xml"));
            Program.Click("IED1", "Save ACT layout..", saved);
            // Neither verb touched IED1: no ACTLayout property, no saved file, and one message per
            // verb.
            Assert.False(Program.Node("IED1").Dso.HasProperty("ACTLayout"));
            Assert.False(File.Exists(saved));
            Assert.Equal(2, PCMToolMessage.Messages.Count(m => m.Message == "ACT is not among the tools of IED1."));
        }
    }
}
