/*
 * Checks which dispatcher and type-data classes the object type hands out, and how the SCL type
 * data caches the parsed AD document per node. AdFile writes a one-element XML whose root names
 * the file, and ConPack.SetADFilePath points a node at it, so a reload shows by that attribute and
 * by reference identity. Document fetches the cached XmlDocument through GetSCLTypeData.
 * RecordTempFolder registers a real folder in the type data's TempFolders, so its deletion shows
 * when the cache was dropped. The frame version is a kernel-wide setting that selects classes, so
 * it is set before each lookup that depends on it.
 */
using System;
using System.IO;
using System.Xml;
using DRAVEVIO.FI.DRCommDispatcherTiger;
using DRAVEVIO.FI.EventDispatcher.Tiger;
using DRAVEVIO.FI.SignalMonitoringDispatcher;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ACT;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CDS;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CMT;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CRW;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.GDE;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ICM;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.IEDUM;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.SCL;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using TigerHost;
using Xunit;
using ConPack = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities;
using SMT = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.SMTCapability.SMTCapability;

namespace Tiger.Tests
{
    /// <summary>The dispatchers handed out and the SCL type data with its AD document cache.</summary>
    public class DispatcherTests
    {
        // A small AD file under the test data folder; its root names it so a reload can be told apart.
        static string AdFile(string name)
        {
            // Files go under DataLocation/scl, and the folder is created first because the name
            // may carry a subfolder.
            string file = Path.Combine(Sample.DataLocation, "scl", name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<AD file=\"" + name + "\"/>");
            return file;
        }

        /// <summary>
        /// Looks the type data up again on each call, so reference equality between calls tells
        /// whether the cached document was reused.
        /// </summary>
        static XmlDocument Document(IPCMNavigatorStructureObject node) => ((SCLTypeData)Program.ObjectType.GetSCLTypeData(node)).AdTypeData;

        // A temporary folder recorded by the node's SCL type data, as the type data records the ones it makes.
        static string RecordTempFolder(IPCMNavigatorStructureObject node)
        {
            // A GUID in the name keeps the folder apart from those of earlier runs or other tests.
            string folder = Directory.CreateDirectory(Path.Combine(Sample.DataLocation, "scl", "tmp-" + Guid.NewGuid())).FullName;
            ((SCLTypeData)Program.ObjectType.GetSCLTypeData(node)).TempFolders.Add(folder);
            return folder;
        }

        [Fact]
        public void EachGetterHandsOutANewDispatcherOfItsClass()
        {
            Sample.Load();
            var tiger = Program.ObjectType;
            var ied = Program.Node("IED1");
            // Each entry pairs a getter with the exact class it must return; IsType rejects
            // subclasses.
            var getters = new (Func<object> get, Type type)[]
            {
                (() => tiger.GetSignalMonitoringDispatcher(), typeof(SignalMonitoringDispatcherTiger)),
                (() => tiger.GetPCMACTDispatcher(ied), typeof(ACTDispatcher)),
                (() => tiger.GetPCMConfigurationDispatcher(ied), typeof(CDSDispatcher)),
                (() => tiger.GetLCTDispatcher(), typeof(LCTDispatcher)),
                (() => tiger.GetDispatcherBroker(), typeof(CMTDispatcher)),
                (() => tiger.GetTypeDataBroker(), typeof(CMTTypeDataBroker)),
                (() => tiger.GetDispatcher(), typeof(SCLDispatcher)),
                (() => tiger.GetTransactionDispatcher(ied), typeof(TransactionDispatcher)),
                (() => tiger.GetIEDUMDispatcher(), typeof(IEDUMDispatcher)),
                (() => tiger.GetIEDUMTypeDataBroker(), typeof(IEDUMTypeDataBroker)),
                (() => tiger.GetIEDConfigurationMigration(), typeof(ICMDispatcher)),
                (() => tiger.GetEventListDispatcher(ied), typeof(EventDispatcher)),
                (() => tiger.GetPCMGDECapability(), typeof(GDECapability)),
            };
            foreach (var (get, type) in getters)
            {
                object first = get();
                Assert.IsType(type, first);
                // A second call must give a different instance, so no getter caches its
                // dispatcher.
                Assert.NotSame(first, get());
            }
            // The broker keeps the kernel it was made with, and the event dispatcher keeps the
            // node it was made for.
            Assert.Same(Program.Kernel, ((CMTDispatcher)tiger.GetDispatcherBroker()).Kernel);
            Assert.Same(ied, ((EventDispatcher)tiger.GetEventListDispatcher(ied)).Nso);
            Assert.Equal(IPCMParameterDispatcherInterfaceVersion.V3, tiger.GetSelectedIPCMParameterDispatcherInterfaceVersion());
            Assert.Equal(ParameterTypeDataInterfaceVersion.V3, tiger.GetSelectedInterfaceVersion(ied));
        }

