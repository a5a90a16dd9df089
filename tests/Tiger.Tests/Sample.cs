using System.IO;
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
    }
}
