// Example commands of localized strings, supported cultures, communication event
// descriptions and document verbs.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools;

namespace TigerHost
{
    public static partial class Program
    {
        // "null" stands for a null culture.
        static CultureInfo Culture(string name)
        {
            return name == "null" ? null : CultureInfo.GetCultureInfo(name);
        }

        /// <summary>string &lt;name&gt; &lt;culture&gt; &lt;standard&gt; [iedNode]: the text from ad.resources.</summary>
        static void Cmd_string(string[] args)
        {
            var standard = (Terminology)Enum.Parse(typeof(Terminology), args[2], true);
            string text = args.Length > 3
                ? ObjectType.GetString(args[0], Culture(args[1]), standard, Node(args[3]))
                : ObjectType.GetString(args[0], Culture(args[1]), standard);
            Print(args[0], text);
        }

        /// <summary>cultures [iedNode]: the cultures and standards of the Language Support folders.</summary>
        static void Cmd_cultures(string[] args)
        {
            var cultures = args.Length > 0 ? ObjectType.GetSupportedCultures(Node(args[0])) : ObjectType.GetSupportedCultures();
            foreach (PCMCultureInfo culture in cultures)
                Console.WriteLine(culture.Culture.Name + " " + culture.Terminology);
        }

        /// <summary>event-descriptions &lt;culture&gt; &lt;standard&gt;: every entry of the chosen ad.resources.</summary>
        static void Cmd_event_descriptions(string[] args)
        {
            Hashtable descriptions = ObjectType.GetCommunicationEventDescriptions(Culture(args[0]), args[1]);
            foreach (string key in descriptions.Keys.Cast<string>().OrderBy(k => k, StringComparer.Ordinal))
                Print(key, descriptions[key]);
        }

        /// <summary>documents &lt;node&gt;: the document verbs of the node.</summary>
        static void Cmd_documents(string[] args)
        {
            foreach (PCMDocumentVerb verb in ObjectType.GetDocumentVerbs(Node(args[0])))
                Print(verb.Text, verb.DocumentPath);
        }
    }
}
