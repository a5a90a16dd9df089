/*
 * Reads a logical node's function identifier, splits it into function blocks with revisions, and
 * works out which application description XML file and which language/standard resource folder
 * apply. It then streams that XML once and caches every function block's parameters under the
 * parent IED's guid, so later calls for the same IED are answered from the cache. Localized texts
 * come from ad.resources in a folder picked by ConPack revision, culture and symbol standard,
 * falling back to EN and IEC. SCL type data keeps one loaded XmlDocument per node guid, reloads it
 * when the AD file name changes, and chooses a type data class by the kernel's frame version. The
 * remaining members return newly constructed dispatchers and type data brokers.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using System.Xml;
using System.Linq;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Tools;
using DRAVEVIO.PCM.Tools.ACTInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.MemoryHandling;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.Utility.Exceptions;

using System.Reflection.Emit;
using System.Security.Authentication.ExtendedProtection;
using DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using ConPackUtilities = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities;
using System.Runtime;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    public partial class TigerObject : GlobalizedObject, 
        Tiger.IPropertyDescriptorBroker
    {

        /// <summary>
        /// Returns parameter definitions only for logical node objects; any other object type falls
        /// through to null. The out directory is assigned before the cache is checked, so a cached
        /// return also reports it, while a null return may still carry a resolved directory.
        /// </summary>
        public PCMInterfaces.Data.ParameterDataServer.IParameterTypeData[] GetParametersForLNs(IPCMNavigatorStructureObject nso, out string resourceFileDirectory)
        {
            // An out parameter must be assigned on every path; the empty string remains when the
            // node is not a logical node or an exception occurs before the resource folder is
            // resolved.
            resourceFileDirectory = "";
            // The cache key is the parent IED's guid, so all logical nodes under one IED share a
            // single set of collected function blocks.
            Guid iedNsoGuid = GetParentIEDNso(nso).GuidValue;
            if (nso.PCMObjectType.Type == DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.LogicalNode)
            {
                string functionID = "";
                string functionRev = "";

                // PST2Filter joining char is defined in the value of |PSTFString| setting.
                string[] stringDelimeterPST = new string[] { "|PSTFilterFBRevSeparatorCOM600|" };
                string[] splitByPST;
                // fbAllID and fbRev are parallel lists: entry i of each comes from the same
                // function block, and they are rejoined later as name + "_" + revision to form
                // cache keys.
                List<string> fbAllID = new List<string>();
                List<string> fbRev = new List<string>();
                // useAppDataVersion is set when no order code version information exists or when
                // GetADFilePath throws; paths are then built from appdata_version instead of the
                // order code's ConPack_Version.
                bool useAppDataVersion = false;
                string ADPath = "";
                string resDirectory = "";
                string fullFBName = "";
                string fbName = "";
                string revision = "";


                OrderCodeVersionInfo ocvi = null;
                try
                {
                    // A missing property keeps its empty default, and an empty function identifier
                    // later returns null without any file being read.
                    if (nso.Dso.HasProperty("FunctionID", "DRAVEVIOParameterDataPropertyTable"))
                        functionID = nso.Dso.GetPropertyValue("FunctionID", "DRAVEVIOParameterDataPropertyTable") as String;
                    if (nso.Dso.HasProperty("FunctionRevision", "DRAVEVIOParameterDataPropertyTable"))
                        functionRev = nso.Dso.GetPropertyValue("FunctionRevision", "DRAVEVIOParameterDataPropertyTable") as String;


                    // Example: "AB_1" + separator + "CD_2" splits into "AB_1" and "CD_2";
                    // RemoveEmptyEntries drops empty pieces left by leading, trailing or doubled
                    // separators.
                    if (functionID.Contains(stringDelimeterPST[0]))
                    {
                        // if LN has special PST2Filter formatted functionIDs "fb1_x|PSTFilterFBRevSeparatorCOM600|fb2_y",
                        // then split the functions and store to local variables
                        splitByPST = functionID.Split(stringDelimeterPST, StringSplitOptions.RemoveEmptyEntries);
                    }
                    else
                    {
                        // fb as it is
                        splitByPST = new string[] { functionID };
                    }

                    // handle functionBlocks one by one
                    string fb = "";
                    foreach (string pstFB in splitByPST)
                    {
                        fb = pstFB;
                        revision = "";

                        // Only the last underscore splits, so "AB_CD_3" gives name "AB_CD" and
                        // revision "3"; a piece with no underscore gets revision "", and its cache
                        // key becomes "name_".
                        if (pstFB.Contains("_"))
                        {
                            revision = pstFB.Substring(pstFB.LastIndexOf("_") + 1);
                            fb = pstFB.Substring(0, pstFB.LastIndexOf("_"));
                        }

                        fbAllID.Add(fb);
                        fbRev.Add(revision);
                    }

                    useAppDataVersion = false;

                    // These are static members of ConPackUtilities, so the reset affects every
                    // user of them and ensures the lookup below starts from null values.
                    ConPackUtilities.ConPackUtilities.OrderCodeVersions = null;
                    ConPackUtilities.ConPackUtilities.OrderCodeVersion = null;
                    // check for order code version information
                    // for backwards compatibility, there still must be an alternative way of getting AD files
                    if (ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso) == null)
                    {
                        // The selection dialog appears only while appdata_version is empty; once a
                        // non-empty design is chosen, later nodes without order code information
                        // reuse it without asking again.
                        if (appdata_version == "")
                        {
                            AppDesignSelection appDesSelection;
                            appDesSelection = new AppDesignSelection(nso);
                            // ShowDialog blocks until the form closes; DoEvents then processes
                            // pending window messages before the file work continues.
                            appDesSelection.ShowDialog();
                            appdata_version = appDesSelection.GetSelectedApplicationDesign();
                            appDesSelection = null;
                            System.Windows.Forms.Application.DoEvents();
                        }
                        useAppDataVersion = true;
                    }

                    try
                    {
                        // If GetADFilePath throws, the path falls back to <description
                        // directory>\<appdata_version>\pc00_complete.xml, and useAppDataVersion
                        // makes the resource folder use appdata_version as well.
                        ADPath = ConPackUtilities.ConPackUtilities.GetADFilePath(nso);
                    }
                    catch
                    {
                        useAppDataVersion = true;
                        ADPath = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "pc00_complete.xml");
                    }

                    ocvi = null;
                    // Resource folder layout is <description directory>\<version>\Language
                    // Support\<language>, where version is the order code's ConPack_Version or,
                    // with useAppDataVersion, appdata_version.
                    if (!useAppDataVersion)
                    {
                        ocvi = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);
                        if (ocvi != null)
                            resDirectory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), ocvi.ConPack_Version), "Language Support"), ConPackUtilities.ConPackUtilities.GetLanguage(nso));
                    }
                    else
                        resDirectory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "Language Support"), ConPackUtilities.ConPackUtilities.GetLanguage(nso));

                    // A missing language folder posts a warning and switches to the EN folder of
                    // the same version; EN's existence is not checked here, and the standard check
                    // below falls back again if needed.
                    if (!Directory.Exists(resDirectory))
                    {
                        new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", nso.Caption);
                        if (!useAppDataVersion)
                        {
                            if (ocvi != null)
                                resDirectory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), ocvi.ConPack_Version), "Language Support"), "EN");
                        }
                        else
                            resDirectory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "Language Support"), "EN");
                    }

                    // Example: ...\Language Support\EN plus standard S gives ...\EN\S; if that
                    // folder is missing, GetParent returns ...\EN and IEC is appended, giving
                    // ...\EN\IEC.
                    resDirectory = Path.Combine(resDirectory, ConPackUtilities.ConPackUtilities.GetStandard(nso));
                    if (!Directory.Exists(resDirectory))
                    {
                        new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + ConPackUtilities.ConPackUtilities.GetStandard(nso) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", nso.Caption);
                        resDirectory = Path.Combine(Directory.GetParent(resDirectory).FullName, "IEC");
                    }

                    // Assigned here, before the cache lookup, so both cached and parsed results
                    // report the same resource directory.
                    resourceFileDirectory = resDirectory;


                    // An identifier without any underscore returns null at once, so no AD parsing
                    // happens for it.
                    if (functionID.Contains("_"))
                    {
                        // If this data is already collected, return it...
                        if (collectedParameters.ContainsKey(iedNsoGuid))
                        {
                            List<PCMInterfaces.Data.ParameterDataServer.IParameterTypeData> fullParList = new List<PCMInterfaces.Data.ParameterDataServer.IParameterTypeData>();
                            int index = -1;
                            bool collected = true;
                            foreach (string fbID in fbAllID)
                            {
                                index++;

                                // Keys are rebuilt as name + "_" + revision, e.g. "AB" and "3"
                                // give "AB_3"; they must match the full names stored from
                                // commonSA:Name elements during parsing.
                                if (collectedParameters[iedNsoGuid].ContainsKey(fbID + "_" + fbRev[index]))
                                {
                                    fullParList.AddRange(collectedParameters[iedNsoGuid][fbID + "_" + fbRev[index]]);
                                }
                                else
                                {
                                    // One of the FB parameters is not already collected... we clear the set
                                    // for the IED.
                                    collectedParameters[iedNsoGuid].Clear();
                                    collected = false;
                                    break;
                                }
                            }
                            if (collected) return fullParList.ToArray();
                        }
                    }
                    else
                        return null;
                }
                catch
                {
                    // Any exception above ends up here, including a null FunctionID. Execution
                    // continues to the empty-identifier check, and if ADPath or resDirectory is
                    // still empty, the file check below posts invalidPath and returns null.
                    new PCMToolMessage(resourceManager.GetString("invalidProperties"), Category.Error);
                }

                if (String.IsNullOrEmpty(functionID))
                    return null;

                // Parsing needs both the AD file and ad.resources in the resolved folder, although
                // this method only checks that ad.resources exists and does not read it.
                if (System.IO.File.Exists(ADPath) && System.IO.File.Exists(Path.Combine(resDirectory, "ad.resources")))
                {
                    XmlTextReader reader;

                    try
                    {
                        // A failure to open is reported with the exception message, and the method
                        // returns null without touching the cache.
                        reader = new XmlTextReader(ADPath);
                    }
                    catch (Exception ex)
                    {
                        new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + ex.Message, Category.Error);
                        return null;
                    }

                    List<PCMInterfaces.Data.ParameterDataServer.IParameterTypeData> fbParList = new List<PCMInterfaces.Data.ParameterDataServer.IParameterTypeData>();

                    // Together with the tick arithmetic after Close, this adds the parse time to
                    // parameterTypeDataReading, which accumulates across calls; the two looper
                    // counters likewise count reader steps.
                    DateTime startTime = DateTime.Now;
                    try
                    {
                    while (reader.Read())
                    {
                        parameterLooperCount++;

                        // End of AD file
                        if (string.Compare(reader.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            break;
                        }

                        // On a commonSA:Name start element, the extra Read moves to its text node,
                        // whose Value becomes the current full function block name; that name
                        // applies to every following Node until the next Name element.
                        if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Name") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            reader.Read();
                            fullFBName = reader.Value;
                        }

                        // take version which is just after "_" char
                        revision = fullFBName.Substring(fullFBName.LastIndexOf("_") + 1);

                        // Each commonSA:Node start element opens one parameter group. The inner
                        // loop collects its Parameter elements until a Parameters end tag or the
                        // next commonSA:Object element.
                        if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Node") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            fbName = reader.GetAttribute("name");
                            if (fbName.Contains(" "))
                            {
                                fbName = fbName.Replace(" ", "");
                            }
                            if (fbName.Contains("("))
                            {
                                fbName = fbName.Replace("(", "");
                            }
                            if (fbName.Contains(")"))
                            {
                                fbName = fbName.Replace(")", "");
                            }
                            if (fbName.Contains(","))
                            {
                                fbName = fbName.Replace(",", "");
                            }
                            if (fbName.Contains("/"))
                            {
                                fbName = fbName.Replace("/", "");
                            }

                            // The list is reused for each Node. Clearing it does not affect cached
                            // entries, because AddRange below copied its items into the cache's
                            // own list.
                            fbParList.Clear();
                            bool preventRead = false;

                            // ReadOuterXml has already moved the reader past the Parameter
                            // element, so preventRead skips the next Read; otherwise the node
                            // following the parameter would be skipped.
                            while (true)
                            {
                                preventRead = false;
                                parameterInnerLooperCount++;

                                // If LN is located otiside the Controller node. The current version of CVT does not export
                                // the External LN's to inside the controller, in the future, if that change, this needs to be
                                // fixed as well.
                                if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Parameters") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    break;
                                }

                                // This should cover External LN and DataSets included in the controller node.
                                if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Object"))
                                {
                                    break;
                                }

                                if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Parameter") && reader.NodeType != XmlNodeType.EndElement)
                                {
                                    string caseAttribute = "0";
                                    // GetAttribute returns null when the element has no cases
                                    // attribute, replacing the "0" default; a non-null value means
                                    // Case children are trimmed below.
                                    caseAttribute = reader.GetAttribute("cases");

                                    // Get this parameter out but remove occurrences between <commonSA:Case> and </commonSA:Case>
                                    // to prevent XmlTextReader from navigating unnecessary round trips.
                                    string messyParameter = reader.ReadOuterXml();
                                    string outerXml = "";
                                    preventRead = true;
                                    try
                                    {
                                        if (caseAttribute != null)
                                        {
                                            // Removes from the first "</commonSA:Case>" up to just
                                            // before the last one. With three Case children, only
                                            // the first Case and its content remain, followed by
                                            // the final closing tag, so the fragment stays well
                                            // formed. With no Case tag, IndexOf returns -1, Remove
                                            // throws, and the catch keeps the untrimmed XML.
                                            outerXml = messyParameter.Remove(messyParameter.IndexOf("</commonSA:Case>"), messyParameter.LastIndexOf("</commonSA:Case>") - messyParameter.IndexOf("</commonSA:Case>"));
                                        }
                                        else
                                        {
                                            outerXml = messyParameter;
                                        }

                                    }
                                    catch (Exception)
                                    {
                                        outerXml = messyParameter;
                                    }
                                    // Each trimmed fragment becomes one ParameterData for this
                                    // node; its NativeName is then reused as the IEC61850Name.
                                    PST.ParameterData newData = new PST.ParameterData(null, outerXml, null, nso);

                                    // Change IEC61850Name
                                    newData.IEC61850Name = newData.NativeName;

                                    // Special case for ip-address
                                    if (IsIPAddress(newData.NativeName))
                                    {
                                        newData.Format = "##0.##0.##0.##0";
                                    }

                                    fbParList.Add(newData);
                                }


                                // At end of file, Read returns false and the inner loop ends; the
                                // outer Read then also returns false, and parsing stops.
                                if (!preventRead)
                                {
                                    if (!reader.Read())
                                    {
                                        break;
                                    }
                                }
                            }

                            // Groups with no parameters add nothing. When several Nodes share one
                            // fullFBName, their parameters are appended to the same cached list.
                            if (fbParList.Count > 0)
                            {
                                if (!collectedParameters.ContainsKey(iedNsoGuid))
                                    this.collectedParameters.Add(iedNsoGuid, new Dictionary<string, List<PCMInterfaces.Data.ParameterDataServer.IParameterTypeData>>());
                                if (collectedParameters[iedNsoGuid].ContainsKey(fullFBName))
                                {
                                    this.collectedParameters[iedNsoGuid][fullFBName].AddRange(fbParList);
                                }
                                else
                                {
                                    this.collectedParameters[iedNsoGuid].Add(fullFBName, new List<PCMInterfaces.Data.ParameterDataServer.IParameterTypeData>());
                                    this.collectedParameters[iedNsoGuid][fullFBName].AddRange(fbParList);
                                }
                            }
                        }
                    }
                    }
                    finally
                    {
                        reader.Close();
                    }

                    long elapsedTicks = DateTime.Now.Ticks;
                    elapsedTicks -= startTime.Ticks;
                    parameterTypeDataReading += elapsedTicks;


                    // If this data is already collected, return it...
                    List<PCMInterfaces.Data.ParameterDataServer.IParameterTypeData> fullParameters = new List<PCMInterfaces.Data.ParameterDataServer.IParameterTypeData>();
                    int index2 = -1;
                    if (collectedParameters.ContainsKey(iedNsoGuid))
                    {
                        foreach (string fbID in fbAllID)
                        {
                            index2++;
                            if (collectedParameters[iedNsoGuid].ContainsKey(fbID + "_" + fbRev[index2]))
                            {
                                fullParameters.AddRange(collectedParameters[iedNsoGuid][fbID + "_" + fbRev[index2]]);
                            }
                        }
                    }
                    if (fullParameters.Count > 0) return fullParameters.ToArray();
                }
                else
                {
                    // Reached when the AD file or ad.resources is missing, including when an
                    // earlier exception left ADPath or resDirectory empty.
                    new PCMToolMessage(resourceManager.GetString("invalidPath"), Category.Error);
                    return null;
                }
            }

            // Also reached when parsing produced no parameters for any of this node's function
            // blocks.
            return null;
        }

        #region Language mapping

        public Hashtable GetACTDescriptions(CultureInfo culture, string standard)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Copies every key/value pair of ad.resources from &lt;description dir&gt;\&lt;ConPack
        /// revision&gt;\Language Support\&lt;language&gt;\&lt;standard&gt; into a new table;
        /// returns an empty table when that file does not exist.
        /// </summary>
        public Hashtable GetCommunicationEventDescriptions(CultureInfo culture, string standard)
        {
            Hashtable descriptionTable = new Hashtable();
            // Define ConPack revision used for AD documents for IEDM tree (IED, CircuitBreaker, Line, etc.) 
            // using property values
            string actualConPackRevision = "2.0";


            // The property value replaces the "2.0" default. Revision 1.3 maps to the 1.2 folder,
            // and 2.1 and 2.5 map to the 2.0 folder; order code information from activeWizNso,
            // when present, overrides all of this with its ConPack_Version unchanged.
            actualConPackRevision = propertyHandler.ConPackRevision;


            if (string.Compare(actualConPackRevision, "1.3", StringComparison.InvariantCultureIgnoreCase) == 0)
                actualConPackRevision = "1.2";
            if (string.Compare(actualConPackRevision, "2.1", StringComparison.InvariantCultureIgnoreCase) == 0)
                actualConPackRevision = "2.0";
            if (string.Compare(actualConPackRevision, "2.5", StringComparison.InvariantCultureIgnoreCase) == 0)
                actualConPackRevision = "2.0";

            OrderCodeVersionInfo ocviGetProperty = null;
            if (activeWizNso != null)
                ocviGetProperty = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(activeWizNso);

            if (ocviGetProperty != null)
                actualConPackRevision = ocviGetProperty.ConPack_Version;

            string resFilesDir = "";
            // The two-letter prefix is tried first, upper-cased as the folders are named ("fi-FI"
            // gives "FI"), then the full culture name, then EN with a warning.
            resFilesDir = Path.Combine(Path.Combine(Path.Combine(GetThisDescriptionFileDirectory(), actualConPackRevision), "Language Support"), culture.Name.Substring(0, 2).ToUpperInvariant());
            if (!Directory.Exists(resFilesDir))
                resFilesDir = Path.Combine(Path.Combine(Path.Combine(GetThisDescriptionFileDirectory(), actualConPackRevision), "Language Support"), culture.Name);

            if (!Directory.Exists(resFilesDir))
            {
                new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + culture.Name.Substring(0, 2) + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", Caption);
                resFilesDir = Path.Combine(Path.Combine(Path.Combine(GetThisDescriptionFileDirectory(), actualConPackRevision), "Language Support"), "EN");
            }

            resFilesDir = Path.Combine(resFilesDir, standard);
            if (!Directory.Exists(resFilesDir))
            {
                new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + standard + ". " + resourceManager.GetString("defaulting"), Category.Warning, "", Caption);
                // The missing standard folder's parent is the language folder, so IEC under the
                // same language is used.
                resFilesDir = Path.Combine(Directory.GetParent(resFilesDir).FullName, "IEC");
            }



            if (System.IO.File.Exists(Path.Combine(resFilesDir, "ad.resources")))
            {
                try
                {
                    IResourceReader resourceReader = new ResourceReader(Path.Combine(resFilesDir, "ad.resources"));
                    IDictionaryEnumerator resEnum = resourceReader.GetEnumerator();

                    while (resEnum.MoveNext())
                    {
                        // The first value for a key wins; the Contains check keeps Hashtable.Add
                        // from throwing on a duplicate key.
                        if (!descriptionTable.Contains(resEnum.Key)) descriptionTable.Add(resEnum.Key, resEnum.Value);
                    }

                    resourceReader.Close();
                }
                catch (Exception ex)
                {
                    // Any reading error is rethrown as a new Exception whose message includes the
                    // original message.
                    throw new Exception("Error while getting language mappings.\n" + ex.Message);
                }
            }
            return descriptionTable;
        }

        public Hashtable GetEventListDescriptions(CultureInfo culture, string standard)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Hashtable GetGDEDescriptions(CultureInfo culture, string standard)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Hashtable GetParameterDescriptions(CultureInfo culture, string standard)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Hashtable GetSMTDescriptions(CultureInfo culture, string standard)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public Hashtable GetSignalMonitoringDescriptions(CultureInfo culture, string standard)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        ArrayList IPCMLanguageMappingBroker.GetSupportedCultures()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        public IPCMACTDispatcher GetPCMACTDispatcher(IPCMNavigatorStructureObject nso)
        {
            return new DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ACT.ACTDispatcher();
        }

        public IPCMConfigurationDispatcher GetPCMConfigurationDispatcher(IPCMNavigatorStructureObject nso)
        {
            return new DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CDS.CDSDispatcher();
        }

        /// <summary>
        /// Returns the CDSTypeDataDispatcher corresponding to the PCM frame version.
        /// </summary>
        public IPCMCDSTypeData GetCDSTypeData(IPCMNavigatorStructureObject nso)
        {
            // Major above 2, or 2 with minor 4 or more, selects the v3 dispatcher: 2.4 and 3.0 get
            // v3, while 2.3 gets the older CDSTypeDataDispatcher.
            if (nso.Kernel.PCMFrameVersion.Major > 2 || (nso.Kernel.PCMFrameVersion.Major >= 2 &&
                                                         nso.Kernel.PCMFrameVersion.Minor >= 4))
                return GetCDSTypeData_v3(nso);
            return new DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CDS.CDSTypeDataDispatcher();
        }

        private IPCMCDSTypeData GetCDSTypeData_v3(IPCMNavigatorStructureObject nso)
        {
            return new DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CDS.CDSTypeDataDispatcher_v3();
        }

        public DRAVEVIO.PCM.Tools.LCT.ILCTDispatcher GetLCTDispatcher()
        {
            return new DRAVEVIO.PCM.ObjectTypes.FI.Tiger.LCTDispatcher();
        }

        public DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces.ICMTDispatcher GetDispatcherBroker()
        {
            // The CMT dispatcher is given this object's kernel; every other dispatcher here is
            // constructed without arguments, and a new instance is returned on each call.
            return new DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CMT.CMTDispatcher(this.kernel);
        }

        public DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces.ICMTTypeDataBroker GetTypeDataBroker()
        {
            return new DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CMT.CMTTypeDataBroker();
        }


        /// <summary>
        /// Looks up name in ad.resources for the chosen revision, culture and symbol standard. It
        /// returns name itself when the culture is unusable, the file is missing, the manager
        /// cannot be created, or the lookup throws or yields an empty string.
        /// </summary>
        public string GetString(string name, CultureInfo currentCulture, Terminology symbolStandard)
        {

            string resFilesDir = "";
            ResourceManager resMgr;

            string standard = "";
            // Revision resolution matches GetCommunicationEventDescriptions: property value, the
            // 1.3/2.1/2.5 remapping, then the order code override from activeWizNso.
            string actualConPackRevision = "2.0";
            actualConPackRevision = propertyHandler.ConPackRevision;

            if (string.Compare(actualConPackRevision, "1.3", StringComparison.InvariantCultureIgnoreCase) == 0)
                actualConPackRevision = "1.2";
            if (string.Compare(actualConPackRevision, "2.1", StringComparison.InvariantCultureIgnoreCase) == 0)
                actualConPackRevision = "2.0";
            if (string.Compare(actualConPackRevision, "2.5", StringComparison.InvariantCultureIgnoreCase) == 0)
                actualConPackRevision = "2.0";

            OrderCodeVersionInfo ocviGetProperty = null;
            if (activeWizNso != null)
                ocviGetProperty = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(activeWizNso);

            if (ocviGetProperty != null)
                actualConPackRevision = ocviGetProperty.ConPack_Version;
            // Here standard temporarily holds the culture name. The full name folder is tried
            // first and, if missing, the upper-cased two-letter prefix is used, which is the reverse
            // of the order in GetCommunicationEventDescriptions.
            if (currentCulture != null && currentCulture.Name != null)
                standard = currentCulture.Name;
            string workingDir = Path.Combine(Path.Combine(Path.Combine(GetThisDescriptionFileDirectory(), actualConPackRevision), "Language Support"), standard);
            if (!Directory.Exists(workingDir) && standard.Length > 1)
                standard = standard.Substring(0, 2).ToUpperInvariant();
            // A null culture, or a name shorter than two characters such as the invariant
            // culture's empty name, returns name unchanged after a warning.
            if (currentCulture != null && currentCulture.Name != null && standard.Length > 1)
                resFilesDir = Path.Combine(Path.Combine(Path.Combine(GetThisDescriptionFileDirectory(), actualConPackRevision), "Language Support"), standard);
            else
            {
                new PCMToolMessage("CurrentCulture argument in IPCMLocalization.GetString() was null or empty.", Category.Warning);
                return name;
            }
            if (!Directory.Exists(resFilesDir))
            {
                new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + currentCulture.Name + ". " + resourceManager.GetString("defaulting"), Category.Warning);
                resFilesDir = Path.Combine(Path.Combine(Path.Combine(GetThisDescriptionFileDirectory(), actualConPackRevision), "Language Support"), "EN");
            }

            // The Terminology value's ToString gives the folder name; when that folder is missing,
            // IEC under the same language folder is used.
            resFilesDir = Path.Combine(resFilesDir, symbolStandard.ToString());
            if (!Directory.Exists(resFilesDir))
            {
                new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + symbolStandard.ToString() + ". " + resourceManager.GetString("defaulting"), Category.Warning);
                resFilesDir = Path.Combine(Directory.GetParent(resFilesDir).FullName, "IEC");
            }

            string stringReturnValue;

            // Check if resource file exists
            if (System.IO.File.Exists(Path.Combine(resFilesDir, "ad.resources")))
            {
                try
                {
                    // open resource file        
                    resMgr = ResourceManager.CreateFileBasedResourceManager(AD_RES_PATH, resFilesDir, null);
                }
                catch (Exception ex)
                {
                    new PCMToolMessage(resourceManager.GetString("invalidResourceFile") + ex.Message, Category.Error);
                    return name;
                }


                // get resource
                try
                {
                    stringReturnValue = name;
                    if (resMgr != null)
                        if (!String.IsNullOrEmpty(stringReturnValue = resMgr.GetString(name)))
                            return stringReturnValue;
                }
                catch
                {
                    // Just return the original string
                }
                finally
                {
                    // Closes the resource file this manager opened for the lookup.
                    if (resMgr != null) resMgr.ReleaseAllResources();
                }
            }

            return name;
        }

        #region ISCLDBroker Members

        public DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLDispatcher GetDispatcher()
        {
            return new Tiger.SCL.SCLDispatcher();
        }

        /// <summary>
        /// Keeps one loaded AD XmlDocument per node guid and reuses it until the AD file name
        /// changes. The returned type data class is then chosen by the kernel's frame version.
        /// </summary>
        public DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLTypeData GetSCLTypeData(IPCMNavigatorStructureObject nso)
        {

            string ADPath = "";
            try
            {
                ADPath = ConPackUtilities.ConPackUtilities.GetDeviceFilePath(GetParentIEDNso(nso));
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(ADPath) || !System.IO.File.Exists(ADPath))
                ADPath = ConPackUtilities.ConPackUtilities.GetADFilePath(GetParentIEDNso(nso));

            if (!this.ht_ad_type_data.ContainsKey(nso.GuidValue)) HandleTypeDataDictionaryMemoryUsage(nso);

            // The dictionary is created lazily because Unload_ad_documents(null) sets it to null.
            // A null entry is added first so the indexer reads below do not throw for a new guid.
            if (this.ad_type_data_documents == null) this.ad_type_data_documents = new Dictionary<Guid, XmlDocument>();
            if (!this.ad_type_data_documents.ContainsKey(nso.GuidValue)) this.ad_type_data_documents.Add(nso.GuidValue, null);

            // get AD doc path
            string pathToADdoc = ConPackUtilities.ConPackUtilities.GetADFilePath(GetParentIEDNso(nso));

            // upload AD from correct path if filename does not match with current document URI
            string[] splitResults;
            string loadedDocumentFileName;
            string adFileName;
            // Compares the last '/' segment of the loaded document's BaseURI with the last '\' or
            // '/' segment of the AD path, both upper-cased and trimmed. Example: ".../A.xml" and
            // "...\a.xml" both give "A.XML", so the same file name in another folder keeps the
            // cached document. The differing defaults are always replaced, because Split returns
            // at least one element.
            if (this.ad_type_data_documents[nso.GuidValue] != null)
            {
                splitResults = this.ad_type_data_documents[nso.GuidValue].BaseURI.Split('/');
                loadedDocumentFileName = "t_conf_1";
                adFileName = "t_conf_2";
                if (splitResults.Length > 0) loadedDocumentFileName = splitResults[splitResults.Length - 1].ToUpperInvariant().Trim();

                splitResults = pathToADdoc.Split('\\', '/');
                if (splitResults.Length > 0) adFileName = splitResults[splitResults.Length - 1].ToUpperInvariant().Trim();

                if (loadedDocumentFileName != adFileName)
                {
                    this.ad_type_data_documents[nso.GuidValue] = null;
                }
            }

            // Reloading also deletes the temporary folders recorded by earlier SCL type data
            // objects and starts a new list, which is passed by ref to the type data constructors.
            if (this.ad_type_data_documents[nso.GuidValue] == null)
            {
                this.ad_type_data_documents[nso.GuidValue] = new XmlDocument();
                this.ad_type_data_documents[nso.GuidValue].PreserveWhitespace = false;
                this.ad_type_data_documents[nso.GuidValue].Load(pathToADdoc);
                DeleteSCLDispatcherTempFiles();
                // DeleteSCLDispatcherTempFiles sets the list to null, so a new list must be
                // created here before any type data object receives it.
                l_SclDispTempFolders = new List<string>();
            }

            System.Version actual_frame_version = nso.Kernel.PCMFrameVersion;
            // Frame 2.4, 2.8 or later, or major above 2 selects SCLTypeData_4. Any other version
            // except exactly 2.0 selects SCLTypeData_2 (for example 2.6 or 1.5), and 2.0 gets the
            // original SCLTypeData.
            if ((actual_frame_version != null && actual_frame_version.Major == 2 && actual_frame_version.Minor == 4) || actual_frame_version.Major > 2 || (actual_frame_version.Major == 2 && actual_frame_version.Minor >= 8))
            {
                return GetV4SCLTypeData(nso);
            }
            else if (actual_frame_version != null && (actual_frame_version.Major != 2 || actual_frame_version.Minor != 0))
            {
                return GetV2SCLTypeData(nso);
            }
            else
                return new Tiger.SCL.SCLTypeData(nso, ref l_SclDispTempFolders, this.ad_type_data_documents[nso.GuidValue]);
        }

        private DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLTypeData GetV2SCLTypeData(IPCMNavigatorStructureObject nso)
        {
            return new Tiger.SCL.SCLTypeData_2(nso, ref l_SclDispTempFolders, this.ad_type_data_documents[nso.GuidValue]);
        }

        private DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLTypeData GetV4SCLTypeData(IPCMNavigatorStructureObject nso)
        {
            return new Tiger.SCL.SCLTypeData_4(nso, ref l_SclDispTempFolders, this.ad_type_data_documents[nso.GuidValue]);
        }


        /// <summary>
        /// Delete all temporary files created by the SCLDispatcher
        /// </summary>
        private void DeleteSCLDispatcherTempFiles()
        {
            // Each recorded folder is deleted recursively. The first failure silently ends the
            // loop, and the list is set to null in every case.
            try
            {
                foreach (string strPath in l_SclDispTempFolders)
                {
                    if (Directory.Exists(strPath))
                        Directory.Delete(strPath, true);
                }
            }
            catch
            {
            }
            l_SclDispTempFolders = null;
        }

        #endregion

        /// <summary>
        /// With a node, only that node's cached document is dropped; with null, the whole
        /// dictionary is dropped, and GetSCLTypeData recreates it on its next call.
        /// </summary>
        public void Unload_ad_documents(IPCMNavigatorStructureObject nso)
        {
            if (nso != null)
            {
                if (this.ad_type_data_documents == null) return;
                this.ad_type_data_documents[nso.GuidValue] = null;
                this.ad_type_data_documents.Remove(nso.GuidValue);
            }
            else
            {
                this.ad_type_data_documents = null;
            }
        }

    }
}
