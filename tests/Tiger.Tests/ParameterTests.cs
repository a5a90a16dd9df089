/*
 * Checks the parameter data and parameter menus the object type builds for function nodes from the
 * IED's AD file. It covers names with one copy per setting group, captions, formats and
 * categories, caching per IED, and how FunctionID and FunctionRevision pick the function. It also
 * covers language fallback, menu grouping and merging, and function nodes looked up through guid
 * pairs. Several tests copy the AD file into the data folder, edit it as text and point the IED at
 * the copy with ConPackUtilities.SetADFilePath, so one sample file covers more layouts.
 * Sample.GroupsLast does the same to move the FUNCTIONGROUP objects behind all FUNCTION objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PST;
using DRAVEVIO.PCM.Utility.Exceptions;
using TigerHost;
using Xunit;

namespace Tiger.Tests
{
    /// <summary>Parameter type data and parameter menus of function nodes.</summary>
    public class ParameterTests
    {
        /// <summary>
        /// Cast throws on a null list, so the null cases below call GetParameters directly instead
        /// of using this helper.
        /// </summary>
        static ParameterData[] Parameters(string node) => Program.ObjectType.GetParameters(Program.Node(node)).Cast<ParameterData>().ToArray();

        static string[] Names(string node) => Parameters(node).Select(p => p.NativeName).ToArray();

        /// <summary>
        /// Single throws when no child or more than one child has the caption, so each lookup also
        /// proves that duplicate menus were merged.
        /// </summary>
        static IParameterMenu Child(IParameterMenu menu, string caption) => menu.Menus.Cast<IParameterMenu>().Single(m => m.Caption == caption);

        [Fact]
        public void ParametersComeFromTheADWithTextsAndAreCachedPerIed()
        {
            Sample.Load();
            ParameterData[] parameters = Parameters("IED1.PHPTOC1");

            // Each setting gets one parameter per setting group, _SG_1 to _SG_4 with the four
            // groups here, while the status value Beh.stVal has a single copy with no suffix: 2 ×
            // 4 + 1 = 9.
            Assert.Equal(new[] { "LD0.PHPTOC1.StrVal.setMag_SG_1", "LD0.PHPTOC1.StrVal.setMag_SG_2", "LD0.PHPTOC1.StrVal.setMag_SG_3", "LD0.PHPTOC1.StrVal.setMag_SG_4",
                "LD0.PHPTOC1.OpDlTmms.setVal_SG_1", "LD0.PHPTOC1.OpDlTmms.setVal_SG_2", "LD0.PHPTOC1.OpDlTmms.setVal_SG_3", "LD0.PHPTOC1.OpDlTmms.setVal_SG_4",
                "LD0.PHPTOC1.Beh.stVal" }, parameters.Select(p => p.NativeName));
            Assert.Equal("Start value", parameters[0].Caption);
            // The setting is in the active setting category with two decimals, while the status
            // value has category 0, no flag set.
            Assert.Equal(ParameterFunction.ACTIVE_SETTING, parameters[0].Category);
            Assert.Equal("0.00", parameters[0].Format);
            Assert.Equal((ParameterFunction)0, parameters[8].Category);

            // The other function of the IED comes from the same cache; a release reads the file again.
            ParameterData actSG = Parameters("IED1.LLN0").Single(p => p.NativeName == "LD0.LLN0.SGCB.ActSG");
            Assert.Same(parameters[0], Parameters("IED1.PHPTOC1")[0]);
            // Releasing through LLN0 drops the cache of the whole IED, so PHPTOC1's next read
            // gives new objects.
            Program.ObjectType.ReleaseTypedataReferences(Program.Node("IED1.LLN0"));
            Assert.NotSame(parameters[0], Parameters("IED1.PHPTOC1")[0]);
            // The maximum of the active group parameter equals the group count, 4.
            Assert.Equal("4", actSG.MaximumValue);
        }

        [Fact]
        public void SixSettingGroupsFromOrderCodeVersionD()
        {
            Sample.Load();
            // An order code ending in D gives six groups: 2 settings × 6 + Beh.stVal = 13 names,
            // and the active group maximum becomes 6.
            Program.Node("IED1").Dso.SetPropertyValue("OrderCode", "HBTBAAAANNBA1BBN1D");

            Assert.Equal(13, Names("IED1.PHPTOC1").Length);
            Assert.Contains("LD0.PHPTOC1.StrVal.setMag_SG_6", Names("IED1.PHPTOC1"));
            // The first LLN0 parameter has no maximum at all.
            Assert.Equal(new object[] { null, "6" }, Parameters("IED1.LLN0").Select(p => p.MaximumValue));
        }

        [Fact]
        public void FunctionIdIsAGuidOrIsUnknown()
        {
            Sample.Load();
            var dso = Program.Node("IED1.PHPTOC1").Dso;
            // The function's Node is named "Master trip (TRPPTRC1)".
            dso.SetPropertyValue("FunctionID", "6d1f3c2a-0b7e-4c55-9a10-2f4c8e7b1a03");
            dso.SetPropertyValue("FunctionRevision", "1");
            Assert.Equal(new[] { "LD0.TRPPTRC1.TrPlsTmms.setVal" }, Names("IED1.PHPTOC1"));
            IParameterMenu menu = Program.ObjectType.GetMenu(Program.Node("IED1.PHPTOC1"));
            // The trip setting has no setting groups, so the parameter is linked directly with no
            // Setting Group level in between.
            Assert.Equal("LD0.TRPPTRC1.TrPlsTmms.setVal", ((IParameterMenu)Child(Child(menu, "Settings"), "Settings").Menus[0]).LinkedParameter);

            // A revision with no match gives null, and so does a FunctionID holding an unknown
            // block.
            dso.SetPropertyValue("FunctionRevision", "2");
            Assert.Null(Program.ObjectType.GetParameters(Program.Node("IED1.PHPTOC1")));
            dso.SetPropertyValue("FunctionID", "PHPTOC1+XYZ_1");
            Assert.Null(Program.ObjectType.GetParameters(Program.Node("IED1.PHPTOC1")));
        }

        [Fact]
        public void LanguageAndStandardFallBackToEnglishIec()
        {
            Sample.Load();
            // Neither FR nor IEC61850 has texts, so captions stay English and each fallback logs
            // its own message.
            Program.Node("IED1").Dso.SetPropertyValue("Language", "FR");
            Program.Node("IED1").Dso.SetPropertyValue("Standard", "IEC61850");

            Assert.Equal("Start value", Parameters("IED1.PHPTOC1")[0].Caption);
            Assert.Contains(PCMToolMessage.Messages, m => m.Message.StartsWith("Language Not Supported: FR"));
            Assert.Contains(PCMToolMessage.Messages, m => m.Message.StartsWith("The language standard") && m.Message.Contains(": IEC61850"));
        }

        [Fact]
        public void MenuMergesDuplicatesAndAddsSettingGroupSubMenus()
        {
            Sample.Load();
            IParameterMenu menu = Program.ObjectType.GetMenu(Program.Node("IED1.PHPTOC1"));

            Assert.Equal("IED1.PHPTOC1", menu.Caption);
            IParameterMenu function = Child(Child(menu, "Protection"), "Three-phase overcurrent (PHPTOC1)");
            // The function's duplicate menus are merged into one Settings and one Monitoring.
            Assert.Equal(new[] { "Settings", "Monitoring" }, function.Menus.Cast<IParameterMenu>().Select(m => m.Caption));
            IParameterMenu settings = Child(function, "Settings");
            // Settings gets one sub-menu per setting group, each linking that group's _SG_n
            // copies; item names get _n appended, so StrVal becomes StrVal_2 in group 2.
            Assert.Equal(new[] { "Setting Group 1", "Setting Group 2", "Setting Group 3", "Setting Group 4" }, settings.Menus.Cast<IParameterMenu>().Select(m => m.Caption));
            IParameterMenu group2 = Child(settings, "Setting Group 2");
            Assert.Equal(new[] { "LD0.PHPTOC1.StrVal.setMag_SG_2", "LD0.PHPTOC1.OpDlTmms.setVal_SG_2" }, group2.Menus.Cast<IParameterMenu>().Select(m => m.LinkedParameter));
            Assert.Equal("StrVal_2", ((IParameterMenu)group2.Menus[0]).Name);
            Assert.Equal("LD0.PHPTOC1.Beh.stVal", ((IParameterMenu)Child(function, "Monitoring").Menus[0]).LinkedParameter);

            // With the groups after all functions, the function still gets its own group.
            PCMNavigatorStructureObject ied = Program.Node("IED1");
            Sample.GroupsLast(ied);
            Assert.Equal("Protection", ((IParameterMenu)Program.ObjectType.GetMenu(Program.Node("IED1.PHPTOC1")).Menus[0]).Caption);

            // A group name with an ampersand, and a later empty menu with the id and name of Monitoring.
            string ad = Path.Combine(Sample.DataLocation, "menu_names.xml");
            // &amp; is the XML escape, so the caption read back is 'Protection & Control'; the
            // second Replace closes the menu after Beh.stVal and opens the new one right there.
            File.WriteAllText(ad, File.ReadAllText(ConPackUtilities.GetADFilePath(ied)).Replace("name=\"Protection\"", "name=\"Protection &amp; Control\"")
                .Replace("link=\"LD0.PHPTOC1.Beh.stVal\" />", "link=\"LD0.PHPTOC1.Beh.stVal\" /></commonSA:Menu><commonSA:Menu id=\"PHPTOC1_Monitoring\" name=\"Monitoring\">"));
            ConPackUtilities.SetADFilePath(ied, ad);
            function = Child(Child(Program.ObjectType.GetMenu(Program.Node("IED1.PHPTOC1")), "Protection & Control"), "Three-phase overcurrent (PHPTOC1)");
            // The empty duplicate merges into the first Monitoring, so only two sub-menus remain.
            Assert.Equal(new[] { "Settings", "Monitoring" }, function.Menus.Cast<IParameterMenu>().Select(m => m.Caption));
        }

        [Fact]
        public void NodesWithSettingGroupsAreFoundThroughTheirMenus()
        {
            Sample.Load();
            // The outer key is the IED's Guid and the inner keys are its function nodes' Guids;
            // the flag is true for PHPTOC1, which has setting groups, and false for LLN0.
            Dictionary<Guid, Dictionary<Guid, bool>> nodes = Program.ObjectType.GetNsosWithSettingGroups(Program.Node("IED1"));

            Dictionary<Guid, bool> ofIed = nodes[Program.Node("IED1").GuidValue];
            Assert.True(ofIed[Program.Node("IED1.PHPTOC1").GuidValue]);
            Assert.False(ofIed[Program.Node("IED1.LLN0").GuidValue]);
        }

        [Fact]
        public void IedWithGuidPairsReadsTheMenuAndParametersByNodeGuid()
        {
            Sample.Load();
            PCMNavigatorStructureObject ied = Program.Node("IED1");
            // Giving the IED a guidPairs property switches it to the guid-pair lookup this test is
            // named after.
            ied.Dso.SetPropertyValue("guidPairs", "");
            // The AD file of such an IED gives its settings as dataCategory "Setting".
            string ad = Path.Combine(Sample.DataLocation, "guid_pairs.xml");
            // Every NoGroups in the copy becomes Setting.
            File.WriteAllText(ad, File.ReadAllText(ConPackUtilities.GetADFilePath(ied)).Replace("NoGroups", "Setting"));
            ConPackUtilities.SetADFilePath(ied, ad);
            // A new function node F1 with a Guid FunctionID and revision 1 is added under the IED;
            // its menu is captioned with the node name F1.
            var dso = new DataStructureObject(DataStructureObjectType.FunctionGroup);
            dso.SetPropertyValue("FunctionID", "6d1f3c2a-0b7e-4c55-9a10-2f4c8e7b1a02");
            dso.SetPropertyValue("FunctionRevision", "1");
            var function = new PCMNavigatorStructureObject(Program.Kernel, new PCMObjectTypeDescriptor("FunctionTemplate", DataStructureObjectType.FunctionGroup), dso, "F1", Guid.NewGuid());
            Program.StructureOf(ied).AddChild(ied, function);

            IParameterMenu menu = Program.ObjectType.GetMenu(function);

            Assert.Equal("F1", menu.Caption);
            IParameterMenu settings = Child(Child(Child(menu, "Protection"), "Three-phase overcurrent (PHPTOC1)"), "Settings");
            // Group 4 holds the _SG_4 copies, and no 'Could not find parameters' message may
            // appear.
            Assert.Equal(new[] { "LD0.PHPTOC1.StrVal.setMag_SG_4", "LD0.PHPTOC1.OpDlTmms.setVal_SG_4" }, Child(settings, "Setting Group 4").Menus.Cast<IParameterMenu>().Select(m => m.LinkedParameter));
            Assert.DoesNotContain(PCMToolMessage.Messages, m => m.Message.StartsWith("Could not find parameters"));
            Assert.Equal("LD0.PHPTOC1.StrVal.setMag_SG_1", Program.ObjectType.GetParameters(function)[0].NativeName);
            // With the groups after all functions, the function gets its own group, not the last function's.
            File.WriteAllText(ad, Regex.Replace(File.ReadAllText(ad), "(TRPPTRC_1</commonSA:Name>\\s*<commonSA:Node) id=\"Protection\" name=\"Protection\"", "$1 id=\"Trip\" name=\"Trip\""));
            Sample.GroupsLast(ied);
            Assert.Equal("Protection", ((IParameterMenu)Program.ObjectType.GetMenu(function).Menus[0]).Caption);
        }
    }
}
