/*
 * Builds the parameter menu for a Tiger function-template or application-class navigator object
 * from the section of the device's AD XML file that describes that function. The section is read
 * either from a per-function file kept in a PST directory next to the AD file, or by streaming the
 * AD file itself. The streaming pass runs an outer XmlTextReader over the whole file and a fresh
 * inner reader over each FUNCTION Object's outer XML. It collects the Name, Node and Menu elements
 * of the function whose Node guid or name matches the FunctionID, then the following FUNCTIONGROUP
 * whose name matches, and stitches them into one XMLFrag document that is saved for later calls. A
 * file-based ResourceManager, chosen by language and standard with EN and IEC as fallbacks,
 * supplies the texts that MenuBuilder needs. AddSettingGroupParameterMenus then extends the menu,
 * and timing figures are added to class fields on every call.
 */
using System;
using System.IO;

using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using DRAVEVIO.FI.FaultRecordTool;
using DRAVEVIO.FI.LoadProfileTool;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using DRAVEVIO.PCM.PST;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability;
using DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;

using DRAVEVIO.PCM.Tools.ACTInterfaces;
using DRAVEVIO.PCM.Tools.ICMInterfaces;
using DRAVEVIO.PCM.Tools.LCT;
using DRAVEVIO.PCM.Utility;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.FI.Tiger.UpdateTool;

