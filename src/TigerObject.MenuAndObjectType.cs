/*
 * Builds the parameter menu for a function object of an IED, and answers several of the object
 * type's broker, lifecycle and wizard calls. GetMenu turns the function's FunctionID into the type
 * name used in the application description XML. It then scans that XML for the matching FUNCTION
 * and FUNCTIONGROUP objects, joins their Name, Node and Menu parts into one XML fragment, and
 * hands the result with a file-based resource manager to PST.MenuBuilder. Setting group menus are
 * added last. GetNsosWithSettingGroups calls GetMenu again for function children when the shared
 * nsosWithSGs dictionary has no entry for an object yet. Timing counters are added to fields on
 * each pass.
 */
#region Using directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml;
using System.IO;


using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRCommDispatcherTiger = DRAVEVIO.FI.DRCommDispatcherTiger;

using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.ObjectTypes;
using DRAVEVIO.PCM.ObjectTypes.FI;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using ConPackUtilities = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using DRAVEVIO.PCM.Tools.ACTInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling;
using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM;
using DRAVEVIO.PCM.Tools.ICMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
using DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability;
#endregion



namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    public partial class TigerObject : GlobalizedObject, DRAVEVIO.PCM.ObjectTypes.FI.Tiger.IPropertyDescriptorBroker,
        DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType_v3,
        DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType_v2,
        DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType,
        DRAVEVIO.PCM.PCMInterfaces.IPCMStructureHooks,
        System.IDisposable,
        DRAVEVIO.PCM.PCMInterfaces.Tools.PST.IPCMParameterDispatcherBrokerWithIedNso,
        DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.IPCMParameterTypeDataBroker,
        DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMSignalMonitoringDispatcherBroker,
        DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces.IPCMDRDispatcherBroker,
        DRAVEVIO.PCM.PCMConfigurationWizard.IPCMConfigurationWizardBroker,
        DRAVEVIO.PCM.ObjectTypes.IPCMParameterForCommunicationBroker,
        DRAVEVIO.PCM.ObjectTypes.IPCMLanguageMappingBroker,
        DRAVEVIO.PCM.PCMInterfaces.Tools.PST.IPCMParameterDispatcherInterfaceVersionBroker,
        DRAVEVIO.PCM.Tools.ACTInterfaces.IPCMACTDispatcherBroker,
        DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSDispatcherBroker,
        DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSTypeDataBroker,
        DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling.IPCMPaDSMemoryHandling,
        DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling.IPCMCDSMemoryHandling,
        DRAVEVIO.PCM.PCMInterfaces.Communication.IPCMCommunicationMode_v2,
        DRAVEVIO.PCM.Tools.LCT.ILCTDispatcherBroker,
        DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces.ICMTBrokers,
        DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLDispatcherBroker,
        DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLTypeDataBroker,
        DRAVEVIO.PCM.PCMInterfaces.Tools.CRW.IPCMTransactionDispatcherBroker,
        DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM.IIEDUMDispatcherBroker,
        DRAVEVIO.PCM.PCMInterfaces.IPCMProjectHooks,
        DRAVEVIO.PCM.Tools.ICMInterfaces.ICMBroker,
        DRAVEVIO.PCM.PCMInterfaces.Tools.IPCMDocumentViewer,
        DRAVEVIO.PCM.ObjectTypes.IPCMGetLanguageMappedParameterDataBroker,
        DRAVEVIO.PCM.ObjectTypes.IPCMMenuForCommunicationBroker,
        DRAVEVIO.PCM.PCMInterfaces.IPCMLocalization_v3,
        DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability.IPCMSMTCapabilityBroker,
        DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.IPCMParameterTypeDataInterfaceVersionBroker,
        DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMEventListDispatcherBroker,
        DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability.IPCMGDECapabilityBroker
    {
        #region Parameter Dispatcher external functions
        
        /// <summary>
        /// This function returns the menu for this nso. 
        /// The menu is build dynamic using information from the object and it's childs.
        /// </summary>
        /// <param name="nso"> The nso for which to generate the menu</param>
        /// <returns>The menu </returns>
        public IParameterMenu GetMenu(IPCMNavigatorStructureObject nso)
        {
            XmlDocument document = new XmlDocument();
            System.Resources.ResourceManager menuResourceManager = null;
            XmlTextReader reader = null;
            string functionID = "";
            string functionRevision = "";
            string functionName = "";
            string functionMenuString = "";
            string functionMenuName = "";
            string functionNodeString = "";
            string functionNameString = "";
            string functionGroupString = "";
            string functionGroupMenuString = "";
            string functionIDInAD = "";
            string xmlString = "";
            int menuCount = 0;
            bool functionNodeFound = false;
            bool functionGroupFound = false;
            bool removeBinaryInputs = false;
            bool removeBinaryOutputs = false;

            // IEDs whose composite dso has a "guidPairs" property get their whole menu from
            // GetMenuUsingGuid, and none of the steps below run.
            if(ConPackUtilities.ConPackUtilities.GetParentNso(nso, DataStructureObjectType.Composite_IED).Dso.HasProperty("guidPairs"))
            {
                return GetMenuUsingGuid(nso);
            }

            // Only IEC61850 and VisualLogic function objects get a menu here; any other object
            // type produces an information message and null.
            if(nso.PCMObjectType.Type == DataStructureObjectType.IEC61850 || nso.PCMObjectType.Type == DataStructureObjectType.VisualLogic)
            {
                try
                {
                    if (nso.Dso.HasProperty("FunctionID")) functionID = (string)nso.Dso.GetPropertyValue("FunctionID");
                    if (nso.Dso.HasProperty("FunctionRevision")) functionRevision = (string)nso.Dso.GetPropertyValue("FunctionRevision");
                    try
                    {
                        DateTime beforeTypeName = DateTime.Now;
                        // An id containing "-" is treated as a GUID and replaced below by the type
                        // name that GetTypeNameWithGuid returns for this IED and revision.
                        if (functionID.Contains("-"))
                        {
                            // The listed ids come in pairs. The first id of a pair is replaced by
                            // its partner and marks binary input menus for removal. The partner id
                            // itself stays unchanged and marks binary output menus for removal.
                            // The case of the letters is ignored when comparing.
                            if (string.Compare(functionID, "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77b", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                functionID = "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77a";
                                removeBinaryInputs = true;
                            }
                            else if (string.Compare(functionID, "fcd50ad1-0a9a-45da-b1fb-d5cb8e45c77a", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                removeBinaryOutputs = true;
                            }
                            else if (string.Compare(functionID, "c7ee2203-c65b-48e1-af21-051aa98faa5b", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                functionID = "c7ee2203-c65b-48e1-af21-051aa98faa5c";
                                removeBinaryInputs = true;
                            }
                            else if (string.Compare(functionID, "c7ee2203-c65b-48e1-af21-051aa98faa5c", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                removeBinaryOutputs = true;
                            }
                            else if (string.Compare(functionID, "d5463fda-20ce-41b2-8709-d64ef1dcff2b", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                functionID = "d5463fda-20ce-41b2-8709-d64ef1dcff26";
                                removeBinaryInputs = true;
                            }
                            else if (string.Compare(functionID, "d5463fda-20ce-41b2-8709-d64ef1dcff26", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                removeBinaryOutputs = true;
                            }
                            else if (string.Compare(functionID, "42d19513-26e3-4874-dravevio6-50cfb1cd503b", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                functionID = "42d19513-26e3-4874-dravevio6-50cfb1cd5032";
                                removeBinaryInputs = true;
                            }
                            else if (string.Compare(functionID, "42d19513-26e3-4874-dravevio6-50cfb1cd5032", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                removeBinaryOutputs = true;
                            }
                            else if (string.Compare(functionID, "d248601f-264d-467b-871e-72520732691b", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                functionID = "d248601f-264d-467b-871e-725207326919";
                                removeBinaryInputs = true;
                            }
                            else if (string.Compare(functionID, "d248601f-264d-467b-871e-725207326919", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                removeBinaryOutputs = true;
                            }
                            // If the id is not a valid GUID, or the type name lookup throws, the
                            // empty catch keeps functionID as it stood, including any replacement
                            // made above.
                            Guid guid = new Guid(functionID);
                            functionID = ConPackUtilities.ConPackUtilities.GetTypeNameWithGuid(guid, GetParentIEDNso(nso), true, functionRevision);
                        }
                        long typeNameTicks = DateTime.Now.Ticks;
                        typeNameTicks -= beforeTypeName.Ticks;
                        fileReadTime += typeNameTicks;
                    }
                    catch(Exception)
                    {

                    }
                    // Dots become underscores unless the id contains "DNP3.0"; for example "XYZ.2"
                    // becomes "XYZ_2".
                    if (functionID.Contains("."))
                    {
                        if (!functionID.Contains("DNP3.0"))
                            functionID = functionID.Replace(".", "_");
                    }
                    // The text after the last "+" names the function inside the AD file. For
                    // example "ABC+DEF" gives functionID "ABC" and functionIDInAD "DEF". Without a
                    // "+", functionIDInAD stays empty.
                    if (functionID.Contains("+"))
                    {
                        functionIDInAD = functionID.Substring(functionID.LastIndexOf("+") + 1);
                        functionID = functionID.Substring(0, functionID.LastIndexOf("+"));
                    }
                 }
                catch
                {                    
                    new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("invalidProperties"),
                            DRAVEVIO.PCM.Utility.Logging.Category.ERROR);
                }
                if (string.IsNullOrEmpty(functionID)) return null;

                string ADPath = ConPackUtilities.ConPackUtilities.GetADFilePath(nso);

                string languageMapFileLocation = "";

                OrderCodeVersionInfo orderCodeVersionInfo = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);

                

                // The language folder is found under the description directory, then the order
                // code's ConPack version, then "Language Support". With no order code version
                // info, the location stays empty.
                if (orderCodeVersionInfo != null)
                    languageMapFileLocation = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), orderCodeVersionInfo.ConPack_Version), "Language Support"), ConPackUtilities.ConPackUtilities.GetLanguage(nso));

                if (!Directory.Exists(languageMapFileLocation))
                {
                    new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("languageNotSupported") +
                        ": " + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " +
                        resourceManager.GetString("defaulting"),
                            DRAVEVIO.PCM.Utility.Logging.Category.INFORMATIOM, "", nso.Caption);
                    if (orderCodeVersionInfo != null)
                        languageMapFileLocation = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), orderCodeVersionInfo.ConPack_Version), "Language Support"), "EN");
                }
                // The standard sub-folder is appended. The fallback to the sibling "IEC" folder is
                // chosen when that folder has no ad.resources file, not only when the folder is
                // missing.
                languageMapFileLocation = Path.Combine(languageMapFileLocation, ConPackUtilities.ConPackUtilities.GetStandard(nso));
                
                
                if (!File.Exists(Path.Combine(languageMapFileLocation, "ad.resources")))
                {
                    new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("standardNotSupported") +
                        ": " + ConPackUtilities.ConPackUtilities.GetStandard(nso) + ". " +
                        resourceManager.GetString("defaulting"),
                            DRAVEVIO.PCM.Utility.Logging.Category.INFORMATIOM, "", nso.Caption);
                    languageMapFileLocation = Path.Combine(Directory.GetParent(languageMapFileLocation).FullName, "IEC");
                }

                if (File.Exists(ADPath) && File.Exists(Path.Combine(languageMapFileLocation, "ad.resources")))
                {
                    try
                    {
                        // The FUNCTION and FUNCTIONGROUP objects are copied out as strings and
                        // read again through this fragment context, so each object can be scanned
                        // on its own without moving the main reader.
                        XmlParserContext xmlParserContext =
                           new XmlParserContext(null, null, null, XmlSpace.None);
                        XmlTextReader functionNodeReader = null;
                        reader = new XmlTextReader(ADPath);
                        reader.XmlResolver = null;
                        xmlString = "";
                        bool infoNodeFound = false;
                        string functionNodeName = "";
                        // Name of the function whose Node was captured; its group is searched by it,
                        // as later FUNCTION objects change functionNodeName.
                        string menuFunctionNodeName = "";
                        functionNameString = "";
                        functionMenuName = "";
                        DateTime beforeReading = DateTime.Now;
                        // ReadOuterXml already leaves the main reader on the next node, so
                        // readerAdvanced skips the next Read; otherwise that node would be lost.
                        bool readerAdvanced = false;

                        while (true)
                        {
                            if (!readerAdvanced && !reader.Read())
                            {
                                break;
                            }
                            readerAdvanced = false;
                            menuLooperCount++;
                            // Scanning stops at the first node named "Services", in any case, like
                            // the parameter reader.
                            if (string.Compare(reader.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) ==
                                0)
                            {
                                break;
                            }
                            // Each FUNCTION object is searched for the requested function. Its
                            // first Node decides whether the function matches, and the inner loop
                            // then ends either way.
                            if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Object") &&
                            reader.NodeType != XmlNodeType.EndElement &&
                            string.Compare(reader.GetAttribute("type"), "FUNCTION", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                functionNodeString = "";
                                functionNodeString = reader.ReadOuterXml();
                                readerAdvanced = true;
                                functionNodeReader = new XmlTextReader(functionNodeString, XmlNodeType.Element, xmlParserContext);
                                bool functionReaderAdvanced = false;
                                while (true)
                                {
                                    if (!functionReaderAdvanced && !functionNodeReader.Read())
                                    {
                                        break;
                                    }
                                    functionReaderAdvanced = false;
                                    menuInnerLooperCount++;
                                    if (functionNodeReader.Prefix.Equals("commonSA") && functionNodeReader.LocalName.Equals("Name") &&
                                        functionNodeReader.NodeType != XmlNodeType.EndElement)
                                    {
                                        // Until a match is found, the whole Name element is kept,
                                        // and its text is cut out between the first ">" and the
                                        // last "<". For example
                                        // "<commonSA:Name>A_B</commonSA:Name>" gives "A_B".
                                        // Because this branch stops after the match,
                                        // functionNameString keeps the matched function's Name
                                        // element.
                                        if (!infoNodeFound)
                                        {
                                            functionNameString = functionNodeReader.ReadOuterXml();
                                            functionReaderAdvanced = true;
                                            functionNodeName = functionNameString.Substring(functionNameString.IndexOf(">") + 1,
                                                functionNameString.LastIndexOf("<") - functionNameString.IndexOf(">") - 1);
                                        }
                                        else
                                        {
                                            functionNodeReader.Read();
                                            functionNodeName = functionNodeReader.Value;
                                        }
                                    }
                                    // With an empty functionIDInAD, EndsWith is true for every
                                    // name, so each FUNCTION's first Node is tested against
                                    // functionID alone.
                                    if (functionNodeName.EndsWith(functionIDInAD))
                                    {
                                        if (functionNodeReader.Prefix.Equals("commonSA") && functionNodeReader.LocalName.Equals("Node") &&
                                        functionNodeReader.NodeType != XmlNodeType.EndElement)
                                        {
                                            // Spaces, parentheses, commas and slashes are removed
                                            // from the Node name before comparing; for example
                                            // "Over current (3I)" becomes "Overcurrent3I".
                                            functionName = functionNodeReader.GetAttribute("name");
                                            if(functionName.Contains(" "))
                                                functionName = functionName.Replace(" ", "");
                                            if (functionName.Contains("("))
                                                functionName = functionName.Replace("(", "");
                                            if (functionName.Contains(")"))
                                                functionName = functionName.Replace(")", "");
                                            if (functionName.Contains(","))
                                                functionName = functionName.Replace(",", "");
                                            if (functionName.Contains("/"))
                                                functionName = functionName.Replace("/", "");
                                                // A function matches when its cleaned Node name
                                                // equals functionID, or when its Name equals
                                                // functionID + "_" + functionIDInAD, ignoring case.
                                                if (string.Compare(functionName, functionID, StringComparison.InvariantCultureIgnoreCase) == 0 ||
                                                    string.Compare(functionNodeName, functionID + "_" + functionIDInAD, StringComparison.InvariantCultureIgnoreCase) == 0)
                                                {
                                                    bool menuOutput = false;
                                                    while (true)
                                                    {
                                                        menuOutput = false;
                                                        if (functionNodeReader.NodeType == XmlNodeType.EndElement && functionNodeReader.LocalName.Equals("Object"))
                                                        {
                                                            break;
                                                        }
                                                        else if (functionNodeReader.NodeType != XmlNodeType.EndElement && functionNodeReader.NodeType != XmlNodeType.Comment)
                                                        {   
                                                            // Only the first matching Node is stored;
                                                            // infoNodeFound then keeps later matches from
                                                            // replacing it.
                                                            if (!infoNodeFound)
                                                            {
                                                                if (functionNodeReader.Prefix.Equals("commonSA") && functionNodeReader.LocalName.Equals("Node") &&
                                                               functionNodeReader.NodeType != XmlNodeType.EndElement)
                                                                {
                                                                    functionMenuName = functionNodeReader.ReadOuterXml();
                                                                    menuOutput = true;
                                                                    infoNodeFound = true;
                                                                    functionNodeFound = true;
                                                                    menuFunctionNodeName = functionNodeName;
                                                                }
                                                            }
                                                            // Every Menu element of the matched function is
                                                            // added to functionMenuString. menuCount later
                                                            // decides whether the menus are wrapped in a group
                                                            // menu.
                                                            if (functionNodeReader.Prefix.Equals("commonSA") && functionNodeReader.LocalName.Equals("Menu") &&
                                                                    functionNodeReader.NodeType != XmlNodeType.EndElement)
                                                            {
                                                                functionMenuString += functionNodeReader.ReadOuterXml();
                                                                menuOutput = true;
                                                                menuCount++;
                                                            }
                                                        }
                                                        if (!menuOutput)
                                                        {
                                                            if (!functionNodeReader.Read())
                                                            {
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                // The FUNCTION object is finished after its first
                                                // Node, whether or not that Node matched.
                                                break;
                                            }
                                        }
                                    else
                                    {
                                        // A function whose name does not end with functionIDInAD
                                        // is skipped at once, and the name is cleared for the next
                                        // FUNCTION object.
                                        if (!string.IsNullOrEmpty(functionNodeName))
                                        {
                                            functionNodeName = "";
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (functionNodeFound && !functionGroupFound &&
                                reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Object") &&
                                reader.NodeType != XmlNodeType.EndElement &&
                                string.Compare(reader.GetAttribute("type"), "FUNCTIONGROUP", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                // FUNCTIONGROUP objects are checked only after a function Node was
                                // captured and until one group has matched, so at most one group
                                // is kept.
                                functionNodeString = "";
                                functionNodeString = reader.ReadOuterXml();
                                readerAdvanced = true;
                                functionNodeReader = new XmlTextReader(functionNodeString, XmlNodeType.Element, xmlParserContext);
                                while (functionNodeReader.Read())
                                {
                                    if (functionNodeReader.Prefix.Equals("commonSA") && functionNodeReader.LocalName.Equals("Name") &&
                                        functionNodeReader.NodeType != XmlNodeType.EndElement)
                                    {
                                        functionNodeReader.Read();
                                        functionName = functionNodeReader.Value;

                                        // The group must be named after the function whose Node
                                        // was captured, or after functionID + "_" +
                                        // functionIDInAD. Clearing functionNodeFound stops any
                                        // further groups from being examined.
                                        if (string.Compare(functionName, menuFunctionNodeName, StringComparison.InvariantCultureIgnoreCase) == 0 ||
                                            string.Compare(functionName, functionID + "_" + functionIDInAD, StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            functionGroupString = functionNodeString;
                                            functionGroupFound = true;
                                            functionNodeFound = false;

                                            do
                                            {
                                                if (functionNodeReader.Prefix.Equals("commonSA") && functionNodeReader.LocalName.Equals("Node") &&
                                                functionNodeReader.NodeType != XmlNodeType.EndElement)
                                                {
                                                    // The opening tag of the wrapper menu takes the id
                                                    // and name of the group's first Node.
                                                    // SecurityElement.Escape encodes characters such as
                                                    // & and quotes, so "A & B" is written as "A &amp;
                                                    // B".
                                                    functionGroupMenuString = "<commonSA:Menu id=\"" + System.Security.SecurityElement.Escape(functionNodeReader.GetAttribute("id")) + "\" name=\"" + System.Security.SecurityElement.Escape(functionNodeReader.GetAttribute("name")) + "\">";
                                                    break;
                                                }
                                            } while (functionNodeReader.Read());
                                            break;
                                        }
                                        // Only the first Name element of each group is compared; a
                                        // group whose first name does not match is passed over.
                                        break;
                                    }
                                }
                            }
                        }

                        long readingTicks = DateTime.Now.Ticks;
                        readingTicks -= beforeReading.Ticks;
                        menuTypeDataReading += readingTicks;

                        // With all parts present, the fragment is the Name, then the Node, then
                        // the menus, all inside a Function object, followed by the group object.
                        // With a menuCount of 2 or more, the menus are wrapped in the group menu
                        // built above. With one menu, the menu stays at the top level.
                        if (!string.IsNullOrEmpty(functionGroupString) && !string.IsNullOrEmpty(functionMenuString) &&
                            !string.IsNullOrEmpty(functionNameString) && !string.IsNullOrEmpty(functionMenuName))
                        {
                            xmlString = functionNameString + "\n";
                            xmlString = xmlString + functionMenuName + "\n";
                            if (menuCount > 1) xmlString = xmlString + functionGroupMenuString + "\n";
                            xmlString += functionMenuString;
                            if (menuCount > 1) xmlString += "</commonSA:Menu>";
                            xmlString = xmlString.Insert(0, "<commonSA:Object type=\"Function\">");
                            xmlString += "</commonSA:Object>\n";
                            xmlString += functionGroupString;
                        }

                        // The wrapper declares the commonSA namespace, so the prefixed elements
                        // can be loaded into the XmlDocument.
                        if (xmlString != "" && infoNodeFound && functionGroupFound)
                        {
                            xmlString = xmlString.Insert(0, "<XMLFrag xmlns:commonSA=\"commonSA.dravevio.com\">");
                            xmlString += "</XMLFrag>";
                            document.LoadXml(xmlString);

                            // Move the linked entries of each function menu into a sub menu of their own
                            XmlNodeList menuNodes = ConPackUtilities.XMLHandler.GetXPathNodes(document, "/XMLFrag/commonSA:Object[@type='Function']/commonSA:Menu");
                            // Under each Menu directly inside the Function object, children that
                            // carry a "link" attribute are moved to the end, into a new sub menu
                            // with the same id and name. For example children P1, L1(link), P2,
                            // L2(link) become P1, P2, Menu{L1, L2}.
                            if (menuNodes != null)
                            {
                                foreach (XmlNode menuNode in menuNodes)
                                {
                                    if (menuNode != null && menuNode.NodeType == XmlNodeType.Element && menuNode.ChildNodes.Count > 0)
                                    {
                                        XmlElement menuElement = menuNode as XmlElement;
                                        XmlElement linkMenu = document.CreateElement("commonSA:Menu", "commonSA.dravevio.com");
                                        XmlAttribute idAttribute = document.CreateAttribute("id");
                                        linkMenu.Attributes.Append(idAttribute);
                                        idAttribute.Value = menuElement.GetAttribute("id");
                                        XmlAttribute nameAttribute = document.CreateAttribute("name");
                                        linkMenu.Attributes.Append(nameAttribute);
                                        nameAttribute.Value = menuElement.GetAttribute("name");
                                        // The linked children are gathered first and moved
                                        // afterwards, because removing nodes while looping over
                                        // ChildNodes would change the list being looped over.
                                        List<XmlElement> linkElements = new List<XmlElement>();
                                        foreach (XmlNode childNode in menuNode.ChildNodes)
                                        {
                                            XmlElement childElement = childNode as XmlElement;
                                            if (childElement != null && childElement.HasAttribute("link"))
                                            {
                                                linkElements.Add(childElement);
                                            }
                                        }
                                        foreach (XmlElement linkElement in linkElements)
                                        {
                                            menuElement.RemoveChild(linkElement);
                                            linkMenu.AppendChild(linkElement);
                                        }
                                        // The new sub menu is added only if at least one child was
                                        // moved, so menus without links stay as they were.
                                        if (linkMenu.HasChildNodes)
                                        {
                                            menuElement.AppendChild(linkMenu);
                                        }
                                    }
                                }
                            }
                            FixMultipleMenus(ref document);
                            // Only the first menu with the binary input or output id is removed;
                            // any further menus with the same id stay.
                            if (removeBinaryInputs)
                            {
                                XmlNodeList binaryMenus = ConPackUtilities.XMLHandler.GetXPathNodes(document, "//commonSA:Menu[@id = 'STD_Binary_input_values']");
                                if (binaryMenus.Count > 0)
                                {
                                    binaryMenus[0].ParentNode.RemoveChild(binaryMenus[0]);
                                }
                            }
                            if (removeBinaryOutputs)
                            {
                                XmlNodeList binaryMenus = ConPackUtilities.XMLHandler.GetXPathNodes(document, "//commonSA:Menu[@id = 'STD_Binary_output_values']");
                                if (binaryMenus.Count > 0)
                                {
                                    binaryMenus[0].ParentNode.RemoveChild(binaryMenus[0]);
                                }
                            }
                        }
                        else
                        {
                            // When no complete function and group was found, the reader is closed
                            // and null is returned without an error message.
                            reader.Close();
                            return null;
                        }
                        xmlString = "";
                        reader.Close();
                        functionNodeReader.Close();
                    }
                    catch
                    {
                        // Any failure while reading or assembling the XML is reported as an
                        // invalid XML file, and no menu is returned.
                        if (reader != null)
                            reader.Close();
                        new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("invalidXMLFile"),
                            DRAVEVIO.PCM.Utility.Logging.Category.ERROR);
                        return null;
                    }

                    try
                    {
                        // Menu captions are resolved from the ad.resources file in the chosen
                        // language and standard folder.
                        menuResourceManager =
                            System.Resources.ResourceManager.CreateFileBasedResourceManager(AD_RES_PATH, languageMapFileLocation, null);
                    }
                    catch 
                    {
                        new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("invalidResourceFile"),
                            DRAVEVIO.PCM.Utility.Logging.Category.ERROR);
                        return null;
                    }
                   
                }
                else
                {
                    new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("invalidPath"),
                            DRAVEVIO.PCM.Utility.Logging.Category.ERROR);
                }
                // Also reached when the AD file or the resource file was missing, because the
                // resource manager is then still null.
                if (menuResourceManager == null)
                    return null;
                PST.MenuBuilder builder = new PST.MenuBuilder();
                DateTime beforeMenuBuilding = DateTime.Now;
                // Special parameters are hidden in the document before the builder turns it into
                // menu objects.
                ConPackUtilities.ConPackUtilities.HideSpecialParameters(nso, document);
                IParameterMenu menu = builder.GetMenu(document, menuResourceManager);
                long menuBuildingTicks = DateTime.Now.Ticks;
                menuBuildingTicks -= beforeMenuBuilding.Ticks;
                menubuilder += menuBuildingTicks;
                // An empty caption is replaced by the object's caption; a null caption is left
                // unchanged.
                if (((PST.ParameterMenu)menu).Caption != null && ((PST.ParameterMenu)menu).Caption == "")
                    ((PST.ParameterMenu)menu).Caption = nso.Caption;
                menuResourceManager = null;
                document = null;
                bool result = true;
                IParameterMenu settingGroupMenu = null;

                try
                {
                    // The id split on "+" earlier is joined again for the setting group lookup, so
                    // it gets the same form the property had after the GUID and dot handling.
                    if (string.IsNullOrEmpty(functionIDInAD))
                        settingGroupMenu = AddSettingGroupParameterMenus(menu, nso, functionID, functionRevision, this.GetParentIEDNso(nso).GuidValue);
                    else
                        settingGroupMenu = AddSettingGroupParameterMenus(menu, nso, functionID + "+" + functionIDInAD, functionRevision, this.GetParentIEDNso(nso).GuidValue);
                }
                catch
                {
                    // Ensure that the settingGroupTool initializes correctly. But ignore any error at GetMenu function
                    result = false;
                }
                // The setting group result is returned whenever that call did not throw. Only an
                // exception falls back to the plain menu.
                if (result)
                    return settingGroupMenu;
                else
                    return menu;
            }

            else
            {
                // Other object types only produce an information message; no menu is built for
                // them.
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Tried to get parameter menu from wrong kind of nso (not IED)", DRAVEVIO.PCM.Utility.Logging.Category.INFORMATIOM);
                return null;
            }
        }
        #endregion
            
        #region IPCMObjectType implementation
        /// <summary>
        /// This property is used for defining what protocols this object supports.
        /// The Objecttype supports the following protocol:
        /// IEC61850
        /// </summary>
        [Browsable(false)]
        public PCMProtocolDefinition_v2[] SupportedProtocols
        {
            // A new array is built on every read. It holds one IEC61850 protocol with a front and
            // a rear port definition, each with its own localized name, default address and data
            // attribute reference.
            get
            {
                List<PCMCommunicationPortDefinition_v2> CommPortDefinitions = new List<PCMCommunicationPortDefinition_v2>();

                PCMIEC61850CommunicationPortDefinition_v2 front =
                    new PCMIEC61850CommunicationPortDefinition_v2(
                    resourceManager.GetString("frontPort"),
                    true,
                    "192.168.0.254",
                    true,
                    resourceManager.GetString("frontPort"),
                    true,
                    "LD0.LLN0.NamPlt.eIpFront");

                PCMIEC61850CommunicationPortDefinition_v2 rear =
                    new PCMIEC61850CommunicationPortDefinition_v2(
                    resourceManager.GetString("rearPort1"),
                    false,
                    "192.168.2.10",
                    true,
                    resourceManager.GetString("rearPort1"),
                    false,
                    "LD0.LLN0.NamPlt.eIp");
                CommPortDefinitions.Add(front);
                CommPortDefinitions.Add(rear);


                PCMProtocolDefinition_v2 protocol =
                        new PCMProtocolDefinition_v2(
                        "IEC61850", 100, "V203",
                        FileTransferType.COMTRADE_InManaged104FileTransfer,
                        ParameterAccessType.AsciiTextBased_XY,
                        CommPortDefinitions.ToArray(),
                        true, 0);


                return new PCMProtocolDefinition_v2[] { protocol };
            }
        }
       #endregion

        /// <summary>
        /// This method is called when all references are to be released 
        /// </summary>
        public void Dispose()
        {
            import = null;
            // Dropping these references leaves later calls that use kernel, import, nsosWithSGs or
            // collectedParameters with null fields.
            kernel = null;
            
            // Setting group
            nsosWithSGs = null;
            // Temporary files of the SCL dispatcher are deleted before the cached parameter data
            // and the loaded AD documents are released.
            DeleteSCLDispatcherTempFiles();
           
            collectedParameters = null;
            // clear content of AD dictionary
            Unload_ad_documents(null);
        }

        #region IPCMObjectType_V2 implementation of obligatory methods
        
        /// <summary>
        /// Called when an object is deleted below this function                        
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        public bool AcceptChildDelete(IPCMNavigatorStructureObject nso)
        {
            //The Object sample does not need to remove any references, 
            //this example just returns true
            return true;
        }

        /// <summary>
        /// Called when a caption change as occured to a child nso
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        public bool AcceptChildCaptionChange(IPCMNavigatorStructureObject nso)
        {
            //The Object sample does not need to change any references, 
            //this example just returns true
            return true;
        }

        /// <summary>
        /// Called when an object is to be moved below this method has been called
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        public bool AcceptChildMove(IPCMNavigatorStructureObject nso)
        {
            //The Object sample does not distinguish between copy and move.
            return false;
        }

        /// <summary>
        /// Called when an object copied and pasted below this object type
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        public bool AcceptChildCopy(IPCMNavigatorStructureObject nso)
        {
            //The Ret316 does not distinguish between copy and move.
            return false;
        }
        #endregion
               
        /// <summary>
        /// IPCMParameterDispatcherInterfaceVersionBroker method
        /// implementation
        /// </summary>
        /// <returns></returns>
        public IPCMParameterDispatcherInterfaceVersion GetSelectedIPCMParameterDispatcherInterfaceVersion()
        {
            // The parameter dispatcher interface version is always V3.
            return IPCMParameterDispatcherInterfaceVersion.V3;
        }

        #region IPCMObjectType_V3 implementation
        /// <summary>
        /// this method is called by the instantiation wizard under the
        /// assumption that the object is of the type: "Full Template"
        /// i.e. not an Instance Template.
        /// </summary>
        /// <param name="dso">dso to initialize</param>
        /// <param name="objectType">objecttype iinterface for object</param>
        public void InitializePropertyAttributes(IDataStructureObject dso, IPCMObjectType objectType)
        {

            // Only objects with an IEDType property are changed. Properties named "Revision" plus
            // a suffix become browsable only when the suffix equals the IEDType, ignoring case.
            if (dso.HasProperty("IEDType"))
            {
                // get iedType from loaded dso
                string revision = dso.GetPropertyValue("IEDType").ToString().ToUpperInvariant();

                // Iterate all PropertySpec items in PropertyBag
                foreach (PropertySpec ps in dso.GetPropertyTable().Properties)
                {
                    // Only handle properties which has name starting with "Revision"
                    if (ps.Name.Length > 7 && ps.Name.ToUpperInvariant().Substring(0, 8) == "REVISION")
                    {
                        
                        // For example, IEDType "a1" becomes "A1". "RevisionA1" is then shown, and
                        // "RevisionB2" is hidden.
                        if (revision == ps.Name.ToUpperInvariant().Substring(8))
                            // Make all revision properties visible if it is the valid revision
                            SetBrowsableAttribute(ps, true);
                        else
                            // Make all revision properties not visible if it is not the valid revision
                            SetBrowsableAttribute(ps, false);
                    }
                }
            }
        }

        /// <summary>
        /// Get hashtable with old SG nsoID + new SG nsoID.
        /// </summary>
        /// <param name="nso"> Nso (Function) which contains link to Setting group Template </param>
        /// <returns>Hashtable </returns>
        public Dictionary<Guid, Dictionary<Guid, bool>> GetNsosWithSettingGroups(IPCMNavigatorStructureObject nso)
        {
            try
            {
                Guid guid = this.GetParentIEDNso(nso).GuidValue;
                // The dictionary is rebuilt only when it has no entry for this IED or for this
                // object within it.
                if (!nsosWithSGs.ContainsKey(guid) ||
                    !nsosWithSGs[guid].ContainsKey(nso.GuidValue))
                {
                    new PCMToolMessage("Tiger object: The SGHash was not initialized yet!! Have to do some XML reading ", DRAVEVIO.PCM.Utility.Logging.Category.INFORMATIOM, "", nso.Caption);
                    ArrayList functionNsos = new ArrayList();
                    functionNsos.AddRange(GetFunctionChilds(nso));
                    // This method "reinitiate" the SG hashtable because the hashtable 
                    // is not ready "on the server or client side" this method will
                    // remedy the empty hashtable and make it possible to have multi 
                    // SG support!!
                    DateTime beforeExtraMenu = DateTime.Now;
                    // GetMenu is called only for what it does along the way; the menus it returns
                    // are discarded, and the shared dictionary is returned afterwards.
                    foreach (IPCMNavigatorStructureObject nsoWithSG in functionNsos)
                        GetMenu(nsoWithSG);
                    long curTicks = DateTime.Now.Ticks;
                    curTicks -= beforeExtraMenu.Ticks;
                    extraMenuBuilding += curTicks;
                }
            }
            catch (Exception e)
            {
                // Any exception is wrapped in a PCMToolException, and the dictionary is still
                // returned in whatever state it is in.
                new PCMToolException(e);
            }
            return nsosWithSGs;
        }
        #endregion            

        // Collects function objects depth first. An IEC61850 or VisualLogic object is returned by
        // itself without its children being searched, and any other object adds the results of all
        // its child nodes. A leaf that is not a function gives an empty list.
        private ArrayList GetFunctionChilds(IPCMNavigatorStructureObject nso)
        {
            ArrayList funNsos = new ArrayList();
            if (nso.Dso.DataStructureObjectType == DataStructureObjectType.IEC61850 || nso.PCMObjectType.Type == DataStructureObjectType.VisualLogic)
            {
                funNsos.Add(nso);
            }
            else if (nso.GetAllNodesOnObject().Length > 0)
            {
                foreach (IPCMNavigatorStructureObject curNso in nso.GetAllNodesOnObject())
                {
                    funNsos.AddRange(GetFunctionChilds(curNso));
                }
            }
            return funNsos;
        }

        /// <summary>
        /// IPCMParameterTypeDataInterfaceVersionBroker method implementation
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        public ParameterTypeDataInterfaceVersion GetSelectedInterfaceVersion(IPCMNavigatorStructureObject nso)
        {
            // The parameter type data interface version is always V3, whatever nso is passed.
            return ParameterTypeDataInterfaceVersion.V3;
        }

        /// <summary>
        /// IPCMSIgnalMonitoringDispatcherBroker method implementation
        /// </summary>
        /// <returns></returns>
        public IPCMSignalMonitoringDispatcher GetSignalMonitoringDispatcher()
        {
            // A new signal monitoring dispatcher is created on each call.
            return new DRAVEVIO.FI.SignalMonitoringDispatcher.SignalMonitoringDispatcherTiger();            
        }

        /// <summary>
        /// IPCMDRDispatcherBroker method implementtaion
        /// </summary>
        /// <returns></returns>
        public IPCMDRDispatcher GetDRDispatcher()
        {
            System.Version version = kernel.PCMFrameVersion;
            // The _2 dispatcher is returned for every frame version other than major 2, minor 0,
            // for example 2.1. Version 2.0 and a null version get the plain dispatcher.
            if (version != null && 
                (version.Major != 2 || version.Minor != 0))
            {
                return GetV2DRDispathcer();
            }

            return new DRCommDispatcherTiger.DRCommDispatcherTiger();
        }

        /// <summary>
        /// Helper method for PCM 2.0 DRDispatcher
        /// </summary>
        /// <returns></returns>
        private IPCMDRDispatcher GetV2DRDispathcer()
        {
            // Used by GetDRDispatcher for any non-null frame version other than 2.0.
            return new DRCommDispatcherTiger.DRCommDispatcherTiger_2();
        }


        #region IPCMConfigurationWizardBroker implementation
        /// <summary>
        /// Returns the configuration wizard class.
        /// </summary>
        public IPCMConfigurationWizard GetConfigurationWizard()
        {
            // A new configuration wizard instance is created on each call.
            return new DRAVEVIO.FI.ConfigurationWizardTiger.ConfigurationWizardTiger();
        }

        /// <summary>
        /// Called by the Wizard. Import a solution file (.sol e.g. config.sol) but not solution specific parameters.
        /// </summary>
        /// <param name="nso">nso to import</param>
        /// <param name="fileName">filename to import</param>
        public void ImportConfigurationFromWizard(IPCMNavigatorStructureObject nso, string fileName)
        {
            // The finish flag is reset before the wizard's solution file is imported through the
            // shared import helper.
            _isFinishClick = false;
            import.ImportPreConfiguration(nso, false, false, fileName);
        }
        #endregion
    }
}
