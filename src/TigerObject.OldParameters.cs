/*
 * Builds the parameter list for a function group or formula node by matching the node against an
 * XML description file and loading localized text from a file-based resource store. The method
 * reads the node's function ID and revision, turns a GUID ID into a type name, changes dots to
 * underscores and splits off a trailing encoding after "+". It then resolves the language and
 * standard folders, falling back to defaults with a warning. It streams the XML to the matching
 * Node and collects each Parameter in it, cloning setting parameters once per setting group.
 * Timing and loop counters kept outside the method add up across calls.
 */
namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    #region using
    using System;
    using System.Collections;
    using System.Resources;
    using System.IO;
    using System.Xml;

    using DRAVEVIO.PCM.Utility.Exceptions;
    using DRAVEVIO.PCM.Utility.Logging;
    using DRAVEVIO.PCM.Data.EnumTypes;
    using DRAVEVIO.PCM.PCMInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
    using DRAVEVIO.PCM.PCMConfigurationWizard;
    using DRAVEVIO.PCM.PCMInterfaces.Tools;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
    using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
    using DRAVEVIO.PCM.PCMInterfaces.Communication;
    using DRAVEVIO.PCM.Tools.ACTInterfaces;
    using DRAVEVIO.PCM.Tools.LCT;
    using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Connectivity;


    using DRAVEVIO.PCM.Tools.ICMInterfaces;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
    using DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling;
    using DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability;
    #endregion

    /// <summary>
    /// Represents interface for FI Tiger object type.
    /// </summary>
    public partial class TigerObject : GlobalizedObject
                           , Tiger.IPropertyDescriptorBroker
                           , IPCMObjectType_v3
                           , IPCMObjectType_v2
                           , IPCMObjectType
                           , IPCMStructureHooks
                           , IDisposable
                           , IPCMParameterDispatcherBrokerWithIedNso
                           , IPCMParameterTypeDataBroker
                           , IPCMParameterTypeDataInterfaceVersionBroker
                           , IPCMSignalMonitoringDispatcherBroker
                           , IPCMDRDispatcherBroker
                           , IPCMConfigurationWizardBroker
                           , IPCMParameterForCommunicationBroker
                           , IPCMLanguageMappingBroker
                           , IPCMParameterDispatcherInterfaceVersionBroker
                           , IPCMACTDispatcherBroker
                           , IPCMCDSDispatcherBroker
                           , IPCMCDSTypeDataBroker
                           , IPCMCommunicationMode_v2
                           , ILCTDispatcherBroker
                           , ICMTBrokers
                           , ISCLDispatcherBroker
                           , ISCLTypeDataBroker
                           , IPCMTransactionDispatcherBroker
                           , IIEDUMDispatcherBroker
                           , IPCMProjectHooks
                           , ICMBroker
                           , IPCMDocumentViewer
                           , IPCMGetLanguageMappedParameterDataBroker
                           , IPCMMenuForCommunicationBroker
                           , IPCMLocalization_v3
                           , IPCMLocalization_v2
                           , IPCMLocalization
                           , IPCMEventListDispatcherBroker
                           , IPCMGDECapabilityBroker
                           , IPCMPaDSMemoryHandling
                           , IPCMCDSMemoryHandling
                           , IPCMSMTCapabilityBroker
    {

        #region Private methods
        /// <summary>
        /// Each object type can have several dispatchers. For each dispatcher Tiger framework
        /// will ask to get list of parameters for the dispatcher. In this method dispatchers
        /// must provide parameters related to it. The filter for parameters are provided by the properties:
        /// Dispatcher, DispatcherDescription and FunctionGroup.
        /// </summary>
        /// <param name="nso"> Structure object for which the parameters will be returned.</param>
        /// <returns>Parameters related to dispatcher.</returns>
        public IParameterTypeData[] oldGetParameters(IPCMNavigatorStructureObject nso)
        {
            // reader and rm are assigned only after both the description file and the resource
            // file are found, so every earlier return leaves them null.
            XmlTextReader reader = null;
            ResourceManager rm = null;
            // The empty defaults matter: an empty functionID makes the method return null further
            // down, and an empty encoding lets EndsWith pass for every group name.
            string functionID = "";
            string functionRevision = "";
            string nodeName = "";
            string parameterName = "";
            string userDefinedDesc = "";
            string exportingFunctionGroupName = "";
            string encoding = "";

            // Only function group and SVG formula nodes yield parameters; every other node type
            // gets null rather than an empty array.
            if (nso.PCMObjectType.Type == Data.EnumTypes.DataStructureObjectType.FunctionGroup ||
                nso.PCMObjectType.Type == Data.EnumTypes.DataStructureObjectType.SvgFormula)
            {
                // Any exception while reading the properties only posts an error message, so
                // functionID keeps whatever value it had reached; if that value is empty, the
                // check after this block ends the call.
                try
                {
                    // The cast expects a string value; any other type throws and lands in the
                    // outer catch.
                    if (nso.Dso.HasProperty("FunctionID"))
                        functionID = (string)nso.Dso.GetPropertyValue("FunctionID");

                    if (nso.Dso.HasProperty("FunctionRevision"))
                        functionRevision = (string)nso.Dso.GetPropertyValue("FunctionRevision");

                    //If its a Guid then Tiger project is opened on which seperation has done , we need to find exporting function group name here.
                    try
                    {
                        // The time spent resolving a GUID is added to a running total in
                        // fileReadTime, so it measures every call rather than just this one.
                        DateTime fileReadStart = DateTime.Now;

                        // A hyphen is taken to mean the ID is a GUID. If the Guid constructor or
                        // the lookup throws, the empty catch keeps the previous functionID, and
                        // this call's time is not added.
                        if (functionID.Contains("-"))
                        {
                            Guid functionGuid = new Guid(functionID);
                            // The GUID is resolved against the parent IED, and the type name it
                            // yields replaces functionID for all later matching.
                            IPCMNavigatorStructureObject ied = GetParentIEDNso(nso);
                            functionID = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetTypeNameWithGuid(functionGuid, ied, true, functionRevision);
                        }

                        long ticksTaken = DateTime.Now.Ticks;
                        ticksTaken -= fileReadStart.Ticks;

                        fileReadTime += ticksTaken;

                    }
                    catch (Exception)
                    {

                    }

                    //If functionID has dots(eg: xx.yy) then first convert it to native format because all the files will be storing with native format.
                    if (functionID.Contains("."))
                    {
                        // Example: "ABC.1" becomes "ABC_1". This runs before the "+" split, so
                        // dots in the encoding part also become underscores.
                        functionID = functionID.Replace(".", "_");
                    }
                    if (functionID.Contains("+"))
                    {
                        // Only the last "+" splits. Example: "FG_1+ANSI" gives the encoding "ANSI"
                        // and the functionID "FG_1", while "A+B+C" gives the encoding "C" and the
                        // functionID "A+B".
                        encoding = functionID.Substring(functionID.LastIndexOf("+") + 1);
                        // removing the encoding string from functionID.
                        functionID = functionID.Substring(0, functionID.LastIndexOf("+"));
                    }

                }
                catch (Exception ex)
                {
                    // The message object is created only to report the problem; execution
                    // continues to the empty-ID check.
                    new PCMToolMessage(resourceManager.GetString("invalidProperties"),
                                       Category.Error);
                }

                // Reached with an empty ID when the property is missing, its read failed, or the
                // split left nothing before the "+".
                if (String.IsNullOrEmpty(functionID)) return null;

                String adFilePath = "";
                // adFilePath names the description XML; its existence is checked only later,
                // together with the resource file.
                adFilePath = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetADFilePath(nso);

                String resourceFileDirectory = "";

                // The resource folder is built as description directory, then "Language Support",
                // then the language, and below it the standard.
                resourceFileDirectory = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), "Language Support"),
                                        DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetLanguage(nso));

                if (!Directory.Exists(resourceFileDirectory))
                {
                    new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + 
                                       DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + 
                                       resourceManager.GetString("defaulting"),
                                       Category.Warning, "",
                                       nso.Caption);

                    // A missing language folder falls back to EN, and the warning names the
                    // language that was asked for.
                    resourceFileDirectory = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), "Language Support"), "EN");
                }

                resourceFileDirectory = Path.Combine(resourceFileDirectory, DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetStandard(nso));

                if (!Directory.Exists(resourceFileDirectory))
                {
                    // A missing standard folder falls back to IEC under the same language folder.
                    new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + 
                                       DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities.GetStandard(nso) + ". " + 
                                       resourceManager.GetString("defaulting"),
                                       Category.Warning, "",
                                       nso.Caption);

                    // GetParent of the missing standard folder gives back the language folder, so
                    // for example EN\ANSI becomes EN\IEC. This fallback folder is not checked
                    // here; if it is missing, the resource file test below fails and invalidPath
                    // is reported.
                    resourceFileDirectory = Path.Combine(Directory.GetParent(resourceFileDirectory).FullName, "IEC");

                }


                // Both the XML file and the AD_RES_PATH ".resources" file in the resolved folder
                // must exist; otherwise the final else branch returns null.
                if (File.Exists(adFilePath) && 
                    File.Exists(Path.Combine(resourceFileDirectory, AD_RES_PATH+".resources")))
                {
                    try
                    {
                        // If creating the reader fails, the error message carries the exception
                        // text and the method returns null with no parameters.
                        reader = new XmlTextReader(adFilePath);
                        // With a null XmlResolver the reader does not fetch external resources
                        // such as DTDs or entities that the document refers to.
                        reader.XmlResolver = null;
                    }
                    catch (Exception ex)
                    {
                        new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + ex.Message,
                                           Category.Error);
                        return null;
                    }

                    try
                    {
                        // The manager reads AD_RES_PATH ".resources" from the resolved folder, and
                        // the null third argument selects the default resource set type.
                        rm = ResourceManager.CreateFileBasedResourceManager(AD_RES_PATH, resourceFileDirectory, null);
                    }
                    catch (Exception ex)
                    {
                        new PCMToolMessage(resourceManager.GetString("invalidResourceFile")
                                            + ex.Message,
                                           Category.Error);
                        reader.Close();
                        return null;
                    }

                    ArrayList ptdList = new ArrayList();
                    // Guards the parameter loop; past this point rm is passed to every
                    // ParameterData that is built.
                    if (rm == null) return null;

                    DateTime parameterReaderLoopStart = DateTime.Now;
                    try
                    {
                    // The outer loop visits every node until a Services element, matched by local
                    // name ignoring case, or until the end of the file.
                    while (reader.Read())
                    {
                        // parameterLooperCount counts every node visited by the outer loop, across
                        // calls.
                        parameterLooperCount = parameterLooperCount + 1;
                        if (String.Compare(reader.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            break; //Skip the reading
                        }

                        // On a commonSA:Name start element the reader steps once to the text
                        // inside it, so the group name is remembered for the Nodes that follow it.
                        if (reader.Prefix.Equals("commonSA") &&
                            reader.LocalName.Equals("Name") &&
                            reader.NodeType != XmlNodeType.EndElement)
                        {
                            reader.Read();
                            exportingFunctionGroupName = reader.Value;
                        }

                        // Only Nodes under a group whose name ends with the encoding are examined;
                        // with an empty encoding every group passes.
                        if (exportingFunctionGroupName.EndsWith(encoding))
                        {

                            if (reader.Prefix.Equals("commonSA") &&
                                reader.LocalName.Equals("Node") &&
                                reader.NodeType != XmlNodeType.EndElement)
                            {
                                // The name is stripped of spaces, parentheses, commas and slashes
                                // before comparing. Example: "ABC (1/2)" becomes "ABC12".
                                nodeName = reader.GetAttribute("name");

                                // due to UCATool 2.1.0.30 'folder name in Function elements are changed
                                //to Set the space with spaces
                                if (nodeName.Contains(" "))
                                {
                                    nodeName = nodeName.Replace(" ", "");
                                }
                                if (nodeName.Contains("("))
                                {
                                    nodeName = nodeName.Replace("(", "");
                                }
                                if (nodeName.Contains(")"))
                                {
                                    nodeName = nodeName.Replace(")", "");
                                }
                                if (nodeName.Contains(","))
                                {
                                    nodeName = nodeName.Replace(",", "");
                                }
                                if (nodeName.Contains("/"))
                                {
                                    nodeName = nodeName.Replace("/", "");
                                }

                                // Either test selects the Node, both ignoring case. Example: with
                                // functionID "FG_1" and encoding "ANSI", a node named "fg 1"
                                // fails, but the group "fg_1_ansi" matches. With an empty encoding
                                // the second test compares against "FG_1_".
                                if (String.Compare(nodeName, functionID, StringComparison.InvariantCultureIgnoreCase) == 0 || String.Compare(exportingFunctionGroupName, functionID + "_" + encoding, StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    bool parameterSeen = false;
                                    // Scans forward from the matched Node until the end of
                                    // commonSA:Parameters or the next commonSA:Object; the outer
                                    // loop then resumes from that position.
                                    while (true)
                                    {
                                        parameterSeen = false;                                        
                                        parameterInnerLooperCount++;

                                        if (reader.Prefix.Equals("commonSA") &&
                                            reader.LocalName.Equals("Parameters") &&
                                            reader.NodeType == XmlNodeType.EndElement)
                                        {
                                            break;
                                        }
                                        if (reader.Prefix.Equals("commonSA") &&
                                            reader.LocalName.Equals("Object"))
                                        {
                                            break;
                                        }

                                        // ReadOuterXml consumes the whole Parameter element and
                                        // leaves the reader on the following node. For that reason
                                        // parameterSeen skips the extra Read at the bottom, which
                                        // would otherwise step past an adjacent Parameter.
                                        if (reader.Prefix.Equals("commonSA") &&
                                                    reader.LocalName.Equals("Parameter") &&
                                                    reader.NodeType != XmlNodeType.EndElement)
                                        {
                                            string cases = reader.GetAttribute("cases");
                                            string parameterXml = reader.ReadOuterXml();
                                            parameterSeen = true;
                                            String sgParameterXml = "";
                                            // The parameter is built from the captured XML text,
                                            // with rm supplying localized strings and nso the
                                            // owning node.
                                            PST.ParameterData data = new PST.ParameterData(cases, parameterXml, rm, nso);
                                            PST.ParameterData dataClone = null;

                                            // Setting IEC native name on the parameter data since it holds the PCM600/PST NameId.
                                            data.IEC61850Name = data.NativeName;

                                            // IP address parameters get a dotted four-part display
                                            // format.
                                            if (IsIPAddress(data.NativeName))
                                            {
                                                data.Format = "##0.##0.##0.##0";
                                            }

                                            // A setting parameter is not added itself; one clone
                                            // per group is added instead. Example: with 2 groups,
                                            // "X" yields "X_SG_1" and "X_SG_2". With 0 groups the
                                            // loop does not run, and the parameter is dropped.
                                            if (data.Category == ParameterFunction.Setting)
                                            {
                                                int numberOfGroups = GetNumberOfSettingGroups(nso);
                                                for (int j = 1; j < (numberOfGroups + 1); j++)
                                                {
        
                                                    dataClone = null;
                                                    // Replace changes every occurrence of the native
                                                    // name in the XML text, not just the name attribute.
                                                    // The next Insert needs "dataCategory=" to be
                                                    // present, because IndexOf returns -1 otherwise and
                                                    // Insert throws.
                                                    sgParameterXml = parameterXml.Replace(data.NativeName, data.NativeName + "_SG_" + j);

                                                    // Insert the group number as this is a extra request from storage Subteam. Since UCT for the instance is not aware of the hidden functions
                                                    // it cannot send the number as part of the PST request.
                                                    sgParameterXml = sgParameterXml.Insert(sgParameterXml.IndexOf("dataCategory="), "groupNumber=\"" + j + "\" ");
                                                    
                                                    // Since this call is too slow, adds to overall performance time.
                                                    DateTime parameterReaderStart = DateTime.Now;                                     
                                                    // The clone is built from the changed XML without
                                                    // the node argument, and its construction time is
                                                    // added to parameterReaderReading.
                                                    dataClone = new PST.ParameterData(cases, sgParameterXml, rm);

                                                    long ticksRead = DateTime.Now.Ticks;
                                                    ticksRead -= parameterReaderStart.Ticks;

                                                    parameterReaderReading += ticksRead;

                                                    // Setting IEC native name on the parameter data since it holds the PCM600/PST NameId.
                                                    dataClone.IEC61850Name = dataClone.NativeName;
                                                    // Only the group clones reach the list, each with
                                                    // its IEC61850Name set to its suffixed native name.
                                                    ptdList.Add(dataClone);
                                                }
                                            }
                                            else
                                                ptdList.Add(data);
                                        }

                                        // When nothing was consumed, the reader steps one node; at
                                        // the end of the file the inner loop ends, and the outer
                                        // Read then returns false as well.
                                        if (!parameterSeen)
                                            if (!reader.Read())
                                                break;
                                    }
                                }
                            }
                        }
                    }
                    }
                    finally
                    {
                        // Closing the reader releases the description file before the result is
                        // returned, and also when the loop throws.
                        reader.Close();
                    }

                    // while next object is selected, this object will be out of focus so this should be freed..
                    rm = null;
                    
                    // The time of the whole parse loop is added to parameterTypeDataReading.
                    long ticksTaken = DateTime.Now.Ticks;
                    ticksTaken -= parameterReaderLoopStart.Ticks;

                    parameterTypeDataReading += ticksTaken;

                    // Each element is a ParameterData, so the typed conversion succeeds; if no
                    // Node matched, the result is an empty array rather than null.
                    return (IParameterTypeData[])ptdList.ToArray(typeof(IParameterTypeData));
                }
                else
                {
                    // Reached when the description file or the resource file is missing, after any
                    // language or standard fallback.
                    new PCMToolMessage(resourceManager.GetString("invalidPath"),
                                       Category.Error);
                    return null;
                }
            }
            else
            {
                // Node types other than function groups and SVG formulas have no parameters here.
                return null;
            }
        }
        #endregion
    }
}
