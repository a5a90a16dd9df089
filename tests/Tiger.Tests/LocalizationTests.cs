/*
 * Checks how the object type finds localized texts, supported cultures, communication event
 * descriptions and document verbs in folders laid out by language and standard. Lookups fall back
 * step by step: an unknown language to English, a missing standard folder to a default standard,
 * and an unknown text to its own name. The warnings are collected in PCMToolMessage.Messages. The
 * overloads that take an IED read that node's settings, so their fallback standard can differ from
 * the plain form. Installed builds paths two folders above the assembly's folder, where the
 * document tree sits.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using DRAVEVIO.PCM.ObjectTypes.FI;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using TigerHost;
using Xunit;

namespace Tiger.Tests
{
    /// <summary>Localized strings, cultures, event descriptions and document verbs.</summary>
    public class LocalizationTests
    {
        static readonly CultureInfo English = CultureInfo.GetCultureInfo("en-US");
        static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");
        static readonly CultureInfo French = CultureInfo.GetCultureInfo("fr-FR");

        /// <summary>
        /// Goes two levels up from the assembly's folder, then appends the parts, for example
        /// Documents, EN, IEC.
        /// </summary>
        static string Installed(params string[] parts) =>
            Path.Combine(new[] { Directory.GetParent(Path.GetDirectoryName(typeof(TigerObject).Assembly.Location)).Parent.FullName }.Concat(parts).ToArray());

        /// <summary>
        /// A null ied picks the three-argument overload; a node name picks the overload that reads
        /// that node.
        /// </summary>
        static string Str(string name, CultureInfo culture, Terminology standard, string ied = null) =>
            ied == null ? Program.ObjectType.GetString(name, culture, standard)
                        : Program.ObjectType.GetString(name, culture, standard, Program.Node(ied));

        /// <summary>
        /// Prefix match, since a warning carries more text after its opening words.
        /// </summary>
        static bool Warned(string text) => PCMToolMessage.Messages.Any(m => m.Message.StartsWith(text));

        [Fact]
        public void GetStringReadsTheLanguageAndStandardFolderOfTheConPackVersion()
        {
            Sample.Load();
            Assert.Equal("Circuit breaker", Str("CircuitBreaker", English, Terminology.IEC));
            Assert.Equal("Leistungsschalter", Str("CircuitBreaker", German, Terminology.IEC));
            Assert.Equal("Breaker 52", Str("CircuitBreaker", English, Terminology.ANSI));
            Assert.Equal("Leistungsschalter", Str("CircuitBreaker", German, Terminology.IEC, "IED1"));
            Assert.Equal("Breaker 52", Str("CircuitBreaker", English, Terminology.ANSI, "IED1"));
            // Supported combinations log nothing.
            Assert.Empty(PCMToolMessage.Messages);
        }

        [Fact]
        public void GetStringFallsBackToEnglishAndTheDefaultStandardOrTheName()
        {
            Sample.Load();
            Assert.Equal("Circuit breaker", Str("CircuitBreaker", French, Terminology.IEC));
            Assert.Equal("Circuit breaker", Str("CircuitBreaker", French, Terminology.IEC, "IED1"));
            // Both French lookups warn with a prefix naming the culture.
            Assert.True(Warned("Language Not Supported: fr-FR"));

            // A missing standard folder: IEC for the 3-argument form, the descriptor's (ANSI) standard with an IED.
            Assert.Equal("Leistungsschalter", Str("CircuitBreaker", German, Terminology.IEC61850));
            Assert.Equal("Breaker 52", Str("CircuitBreaker", English, Terminology.IEC61850, "IED1"));

            Assert.Equal("NoSuchText", Str("NoSuchText", English, Terminology.IEC));
            Assert.Equal("NoSuchText", Str("NoSuchText", German, Terminology.IEC, "IED1"));

            // Cleared so that the count below sees only the two null-culture warnings.
            PCMToolMessage.Messages.Clear();
            // A null culture returns the name unchanged and warns once per call.
            Assert.Equal("CircuitBreaker", Str("CircuitBreaker", null, Terminology.IEC));
            Assert.Equal("CircuitBreaker", Str("CircuitBreaker", null, Terminology.IEC, "IED1"));
            Assert.Equal(2, PCMToolMessage.Messages.Count(m => m.Message.StartsWith("CurrentCulture argument")));
        }

        [Fact]
        public void SupportedCulturesListEachFolderOnceWithItsNeutralCulture()
        {
            Sample.Load();
            // Sorted by ordinal order so the check ignores listing order; each folder's specific
            // culture appears alongside its neutral culture.
            string[] expected = { "de IEC", "de-DE IEC", "en ANSI", "en IEC", "en-US ANSI", "en-US IEC" };
            string[] Names(System.Collections.Generic.List<PCMCultureInfo> list) =>
                list.Select(c => c.Culture.Name + " " + c.Terminology).OrderBy(s => s, System.StringComparer.Ordinal).ToArray();

            Assert.Equal(expected, Names(Program.ObjectType.GetSupportedCultures()));
            Assert.Equal(expected, Names(Program.ObjectType.GetSupportedCultures(Program.Node("IED3"))));
        }

        [Fact]
        public void CommunicationEventDescriptionsHoldTheWholeFileWithFallbacks()
        {
            Sample.Load();
            // The German IEC file is read whole: three entries.
            var german = Program.ObjectType.GetCommunicationEventDescriptions(German, "IEC");
            Assert.Equal(3, german.Count);
            Assert.Equal("Verbindung unterbrochen", german["CommEvent_Lost"]);

            var french = Program.ObjectType.GetCommunicationEventDescriptions(French, "ANSI");
            // French ANSI falls back to English ANSI, and German ANSI falls back to German IEC.
            Assert.Equal("Breaker 52", french["CircuitBreaker"]);
            Assert.Equal("Leistungsschalter", Program.ObjectType.GetCommunicationEventDescriptions(German, "ANSI")["CircuitBreaker"]);
            Assert.True(Warned("Language Not Supported: fr"));
            Assert.True(Warned("The language standard"));
        }

        [Fact]
        public void DocumentVerbsComeFromTheNodesFolderThenEnglishIec()
        {
            Sample.Load();
            string en = Installed("Documents", "EN", "IEC"), de = Installed("Documents", "DE", "IEC");
            string technical = Path.Combine(en, "620 series ANSI Technical Manual.pdf");
            // The helper's path, then ?, the quoted technical manual path and a numeric argument,
            // all as one DocumentPath.
            string arHelper = Path.Combine(en, "AutoReclosingHelp.exe") + "?\"" + technical + "\" 154";
            // Label verbs point LabelPrint.exe at a quoted label file in the EN/IEC folder.
            string Label(string file) => Path.Combine(en, "LabelPrint.exe") + "?\"" + Path.Combine(en, file) + "\"";
            // Each verb is flattened to text|path, so both order and targets compare as strings.
            string[] Verbs(string node) => Program.ObjectType.GetDocumentVerbs(Program.Node(node)).Select(v => v.Text + "|" + v.DocumentPath).ToArray();

            // IED1: EN/IEC; the label named by order-code characters 4 and 14 ("BB") exists.
            Assert.Equal(new[]
            {
                "Installation Manual|" + Path.Combine(en, "620 series ANSI Installation Manual.pdf"),
                "Application Manual|" + Path.Combine(en, "RET620 ANSI Application Manual.pdf"),
                "Technical Manual|" + technical,
                "Additional Information|" + arHelper,
                "&Label printing|" + Label("BB"),
            }, Verbs("IED1"));

            // IED3 (DE, ANSI): no DE/ANSI, so DE/IEC first, then EN/IEC; no "BC" label, so the default one.
            string[] ied3 = Verbs("IED3");
            Assert.Contains("operationManual|" + Path.Combine(de, "620 series ANSI Operation Manual.pdf"), ied3);
            Assert.Contains("Installation Manual|" + Path.Combine(en, "620 series ANSI Installation Manual.pdf"), ied3);
            // Label printing is the last verb.
            Assert.Equal("&Label printing|" + Label("default"), ied3.Last());

            // A language without documents: EN/IEC only.
            Program.Node("IED3").Dso.SetPropertyValue("Language", "FR");
            Assert.DoesNotContain(Verbs("IED3"), v => v.StartsWith("operationManual"));
            // Only the EN/IEC verbs remain, five of them.
            Assert.Equal(5, Verbs("IED3").Length);
        }
    }
}
