/*
 * Builds the parameter menu for one IED navigator object from the application-design type data. An
 * outer XmlTextReader streams the whole type-data file, and an inner reader parses each FUNCTION
 * object copied out as a string. From these it collects the function's Name element, its first
 * matching Node element and all of its Menu elements, and then finds the FUNCTIONGROUP object
 * whose name matches. The pieces are joined as strings into one XML fragment, loaded into an
 * XmlDocument, adjusted, and passed to MenuBuilder together with a file-based ResourceManager for
 * the resolved language and standard folder. The language and standard paths are always resolved
 * first, so the out parameter is set even when no menu is built. The method reads and may set the
 * appdata_version field, and it adds to the class counters menuLooperCount, menuInnerLooperCount,
 * menuTypeDataReading and menubuilder.
 */
namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.XPath;
    using DRAVEVIO.PCM.Data;
    using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
    using DRAVEVIO.PCM.PCMInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Communication;
    using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
    using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
    using DRAVEVIO.PCM.PCMInterfaces.Tools;
    using DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling;
    using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
    using DRAVEVIO.PCM.ObjectTypes.FI.Tiger;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM;
    using DRAVEVIO.PCM.Tools.ACTInterfaces;
    using DRAVEVIO.PCM.Tools.ICMInterfaces;
    using DRAVEVIO.PCM.Tools.LCT;
    using PST;
    using DRAVEVIO.PCM.Utility.Exceptions;
    using DRAVEVIO.PCM.Utility.Logging;
    using PCMConfigurationWizard;

    /// <summary>
    /// Contains functions for handling specific Tiger uses cases.
    /// This class is a IPCMObjectType.
    /// </summary>
    public partial class TigerObject : GlobalizedObject, DRAVEVIO.PCM.ObjectTypes.FI.Tiger.IPropertyDescriptorBroker, IPCMParameterDispatcherBrokerWithIedNso, IPCMParameterTypeDataBroker, IPCMParameterTypeDataInterfaceVersionBroker, IPCMSignalMonitoringDispatcherBroker, IPCMDRDispatcherBroker, IPCMConfigurationWizardBroker, IPCMParameterForCommunicationBroker, IPCMLanguageMappingBroker,
            IPCMParameterDispatcherInterfaceVersionBroker, IPCMACTDispatcherBroker, IPCMCDSDispatcherBroker, IPCMCDSTypeDataBroker, IPCMCommunicationMode_v2, ILCTDispatcherBroker, ICMTBrokers, ISCLDispatcherBroker, ISCLTypeDataBroker, IPCMTransactionDispatcherBroker, IIEDUMDispatcherBroker, IPCMProjectHooks, ICMBroker, IPCMDocumentViewer, IPCMGetLanguageMappedParameterDataBroker, IPCMMenuForCommunicationBroker, IPCMSMTCapabilityBroker, IPCMPaDSMemoryHandling, IPCMEventListDispatcherBroker, IPCMGDECapabilityBroker, IPCMCDSMemoryHandling
    {
        /// <summary>
        /// Reads the Typedata from the documentation library, navigates to 
        /// correct LN and fetches the correct menu.
        /// </summary>
        /// <param name="nso">Nso from where the menu structure initiated.</param>
        /// <param name="resourceFileDirectory">Directory of resource file</param>
        /// <returns>Returns the parameter menu, containing all of the LN specific menus, null if errors happen</returns>
        public IParameterMenu GetLanguageMappedMenusForLNs(IPCMNavigatorStructureObject nso, out string resourceFileDirectory)
        {
            // Stays empty until the assembled fragment is loaded into it, and is then the input to
            // MenuBuilder.GetMenu.
            XmlDocument doc = new XmlDocument();
            System.Resources.ResourceManager resourceMgr = null;
            XmlTextReader xtr = null;
            string functionId = "";
            string functionRevision = "";
            string functionName = "";
            string functionGroupName = "";
            string functionNameXml = "";
            string functionGroupNode = "";
            string nodeName = "";
            string menuNameContent = "";
            string menuStart = "";
            // Set once, when the first Node element of a matched function is captured; from then
            // on the Name and Node capture branches no longer store XML, across all searched
            // function names.
            bool infoNodeFound = false;
            // Counts captured Menu elements; more than one makes the assembly step wrap them all
            // in the opening tag built in menuStart.
            int menuCounter = 0;
            // Concatenated outer XML of every Menu element captured, accumulated over all function
            // names searched.
            string menuOutStr = "";
            // A FunctionID may hold several ids joined by this separator; each one is searched in
            // turn.
            string[] functionIdSplitters = new string[]{"|PSTFilterFBRevSeparatorCOM600|"};
            string[] functionIdContent;
            List<string> functionNames = new List<string>();
            List<string> functionInstanceIndex = new List<string>();
            string functionInstance = "";
            // When set, the Name and Node capture branches are skipped, and after loading the menu
            // with id STD_Binary_input_values is removed from the document; removeBinaryOutputs does
            // the same for STD_Binary_output_values.
            bool removeBinaryInputs = false;
            bool removeBinaryOutputs = false;

            // The out parameter must be assigned before any return, including the early null
            // return for a non-IED object.
            resourceFileDirectory = "";

            // Only IED objects carry the FunctionID and FunctionRevision properties read below;
            // any other kind yields null.
            if (nso.Dso.DataStructureObjectType != DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.IED)
            {
                new PCMToolMessage("Tried to get parameter menu from wrong kind of nso (not IED)", Category.Warning);
                return null;
            }
            else
            {

                try
                {
                    // Properties are read only when present, so a missing FunctionID leaves an
                    // empty string, and the method then returns null once the resource folder is
                    // resolved.
                    if (nso.Dso.HasProperty("FunctionID", "DRAVEVIOParameterDataPropertyTable"))
                        functionId = (string)nso.Dso.GetPropertyValue("FunctionID", "DRAVEVIOParameterDataPropertyTable");
                    if (nso.Dso.HasProperty("FunctionRevision", "DRAVEVIOParameterDataPropertyTable"))
                        functionRevision = (string)nso.Dso.GetPropertyValue("FunctionRevision", "DRAVEVIOParameterDataPropertyTable");

                    // Example: "A|PSTFilterFBRevSeparatorCOM600|B" splits into ["A", "B"];
                    // RemoveEmptyEntries drops the empty pieces that a leading or trailing
                    // separator would produce.
                    if (functionId.Contains(functionIdSplitters[0]))
                    {
                        functionIdContent = functionId.Split(functionIdSplitters, StringSplitOptions.RemoveEmptyEntries);
                    }
                    else
                        functionIdContent = new string[] { functionId };

                    // Split function id and instance index
                    // functionId = [function_id]_[instance_index]
                    functionName = "";
                    // functionNames and functionInstanceIndex are filled in parallel, so
                    // functionNamesIndex later selects the instance suffix that belongs to the
                    // name being searched. Example: "ABC_DEF_1" gives name "ABC_DEF" and instance
                    // "1", because only the last underscore splits; "ABC" gives name "ABC" and
                    // instance "".
                    foreach (string function in functionIdContent)
                    {
                        functionName = function;
                        functionInstance = "";
                        if (function.Contains("_"))
                        {
                            functionInstance = function.Substring(function.LastIndexOf("_") + 1);
                            functionName = function.Substring(0, function.LastIndexOf("_"));
                        }
                        functionNames.Add(functionName);
                        functionInstanceIndex.Add(functionInstance);
                    }
                }
                catch
                {
                    // Any exception while reading the properties is reported as information, and
                    // processing continues with whatever the lists hold so far.
                    new PCMToolMessage(resourceManager.GetString("invalidProperties"), Category.Information);
                }

                // ***Special case for COM600***
                string adFilePath = "";
                bool useAppDataVersion = false;
                // Clears the shared order-code values before querying them for this nso.
                DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.OrderCodeVersions = null;
                DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.OrderCodeVersion = null;
                // Without order-code information the application design is taken from
                // appdata_version. The user is asked for it only while the field is empty, so the
                // choice is kept for later calls, and useAppDataVersion switches path building to
                // the appdata_version folder layout.
                if (DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso) == null)
                {
                    if (appdata_version == "")
                    {
                        AppDesignSelection appDesignSelection = new AppDesignSelection(nso);
                        // ShowDialog blocks until the user closes the selection form.
                        appDesignSelection.ShowDialog();
                        appdata_version = appDesignSelection.GetSelectedApplicationDesign();
                        appDesignSelection.Dispose();
                        appDesignSelection = null;
                        // Processes pending window messages after the modal dialog closes, before
                        // the file reading below starts.
                        Application.DoEvents();
                    }

                    useAppDataVersion = true;
                }
                try
                {
                    // If the lookup throws, the code falls back to pc00_complete.xml in
                    // <description directory>/<appdata_version> and switches to that folder
                    // layout.
                    adFilePath = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetADFilePath(nso);
                }
                catch
                {
                    useAppDataVersion = true;
                    adFilePath = System.IO.Path.Combine(System.IO.Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "pc00_complete.xml");
                }

                // Read language support information
                // ***Special case for COM600***
                string resourceFilePath = "";
                OrderCodeVersionInfo orderInfo = null;

                // The language folder is <description directory>/<ConPack_Version or
                // appdata_version>/Language Support/<language>. If the order-code lookup returns
                // null here, resourceFilePath stays empty.
                if (!useAppDataVersion)
                {
                    orderInfo = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);
                    if (orderInfo != null)
                    {
                        resourceFilePath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(GetDescriptionFileDirectory(nso), orderInfo.ConPack_Version), "Language Support"), DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetLanguage(nso));
                    }
                }
                else
                    resourceFilePath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "Language Support"), DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetLanguage(nso));

                // Check if the language is supported in the appdata_version
                if (!Directory.Exists(resourceFilePath))
                {
                    // The warning names the unsupported language; the code then retries with the
                    // EN folder in the same layout.
                    new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", nso.Caption);

                    if (!useAppDataVersion)
                    {
                        if (orderInfo != null)
                            resourceFilePath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(GetDescriptionFileDirectory(nso), orderInfo.ConPack_Version), "Language Support"), "EN");
                    }
                    else
                        resourceFilePath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "Language Support"), "EN");
                }
                // Check if the standard is supported in the appdata_version
                resourceFilePath = System.IO.Path.Combine(resourceFilePath, DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetStandard(nso));
                // The standard subfolder is appended after the language folder. If it has no
                // ad.resources, its last segment is replaced by IEC; for example ".../Language
                // Support/EN/ANSI" becomes ".../Language Support/EN/IEC". The IEC file itself is
                // checked only by the later existence test, which reports invalidPath when it is
                // missing.
                if (!File.Exists(System.IO.Path.Combine(resourceFilePath, "ad.resources")))
                {
                    new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetStandard(nso) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", nso.Caption);
                    resourceFilePath = System.IO.Path.Combine(Directory.GetParent(resourceFilePath).FullName, "IEC");
                }

                // Callers get the final resource folder even when the method then returns null for
                // an empty FunctionID.
                resourceFileDirectory = resourceFilePath;

                // Return ParameterMenu, located in DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.


                // End of COM600 case
                if (String.IsNullOrEmpty(functionId))
                    return null;
                else
                {

                    // Read type data only if valid paths and files were found.
                    if (File.Exists(adFilePath) && File.Exists(System.IO.Path.Combine(resourceFilePath, "ad.resources")))
                    {
                        // Read & edit XML data from type data
                        // ***********************************
                        string menuXMLFragment = "";
                        // Holds the outer XML of the Object element currently being examined; the
                        // FUNCTIONGROUP branch stores it as functionGroupNode on a match.
                        string XMLObjectContent = "";
                        // Becomes true once the function group is found, which stops any further
                        // FUNCTIONGROUP matching.
                        bool menuClosed = false;
                        // True from the capture of the function's Node until its group is found.
                        // Assembly requires it to be false again, which means a group was matched
                        // after the function.
                        bool foundMenu = false;
                        string displayNameOfFunction = "";
                        // Name of the function whose Node was captured; its group is searched by it,
                        // as later FUNCTION objects change displayNameOfFunction.
                        string displayNameOfMenuFunction = "";
                        XmlTextReader xtrSecond = null;
                        // Start of the timing for type-data reading, which is added to
                        // menuTypeDataReading after the loop.
                        DateTime menuStartTime = DateTime.Now;
                        // Starts at -1 because it is incremented at the top of each iteration, so
                        // the first name uses index 0 of functionInstanceIndex.
                        int functionNamesIndex = -1;

                        // Loop in case multiple functions as a result of firmware name change
                        foreach (string functionNameToSearch in functionNames)
                        {
                            try
                            {
                                functionNamesIndex++;


                                XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
                                xtrSecond = null;

                                // The type-data file is reopened from the start for every function
                                // name. A null XmlResolver keeps the reader from resolving
                                // external resources.
                                xtr = new XmlTextReader(adFilePath);
                                xtr.XmlResolver = null;
                                displayNameOfFunction = "";
                                bool looping = false;
                                // ReadOuterXml already moves the reader to the node after the
                                // element it consumed. The looping flag makes the next pass
                                // examine that node without another Read, which would skip it.
                                // Reading stops at the first element named Services in any case
                                // and any namespace.
                                while (looping || xtr.Read())
                                {
                                    looping = false;
                                    // Counts outer reader passes, accumulated across calls.
                                    menuLooperCount++;

                                    // Do not read commuication part
                                    if (String.Compare(xtr.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) == 0)
                                        break;
                                    // Find the correct objecs containing the menu structure
                                    else if (xtr.Prefix.Equals("commonSA")
                                        && xtr.LocalName.Equals("Object")
                                            && xtr.NodeType != XmlNodeType.EndElement
                                                && String.Compare(xtr.GetAttribute("type"), "FUNCTION", StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        // The whole FUNCTION object is copied out as a string and
                                        // parsed separately, so the inner scan cannot move the
                                        // outer reader past the object.
                                        XMLObjectContent = "";
                                        XMLObjectContent = xtr.ReadOuterXml();
                                        looping = true;
                                        xtrSecond = new XmlTextReader(XMLObjectContent, XmlNodeType.Element, context);

                                        bool innerLooping = false;
                                        // innerLooping plays the same role as looping: after
                                        // ReadOuterXml the current node is examined again without
                                        // a Read.
                                        while (innerLooping || xtrSecond.Read())
                                        {
                                            innerLooping = false;
                                            menuInnerLooperCount++;
                                            // Find the name of the function
                                            if (xtrSecond.Prefix.Equals("commonSA") && xtrSecond.LocalName.Equals("Name") && xtrSecond.NodeType != XmlNodeType.EndElement)
                                            {
                                                // if first menu is not yet found, xtr needed
                                                if (!infoNodeFound && !removeBinaryOutputs && !removeBinaryInputs)
                                                {
                                                    // The full Name element is kept for the fragment,
                                                    // and the display name is the text between the first
                                                    // '>' and the last '<'. Example:
                                                    // "<commonSA:Name>ABC_DEF_1</commonSA:Name>" gives
                                                    // "ABC_DEF_1". functionNameXml is overwritten for every
                                                    // FUNCTION object read until the info Node is found.
                                                    functionNameXml = xtrSecond.ReadOuterXml();
                                                    innerLooping = true;
                                                    displayNameOfFunction = functionNameXml.Substring(functionNameXml.IndexOf(">") + 1, functionNameXml.LastIndexOf("<") - functionNameXml.IndexOf(">") - 1);
                                                }
                                                else
                                                {
                                                    // Moves to the Name element's text child and takes
                                                    // its value as the display name.
                                                    xtrSecond.Read();
                                                    displayNameOfFunction = xtrSecond.Value;
                                                }
                                            }
                                            // Check if the name is correct
                                            if (displayNameOfFunction.EndsWith(functionInstanceIndex[functionNamesIndex]))
                                            {
                                                //2146@ADE-002-0-88:"FunctionName/IEC1:FunctionName/IEC2:FunctionName/IEC3/FunctionName" menu cannot load.
                                                if (xtrSecond.Prefix.Equals("commonSA") && xtrSecond.LocalName.Equals("Node") && xtrSecond.NodeType != XmlNodeType.EndElement)
                                                {
                                                    if (!foundMenu && !removeBinaryOutputs && !removeBinaryInputs)
                                                    {
                                                        nodeName = xtrSecond.GetAttribute("name");
                                                    }
                                                    else
                                                    {
                                                        nodeName = xtrSecond.GetAttribute("name");
                                                    }
                                                    // Removes spaces, parentheses, commas and slashes
                                                    // before the comparison. Example: "Abc (1/2), x"
                                                    // becomes "Abc12x", which is compared
                                                    // case-insensitively with the searched name. The
                                                    // alternative match is a display name equal to name
                                                    // + "_" + instance.
                                                    nodeName = nodeName.Replace(" ", "");
                                                    nodeName = nodeName.Replace("(", "");
                                                    nodeName = nodeName.Replace(")", "");
                                                    nodeName = nodeName.Replace(",", "");
                                                    nodeName = nodeName.Replace("/", "");

                                                    if (String.Compare(nodeName, functionNameToSearch, StringComparison.InvariantCultureIgnoreCase) == 0
                                                        || (String.Compare(displayNameOfFunction, functionNameToSearch + "_" + functionInstanceIndex[functionNamesIndex], StringComparison.InvariantCultureIgnoreCase) == 0))
                                                    {
                                                        // After a match, the rest of the object is walked
                                                        // until the end tag of Object or the end of the
                                                        // fragment. Nodes consumed with ReadOuterXml are not
                                                        // read past a second time.
                                                        bool looping2 = false;

                                                        while (true)
                                                        {
                                                            looping2 = false;

                                                            if (xtrSecond.NodeType == XmlNodeType.EndElement && xtrSecond.LocalName.Equals("Object")) break;

                                                            if (xtrSecond.NodeType != XmlNodeType.EndElement && xtrSecond.NodeType != XmlNodeType.Comment)
                                                            {

                                                                // The reader still sits on the matched Node, so that
                                                                // Node is what gets captured as the menu's info
                                                                // node. Because infoNodeFound is then set, it is
                                                                // captured only for the first match.
                                                                if (!infoNodeFound && !removeBinaryOutputs && !removeBinaryInputs && xtrSecond.Prefix.Equals("commonSA") && xtrSecond.LocalName.Equals("Node") && xtrSecond.NodeType != XmlNodeType.EndElement)
                                                                {
                                                                    menuNameContent = xtrSecond.ReadOuterXml();
                                                                    looping2 = true;
                                                                    foundMenu = true;
                                                                    infoNodeFound = true;
                                                                    displayNameOfMenuFunction = displayNameOfFunction;
                                                                }

                                                                // Every Menu element in the matched object is
                                                                // appended to menuOutStr.
                                                                if (xtrSecond.Prefix.Equals("commonSA") && xtrSecond.LocalName.Equals("Menu") && xtrSecond.NodeType != XmlNodeType.EndElement)
                                                                {
                                                                    menuOutStr += xtrSecond.ReadOuterXml();
                                                                    looping2 = true;
                                                                    menuCounter++;
                                                                }
                                                            }
                                                            if (!looping2)
                                                            {
                                                                if (!xtrSecond.Read()) break;
                                                            }
                                                        }
                                                    }
                                                    // Only the first Node after a name with the right
                                                    // instance suffix is compared; whether it matches or
                                                    // not, the scan of this object ends here.
                                                    break;
                                                }
                                            }
                                            else if (!String.IsNullOrEmpty(displayNameOfFunction))
                                            {
                                                // A display name that does not end with the instance
                                                // suffix abandons this object. An empty suffix
                                                // always matches EndsWith, so functions without an
                                                // instance are decided by the Node name alone.
                                                displayNameOfFunction = "";
                                                break;
                                            }
                                        }

                                        // Skips the branches below; looping is still true, so the
                                        // outer reader next examines the node that follows the
                                        // consumed object.
                                        continue;
                                    }
                                    // if not found from functions, try as functiongroups
                                    else if (foundMenu && !menuClosed && xtr.Prefix.Equals("commonSA")
                                        && xtr.LocalName.Equals("Object")
                                            && xtr.NodeType != XmlNodeType.EndElement
                                                && String.Compare(xtr.GetAttribute("type"), "FUNCTIONGROUP", StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        // Function groups are examined only after a function's
                                        // Node was captured and before a group has been matched.
                                        XMLObjectContent = "";
                                        XMLObjectContent = xtr.ReadOuterXml();
                                        looping = true;
                                        xtrSecond = new XmlTextReader(XMLObjectContent, XmlNodeType.Element, context);

                                        while (xtrSecond.Read())
                                        {
                                            // Find the name of the function
                                            if (xtrSecond.Prefix.Equals("commonSA") && xtrSecond.LocalName.Equals("Name") && xtrSecond.NodeType != XmlNodeType.EndElement)
                                            {
                                                xtrSecond.Read();
                                                functionGroupName = xtrSecond.Value;

                                                // A group matches when its first Name equals the
                                                // captured function's display name, or is exactly
                                                // name + "_" + instance. Only the first
                                                // Name of each group is examined, because of the
                                                // break below.
                                                if (String.Compare(functionGroupName, displayNameOfMenuFunction, StringComparison.InvariantCultureIgnoreCase) == 0
                                                    || String.Compare(functionGroupName, functionNameToSearch + "_" + functionInstanceIndex[functionNamesIndex], StringComparison.InvariantCultureIgnoreCase) == 0)
                                                {
                                                    // Found functiongroup
                                                    functionGroupNode = XMLObjectContent;
                                                    // Clearing foundMenu while setting menuClosed marks
                                                    // the pair as complete, which the assembly check
                                                    // relies on.
                                                    menuClosed = true;
                                                    foundMenu = false;
                                                    do
                                                    {
                                                        // Find Node-element (contains Caption for the Menu node).
                                                        if (xtrSecond.Prefix.Equals("commonSA") && xtrSecond.LocalName.Equals("Node") && xtrSecond.NodeType != XmlNodeType.EndElement)
                                                        {
                                                            // Builds the opening Menu tag from the group's first
                                                            // Node id and name; it wraps the menus when more
                                                            // than one was captured.
                                                            menuStart = "<commonSA:Menu id=\"" + System.Security.SecurityElement.Escape(xtrSecond.GetAttribute("id")) + "\" name=\"" + System.Security.SecurityElement.Escape(xtrSecond.GetAttribute("name")) + "\">";
                                                            break;
                                                        }
                                                    }
                                                    while (xtrSecond.Read());

                                                    break;
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }

                            }
                            catch
                            {
                                // Any exception while scanning is reported as an invalid XML file
                                // and yields null.
                                new PCMToolMessage(resourceManager.GetString("invalidXMLFile"), Category.Information);
                                return null;
                            }
                            finally
                            {
                                // The type-data file is closed after every searched name.
                                if (xtr != null)
                                    xtr.Close();
                            }
                        }

                        // Create the menu from the typedata
                        // *********************************
                        long menuReading = DateTime.Now.Ticks;
                        // Elapsed ticks (100 ns each) across all searched names are added to
                        // menuTypeDataReading.
                        menuReading -= menuStartTime.Ticks;
                        menuTypeDataReading += menuReading;
                        try
                        {
                            // All four pieces are required. If any is missing the fragment stays
                            // empty and the check below returns null.
                            if (!String.IsNullOrEmpty(functionGroupNode) && !String.IsNullOrEmpty(menuOutStr) && !String.IsNullOrEmpty(functionNameXml) && !String.IsNullOrEmpty(menuNameContent))
                            {
                                // Example with menuCounter 2: <commonSA:Object type="Function">
                                // Name, Node, <commonSA:Menu id=.. name=..> Menu1 Menu2
                                // </commonSA:Menu></commonSA:Object>, followed by the group
                                // object.
                                menuXMLFragment = functionNameXml + "\n";
                                menuXMLFragment = menuXMLFragment + menuNameContent + "\n";
                                if (menuCounter > 1)
                                    menuXMLFragment = menuXMLFragment + menuStart + "\n";
                                menuXMLFragment += menuOutStr;
                                if (menuCounter > 1)
                                    menuXMLFragment += "</commonSA:Menu>";
                                menuXMLFragment = menuXMLFragment.Insert(0, "<commonSA:Object type=\"Function\">");
                                menuXMLFragment += "</commonSA:Object>\n";
                                menuXMLFragment += functionGroupNode;
                            }

                            // foundMenu == false with infoNodeFound set means the function was
                            // matched and its group was found afterwards.
                            if (menuXMLFragment != "" && infoNodeFound != false && foundMenu == false)
                            {
                                // A single root element is needed because the fragment has two
                                // top-level Object elements. It also declares the commonSA prefix
                                // so that LoadXml can resolve the prefixed names.
                                menuXMLFragment = menuXMLFragment.Insert(0, "<XMLFrag xmlns:commonSA=\"commonSA.dravevio.com\">");
                                menuXMLFragment += "</XMLFrag>";
                                doc.LoadXml(menuXMLFragment);

                                FixMultipleMenus(ref doc);

                                if (removeBinaryInputs)
                                {
                                    // Only the first matching STD menu is removed; the same holds
                                    // for the output menu below.
                                    XmlNodeList binaryInputMenus = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.XMLHandler.GetXPathNodes(doc, "//commonSA:Menu[@id = 'STD_Binary_input_values']");
                                    if (binaryInputMenus.Count > 0)
                                    {
                                        binaryInputMenus[0].ParentNode.RemoveChild(binaryInputMenus[0]);
                                    }
                                }

                                if (removeBinaryOutputs)
                                {
                                    XmlNodeList binaryOutputMenus = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.XMLHandler.GetXPathNodes(doc, "//commonSA:Menu[@id = 'STD_Binary_output_values']");
                                    if (binaryOutputMenus.Count > 0)
                                    {
                                        binaryOutputMenus[0].ParentNode.RemoveChild(binaryOutputMenus[0]);
                                    }
                                }
                            }
                            else
                            {
                                return null;
                            }

                            // Reset counter and streams
                            menuXMLFragment = "";
                            // xtr and xtrSecond refer to the readers from the last searched name.
                            xtr.Close();
                            xtrSecond.Close();
                        }
                        catch
                        {
                            new PCMToolMessage(resourceManager.GetString("invalidXMLFile"), Category.Information);
                            return null;
                        }

                        // Just to make sure that the resource files are correct
                        try
                        {
                            // Loads resources with base name AD_RES_PATH from the resolved
                            // language and standard folder; a null third argument selects the
                            // default ResourceSet type.
                            resourceMgr = System.Resources.ResourceManager.CreateFileBasedResourceManager(AD_RES_PATH, resourceFilePath, null);
                        }
                        catch
                        {
                            new PCMToolMessage(resourceManager.GetString("invalidResourceFile"), Category.Information);
                            return null;
                        }
                    }
                    else
                    {
                        // Reached when the type-data file or ad.resources in the resolved folder
                        // does not exist.
                        new PCMToolMessage(resourceManager.GetString("invalidPath"), Category.Information);
                        return null;
                    }

                    MenuBuilder mb = new MenuBuilder();
                    DateTime menuBuilderTime = DateTime.Now;
                    // Time spent in MenuBuilder.GetMenu is added to the menubuilder counter.
                    DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.IParameterMenu menu = mb.GetMenu(doc, resourceMgr);
                    long menuBuildingTicks = DateTime.Now.Ticks;
                    menuBuildingTicks -= menuBuilderTime.Ticks;
                    this.menubuilder += menuBuildingTicks;
                    // An empty caption is replaced by the navigator object's caption; a null
                    // caption is left as it is.
                    if (((ParameterMenu)menu).Caption != null && ((ParameterMenu)menu).Caption == "")
                        ((ParameterMenu)menu).Caption = nso.Caption;
                    // Drops the references to the resource manager and the document before
                    // returning the built menu.
                    resourceMgr = null;
                    doc = null;

                    return menu;
                }
            }
        }
    }
}