        [Fact]
        public void FrameVersionChoosesTheClassOfDrCdsSclAndSmt()
        {
            Sample.Load();
            var tiger = Program.ObjectType;
            var ied = Program.Node("IED1");
            // The AD path is set before any SCL type data is built, so the check after the loop
            // sees a.xml parsed.
            ConPack.SetADFilePath(ied, AdFile("a.xml"));
            // Each row maps a frame version to the expected DR dispatcher, CDS type data, SCL type
            // data and capability classes. A null capability means PCMCapability returns null for
            // that version.
            var rows = new (string version, Type dr, Type cds, Type scl, Type smt)[]
            {
                ("2.0", typeof(DRCommDispatcherTiger), typeof(CDSTypeDataDispatcher), typeof(SCLTypeData), null),
                ("2.3", typeof(DRCommDispatcherTiger_2), typeof(CDSTypeDataDispatcher), typeof(SCLTypeData_2), null),
                ("2.4", typeof(DRCommDispatcherTiger_2), typeof(CDSTypeDataDispatcher_v3), typeof(SCLTypeData_4), typeof(SMT)),
                ("2.6", typeof(DRCommDispatcherTiger_2), typeof(CDSTypeDataDispatcher_v3), typeof(SCLTypeData_2), typeof(SMT)),
                ("2.8", typeof(DRCommDispatcherTiger_2), typeof(CDSTypeDataDispatcher_v3), typeof(SCLTypeData_4), typeof(SMT)),
                ("3.0", typeof(DRCommDispatcherTiger_2), typeof(CDSTypeDataDispatcher_v3), typeof(SCLTypeData_4), typeof(SMT)),
            };
            foreach (var row in rows)
            {
                // The version is changed in place on the kernel and read on each lookup; the last
                // row leaves it at 3.0 for the checks after the loop.
                Program.Kernel.PCMFrameVersion = new Version(row.version);
                Assert.IsType(row.dr, tiger.GetDRDispatcher());
                Assert.IsType(row.cds, tiger.GetCDSTypeData(ied));
                Assert.IsType(row.scl, tiger.GetSCLTypeData(ied));
                Assert.Equal(row.smt, tiger.PCMCapability()?.GetType());
            }
            // The 3.0 class casts to SCLTypeData and holds the node and the document parsed from
            // a.xml.
            var typeData = (SCLTypeData)tiger.GetSCLTypeData(ied);
            Assert.Same(ied, typeData.Nso);
            Assert.Equal("a.xml", typeData.AdTypeData.DocumentElement.GetAttribute("file"));
        }

        [Fact]
        public void AdDocumentIsReusedUntilTheAdFileNameChanges()
        {
            Sample.Load();
            var ied = Program.Node("IED1");
            ConPack.SetADFilePath(ied, AdFile("a.xml"));
            XmlDocument first = Document(ied);
            // Two reads with the same path return the very same XmlDocument.
            Assert.Same(first, Document(ied));

            // The same file name in another folder keeps the cached document.
            ConPack.SetADFilePath(ied, AdFile(Path.Combine("other", "A.xml")));
            Assert.Same(first, Document(ied));

            // A new file name loads that file and deletes the temporary folders recorded so far.
            string folder = RecordTempFolder(ied);
            ConPack.SetADFilePath(ied, AdFile("b.xml"));
            XmlDocument reloaded = Document(ied);
            Assert.NotSame(first, reloaded);
            Assert.Equal("b.xml", reloaded.DocumentElement.GetAttribute("file"));
            Assert.False(Directory.Exists(folder));

            // Explicit unloading drops the cached document, so the next read parses the file
            // again.
            Program.ObjectType.Unload_ad_documents(ied);
            Assert.NotSame(reloaded, Document(ied));
        }

        [Fact]
        public void LoadingAnotherIedUnloadsTheLeastUsedOne()
        {
            Sample.Load();
            var ied1 = Program.Node("IED1");
            var ied2 = Program.Node("IED2");
            ConPack.SetADFilePath(ied1, AdFile("a.xml"));
            ConPack.SetADFilePath(ied2, AdFile("b.xml"));
            XmlDocument first = Document(ied1);
            Assert.Same(first, Document(ied1));

            // Loading IED2's document evicts IED1's, and reloading IED1's then evicts IED2's, so
            // with these two nodes alternating reads never hit the cache.
            XmlDocument second = Document(ied2);
            Assert.Same(second, Document(ied2));
            Assert.NotSame(first, Document(ied1));
            Assert.NotSame(second, Document(ied2));
        }

        [Fact]
        public void TransactionDispatcherAndDisposeDropDocumentsAndDeleteTempFolders()
        {
            Sample.Load();
            var tiger = Program.ObjectType;
            var ied = Program.Node("IED1");
            ConPack.SetADFilePath(ied, AdFile("a.xml"));
            XmlDocument first = Document(ied);

            string folder = RecordTempFolder(ied);
            // Asking for a transaction dispatcher drops the node's document and deletes the
            // recorded temporary folders, even though the dispatcher itself is discarded here.
            tiger.GetTransactionDispatcher(ied);
            Assert.False(Directory.Exists(folder));
            XmlDocument second = Document(ied);
            Assert.NotSame(first, second);

            folder = RecordTempFolder(ied);
            // Dispose does the same clean-up, and a later read still works by parsing the file
            // again.
            tiger.Dispose();
            Assert.False(Directory.Exists(folder));
            Assert.NotSame(second, Document(ied));
        }
    }
}
