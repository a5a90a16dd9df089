using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using TigerHost;

namespace Tiger.Tests
{
    /// <summary>Loads the example's sample project the way the example host does.</summary>
    static class Sample
    {
        public static string ProjectFile => Path.Combine(Path.GetDirectoryName(typeof(Sample).Assembly.Location), "sample", "project.xml");

        public static string DataLocation => Path.Combine(Path.GetDirectoryName(ProjectFile), "data");

        public static void Load(string file = "project.xml")
        {
            PCMToolMessage.Messages.Clear();
            Program.Load(Path.Combine(Path.GetDirectoryName(ProjectFile), file));
        }

        // Gives the node's IED the sample AD file with every FUNCTIONGROUP object moved after all FUNCTION objects,
        // and no menu kept from an earlier such file.
        public static void GroupsLast(IPCMNavigatorStructureObject node)
        {
            if (Directory.Exists(Path.Combine(DataLocation, "groups_last_PST")))
                Directory.Delete(Path.Combine(DataLocation, "groups_last_PST"), true);
            const string group = "<commonSA:Object type=\"FUNCTIONGROUP\">.*?</commonSA:Object>";
            string ad = Path.Combine(DataLocation, "groups_last.xml"), text = File.ReadAllText(ConPackUtilities.GetADFilePath(node));
            string groups = string.Concat(Regex.Matches(text, group, RegexOptions.Singleline).Cast<Match>().Select(m => m.Value));
            File.WriteAllText(ad, Regex.Replace(text, group, "", RegexOptions.Singleline).Replace("<commonSA:Services />", groups + "<commonSA:Services />"));
            ConPackUtilities.SetADFilePath(node, ad);
        }
    }
}
