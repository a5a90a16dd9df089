/*
 * Builds parameter type data for a logical-node navigator object. It reads the object's FunctionID
 * property, works out the application description XML file and a language and standard resource
 * directory, and parses the parameter definitions from that XML. Parsed parameters are kept in the
 * shared collectedParameters cache, keyed first by the parent IED guid and then by the function
 * name read from the XML, so a later call for the same IED can be answered without reading the
 * file again. The shared appdata_version field holds an application design picked by the user when
 * no order code version is known. The out directory is set before either the cached or the parsed
 * result is returned.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Resources;
using System.IO;
using System.Xml;

using DRAVEVIO.PCM.Utility;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.ObjectTypes;

using DRAVEVIO.PCM.ObjectTypes.FI.Tiger;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling;
using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.GDEInterfaces.GDECapability;
using DRAVEVIO.PCM.PCMInterfaces.Tools.IEDUM;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
using DRAVEVIO.PCM.Tools.ACTInterfaces;
using DRAVEVIO.PCM.Tools.ICMInterfaces;
using DRAVEVIO.PCM.Tools.LCT;

using DRAVEVIO.FI.EventDispatcher.Tiger;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;

using ConPack = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;

namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    public partial class TigerObject : GlobalizedObject,
        DRAVEVIO.PCM.ObjectTypes.FI.Tiger.IPropertyDescriptorBroker,
        IPCMObjectType_v3,
        IPCMObjectType_v2,
        IPCMObjectType,
        IPCMStructureHooks,
        IDisposable,
        IPCMParameterDispatcherBrokerWithIedNso,
        IPCMParameterTypeDataBroker,
        IPCMParameterTypeDataInterfaceVersionBroker,
        IPCMSignalMonitoringDispatcherBroker,
        IPCMDRDispatcherBroker,
        DRAVEVIO.PCM.PCMConfigurationWizard.IPCMConfigurationWizardBroker,
        IPCMParameterForCommunicationBroker,
        IPCMLanguageMappingBroker,
        IPCMParameterDispatcherInterfaceVersionBroker,
        IPCMACTDispatcherBroker,
        IPCMCDSDispatcherBroker,
        IPCMCDSTypeDataBroker,
        IPCMCommunicationMode_v2,
        ILCTDispatcherBroker,
        ICMTBrokers,
        ISCLDispatcherBroker,
        ISCLTypeDataBroker,
        IPCMTransactionDispatcherBroker,
        IIEDUMDispatcherBroker,
        IPCMProjectHooks,
        ICMBroker,
        DRAVEVIO.PCM.PCMInterfaces.Tools.IPCMDocumentViewer,
        IPCMGetLanguageMappedParameterDataBroker,
        IPCMMenuForCommunicationBroker,
        IPCMLocalization_v3,
        IPCMLocalization_v2,
        IPCMLocalization,
        IPCMSMTCapabilityBroker,
        IPCMPaDSMemoryHandling,
        IPCMEventListDispatcherBroker,
        IPCMGDECapabilityBroker,
        IPCMCDSMemoryHandling
    {
        /// <summary>
        /// Returns null for objects other than logical nodes, for FunctionIDs with no underscore,
        /// for an empty FunctionID, for missing files, for XML or resource files that fail to open,
        /// and when no cached or parsed list matches any requested name and revision. The out
        /// parameter stays empty on the early exits and holds the resolved resource directory once
        /// the directory lookup has finished.
        /// </summary>
        public IParameterTypeData[] GetLanguageMappedParametersForLNs(IPCMNavigatorStructureObject nso, out string resourceFileDirectory)
        {
            XmlTextReader reader = null;
            ResourceManager adResourceManager = null;
            string functionId = "";
            string functionName = "";
            string revision = "";
            string adFilePath = "";
            string languageDirectory = "";
            // One FunctionID value may join several function ids with this literal. For example
            // "A_1" + separator + "B_2" yields the ids "A_1" and "B_2", and RemoveEmptyEntries
            // drops empty pieces.
            string[] separator = new string[] { "|PSTFilterFBRevSeparatorCOM600|" };
            string[] functionIds;
            List<string> functionNames = new List<string>();
            List<string> revisions = new List<string>();
            List<IParameterTypeData> result;
            int index;

            resourceFileDirectory = "";
            // The parent IED guid is the first-level key of collectedParameters, so parameters
            // read for one IED are shared by all of its logical nodes.
            Guid iedGuid = GetParentIEDNso(nso).GuidValue;

            // Only logical nodes carry the FunctionID property read below; every other object type
            // leaves with null before any file work.
            if (nso.PCMObjectType.Type != DataStructureObjectType.LogicalNode)
            {
                return null;
            }

            try
            {
                if (nso.Dso.HasProperty("FunctionID", "DRAVEVIOParameterDataPropertyTable"))
                    functionId = (string)nso.Dso.GetPropertyValue("FunctionID", "DRAVEVIOParameterDataPropertyTable");

                if (functionId.Contains(separator[0]))
                {
                    functionIds = functionId.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    functionIds = new string[] { functionId };
                }

                foreach (string id in functionIds)
                {
                    string name = id;
                    revision = "";
                    // The revision is whatever follows the last underscore. For "A_B_3" the
                    // revision is "3" and the name is "A_B". An id with no underscore keeps its
                    // full text as the name and gets an empty revision.
                    if (id.Contains("_"))
                    {
                        revision = id.Substring(id.LastIndexOf("_") + 1);
                        name = id.Substring(0, id.LastIndexOf("_"));
                    }
                    functionNames.Add(name);
                    revisions.Add(revision);
                }

                bool useAppDataVersion = false;
                // Both static values on ConPackUtilities are set to null before the order code
                // version is queried for this nso.
                ConPack.ConPackUtilities.OrderCodeVersions = null;
                ConPack.ConPackUtilities.OrderCodeVersion = null;
                // With no order code version, paths are built from appdata_version. The user is
                // asked only while that field is empty, and the chosen design stays in the field,
                // so later calls reuse it without showing the dialog again.
                if (ConPack.ConPackUtilities.GetOrderCodeVersionInfo(nso) == null)
                {
                    if (appdata_version == "")
                    {
                        ConPack.AppDesignSelection appDesignSelection = new ConPack.AppDesignSelection(nso);
                        appDesignSelection.ShowDialog();
                        appdata_version = appDesignSelection.GetSelectedApplicationDesign();
                        // Lets pending window messages be processed after the modal dialog has
                        // closed.
                        Application.DoEvents();
                    }
                    useAppDataVersion = true;
                }

                try
                {
                    // If the AD path cannot be resolved, the code falls back to
                    // "pc00_complete.xml" under the application design folder and switches the
                    // language lookup to the same folder.
                    adFilePath = ConPack.ConPackUtilities.GetADFilePath(nso);
                }
                catch
                {
                    useAppDataVersion = true;
                    adFilePath = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "pc00_complete.xml");
                }

                ConPack.OrderCodeVersionInfo versionInfo = null;
                if (!useAppDataVersion)
                {
                    versionInfo = ConPack.ConPackUtilities.GetOrderCodeVersionInfo(nso);
                    if (versionInfo != null)
                        languageDirectory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), versionInfo.ConPack_Version), "Language Support"), ConPack.ConPackUtilities.GetLanguage(nso));
                }
                else
                {
                    languageDirectory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "Language Support"), ConPack.ConPackUtilities.GetLanguage(nso));
                }

                // A missing language folder is reported as a warning, and the EN folder of the
                // same version is used instead.
                if (!Directory.Exists(languageDirectory))
                {
                    new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + ConPack.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", nso.Caption);
                    if (!useAppDataVersion)
                    {
                        if (versionInfo != null)
                            languageDirectory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), versionInfo.ConPack_Version), "Language Support"), "EN");
                    }
                    else
                    {
                        languageDirectory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "Language Support"), "EN");
                    }
                }

                // The standard sub-folder is added next. For example, if ".../Language
                // Support/DE/ANSI" does not exist, the sibling ".../Language Support/DE/IEC" is
                // used.
                languageDirectory = Path.Combine(languageDirectory, ConPack.ConPackUtilities.GetStandard(nso));
                if (!Directory.Exists(languageDirectory))
                {
                    new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + ConPack.ConPackUtilities.GetStandard(nso) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", nso.Caption);
                    languageDirectory = Path.Combine(Directory.GetParent(languageDirectory).FullName, "IEC");
                }
                // The out directory is set here, before the cache check, so a cached result also
                // reports the directory its resources come from.
                resourceFileDirectory = languageDirectory;

                // A FunctionID with no underscore returns null at this point. Otherwise each name
                // is looked up again as name + "_" + revision, which must equal a function name
                // read from the XML.
                if (functionId.Contains("_"))
                {
                    if (collectedParameters.ContainsKey(iedGuid))
                    {
                        result = new List<IParameterTypeData>();
                        index = -1;
                        bool allCached = true;
                        foreach (string name in functionNames)
                        {
                            index++;
                            if (collectedParameters[iedGuid].ContainsKey(name + "_" + revisions[index]))
                            {
                                result.AddRange(collectedParameters[iedGuid][name + "_" + revisions[index]]);
                            }
                            else
                            {
                                // One miss clears the whole IED entry. The parse below appends to
                                // lists that already exist, so keeping a partial cache would give
                                // duplicate parameters once the file is read again.
                                collectedParameters[iedGuid].Clear();
                                allCached = false;
                                break;
                            }
                        }
                        if (allCached)
                            return result.ToArray();
                    }
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                // A failure in the steps above is only reported. Execution goes on, and the
                // empty-FunctionID check and the file checks below decide whether a parse is
                // attempted.
                new PCMToolMessage(resourceManager.GetString("invalidProperties"), Category.Error);
            }

            if (string.IsNullOrEmpty(functionId))
                return null;

            // Parsing needs both the AD XML file and an ad.resources file in the resolved
            // directory; if either is missing, an invalidPath error is reported and null is
            // returned.
            if (File.Exists(adFilePath) && File.Exists(Path.Combine(languageDirectory, "ad.resources")))
            {
                try
                {
                    reader = new XmlTextReader(adFilePath);
                    // With a null XmlResolver, external resources referenced by the XML are not
                    // fetched while it is read.
                    reader.XmlResolver = null;
                }
                catch (Exception ex)
                {
                    new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + ex.Message, Category.Error);
                    return null;
                }

                try
                {
                    // A file-based ResourceManager looks for a file named from the AD_RES_PATH
                    // base name plus ".resources" in languageDirectory. The reader is closed here
                    // because this exit comes before the try/finally below.
                    adResourceManager = ResourceManager.CreateFileBasedResourceManager(AD_RES_PATH, languageDirectory, null);
                }
                catch (Exception ex)
                {
                    new PCMToolMessage(resourceManager.GetString("invalidResourceFile") + ex.Message, Category.Error);
                    reader.Close();
                    return null;
                }

                List<IParameterTypeData> nodeParameters = new List<IParameterTypeData>();
                if (adResourceManager == null)
                    return null;

                DateTime startTime = DateTime.Now;
                try
                {
                // The file is read forward only. Reading stops at the first node named "Services",
                // in any case and of any node type, so later sections are never scanned.
                while (reader.Read())
                {
                    parameterLooperCount++;
                    if (string.Compare(reader.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        break;
                    }

                    // A commonSA:Name start element sets the current function name. The extra Read
                    // moves onto its text node, and the name applies to every following Node until
                    // the next Name.
                    if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Name") && reader.NodeType != XmlNodeType.EndElement)
                    {
                        reader.Read();
                        functionName = reader.Value;
                    }

                    // Each commonSA:Node start element begins a new batch of parameters, gathered
                    // until the end of its Parameters element, the next commonSA:Object node, or
                    // the end of the file.
                    if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Node") && reader.NodeType != XmlNodeType.EndElement)
                    {
                        nodeParameters.Clear();
                        while (true)
                        {
                            bool parameterRead = false;
                            parameterInnerLooperCount++;
                            if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Parameters") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                break;
                            }
                            if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Object"))
                            {
                                break;
                            }
                            if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Parameter") && reader.NodeType != XmlNodeType.EndElement)
                            {
                                string cases = reader.GetAttribute("cases");
                                // ReadOuterXml already moves the reader past the Parameter
                                // element, so parameterRead stops the loop from calling Read a
                                // second time and skipping a node.
                                string parameterXml = reader.ReadOuterXml();
                                string trimmedXml;
                                parameterRead = true;
                                try
                                {
                                    if (cases != null)
                                    {
                                        // When a Parameter has a "cases" attribute, the text from
                                        // the first closing Case tag up to the last one is cut
                                        // out, so only the first Case stays. For example
                                        // "<P><C>a</C><C>b</C></P>" becomes "<P><C>a</C></P>". If
                                        // there is no closing Case tag, IndexOf gives -1, Remove
                                        // throws, and the full XML is kept.
                                        trimmedXml = parameterXml.Remove(parameterXml.IndexOf("</commonSA:Case>"), parameterXml.LastIndexOf("</commonSA:Case>") - parameterXml.IndexOf("</commonSA:Case>"));
                                    }
                                    else
                                    {
                                        trimmedXml = parameterXml;
                                    }
                                }
                                catch (Exception)
                                {
                                    trimmedXml = parameterXml;
                                }

                                PST.ParameterData parameterData = new PST.ParameterData(null, trimmedXml, adResourceManager, nso);
                                // The IEC 61850 name is taken from the native name. Parameters
                                // whose native name IsIPAddress accepts get a four-group dotted
                                // display format.
                                parameterData.IEC61850Name = parameterData.NativeName;
                                if (IsIPAddress(parameterData.NativeName))
                                {
                                    parameterData.Format = "##0.##0.##0.##0";
                                }
                                nodeParameters.Add(parameterData);
                            }

                            if (!parameterRead)
                            {
                                // The reader is advanced only when no Parameter element was
                                // consumed in this pass; the end of the stream ends the node loop.
                                if (!reader.Read())
                                {
                                    break;
                                }
                            }
                        }

                        // The batch is appended under the current function name. Several Node
                        // elements under one Name therefore add to the same list, and the IED
                        // entry is created the first time anything is stored.
                        if (nodeParameters.Count > 0)
                        {
                            if (!collectedParameters.ContainsKey(iedGuid))
                                collectedParameters.Add(iedGuid, new Dictionary<string, List<IParameterTypeData>>());
                            if (collectedParameters[iedGuid].ContainsKey(functionName))
                            {
                                collectedParameters[iedGuid][functionName].AddRange(nodeParameters);
                            }
                            else
                            {
                                collectedParameters[iedGuid].Add(functionName, new List<IParameterTypeData>());
                                collectedParameters[iedGuid][functionName].AddRange(nodeParameters);
                            }
                        }
                    }
                }
                }
                finally
                {
                    // The reader is closed whether the parse ends normally or through an
                    // exception.
                    reader.Close();
                }

                adResourceManager = null;
                // The elapsed ticks of this parse are added to the running
                // parameterTypeDataReading counter.
                long elapsed = DateTime.Now.Ticks - startTime.Ticks;
                parameterTypeDataReading += elapsed;

                // The result is rebuilt from the cache in the order of functionNames. Names whose
                // name + "_" + revision key was not found in the file are skipped without a
                // message.
                result = new List<IParameterTypeData>();
                index = -1;
                if (collectedParameters.ContainsKey(iedGuid))
                {
                    foreach (string name in functionNames)
                    {
                        index++;
                        if (collectedParameters[iedGuid].ContainsKey(name + "_" + revisions[index]))
                        {
                            result.AddRange(collectedParameters[iedGuid][name + "_" + revisions[index]]);
                        }
                    }
                }
                // An empty result falls through to the final return of null.
                if (result.Count > 0)
                    return result.ToArray();
            }
            else
            {
                new PCMToolMessage(resourceManager.GetString("invalidPath"), Category.Error);
                return null;
            }

            return null;
        }
    }
}