namespace DRAVEVIO.PCM.ObjectTypes.FI
{
	public partial class TigerObject:
        DRAVEVIO.PCM.ObjectTypes.FI.Tiger.IPropertyDescriptorBroker
	{
        #region IPCMObjectType Members

        /// <summary>
		/// Builds the parameter menu for a function from the device's AD file.
		/// The extracted menu part is cached in the device's PST directory.
		/// </summary>
		/// <param name="nso">The function object which is to have its menu built.</param>
		/// <returns>The parameter menu for the supplied object, or null if it could not be built.</returns>
        public IParameterMenu GetMenuUsingGuid(IPCMNavigatorStructureObject nso)
        {
            // Start tick of this call; the total ticks elapsed since it are added to fileTest just
            // before the menu is post-processed.
            init = DateTime.Now.Ticks;
            XmlDocument adXML = new XmlDocument();
            // With no resolver, loading the stored file or the assembled fragment does not fetch
            // external DTDs or entities.
            adXML.XmlResolver = null;

            // Stays null unless a resource file is opened; a null value at the check after both
            // loading branches makes the method return null.
            ResourceManager adRes = null;

            XmlTextReader adReader = null;

            // If the object has no FunctionID property, or reading it fails, id stays empty and
            // the method returns null before any file is touched.
            string id = "";
            string functionRevision = "";
            string guid = "";
            string outerXml = "";
            string objectNameXml = "";
            string nodes = "";
            string menus = "";
            string functionGroupXml = "";
            string applicationMenu = "";
            string objectName = "";
            string tempString = "";
            string settingGroupMenu = "";
            int menuCount = 0;
            // Set only when a matching function Node has been captured; it opens the FUNCTIONGROUP
            // branch of the outer loop and is cleared again once the matching group is found.
            bool functionNodeFound = false;

            // These flags are set only by the monitoring id remapping and make the
            // STD_Binary_input_values or STD_Binary_output_values menu be removed from the loaded
            // document.
            bool removeBinaryInputs = false;
            bool removeBinaryOutputs = false;

            // Defaults to 3 when there is no parent IED or no ConPackRevision property, which
            // keeps the legacy id remapping below switched off.
            int interfaceVersion = 3;

            DateTime timeInterval;
            long elapsed;
            XmlNodeList nl;

            // Only these two object types get a menu; every other type gets an event message and
            // null.
            if (nso.PCMObjectType.Type == DataStructureObjectType.TigerFunctionTemplate ||
                nso.PCMObjectType.Type == DataStructureObjectType.TigerApplicationClass1
                )
            {

                // Any exception while reading the properties posts an invalidProperties error but
                // does not stop the method; whatever id was read by then is still used.
                try
                {
                    if (nso.Dso.HasProperty("FunctionID"))
                        id = (string)nso.Dso.GetPropertyValue("FunctionID");

                    if (nso.Dso.HasProperty("FunctionRevision"))
                        functionRevision = (string)nso.Dso.GetPropertyValue("FunctionRevision");

                    IPCMNavigatorStructureObject iedNso = GetParentIEDNso(nso);

                    if (iedNso != null && iedNso.Dso.HasProperty("ConPackRevision"))
                    {
                        string revisionText = iedNso.Dso.GetPropertyValue("ConPackRevision").ToString();

                        // Only the major part of the revision counts, e.g. "2.7.1" gives 2. A
                        // non-numeric major part throws into the outer catch, which leaves
                        // interfaceVersion at 3 and skips the remapping below.
                        interfaceVersion = int.Parse(revisionText.Split('.')[0]);

                    }

                    // Failures in the monitoring check are swallowed here with no message, so id
                    // keeps its value as read.
                    try
                    {
                        timeInterval = DateTime.Now;

                        //Determine if the menu should exist but currently does not because of monitoring!!

                        if (id.Contains("-")) // Menu is one of the predefined monitoring menus -> only exists if the corresponding feature is enabled
                        {
                            // Only perform the check if devices with non-updated menus exist (optimized, to avoid normal data object browsing over the whole project)
                            if (ConPackUtilities.IsRequiredToFixMonitoringMenu(GetParentIEDNso(nso)))
                            {
                                // Each pair of ids below works the same way. The first id of a
                                // pair is replaced by its partner and marks the binary input menu
                                // for removal, while the partner keeps its id and marks the binary
                                // output menu for removal. Both ids therefore load the same
                                // function from the AD file and share one stored file, and each
                                // loses one of the two binary value menus. The comparisons ignore
                                // case.
                                if (string.Compare(id, "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77b", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    id = "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77a";
                                    removeBinaryInputs = true;
                                }
                                else if (string.Compare(id, "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77a", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    removeBinaryOutputs = true;
                                }
                                else if (string.Compare(id, "c7ee2203-c65b-48e1-af21-051aa98faa5b", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    id = "c7ee2203-c65b-48e1-af21-051aa98faa5c";
                                    removeBinaryInputs = true;
                                }
                                else if (string.Compare(id, "c7ee2203-c65b-48e1-af21-051aa98faa5c", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    removeBinaryOutputs = true;
                                }
                                else if (string.Compare(id, "d5463fda-20ce-41b2-8709-d64ef1dcff2b", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    id = "d5463fda-20ce-41b2-8709-d64ef1dcff26";
                                    removeBinaryInputs = true;
                                }
                                else if (string.Compare(id, "d5463fda-20ce-41b2-8709-d64ef1dcff26", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    removeBinaryOutputs = true;
                                }
                                else if (string.Compare(id, "42d19513-26e3-4874-dravevio6-50cfb1cd503b", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    id = "42d19513-26e3-4874-dravevio6-50cfb1cd5032";
                                    removeBinaryInputs = true;
                                }
                                else if (string.Compare(id, "42d19513-26e3-4874-dravevio6-50cfb1cd5032", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    removeBinaryOutputs = true;
                                }
                                else if (string.Compare(id, "d248601f-264d-467b-871e-72520732691b", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    id = "d248601f-264d-467b-871e-725207326919";
                                    removeBinaryInputs = true;
                                }
                                else if (string.Compare(id, "d248601f-264d-467b-871e-725207326919", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    removeBinaryOutputs = true;
                                }
                                else if (interfaceVersion < 3)
                                {
                                    if (string.Compare(id, "0a60e4a7-17be-4af0-aec9-66fb493a06c6", StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        id = "d487d9ed-aff5-4305-9986-59066d538113";
                                    }
                                }

                            }

                        }

                        // Ticks spent on the remapping are added to fileReadTime; if an exception
                        // was swallowed above, this step is skipped.
                        elapsed = DateTime.Now.Ticks;
                        elapsed -= timeInterval.Ticks;
                        fileReadTime += elapsed;
                    }
                    catch
                    {
                    }
                }
                catch
                {
                    new PCMToolMessage(resourceManager.GetString("invalidProperties"), Category.Error);
                }

                // Returns null when no usable FunctionID was read.
                if (string.IsNullOrEmpty(id))
                    return null;

                string adFilePath = ConPackUtilities.GetADFilePath(nso);

                string languageDir = "";

                OrderCodeVersionInfo orderCodeInfo = ConPackUtilities.GetOrderCodeVersionInfo(nso);
                // The language folder is <description dir>/<ConPack_Version>/Language
                // Support/<language>. When no order code info exists, languageDir stays empty, the
                // existence check fails, and the EN fallback also leaves it empty.
                if (orderCodeInfo != null) languageDir = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), orderCodeInfo.ConPack_Version), "Language Support"), ConPackUtilities.GetLanguage(nso));
                if (!Directory.Exists(languageDir))
                {
                    // A missing language posts an event and switches to the EN language pack of
                    // the same ConPack version.
                    new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.Event, "",
                                       nso.Caption);
                    // Look for English language pack
                    if (orderCodeInfo != null)
                        languageDir = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), orderCodeInfo.ConPack_Version), "Language Support"), "EN");
                }
                // Resources are looked for in a subfolder named after the device's standard inside
                // the language folder.
                languageDir = Path.Combine(languageDir, ConPackUtilities.GetStandard(nso));
                // If that standard has no resource file, the IEC folder beside it is used, e.g.
                // .../Language Support/EN/XYZ becomes .../Language Support/EN/IEC. The IEC folder
                // is not checked here; the extraction branch checks the resource file again.
                if (!File.Exists(Path.Combine(languageDir, AD_RES_PATH + ".resources")))
                {
                    new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + ConPackUtilities.GetStandard(nso) + ". " + resourceManager.GetString("defaulting"), Category.Event, "",
                                       nso.Caption);
                    languageDir = Path.Combine(Directory.GetParent(languageDir).FullName, "IEC");
                }

                string adPath = Path.GetDirectoryName(adFilePath);
                string IedAppName = Path.GetFileNameWithoutExtension(adFilePath);
                // The AD file name must contain at least one underscore, since element [1] is read
                // without a check.
                string[] IedAppNameList = IedAppName.Split('_');
                // The PST directory takes its name from the first two underscore-separated parts
                // of the AD file name, e.g. "A_B_C.xml" gives "A_B_PST" in the same folder.
                string PST_Directory = Path.Combine(adPath, IedAppNameList[0] + "_" + IedAppNameList[1] + "_PST");

                if (!Directory.Exists(PST_Directory))
                {
                    // Created on demand so that the extracted fragment can be saved into it later.
                    Directory.CreateDirectory(PST_Directory);
                }

                bool adExistsFlag = false;
                // The stored file is named id + "_" + revision with no extension, e.g. id "X" and
                // revision "2" give "X_2". Because id is taken after remapping, partner ids share
                // one file.
                string cachedAdPath = Path.Combine(PST_Directory, id + "_" + functionRevision);
                if (File.Exists(cachedAdPath))
                {
                    adExistsFlag = true;
                }

                if (adExistsFlag)
                {
                    //ad file already present..just extract it from that file
                    adXML.Load(cachedAdPath);

                    if (removeBinaryInputs)
                    {
                        // Only the first matching Menu is removed; if none matches, the document
                        // is left unchanged.
                        nl = XMLHandler.GetXPathNodes(adXML, "//commonSA:Menu[@id = 'STD_Binary_input_values']");
                        if (nl.Count > 0)
                        {
                            nl[0].ParentNode.RemoveChild(nl[0]);
                        }
                    }

                    if (removeBinaryOutputs)
                    {
                        nl = XMLHandler.GetXPathNodes(adXML, "//commonSA:Menu[@id = 'STD_Binary_output_values']");
                        if (nl.Count > 0)
                        {
                            nl[0].ParentNode.RemoveChild(nl[0]);
                        }
                    }

                    try
                    {
                        // Opens <languageDir>/<AD_RES_PATH>.resources; a failure posts
                        // invalidResourceFile and returns null.
                        adRes = ResourceManager.CreateFileBasedResourceManager(AD_RES_PATH, languageDir, null);
                    }
                    catch
                    {
                        new PCMToolMessage(resourceManager.GetString("invalidResourceFile"), Category.Error);
                        return null;
                    }

                }
                else if (File.Exists(adFilePath) && File.Exists(Path.Combine(languageDir, AD_RES_PATH + ".resources")))
                {
                    //no device specific ad file found
                    //extract it from the original ad file
                    try
                    {
                        // Shared parser context that lets each inner reader parse a captured outer
                        // XML string as an element fragment.
                        XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
                        XmlTextReader reader2 = null;

                        adReader = new XmlTextReader(adFilePath);
                        adReader.XmlResolver = null;
                        tempString = "";
                        bool menuFound = false;
                        bool applicationFound = false;
                        objectName = "";
                        // Name of the function whose Node was captured; its group is searched by it,
                        // as later FUNCTION objects change objectName.
                        string menuObjectName = "";
                        objectNameXml = "";
                        nodes = "";

                        timeInterval = DateTime.Now;

                        // ReadOuterXml already leaves the reader on the node after the element it
                        // read, so the next iteration must not call Read again; otherwise an
                        // Object directly following another would be skipped.
                        bool readerAdvanced = false;

                        while (true)
                        {
                            if (!readerAdvanced && !adReader.Read())
                            {
                                break;
                            }

                            readerAdvanced = false;

                            // Class-level counter of outer loop iterations, kept across calls.
                            menuLooperCount++;

                            // Scanning stops at the first element named Services, whatever its
                            // prefix or case, so a function or group that appears after it is
                            // never found.
                            if (String.Compare(adReader.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                //Reached end of actual interesting data within AD-file, so break
                                break;
                            }

                            // Start of a FUNCTION Object: the whole element is read as a string
                            // and a new inner reader walks only that function.
                            if (adReader.Prefix.Equals("commonSA") && adReader.LocalName.Equals("Object") && adReader.NodeType != XmlNodeType.EndElement &&
                                String.Compare(adReader.GetAttribute("type"), "FUNCTION", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                //Track1: Found Object >> new function
                                outerXml = "";
                                outerXml = adReader.ReadOuterXml();

                                readerAdvanced = true;
                                reader2 = new XmlTextReader(outerXml, XmlNodeType.Element, context);
                                // Same purpose as readerAdvanced, for the inner reader.
                                bool functionReaderAdvanced = false;

                                while (true)
                                {
                                    if (!functionReaderAdvanced && !reader2.Read())
                                    {
                                        break;
                                    }

                                    functionReaderAdvanced = false;

                                    // Class-level counter of inner loop iterations, kept across
                                    // calls.
                                    menuInnerLooperCount++;

                                    if (reader2.Prefix.Equals("commonSA") && reader2.LocalName.Equals("Name") && reader2.NodeType != XmlNodeType.EndElement)
                                    {
                                        // Until the first match, the full Name element is kept for
                                        // the output, and its text is cut out between the first
                                        // '>' and the last '<', e.g.
                                        // "<commonSA:Name>F_Settings</commonSA:Name>" gives
                                        // "F_Settings".
                                        if (!menuFound)
                                        {
                                            objectNameXml = reader2.ReadOuterXml();
                                            functionReaderAdvanced = true;
                                            objectName = objectNameXml.Substring(objectNameXml.IndexOf(">") + 1, objectNameXml.LastIndexOf("<") - objectNameXml.IndexOf(">") - 1);
                                        }
                                        else
                                        {
                                            // After a match, only the name text is needed, so the
                                            // reader steps onto the text node.
                                            reader2.Read();
                                            objectName = reader2.Value;
                                        }
                                        // The part after the last underscore, e.g. "F_Settings"
                                        // gives "Settings"; a name without an underscore is kept
                                        // whole.
                                        settingGroupMenu = objectName.Substring(objectName.LastIndexOf("_") + 1);
                                    }
                                    if (reader2.Prefix.Equals("commonSA") && reader2.LocalName.Equals("Node") && reader2.NodeType != XmlNodeType.EndElement)
                                    {
                                        if (!menuFound)
                                        {
                                            // A Node without a guid attribute yields null, and the
                                            // Contains calls below then throw into the outer
                                            // catch, which posts invalidXMLFile.
                                            guid = reader2.GetAttribute("guid");
                                        }
                                        else
                                        {
                                            guid = reader2.GetAttribute("guid");
                                        }

                                        // Spaces, brackets, commas and slashes are stripped so the
                                        // guid can be compared with id, e.g. "(a b)" becomes "ab".
                                        if (guid.Contains(" ")) guid = guid.Replace(" ", "");
                                        if (guid.Contains("(")) guid = guid.Replace("(", "");
                                        if (guid.Contains(")")) guid = guid.Replace(")", "");
                                        if (guid.Contains(",")) guid = guid.Replace(",", "");
                                        if (guid.Contains("/")) guid = guid.Replace("/", "");

                                        // Check if this is a settings group menu. If so we need to check if 
                                        // the mapping exists in the object. This is to support some legacy types
                                        if (!String.IsNullOrEmpty(settingGroupMenu) && String.Compare(settingGroupMenu, "Settings",
                                            StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            // For Settings functions, the TigerApplication's
                                            // guidPairs string holds colon-separated "old,new"
                                            // pairs. When guid followed by a comma occurs in it,
                                            // the first pair containing guid supplies its second
                                            // part, e.g. "g1,g2:g3,g4" with guid "g3" gives "g4".
                                            string objectMap = String.Empty;
                                            IPCMNavigatorStructureObject appObject = ConPackUtilities.GetParentNso(nso, DataStructureObjectType.TigerApplication);
                                            if (appObject != null)
                                            {
                                                if (appObject.Dso.HasProperty("guidPairs") && appObject.Dso.GetPropertyValue("guidPairs") != null)
                                                {
                                                    objectMap = appObject.Dso.GetPropertyValue("guidPairs").ToString();
                                                    if (!String.IsNullOrEmpty(objectMap))
                                                    {
                                                        if (objectMap.Contains(guid + ","))
                                                        {
                                                            string[] globalMap = objectMap.Split(':');
                                                            for (int i = 0; i < globalMap.Length; i++)
                                                            {
                                                                if (globalMap[i].Contains(guid))
                                                                {
                                                                    string[] pair = globalMap[i].Split(',');
                                                                    guid = pair[1];
                                                                    settingGroupMenu = String.Empty;
                                                                    break;
                                                                }

                                                            }

                                                        }

                                                    }

                                                }


                                            }

                                        }

                                        // A function matches by its cleaned Node guid or by its
                                        // name, ignoring case.
                                        if (String.Compare(guid, id, StringComparison.InvariantCultureIgnoreCase) == 0
                                            || String.Compare(objectName, id, StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            //We have a match for this function!
                                            //Track 2: Add up menu structure

                                            bool menuOutput = false;

                                            // Walks the rest of this function from its Node to its
                                            // closing Object. The Node is captured only once per
                                            // call, while the Menu elements of every matching
                                            // function are appended to menus.
                                            while (true)
                                            {
                                                menuOutput = false;

                                                // The inner reader covers just this Object, so its
                                                // closing tag is the last node of interest.
                                                if (reader2.NodeType == XmlNodeType.EndElement && reader2.LocalName.Equals("Object"))
                                                {
                                                    //Track2: End of Object, so break
                                                    break;
                                                }

                                                if (reader2.NodeType != XmlNodeType.EndElement && reader2.NodeType != XmlNodeType.Comment)
                                                {
                                                    if (!menuFound)
                                                    {
                                                        if (reader2.Prefix.Equals("commonSA") && reader2.LocalName.Equals("Node") && reader2.NodeType != XmlNodeType.EndElement)
                                                        {
                                                            //Track1: Found Node
                                                            nodes = reader2.ReadOuterXml();
                                                            // menuFound makes later Name elements be read as
                                                            // plain text and keeps this Node as the only one
                                                            // captured.
                                                            menuOutput = true;
                                                            menuFound = true;
                                                            functionNodeFound = true;
                                                            // Remembers which function supplied the Node, so the
                                                            // FUNCTIONGROUP branch matches against this name and
                                                            // not a later one.
                                                            menuObjectName = objectName;
                                                        }
                                                    }

                                                    if (reader2.Prefix.Equals("commonSA") && reader2.LocalName.Equals("Menu") && reader2.NodeType != XmlNodeType.EndElement)
                                                    {
                                                        //Track2: Found Menu
                                                        menus += reader2.ReadOuterXml();
                                                        menuOutput = true;
                                                        // The menu count decides below whether the menus are
                                                        // wrapped in an application-level Menu element.
                                                        menuCount++;
                                                    }

                                                }

                                                // Read is called only when nothing was consumed in
                                                // this pass, because ReadOuterXml has already
                                                // advanced past what it read.
                                                if (!menuOutput)
                                                {
                                                    if (!reader2.Read())
                                                    {
                                                        break;
                                                    }
                                                }

                                            }

                                        }

                                        // Only the first Node of each function is compared,
                                        // whether or not it matched; the inner loop then ends.
                                        break;

                                    }

                                }

                            }
                            else if (functionNodeFound && !applicationFound &&
                                     adReader.Prefix.Equals("commonSA") && adReader.LocalName.Equals("Object") && adReader.NodeType != XmlNodeType.EndElement && 
                                     String.Compare(adReader.GetAttribute("type"), "FUNCTIONGROUP", StringComparison.InvariantCultureIgnoreCase) == 0
                                     )
                            {
                                //Track1: Found Object >> second nesting level, a function group which denotes one application
                                outerXml = adReader.ReadOuterXml();
                                // The group has been read whole, so the outer reader must not
                                // advance again.
                                readerAdvanced = true;

                                reader2 = new XmlTextReader(outerXml, XmlNodeType.Element, context);
                                while (reader2.Read())
                                {
                                    if (reader2.Prefix.Equals("commonSA") && reader2.LocalName.Equals("Name") && reader2.NodeType != XmlNodeType.EndElement)
                                    {
                                        reader2.Read();
                                        // The text of the group's first Name is compared with the
                                        // matched function's name or with id.
                                        guid = reader2.Value;

                                        if (String.Compare(guid, menuObjectName, StringComparison.InvariantCultureIgnoreCase) == 0 
                                            || String.Compare(guid, id, StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            functionGroupXml = outerXml;
                                            applicationFound = true;
                                            functionNodeFound = false;
                                            // Scans forward within the group to its first Node and
                                            // turns its id and name attributes into an opening
                                            // Menu tag. SecurityElement.Escape keeps quotes, angle
                                            // brackets and ampersands from breaking the markup;
                                            // without a Node, applicationMenu keeps its previous
                                            // value.
                                            do
                                            {
                                                if (reader2.Prefix.Equals("commonSA") && reader2.LocalName.Equals("Node") && reader2.NodeType != XmlNodeType.EndElement)
                                                {
                                                    applicationMenu = "<commonSA:Menu id=\"" + System.Security.SecurityElement.Escape(reader2.GetAttribute("id")) + "\" name=\"" + System.Security.SecurityElement.Escape(reader2.GetAttribute("name")) + "\">";
                                                    break;
                                                }
                                            } while (reader2.Read());
                                            break;

                                        }

                                        // A non-matching group is abandoned after its first Name,
                                        // and functionNodeFound stays set so that later groups are
                                        // tried.
                                        break;

                                    }

                                }

                            }

                        }

                        // Ticks of the streaming pass are added to menuTypeDataReading.
                        elapsed = DateTime.Now.Ticks;
                        elapsed -= timeInterval.Ticks;
                        menuTypeDataReading += elapsed;

                        // All four pieces must have been found; otherwise tempString stays empty
                        // and the method returns null.
                        if (!String.IsNullOrEmpty(functionGroupXml) && !String.IsNullOrEmpty(menus) && !String.IsNullOrEmpty(objectNameXml) && !String.IsNullOrEmpty(nodes))
                        {
                            // Layout: an Object of type Function holding the Name, the Node and
                            // the menus, followed by the whole function group. With menuCount 1
                            // the menu is left unwrapped; with 3 the menus sit inside the
                            // application Menu element.
                            tempString = objectNameXml + "\n";
                            tempString = tempString + nodes + "\n";
                            if (menuCount > 1) tempString = tempString + applicationMenu + "\n";
                            tempString += menus;
                            if (menuCount > 1) tempString += "</commonSA:Menu>";
                            tempString = tempString.Insert(0, "<commonSA:Object type=\"Function\">");
                            tempString += "</commonSA:Object>\n";
                            tempString += functionGroupXml;
                        }
                        if (tempString != "" && menuFound != false && applicationFound)
                        {
                            // The XMLFrag root declares the commonSA prefix so the prefixed pieces
                            // load as one document. A malformed result makes LoadXml throw, which
                            // is reported as invalidXMLFile.
                            tempString = tempString.Insert(0, "<XMLFrag xmlns:commonSA=\"commonSA.dravevio.com\">");
                            tempString += "</XMLFrag>";

                            adXML.LoadXml(tempString);

                            // The document is passed by reference before saving, so the stored
                            // file holds the result of this step.
                            FixMultipleMenus(ref adXML);

                            // adExistsFlag is false in this branch, so the fragment is always
                            // written here, before any binary menu is removed.
                            if (!adExistsFlag)
                            {
                                adXML.Save(cachedAdPath);
                            }

                            // Same pruning as in the branch that loads the stored file, applied
                            // after saving.
                            if (removeBinaryInputs)
                            {
                                nl = XMLHandler.GetXPathNodes(adXML, "//commonSA:Menu[@id = 'STD_Binary_input_values']");
                                if (nl.Count > 0)
                                {
                                    nl[0].ParentNode.RemoveChild(nl[0]);
                                }
                            }

                            if (removeBinaryOutputs)
                            {
                                nl = XMLHandler.GetXPathNodes(adXML, "//commonSA:Menu[@id = 'STD_Binary_output_values']");
                                if (nl.Count > 0)
                                {
                                    nl[0].ParentNode.RemoveChild(nl[0]);
                                }
                            }
                        }
                        else
                        {
                            // The finally block still closes the AD reader on this early return.
                            return null;
                        }
                        tempString = "";
                        adReader.Close();
                        if (reader2 != null) reader2.Close();
                    }
                    catch
                    {
                        // Any failure while reading, assembling or saving posts invalidXMLFile and
                        // returns null.
                        new PCMToolMessage(resourceManager.GetString("invalidXMLFile"), Category.Error);
                        return null;

                    }
                    finally
                    {
                        // Closes the AD reader on every exit from the extraction.
                        if (adReader != null) adReader.Close();
                    }

                    try
                    {
                        // Opened only after the extraction succeeds; a failure posts
                        // invalidResourceFile and returns null.
                        adRes = ResourceManager.CreateFileBasedResourceManager(AD_RES_PATH, languageDir, null);
                    }
                    catch
                    {
                        new PCMToolMessage(resourceManager.GetString("invalidResourceFile"), Category.Error);
                        return null;
                    }
                    
                }
                else
                {
                    // With neither a stored file nor the AD and resource files, only an error is
                    // posted; adRes stays null, so null is returned next.
                    new PCMToolMessage(resourceManager.GetString("invalidPath"), Category.Error);
                }

                if (adRes == null)
                    return null;

                MenuBuilder menuBuilder = new MenuBuilder();
                DateTime menubuilderInterval = DateTime.Now;

                // MenuBuilder turns the function fragment into the menu, taking its texts from the
                // resource file.
                IParameterMenu parameterMenu = menuBuilder.GetMenu(adXML, adRes);

                // Ticks spent in MenuBuilder are added to the menubuilder field.
                long menubuilderValue = DateTime.Now.Ticks;
                menubuilderValue -= menubuilderInterval.Ticks;
                menubuilder += menubuilderValue;

                // fileTest adds up the whole time since init over all calls, and its value divided
                // by 1000 is posted as an event.
                fileTest += (DateTime.Now.Ticks - init);
                new PCMToolMessage("test  -->  " + (fileTest / 1000).ToString(), Category.Event);

                // An empty caption is replaced with the navigator object's caption; a null caption
                // is left as it is.
                if (((ParameterMenu)parameterMenu).Caption != null && ((ParameterMenu)parameterMenu).Caption == "") ((ParameterMenu)parameterMenu).Caption = nso.Caption;
                adRes = null;
                adXML = null;

                bool settingGroupMenusAdded = true;
                IParameterMenu retMenu = null;

                try
                {
                    // Any exception here, including a missing parent IED, falls back to the plain
                    // menu. A null return without an exception is passed on as it is.
                    retMenu = AddSettingGroupParameterMenus(parameterMenu, nso, id, functionRevision, GetParentIEDNso(nso).GuidValue); 
                }
                catch
                {
                    settingGroupMenusAdded = false;
                }

                if (settingGroupMenusAdded) 
                {
                    return retMenu;
                }

                return parameterMenu;
            }
            else
            {
                // Object types other than the two above get this event and no menu.
                new PCMToolMessage("Tried to get parameter menu from wrong kind of nso (not IED)", Category.Event);
                return null;
            }
        }

        #endregion
    }
}
