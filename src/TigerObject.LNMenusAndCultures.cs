/*
 * Builds parameter menus for logical nodes and serves localized strings and supported cultures,
 * all from the language folders under the device description directory. GetMenusForLNs reads an
 * LN's function identifiers and picks a design version, either from order code info or from a
 * design chosen once in a dialog. It then resolves a language and terminology resource folder,
 * streams the application design XML for matching FUNCTION and FUNCTIONGROUP objects, and hands
 * the assembled fragment to the PST menu builder. GetSupportedCultures lists the language and
 * terminology folder pairs as cultures. GetString resolves text through a file-based resource
 * manager, using the same fallback order: the requested language, then EN, then the descriptor's
 * default terminology.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Tools.ACTInterfaces;
using DRAVEVIO.PCM.Tools.LCT;
using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability;
using DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM;
using DRAVEVIO.PCM.Tools.ICMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;

using System.Xml;
using System.Text;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;

using DRAVEVIO.PCM.ObjectTypes.FI.Tiger;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling;
using DRAVEVIO.PCM.Utility.Logging;
using System.Globalization;
using System.Windows.Forms;

namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    public partial class TigerObject : GlobalizedObject,
                                Tiger.IPropertyDescriptorBroker,
                                IPCMObjectType_v3,
                                DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType_v2,
                                DRAVEVIO.PCM.PCMInterfaces.IPCMObjectType,
                                IPCMStructureHooks,
                                IDisposable,
                                DRAVEVIO.PCM.PCMInterfaces.Tools.PST.IPCMParameterDispatcherBrokerWithIedNso,
                                DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.IPCMParameterTypeDataBroker,
                                DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.IPCMParameterTypeDataInterfaceVersionBroker,
                                DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMSignalMonitoringDispatcherBroker,
                                DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces.IPCMDRDispatcherBroker,
                                DRAVEVIO.PCM.PCMConfigurationWizard.IPCMConfigurationWizardBroker,
                                DRAVEVIO.PCM.ObjectTypes.IPCMParameterForCommunicationBroker,
                                DRAVEVIO.PCM.ObjectTypes.IPCMLanguageMappingBroker,
                                DRAVEVIO.PCM.PCMInterfaces.Tools.PST.IPCMParameterDispatcherInterfaceVersionBroker,
                                DRAVEVIO.PCM.Tools.ACTInterfaces.IPCMACTDispatcherBroker,
                                DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSDispatcherBroker,
                                DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS.IPCMCDSTypeDataBroker,
                                DRAVEVIO.PCM.PCMInterfaces.Communication.IPCMCommunicationMode_v2,
                                ILCTDispatcherBroker,
                                ICMTBrokers,
                                DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLDispatcherBroker,
                                DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLTypeDataBroker,
                                IPCMTransactionDispatcherBroker,
                                DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM.IIEDUMDispatcherBroker,
                                IPCMProjectHooks,
                                ICMBroker,
                                DRAVEVIO.PCM.PCMInterfaces.Tools.IPCMDocumentViewer,  
                                IPCMGetLanguageMappedParameterDataBroker,
                                DRAVEVIO.PCM.ObjectTypes.IPCMMenuForCommunicationBroker,
                                IPCMLocalization_v3,
                                DRAVEVIO.PCM.PCMInterfaces.IPCMLocalization_v2,
                                DRAVEVIO.PCM.PCMInterfaces.IPCMLocalization,
                                IPCMSMTCapabilityBroker,
                                IPCMPaDSMemoryHandling,
                                DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMEventListDispatcherBroker,
                                IPCMGDECapabilityBroker,
                                IPCMCDSMemoryHandling
                                
    {

        #region Add missing interfaces for the device type

        // Returns null for any node that is not an LN and for an LN whose FunctionID is empty, but
        // the out directory is still filled for that empty-FunctionID case. Any XML failure while
        // reading or assembling is logged as invalidXMLFile and also yields null. The elapsed
        // ticks of reading and building are added to the shared menuTypeDataReading and
        // menubuilder fields, and loop passes are counted in menuLooperCount and
        // menuInnerLooperCount.
        public DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.IParameterMenu GetMenusForLNs(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso, out string resourceFileDirectory)
        {

            // Stays an empty document unless a complete fragment is assembled below, and it is
            // what the menu builder receives at the end.
            XmlDocument tmpFragment = new XmlDocument();
            XmlTextReader xtrAppData = null;

            string sFunctionID = "";
            string sFunctionRevision = "";
            string strFunctionGroup = "";
            string xmlfuncGroup = "";
            string objectXml = "";
            string nodeXml = "";
            string menuID = "";
            string functionGroupXml = "";
            string retFragment = "";
            string strMenu = "";
            int menuIndex = 0;
            // Several function IDs can be packed into one FunctionID value, joined by this marker;
            // it is used both to detect and to split them.
            string[] separator = new string[] { "|PSTFilterFBRevSeparatorCOM600|" };
            string[] functionIds;
            List<string> functionNames = new List<string>();
            List<string> revisions = new List<string>();
            string name;
            string revision;

            // Assigned up front because an out parameter must be set on every return path,
            // including the early non-LN return.
            resourceFileDirectory = "";

            // Every menu lookup below depends on the LN's FunctionID, so other structure object
            // types are rejected with an info message.
            if (nso.Dso.DataStructureObjectType == DataStructureObjectType.Ln)
            {
                try
                {
                    if (nso.Dso.HasProperty("FunctionID", "DRAVEVIOParameterDataPropertyTable"))
                        sFunctionID = (string)nso.Dso.GetPropertyValue("FunctionID", "DRAVEVIOParameterDataPropertyTable");
                    if (nso.Dso.HasProperty("FunctionRevision", "DRAVEVIOParameterDataPropertyTable"))
                        sFunctionRevision = (string)nso.Dso.GetPropertyValue("FunctionRevision", "DRAVEVIOParameterDataPropertyTable");


                    // A value without the marker becomes a one-element array, so the loop below
                    // treats single and multiple functions alike.
                    if (sFunctionID.Contains(separator[0]))
                    {
                        functionIds = sFunctionID.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                    }
                    else
                    {
                        functionIds = new string[] {sFunctionID};
                    }


                    name ="";
                    foreach (string s in functionIds)
                    {
                        name = s;
                        revision = "";

                        // Some devices are not using the postfix "_XX" at the end of the tagname
                        if (s.Contains("_"))
                        {
                            // Splits at the last underscore only, so "ABC_DEF_2" gives name
                            // "ABC_DEF" and revision "2", and an ID without an underscore keeps
                            // its full text as name with an empty revision. functionNames and
                            // revisions stay parallel, and arrayIndex later pairs them by
                            // position.
                            revision = s.Substring(s.LastIndexOf("_") + 1);// Exclude "_"
                            name = s.Substring(0, s.LastIndexOf("_"));
                        }
                        functionNames.Add(name);
                        revisions.Add(revision);

                    }
                }
                catch
                {
                    // A property read failure is only logged. Execution continues with whatever
                    // IDs were collected, possibly none.
                    new PCMToolMessage(resourceManager.GetString("invalidProperties"), Category.error);                    
                }
                string adFilePath = "";
                bool useAppDataVersion = false;
                // Clears the cached order code state on ConPackUtilities so the lookup right after
                // it works from this nso rather than from a previous node's values.
                Tiger.ConPackUtilities.ConPackUtilities.OrderCodeVersions = null;
                Tiger.ConPackUtilities.ConPackUtilities.OrderCodeVersion = null;
                // With no order code info, the design version must come from appdata_version. That
                // field persists on the object, so the selection dialog opens only while it is
                // still empty.
                if (Tiger.ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso) == null)
                {
                    
                    // Check ad_version menu. 
                    if (appdata_version == "")
                    {

                        // The dialog is modal. Its selected application design becomes the version
                        // folder name used for both the design XML path and the language folder.
                        Tiger.ConPackUtilities.AppDesignSelection t = new DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.AppDesignSelection(nso);
                        t.ShowDialog();
                        appdata_version = t.GetSelectedApplicationDesign();
                        t.Dispose();
                        t = null;
                        // Lets pending window messages run after the modal dialog closes, before
                        // the long XML parse blocks the UI thread.
                        Application.DoEvents();

                    }
                    useAppDataVersion = true;
                }

                try
                {
                    // If GetADFilePath throws, the catch switches to the appdata_version folder
                    // and its pc00_complete.xml. Resource folders then also come from that
                    // version, even if order code info exists.
                    adFilePath = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetADFilePath(nso);
                }
                catch
                {
                    useAppDataVersion = true;
                    adFilePath = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "pc00_complete.xml");
                }

                string resFileDir = "";
                OrderCodeVersionInfo versionInfo = null;
                if (useAppDataVersion == false)
                {

                    versionInfo = Tiger.ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);

                    // When order code info is missing in this branch, resFileDir stays empty and
                    // only the standard folder name is appended to it later.
                    if (versionInfo != null)
                    resFileDir = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), versionInfo.ConPack_Version), "Language Support"), Tiger.ConPackUtilities.ConPackUtilities.GetLanguage(nso));

                }
                else
                {
                    resFileDir = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "Language Support"), Tiger.ConPackUtilities.ConPackUtilities.GetLanguage(nso));
                }
                // A missing language folder falls back to the EN folder of the same version, after
                // an info message naming the requested language.
                if (Directory.Exists(resFileDir) == false)
                {
                    new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + Tiger.ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.info, "", nso.Caption);

                    if (useAppDataVersion == false)
                    {
                        if (versionInfo != null)
                            resFileDir = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), versionInfo.ConPack_Version), "Language Support"), "EN");
                    }
                    else
                    {
                        resFileDir = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "Language Support"), "EN");
                    }
                    
                }

                // Terminology folders sit below the language folder, so the path becomes
                // version/Language Support/language/standard.
                resFileDir = Path.Combine(resFileDir, Tiger.ConPackUtilities.ConPackUtilities.GetStandard(nso));
                if (File.Exists(Path.Combine(resFileDir, AD_RES_PATH + ".resources")) == false)
                {
                    new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + Tiger.ConPackUtilities.ConPackUtilities.GetStandard(nso) + ". " + resourceManager.GetString("defaulting"), Category.info, "", nso.Caption);
                    // Replaces the standard folder with its sibling "IEC" folder. The existence of
                    // that fallback is not checked here.
                    resFileDir = Path.Combine(Directory.GetParent(resFileDir).FullName, "IEC");
                }
                // Callers receive the final resolved folder, after both language and standard
                // fallbacks have been applied.
                resourceFileDirectory = resFileDir;

                // The out directory is already set at this point, so callers get the resource
                // folder even when no menu is built.
                if (string.IsNullOrEmpty(sFunctionID)) return null; // Not a multifunction IED

                // With either file missing, an error is logged and the still-empty tmpFragment is
                // passed on to the menu builder.
                if (File.Exists(adFilePath) && File.Exists(Path.Combine(resFileDir, AD_RES_PATH + ".resources")))
                {
                                      

                    try
                    {
                        string menusXml = "";
                        // These flags are shared across every function name in the outer loop.
                        // addLoopOnce and menuFound become true once the first matching Node is
                        // captured, and menuFG becomes true once its function group is found.
                        // After that, nodeXml and functionGroupXml are never replaced, while Menu
                        // elements from later matches keep being appended.
                        bool addLoopOnce = false;
                        bool menuFound = false;
                        bool menuFG = false;

                        XmlTextReader xtCurrentFocus = null;

                        // Start time for the reading phase, whose duration is added to
                        // menuTypeDataReading after all function names are scanned.
                        DateTime menuReadingStart = DateTime.Now;

                        int arrayIndex = -1;

                        // Each function name rescans the design file from the start with a fresh
                        // reader. arrayIndex selects the revision that belongs to the same name.
                        foreach (string FG in functionNames)
                        {
                            try
                            {
                                arrayIndex += 1;
                                XmlParserContext xpc = new XmlParserContext(null, null, null, XmlSpace.None);
                                xtCurrentFocus = null;

                                xtrAppData = new XmlTextReader(adFilePath);

                                strFunctionGroup = "";

                                bool doubleread = false;
                                // ReadOuterXml already leaves the reader on the node after the
                                // element it read. The doubleread flag therefore skips the next
                                // Read() once, so that following node is not passed over.
                                while ((doubleread == true ? true : xtrAppData.Read()))
                                {
                                    doubleread = false;
                                    menuLooperCount++;
                                    // Scanning stops at the first node named Services, in any
                                    // letter case. Objects after it are never examined.
                                    if (string.Compare(xtrAppData.LocalName ,"Services",StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        break;
                                    }

                                    // Each FUNCTION object is copied out whole and parsed by its
                                    // own reader. The outer reader moves past the entire object in
                                    // one step.
                                    if (xtrAppData.Prefix.Equals("commonSA") && xtrAppData.LocalName.Equals("Object") && xtrAppData.NodeType != XmlNodeType.EndElement && string.Compare(xtrAppData.GetAttribute("type"), "FUNCTION", StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        objectXml = "";

                                        objectXml = xtrAppData.ReadOuterXml();
                                        doubleread = true;

                                        // The XmlParserContext lets the copied element be read as
                                        // a standalone fragment, which carries its own commonSA
                                        // prefix declaration.
                                        xtCurrentFocus = new XmlTextReader(objectXml, XmlNodeType.Element, xpc);

                                        bool doubleread2 = false;                                        
                                        while ((doubleread2 == true ? true : xtCurrentFocus.Read()))
                                        {
                                            doubleread2 = false;
                                            menuInnerLooperCount++;
                                            // The first Name found is kept whole as xmlfuncGroup
                                            // for the output fragment. Its text is cut between the
                                            // first '>' and the last '<', so
                                            // "<commonSA:Name>ABC_2</commonSA:Name>" gives
                                            // "ABC_2". After a match, later objects just read the
                                            // text node.
                                            if (xtCurrentFocus.Prefix.Equals("commonSA") && xtCurrentFocus.LocalName.Equals("Name") && xtCurrentFocus.NodeType != XmlNodeType.EndElement)
                                            {
                                                if (addLoopOnce == false)
                                                {
                                                    xmlfuncGroup = xtCurrentFocus.ReadOuterXml();
                                                    doubleread2 = true;
                                                    strFunctionGroup = xmlfuncGroup.Substring(xmlfuncGroup.IndexOf(">") + 1, xmlfuncGroup.LastIndexOf("<") - xmlfuncGroup.IndexOf(">") - 1);
                                                }
                                                else
                                                {
                                                    xtCurrentFocus.Read();
                                                    strFunctionGroup = xtCurrentFocus.Value;
                                                }

                                            }
                                            // An empty revision matches any name, because every
                                            // string ends with "". While no Name has been read
                                            // yet, the check holds only for an empty revision, so
                                            // the reader keeps advancing until a Name appears.
                                            if(strFunctionGroup.EndsWith(revisions[arrayIndex]))
                                            {
                                                if (xtCurrentFocus.Prefix.Equals("commonSA") && xtCurrentFocus.LocalName.Equals("Node") && xtCurrentFocus.NodeType != XmlNodeType.EndElement)
                                                {
                                                    if (addLoopOnce == false)
                                                    {
                                                        // Both branches read the same attribute. The name is
                                                        // then normalized so it can be compared with the
                                                        // function name taken from FunctionID.
                                                        strMenu = xtCurrentFocus.GetAttribute("name");
                                                    }
                                                    else
                                                    {
                                                        strMenu = xtCurrentFocus.GetAttribute("name");
                                                    }

                                                    // Spaces, parentheses, commas and slashes are
                                                    // removed, so "Over current (3I)" becomes
                                                    // "Overcurrent3I" before the case-insensitive
                                                    // comparison.
                                                    if (strMenu.Contains(" "))
                                                    {
                                                        strMenu = strMenu.Replace(" ", "");
                                                    }
                                                    if (strMenu.Contains("("))
                                                    {
                                                        strMenu = strMenu.Replace("(", "");
                                                    }
                                                    if (strMenu.Contains(")"))
                                                    {

                                                        strMenu = strMenu.Replace(")", "");
                                                    }
                                                    if (strMenu.Contains(","))
                                                    {
                                                        strMenu = strMenu.Replace(",", "");
                                                    }
                                                    if (strMenu.Contains("/"))
                                                    {
                                                        strMenu = strMenu.Replace("/", "");
                                                    }

                                                    // A match needs either the normalized Node name
                                                    // equal to the function name, or the Name text equal
                                                    // to name plus "_" plus revision. Both comparisons
                                                    // ignore case.
                                                    if (string.Compare(strMenu, FG, StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(strFunctionGroup,FG + "_" + revisions[arrayIndex],StringComparison.InvariantCultureIgnoreCase) == 0)
                                                    {

                                                        bool doubleread3 = false;                                                        
                                                        do
                                                        {
                                                            doubleread3 = false;
                                                            // Copying stops at the closing Object tag, so only
                                                            // this function object's Node and Menu elements are
                                                            // collected.
                                                            if (xtCurrentFocus.NodeType == XmlNodeType.EndElement && xtCurrentFocus.LocalName.Equals("Object"))
                                                            {
                                                                break;
                                                            }
                                                            if (xtCurrentFocus.NodeType != XmlNodeType.EndElement && xtCurrentFocus.NodeType != XmlNodeType.Comment)
                                                            {
                                                                if (addLoopOnce == false)
                                                                {
                                                                    if (xtCurrentFocus.Prefix.Equals("commonSA") && xtCurrentFocus.LocalName.Equals("Node") && xtCurrentFocus.NodeType != XmlNodeType.EndElement)
                                                                    {
                                                                        // Only the first matching Node is kept as nodeXml.
                                                                        // Reading its outer XML also carries the reader past
                                                                        // everything nested inside it.
                                                                        nodeXml = xtCurrentFocus.ReadOuterXml();

                                                                        doubleread3 = true;
                                                                        addLoopOnce = true;
                                                                        menuFound = true;
                                                                    }
                                                                }

                                                                if (xtCurrentFocus.Prefix.Equals("commonSA") && xtCurrentFocus.LocalName.Equals("Menu") && xtCurrentFocus.NodeType != XmlNodeType.EndElement)
                                                                {
                                                                    // Every Menu element of the matched object is
                                                                    // appended in document order, and menuIndex counts
                                                                    // them across all function names.
                                                                    menusXml += xtCurrentFocus.ReadOuterXml();

                                                                    doubleread3 = true;
                                                                    menuIndex++;
                                                                }
                                                            }
                                                        } while ((doubleread3 == true ? true : xtCurrentFocus.Read()));
                                                    }
                                                    // Leaves the object after its first Node, whether or
                                                    // not that Node matched, so one object yields at
                                                    // most one menu set.
                                                    break;
                                                }
                                            }
                                            else if(string.IsNullOrEmpty(strFunctionGroup) == false)
                                            {
                                                // A Name whose revision does not fit means this
                                                // object belongs to another revision, so it is
                                                // skipped and the name is cleared for the next
                                                // object.
                                                strFunctionGroup = "";
                                                break;
                                            }
                                        }
                                    }
                                    else if (menuFound == true && menuFG == false && xtrAppData.Prefix.Equals("commonSA") && xtrAppData.LocalName.Equals("Object") && xtrAppData.NodeType != XmlNodeType.EndElement && string.Compare(xtrAppData.GetAttribute("type"), "FUNCTIONGROUP", StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        // This branch runs only after a function's Node has been
                                        // captured and before any function group is taken. It
                                        // looks for a FUNCTIONGROUP object with the same name.
                                        objectXml = xtrAppData.ReadOuterXml();
                                        doubleread = true;
                                        xtCurrentFocus = new XmlTextReader(objectXml, XmlNodeType.Element, xpc);
                                        while (xtCurrentFocus.Read())
                                        {
                                            if (xtCurrentFocus.Prefix.Equals("commonSA") && xtCurrentFocus.LocalName.Equals("Name") && xtCurrentFocus.NodeType != XmlNodeType.EndElement)
                                            {

                                                xtCurrentFocus.Read();
                                                strMenu = xtCurrentFocus.Value;

                                                // The group's name is accepted either bare or with
                                                // "_" plus the revision, ignoring case, mirroring
                                                // the function comparison above.
                                                if (String.Compare(strMenu, FG, StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(strMenu, FG + "_" + revisions[arrayIndex], StringComparison.InvariantCultureIgnoreCase) == 0)
                                                {
                                                    functionGroupXml = objectXml;
                                                    menuFG = true;
                                                    menuFound = false;
                                                    do
                                                    {

                                                        if (xtCurrentFocus.Prefix.Equals("commonSA") && xtCurrentFocus.LocalName.Equals("Node") && xtCurrentFocus.NodeType != XmlNodeType.EndElement)
                                                        {
                                                            // The first Node of the group supplies an opening
                                                            // Menu tag. Its id and name attributes are escaped
                                                            // so characters like '<' or '"' cannot break the
                                                            // markup built later.
                                                            menuID = "<commonSA:Menu id=\"" + System.Security.SecurityElement.Escape(xtCurrentFocus.GetAttribute("id")) + "\" name=\"" + System.Security.SecurityElement.Escape(xtCurrentFocus.GetAttribute("name")) + "\">";

                                                            break;
                                                        }
                                                    } while (xtCurrentFocus.Read());

                                                    break;
                                                }

                                                // Only the first Name of a group object is examined.
                                                // A non-matching group is abandoned at that point.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // Any failure while streaming, including a malformed design file,
                                // ends the whole lookup with null. The finally block still closes
                                // the reader.
                                new PCMToolMessage(resourceManager.GetString("invalidXMLFile"), Category.error);                                
                                return null;
                            }
                            finally
                            {
                                // Each function name opens its own reader on the design file, so
                                // each one is closed here before the next pass.
                                if (xtrAppData != null)
                                    xtrAppData.Close();
                            }

                        }


                        try
                        {
                            long menuReadingTicks = DateTime.Now.Ticks;
                            menuReadingTicks -= menuReadingStart.Ticks;
                            // Adds this call's reading time, in ticks, to the running total kept
                            // in the menuTypeDataReading field.
                            menuTypeDataReading += menuReadingTicks;

                            // Output is assembled only when the function Name, its Node, at least
                            // one Menu and the function group were all found.
                            if (!String.IsNullOrEmpty(functionGroupXml) && !String.IsNullOrEmpty(menusXml) && !String.IsNullOrEmpty(xmlfuncGroup) && !String.IsNullOrEmpty(nodeXml))
                            {
                                retFragment = xmlfuncGroup + "\n";
                                retFragment = retFragment + nodeXml + "\n";
                                // With more than one Menu, the menus are nested under the group's
                                // Node tag from menuID. With exactly one, the Menu stands directly
                                // after the Node.
                                if (menuIndex > 1)
                                    retFragment = retFragment + menuID + "\n";
                                retFragment += menusXml;
                                if (menuIndex > 1)
                                    retFragment += "</commonSA:Menu>";
                                // The result is one Function object holding Name, Node and menus,
                                // followed by the copied FUNCTIONGROUP object.
                                retFragment = retFragment.Insert(0, "<commonSA:Object type=\"Function\">");
                                retFragment += "</commonSA:Object>\n";
                                retFragment += functionGroupXml;
                              
                            }

                            // Returns null unless a fragment was built, a Node was captured and a
                            // function group was found.
                            if (!(retFragment != "" && addLoopOnce != false && menuFG))
                            {
                                return null;
                            }
                            // The single XMLFrag root and the commonSA namespace declaration let
                            // the several prefixed elements load as one well-formed document.
                            retFragment = retFragment.Insert(0, "<XMLFrag xmlns:commonSA=\"commonSA.dravevio.com\">");
                            retFragment += "</XMLFrag>";

                            (tmpFragment).LoadXml(retFragment);
                            // Runs on the loaded document before it reaches the menu builder. It
                            // receives the document by reference.
                            FixMultipleMenus(ref tmpFragment);

                            retFragment = "";
                            xtrAppData.Close();
                            xtCurrentFocus.Close();
                        }

                        catch
                        {
                            new PCMToolMessage(resourceManager.GetString("invalidXMLFile"), Category.error);
                            return null;
                        }
                      
                    }
                    catch
                    {
                        
                        new PCMToolMessage(resourceManager.GetString("invalidXMLFile"), Category.error);
                        return null;
                    }
                }
                else
                    new PCMToolMessage(resourceManager.GetString("invalidPath"), Category.error);

                
                // Both the filled fragment and the empty document from the missing-file path go
                // through the builder here.
                PST.MenuBuilder pstMenuBuilder = new PST.MenuBuilder();

                DateTime menu_builder_start_time = DateTime.Now;
              

                // The builder's time is measured separately and added to the menubuilder field.
                DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.IParameterMenu ret = pstMenuBuilder.GetMenu(tmpFragment, null);

                long menuBuilderTicks = DateTime.Now.Ticks;
                menuBuilderTicks -= menu_builder_start_time.Ticks;
                menubuilder += menuBuilderTicks;

                // Only an empty-string caption is replaced with the node's caption. A null caption
                // is left as it is.
                if (((PST.ParameterMenu)ret).Caption != null && ((PST.ParameterMenu)ret).Caption == "")
                    ((PST.ParameterMenu)ret).Caption = nso.Caption;

                tmpFragment = null;

                return ret;
            }
            else
            {
                // Reached for any structure object type other than Ln.
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Tried to get parameter menu from wrong kind of nso (not IED)", Utility.Logging.Category.info);
                return null;
            }
        }

        /// <summary>
        /// Returns a list of supported cultures.
        /// </summary>
        /// <returns>The supported cultures as a list of PCMCultureInfo.</returns>
        public List<PCMCultureInfo> GetSupportedCultures()
        {
            // Each entry pairs a culture with a terminology. Folder layout gives version/Language
            // Support/language/terminology under the current application design version.
            List<PCMCultureInfo> ret = new List<PCMCultureInfo>();

            //Make sure we do not add duplicate Terminologies for language to languagesupported
            List<string> termCheck = new List<string>();

            // Directory.GetDirectories throws if this folder is missing, and this method does not
            // catch it.
            string confLang = Path.Combine(Path.Combine(Path.Combine(GetConPackRootDirectory(), APPLICATION_DESIGNS_PATH), TigerObject.PropertyDescriptor.CurrentVersion), "Language Support");
            string[] directoryPaths = Directory.GetDirectories(confLang, "*", SearchOption.TopDirectoryOnly);

            foreach (string dirLang in directoryPaths)
            {
                //Split path to get culture
                string[] segments = dirLang.Split(Path.DirectorySeparatorChar);
                // The language folder's last path segment is lowercased before mapping, so the
                // folder name's letter case does not matter.
                string culture = segments[segments.Length - 1].ToLowerInvariant();

                //Map name to culture name in cultureInfo
                string cultureName = Tiger.ConPackUtilities.ConPackUtilities.Map_to_CultureInfoName(culture);

                //Get Terminologies
                string[] termDir = Directory.GetDirectories(dirLang, "*", SearchOption.TopDirectoryOnly);

                foreach (string term in termDir)
                {
                    //Split path to get culture
                    segments = term.Split(Path.DirectorySeparatorChar);
                    // Terminology folder names are uppercased, so "iec61850" and "IEC61850" both
                    // select the same case below.
                    culture = segments[segments.Length - 1].ToUpperInvariant();

                    PCMCultureInfo t;
                    
                    // An unrecognized terminology folder falls back to ANSI or IEC, depending on
                    // the descriptor. CultureInfo.GetCultureInfo throws for a name it does not
                    // know, and that is not caught here.
                    switch (culture)
                    {
                        case "ANSI":
                            t = new PCMCultureInfo(Terminology.ANSI, CultureInfo.GetCultureInfo(cultureName));
                            break;
                        case "IEC":
                            t = new PCMCultureInfo(Terminology.IEC, CultureInfo.GetCultureInfo(cultureName));
                            break;
                        case "IEC61850":
                            t = new PCMCultureInfo(Terminology.IEC61850, CultureInfo.GetCultureInfo(cultureName));
                            break;
                        default:
                            t = new PCMCultureInfo(_descriptors.IsAnsi() == true ? Terminology.ANSI : Terminology.IEC, CultureInfo.GetCultureInfo(cultureName));
                            break;
                    }
                    //Make sure we do not add duplicate Terminologies for language to languagesupported
                    string checkstring = cultureName + t.Terminology.Value.ToString();
                    // The key joins culture name and terminology, such as "de-DE" with IEC giving
                    // "de-DEIEC". A second folder that maps to the same pair, for example one
                    // whose unknown name falls back to the same default terminology, is then
                    // skipped.
                    if (!termCheck.Contains(checkstring))
                    {
                        //Add
                        ret.Add(t);
                        termCheck.Add(checkstring);
                    }

                    //Also add the neutral culture once per terminology
                    if (checkstring.Contains("-"))
                    {

                        // For "de-DEIEC" the text before the dash gives "de", so the neutral
                        // culture "de" is also offered with IEC, once per terminology.
                        string dashless = checkstring.Substring(0, checkstring.IndexOf('-'));
                        checkstring = dashless + t.Terminology.Value.ToString();

                        if (!termCheck.Contains(checkstring))
                        {
                            ret.Add(new PCMCultureInfo(t.Terminology.Value, CultureInfo.GetCultureInfo(dashless)));
                            termCheck.Add(checkstring);
                        }
                    }
                }
            }
            // The list follows folder enumeration order, with each neutral culture placed directly
            // after the first specific culture that produced it.
            return ret;
        }

        // Returns name itself whenever no localized text can be found: on a null culture, a
        // missing ad.resources file, a failure creating the resource manager, an empty or missing
        // resource entry, or a lookup exception.
        public string GetString(string name, CultureInfo currentCulture, Terminology symbolStandard, IPCMNavigatorStructureObject iedNso)
        {
            string tempLanguagePath = "";
            ResourceManager resman;
            string lang = "";

            string ConPack_ver = "2.0";

            // HACK for unsupported COM600 PCM600 version
            ConPack_ver = propertyHandler.ConPackRevision;
            // Design revisions 1.3 and 1.4 read their resources from the 1.2 folder, and 2.1 and
            // 2.5 from the 2.0 folder. An order code version found for iedNso overrides all of
            // these.
            if (string.Compare(ConPack_ver, "1.3", StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(ConPack_ver, "1.4", StringComparison.InvariantCultureIgnoreCase) == 0)
                ConPack_ver = "1.2"; // HACK
            if (string.Compare(ConPack_ver, "2.1", StringComparison.InvariantCultureIgnoreCase) == 0)
                ConPack_ver = "2.0"; //HACK

            if (string.Compare(ConPack_ver, "2.5", StringComparison.InvariantCultureIgnoreCase) == 0)
                ConPack_ver = "2.0"; //HACK




            OrderCodeVersionInfo orderVer = null;

            // Without an IED node the mapped revision from propertyHandler is used as is.
            if (iedNso != null)
              orderVer =  Tiger.ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(iedNso);

            if (orderVer != null)
                ConPack_ver = orderVer.ConPack_Version;

            // The internal language name is tried first. If no folder exists for it, the first two
            // letters of the culture name are used instead, such as "fi" for "fi-FI".
            lang = Tiger.ConPackUtilities.ConPackUtilities.Map_to_InternalLanguageName(currentCulture);
      

            if (Directory.Exists(Path.Combine(Path.Combine(Path.Combine(GetThisDescriptionFileDirectory(), ConPack_ver), "Language Support"), lang)) == false && currentCulture != null && currentCulture.Name.Length > 1)
                lang = currentCulture.Name.Substring(0, 2);

           

            // A null culture or a language shorter than two characters ends the lookup with the
            // key returned unchanged.
            if (currentCulture != null && currentCulture.Name != null && lang.Length > 1)
                tempLanguagePath = Path.Combine(Path.Combine(Path.Combine(this.GetThisDescriptionFileDirectory(), ConPack_ver), "Language Support"), lang);
            else
            {
                new PCMToolMessage("CurrentCulture argument in IPCMLocalization.GetString() was null or empty.", Category.info);
                return name;
            }

            // A missing language folder falls back to EN within the same version.
            if (!Directory.Exists(tempLanguagePath))
            {
                new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + currentCulture.Name + ". " + resourceManager.GetString("defaulting"), Category.info);
                tempLanguagePath = Path.Combine(Path.Combine(Path.Combine(this.GetThisDescriptionFileDirectory(), ConPack_ver), "Language Support"), "EN");                
            }

            // The terminology folder comes from symbolStandard. Any other value uses the
            // descriptor's ANSI or IEC default.
            switch (symbolStandard)
            {
                case Terminology.ANSI:
                    tempLanguagePath = Path.Combine(tempLanguagePath, "ANSI");
                    break;
                case Terminology.IEC:
                    tempLanguagePath = Path.Combine(tempLanguagePath, "IEC");
                    break;
                case Terminology.IEC61850:
                    tempLanguagePath = Path.Combine(tempLanguagePath, "IEC61850");
                    break;
                default:
                    tempLanguagePath = Path.Combine(tempLanguagePath, _descriptors.IsAnsi() == true ? "ANSI" : "IEC");
                    break;
            }

            if (!Directory.Exists(tempLanguagePath))
            {
                new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + symbolStandard + ". " + resourceManager.GetString("defaulting"), Category.info);
                // If the requested terminology folder does not exist, its sibling ANSI or IEC
                // folder is chosen from the descriptor. That folder's existence is not checked.
                tempLanguagePath = Path.Combine(Directory.GetParent(tempLanguagePath).FullName, _descriptors.IsAnsi() == true ? "ANSI" : "IEC");
            }
            // The presence check looks for a file named ad.resources, while the manager below
            // loads resources under the base name AD_RES_PATH.
            if (File.Exists(Path.Combine(tempLanguagePath, "ad.resources")))
            {

                try
                {
                    // A file-based manager reads AD_RES_PATH plus ".resources" from this folder.
                    // The null argument means no custom resource set type is used.
                    resman = ResourceManager.CreateFileBasedResourceManager(AD_RES_PATH, tempLanguagePath, null);

                }
                catch (Exception e)
                {
                    new PCMToolMessage(resourceManager.GetString("invalidResourceFile") + e.Message, Category.error);
                    return name;
                }

                try
                {
                    string retstring = name;

                    if (resman != null)
                    {
                        // The lookup uses the manager's default culture handling. An empty or
                        // missing entry returns the key instead.
                        if (!string.IsNullOrEmpty(retstring = resman.GetString(name)))
                            return retstring;

                        return name;
                    }
                }
                catch
                {
                }
                finally
                {
                    // Releases the resource sets this manager opened, so the .resources files are
                    // not held open once this call returns.
                    resman.ReleaseAllResources();
                }
            }
            // Also reached when no resource file exists in the resolved folder, and after a
            // swallowed lookup exception.
            return name;
        }

        #endregion

    }
}
