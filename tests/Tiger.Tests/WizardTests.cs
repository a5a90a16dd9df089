/*
 * Every test loads a sample project, then drives the configuration wizard, the pre-configuration
 * import and the IED name dialog through the host Program and its shared Kernel. Windows that the
 * code opens are answered by delegates handed to Answering, which runs the action and the window
 * loop and then checks that every scripted answer was used. CreateWithWizard sets the product ID
 * and debug flag on the shared Kernel before it creates a node, so each wizard test sets its own
 * product. Results are read from the navigator tree, the data object's properties and
 * PCMToolMessage.Messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using TigerHost;
using Xunit;

namespace Tiger.Tests
{
    /// <summary>The configuration wizard, the pre-configuration import and the IED name dialog.</summary>
    public class WizardTests
    {
        /// <summary>A data object that refuses new values, as when access is denied.</summary>
        class LockedDso : DataStructureObject, IDataStructureObject
        {
            public LockedDso() : base(DataStructureObjectType.DSO_IED) { }

            /// <summary>
            /// This is an explicit interface member, so the direct call on the class during test
            /// setup still stores IED9; only callers that reach the object through
            /// IDataStructureObject get the throw.
            /// </summary>
            void IDataStructureObject.SetPropertyValue(string name, object value) => throw new UnauthorizedAccessException("access denied");
        }

        // Runs the action while the example's answerer gives the windows it opens the answers in turn.
        static void Answering(Action action, params Action<Form>[] answers)
        {
            using (var dialogs = new Program.DialogAnswers(new string[0], answers))
            {
                action();
                Program.RunWindows();
                // The emptiness check makes a test fail when fewer windows opened than answers
                // were scripted.
                Assert.Empty(dialogs.Answers);
            }
        }

        static PCMNavigatorStructureObject CreateWithWizard(string productId, bool debug, Action<Form> answer)
        {
            // Product and debug flag are set before creation because the first test shows that
            // together they decide whether closing the wizard deletes the node.
            Program.Kernel.ProductID = productId;
            Program.Kernel.DebugModeEnabled = debug;
            ((PCMUserManagement)Program.Kernel.GetToolDescriptorInstance("UMS")).ShowWizards = true;
            // The node is inserted into the parameter base inside the answered action, so that
            // InProject can later look up its data object there.
            var parameterBase = (PCMNavigatorStructure)Program.Kernel.Navigator.GetStructure(DataStructureType.ParameterBase);
            PCMNavigatorStructureObject created = null;
            Answering(() =>
            {
                created = (PCMNavigatorStructureObject)Program.Create(Program.Node("Bay1"), "RET620A");
                parameterBase.InsertObject(created, parameterBase.Root);
            }, answer);
            return created;
        }

        /// <summary>
        /// A node counts as in the project only when Bay1 lists it as a child and the parameter
        /// base holds its data object; the first test checks deletion in the same two ways.
        /// </summary>
        static bool InProject(PCMNavigatorStructureObject node)
        {
            return Program.Node("Bay1").Children.Contains(node)
                && Program.Kernel.Navigator.GetStructure(DataStructureType.ParameterBase).GetObject(node.Dso) != null;
        }

        [Fact]
        public void ClosingTheWizardWithoutFinishDeletesTheNodeOnlyOnPcm600OutsideDebugMode()
        {
            Sample.Load();
            // PCM600 with debug mode off is the one combination here in which closing removes the
            // node.
            PCMNavigatorStructureObject closed = CreateWithWizard("PCM600", false, f => f.Close());
            Assert.DoesNotContain(closed, Program.Node("Bay1").Children);
            Assert.Null(Program.Kernel.Navigator.GetStructure(DataStructureType.ParameterBase).GetObject(closed.Dso));

            // Turning debug mode on, or switching the product to PCMFRAME, keeps the node after
            // the same close.
            Assert.True(InProject(CreateWithWizard("PCM600", true, f => f.Close())));
            Assert.True(InProject(CreateWithWizard("PCMFRAME", false, f => f.Close())));
        }

        [Fact]
        public void FinishingTheWizardKeepsTheNode()
        {
            Sample.Load("wizards.xml");
            // The cast fails if the window that opens is not a PCMConfigurationWizard.
            PCMNavigatorStructureObject node = CreateWithWizard("PCM600", false, f => ((PCMConfigurationWizard)f).Finish());
            Assert.True(InProject(node));
        }

        [Fact]
        public void CreateHookOpensNoWizardOnCom600()
        {
            Sample.Load();
            Program.Kernel.ProductID = "COM600";
            ((PCMUserManagement)Program.Kernel.GetToolDescriptorInstance("UMS")).ShowWizards = true;
            Answering(() => Program.Create(Program.Node("Bay1"), "RET620A"));
            // No answers are scripted, so the missing log line is what shows that no wizard was
            // opened.
            Assert.DoesNotContain(PCMToolMessage.Messages, m => m.Message.StartsWith("Got wizard window handle"));
        }

        [Fact]
        public void ImportSetsTheFileAndWhatItCarriesOnTheNode()
        {
            Sample.Load();
            PCMNavigatorStructureObject node = Program.Node("IED1");
            string file = Path.Combine(Path.GetDirectoryName(Sample.ProjectFile), "preconfiguration.xml");

            Program.ObjectType.ImportConfigurationFromWizard(node, file);

            // Both values are read from the preconfiguration file that sits next to the project
            // file.
            Assert.Equal("HBTBAAAANNBA1BBN1E", node.Dso.GetPropertyValue("OrderCode"));
            Assert.Equal("RET620A", node.Dso.GetPropertyValue("IEDType"));
            Assert.Equal(file, ConPackUtilities.GetADFilePath(node));
            Assert.Equal(file, ConPackUtilities.GetDeviceFilePath(node));

            // A file that carries neither leaves them as they are; a missing file changes nothing.
            string bare = Path.Combine(Sample.DataLocation, "bare.xml");
            // A bare root element carries neither an order code nor an IED type.
            File.WriteAllText(bare, "<PreConfiguration />");
            // A different order code is set first, so an unchanged value proves that the import
            // left it alone.
            node.Dso.SetPropertyValue("OrderCode", "HBTBAAAANNBA1BBN1B");
            Program.ObjectType.ImportConfigurationFromWizard(node, bare);
            Assert.Equal("HBTBAAAANNBA1BBN1B", node.Dso.GetPropertyValue("OrderCode"));
            // The device file path still moves to the bare file, even though the file carries
            // nothing.
            Assert.Equal(bare, ConPackUtilities.GetDeviceFilePath(node));
            Assert.Throws<FileNotFoundException>(() => Program.ObjectType.ImportConfigurationFromWizard(node, bare + ".missing"));
            // The AD path still names the bare file, so the failed import changed nothing before
            // it threw.
            Assert.Equal(bare, ConPackUtilities.GetADFilePath(node));
        }

        /// <summary>
        /// Single throws unless the form has exactly one TextBox, and the cast needs an
        /// AcceptButton that is a Button.
        /// </summary>
        static Action<Form> Enter(string key) => form =>
        {
            form.Controls.OfType<TextBox>().Single().Text = key;
            ((Button)form.AcceptButton).PerformClick();
        };

        static void SetIEDName(IPCMNavigatorStructureObject node, params Action<Form>[] answers)
        {
            // Single throws if the verb is not offered for the node, or is offered more than once.
            PCMVerb verb = Program.ObjectType.GetVerbs(node).Single(v => v.Text == "Enable Engineering Access...");
            Answering(() => verb.PerformClick(node), answers);
        }

        [Fact]
        public void IedNameDialogAsksAgainUntilTheRulesAcceptTheKey()
        {
            Sample.Load();
            PCMNavigatorStructureObject node = Program.Node("IED1");
            string shown = null;

            // "1Bay" breaks a rule: the dialog comes again; "Bay_1" is set and the success message follows.
            SetIEDName(node, f => { shown = f.Controls.OfType<TextBox>().Single().Text; Enter("1Bay")(f); }, Enter("Bay_1"), f => f.Close());

            // The dialog opens filled with the node's current key.
            Assert.Equal("IED1", shown);
            Assert.Equal("Bay_1", node.Dso.GetPropertyValue("SCLTechnicalKey"));
            Assert.Contains(PCMToolMessage.Messages, m => m.Message.Contains("IEDName is not valid"));

            // Cancel leaves the key alone.
            SetIEDName(node, f => { f.Controls.OfType<TextBox>().Single().Text = "Other"; f.Close(); });
            // Closing the form without OK discards the typed "Other".
            Assert.Equal("Bay_1", node.Dso.GetPropertyValue("SCLTechnicalKey"));
        }

        [Fact]
        public void IedNameDialogFailsWhenTheKeyCanNotBeSetAndIsNotOfferedForNodesWithoutKey()
        {
            Sample.Load();
            var locked = new LockedDso();
            locked.CreatePropertySpec(new PropertySpec("SCLTechnicalKey", typeof(string)));
            locked.SetPropertyValue("SCLTechnicalKey", "IED9");
            // The locked object is wrapped with IED1's object type, so the name verb is offered
            // for it.
            var node = new PCMNavigatorStructureObject(Program.Kernel, Program.Node("IED1").PCMObjectType, locked, "IED9", Guid.NewGuid());

            // OK on a key that can't be stored: Abort, then the failure message (closed here).
            SetIEDName(node, Enter("IED10"), f => f.Close());
            // The refused write leaves the stored key as it was.
            Assert.Equal("IED9", locked.GetPropertyValue("SCLTechnicalKey"));
            Assert.Contains(PCMToolMessage.Messages, m => m.Message == "access denied");

            using (var setter = new IEDNameSetter())
            {
                // Initialize refuses IED2's parent, and it refuses IED2 itself once the key spec
                // has been deleted.
                Assert.False(setter.Initialize(Program.Node("IED2").GetParent(), false));
                Program.Node("IED2").Dso.DeletePropertySpec("SCLTechnicalKey", DataStructureObject.DefaultTable);
                Assert.False(setter.Initialize(Program.Node("IED2"), false));
            }
        }
    }
}
