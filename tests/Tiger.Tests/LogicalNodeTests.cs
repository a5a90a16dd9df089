/*
 * Checks the parameter lists and menus the object type builds for logical nodes and IEDs, in raw
 * and language-mapped form. Each call also returns, through an out argument, the language folder
 * its texts came from. Every test first reloads the sample project with Sample.Load, which also
 * clears the tool messages, so message checks see only this test's messages. The FunctionID
 * property lists the function blocks a node covers, joined by a separator token. Tests rewrite
 * that property, or the IED's AD file, to reach the cache, grouping and fallback cases.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PST;
using DRAVEVIO.PCM.Utility.Exceptions;
using TigerHost;
using Xunit;

namespace Tiger.Tests
{
    /// <summary>Parameters and menus of logical nodes and IEDs for the communication tools.</summary>
    public class LogicalNodeTests
    {
        /// <summary>
        /// Tail of the folder expected for English IEC texts; only the end of the returned folder
        /// is compared, so whatever comes before it does not matter.
        /// </summary>
        static readonly string EnIec = Path.Combine("Application Designs", "4.0", "Language Support", "EN", "IEC");

        /// <summary>
        /// Flattens a menu tree depth first: each child's caption comes before its own children's
        /// captions, and the root caption is left out. For example, Protection &gt; PHPTOC1 &gt;
        /// Settings gives Protection, PHPTOC1, Settings.
        /// </summary>
        static string[] Captions(IParameterMenu menu) => menu.Menus.Cast<IParameterMenu>().SelectMany(m => new[] { m.Caption }.Concat(Captions(m))).ToArray();

        [Fact]
        public void LnParametersOfEachFunctionBlockAreCachedPerIed()
        {
            Sample.Load();
            var ln = Program.Node("IED1.LN1");
            string folder;

            // The four parameters come in block order, PHPTOC1's three and then TRPPTRC1's one,
            // and carry no _SG_ suffix, unlike the per-function parameters in ParameterTests.
            IParameterTypeData[] parameters = Program.ObjectType.GetParametersForLNs(ln, out folder);
            Assert.EndsWith(EnIec, folder);
            Assert.Equal(new[] { "LD0.PHPTOC1.StrVal.setMag", "LD0.PHPTOC1.OpDlTmms.setVal", "LD0.PHPTOC1.Beh.stVal", "LD0.TRPPTRC1.TrPlsTmms.setVal" }, parameters.Select(p => p.NativeName));
            // A second call returns the very same object, so the list comes from a cache and is
            // not rebuilt.
            Assert.Same(parameters[0], Program.ObjectType.GetParametersForLNs(ln, out folder)[0]);

            // A block missing from the cache clears the IED's cache and reads the file again.
            ln.Dso.SetPropertyValue("FunctionID", "DRAVEVIOParameterDataPropertyTable", "PHPTOC_1|PSTFilterFBRevSeparatorCOM600|XYZ_1");
            // The unknown block XYZ_1 adds nothing, leaving PHPTOC1's three parameters, and
            // NotSame shows they are newly read objects.
            IParameterTypeData[] again = Program.ObjectType.GetParametersForLNs(ln, out folder);
            Assert.Equal(3, again.Length);
            Assert.NotSame(parameters[0], again[0]);

            // A name without the _1 suffix matches no block: the list is null, yet the folder is
            // still set.
            ln.Dso.SetPropertyValue("FunctionID", "DRAVEVIOParameterDataPropertyTable", "PHPTOC");
            Assert.Null(Program.ObjectType.GetParametersForLNs(ln, out folder));
            Assert.EndsWith(EnIec, folder);
        }

        [Fact]
        public void LanguageMappedLnParametersHaveTheirTexts()
        {
            Sample.Load();
            string folder;

            ParameterData[] parameters = Program.ObjectType.GetLanguageMappedParametersForLNs(Program.Node("IED1.LN1"), out folder).Cast<ParameterData>().ToArray();

            Assert.EndsWith(EnIec, folder);
            // The captions are the language texts of the four parameters of the first test, in the
            // same order.
            Assert.Equal(new[] { "Start value", "Operate delay time", "Behaviour", "Trip pulse time" }, parameters.Select(p => p.Caption));
            // For the function node IED1.PHPTOC1 this call gives null rather than an empty array.
            Assert.Null(Program.ObjectType.GetLanguageMappedParametersForLNs(Program.Node("IED1.PHPTOC1"), out folder));
        }

        [Fact]
        public void LnMenuHoldsTheMenusOfAllItsFunctionBlocks()
        {
            Sample.Load();
            string folder;
            var ln = Program.Node("IED1.LN1");
            // IEC61850 has no texts of its own, so lookup falls back to English IEC, the folder
            // checked below, and logs the 'The language standard' message.
            ln.Dso.SetPropertyValue("Standard", "IEC61850");

            IParameterMenu menu = Program.ObjectType.GetMenusForLNs(ln, out folder);

            Assert.EndsWith(EnIec, folder);
            Assert.Contains(PCMToolMessage.Messages, m => m.Message.StartsWith("The language standard"));
            Assert.Equal("IED1.LN1", menu.Caption);
            // Unlike the language-mapped menu, the function entry is captioned by its bare name
            // (PHPTOC1) and the leaves by data object names.
            Assert.Equal(new[] { "Protection", "PHPTOC1", "Settings", "StrVal", "OpDlTmms", "Monitoring", "Beh", "Settings", "TrPlsTmms" }, Captions(menu));
            // Each function still gets its own group when the groups follow all functions.
            Sample.GroupsLast(ln);
            // The captions read after the reorder must equal those read before it.
            Assert.Equal(Captions(menu), Captions(Program.ObjectType.GetMenusForLNs(ln, out folder)));
        }

        [Fact]
        public void IedMenuIsLanguageMapped()
        {
            Sample.Load();
            string folder;

            IParameterMenu menu = Program.ObjectType.GetLanguageMappedMenusForLNs(Program.Node("IED4"), out folder);

            Assert.EndsWith(EnIec, folder);
            // Here the function entry has its long name and the leaves have the language texts.
            Assert.Equal(new[] { "Protection", "Three-phase overcurrent (PHPTOC1)", "Settings", "Start value", "Operate delay time", "Monitoring", "Behaviour", "Settings", "Trip pulse time" }, Captions(menu));
            // With the groups after all functions, a function gets its own group, also one found by its Node name.
            Sample.GroupsLast(Program.Node("IED4"));
            // With TRPPTRC listed before PHPTOC, the first caption must still be Protection, so
            // grouping does not depend on the block order in FunctionID.
            Program.Node("IED4").Dso.SetPropertyValue("FunctionID", "DRAVEVIOParameterDataPropertyTable", "TRPPTRC_1|PSTFilterFBRevSeparatorCOM600|PHPTOC_1");
            Assert.Equal("Protection", Captions(Program.ObjectType.GetLanguageMappedMenusForLNs(Program.Node("IED4"), out folder))[0]);
            // A single settings entry gives just the Settings menu holding the active setting
            // group.
            Program.Node("IED4").Dso.SetPropertyValue("FunctionID", "DRAVEVIOParameterDataPropertyTable", "LLN0_Settings");
            Assert.Equal(new[] { "Settings", "Active setting group" }, Captions(Program.ObjectType.GetLanguageMappedMenusForLNs(Program.Node("IED4"), out folder)));
            // For IED1.LN1 the menu is null and, unlike the null parameter case above, the folder
            // comes back empty.
            Assert.Null(Program.ObjectType.GetLanguageMappedMenusForLNs(Program.Node("IED1.LN1"), out folder));
            Assert.Equal("", folder);
        }

        [Fact]
        public void WithoutOrderCodeVersionTheDesignIsAskedForOnce()
        {
            Sample.Load();
            // With this order code the application design has to be chosen in the
            // AppDesignSelection dialog.
            Program.Node("IED1").Dso.SetPropertyValue("OrderCode", "HBTBAAAANNBA1BBN1A");
            int asked = 0;
            string folder = null;
            IParameterTypeData[] parameters = null;
            IParameterMenu menu = null;
            // The dialog runs on a thread of its own, so that no window of an earlier test stays in its way,
            // and the test fails instead of hanging if the dialog does not end.
            var thread = new Thread(() =>
            {
                // A forms timer ticks through the message loop of the thread that made it, which
                // the modal dialog keeps pumping, so the tick can find the dialog and close it.
                using (var timer = new Timer { Interval = 50 })
                {
                    timer.Tick += (s, e) =>
                    {
                        // ToArray copies the form list before DialogResult is set, because setting
                        // it closes the dialog and changes Application.OpenForms; each visible
                        // dialog found adds one to asked.
                        foreach (AppDesignSelection dialog in Application.OpenForms.OfType<AppDesignSelection>().Where(f => f.Visible).ToArray())
                        {
                            asked++;
                            dialog.DialogResult = DialogResult.OK;
                        }
                    };
                    timer.Start();
                    // The second call must reuse the choice made during the first call, so asked
                    // stays at 1.
                    parameters = Program.ObjectType.GetParametersForLNs(Program.Node("IED1.LN1"), out folder);
                    menu = Program.ObjectType.GetMenusForLNs(Program.Node("IED1.LN1"), out folder);
                }
            });
            // Windows Forms dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(30000));

            Assert.Equal(1, asked);
            Assert.EndsWith(EnIec, folder);
            Assert.Equal(4, parameters.Length);
            Assert.NotNull(menu);
        }
    }
}
