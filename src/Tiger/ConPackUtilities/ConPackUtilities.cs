using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Xml;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities
{
    /// <summary>
    /// Connectivity package helpers: order-code versions, node properties, navigation, languages and files.
    /// </summary>
    public class ConPackUtilities
    {
        // Node properties. Only "OrderCode" is named by the callers; the others are this class's
        // own choice, read from the node or its nearest ancestor that has them.
        private const string OrderCodeProperty = "OrderCode";
        private const string ADFileProperty = "ADFilePath";
        private const string DeviceFileProperty = "DeviceFilePath";
        private const string LanguageProperty = "Language";
        private const string StandardProperty = "Standard";
        private const string CRWOngoingProperty = "CRWOngoing";

        /// <summary>
        /// File under "Application Designs" that maps an order-code version letter to its versions:
        /// &lt;OrderCodeVersions&gt;&lt;OrderCodeVersion Letter="B" ConPackVersion="4.0" IEDVersion="1.0"/&gt;...
        /// </summary>
        public const string OrderCodeVersionsFile = "OrderCodeVersions.xml";

        /// <summary>
        /// The complete application design file of a design version folder.
        /// </summary>
        public const string CompleteDesignFile = "pc00_complete.xml";

        /// <summary>
        /// The active setting group parameter; its range depends on the IED's number of setting groups.
        /// </summary>
        public const string ActiveSettingGroupParameter = "LD0.LLN0.SGCB.ActSG";

        /// <summary>
        /// The entries of the order-code versions file by letter; read again when set to null.
        /// </summary>
        public static Dictionary<string, OrderCodeVersionInfo> OrderCodeVersions { get; set; }

        /// <summary>
        /// The result of the last order-code version lookup.
        /// </summary>
        public static OrderCodeVersionInfo OrderCodeVersion { get; set; }

        #region Order code

        /// <summary>
        /// The order-code version letter: character 18 (index 17) of the OrderCode property, as
        /// GetVerbs reads it; empty when there is no order code.
        /// </summary>
        public static string GetOrderCodeVersion(IPCMNavigatorStructureObject nso)
        {
            string orderCode = GetNodeProperty(nso, OrderCodeProperty) as string;
            if (string.IsNullOrEmpty(orderCode))
                return "";
            return orderCode.Substring(17, 1);
        }

        /// <summary>
        /// The versions of the node's order-code version letter, or null when the file has no entry for it.
        /// </summary>
        public static OrderCodeVersionInfo GetOrderCodeVersionInfo(IPCMNavigatorStructureObject nso)
        {
            return GetOrderCodeVersionInfo(nso, GetOrderCodeVersion(nso));
        }

        /// <summary>
        /// The versions of the given order-code version letter, or null when the file has no entry for it.
        /// </summary>
        public static OrderCodeVersionInfo GetOrderCodeVersionInfo(IPCMNavigatorStructureObject nso, string orderCodeLetter)
        {
            if (OrderCodeVersions == null)
                OrderCodeVersions = ReadOrderCodeVersions();
            OrderCodeVersionInfo info;
            OrderCodeVersions.TryGetValue(orderCodeLetter, out info);
            OrderCodeVersion = info;
            return info;
        }

        private static Dictionary<string, OrderCodeVersionInfo> ReadOrderCodeVersions()
        {
            Dictionary<string, OrderCodeVersionInfo> versions = new Dictionary<string, OrderCodeVersionInfo>();
            string file = Path.Combine(GetApplicationDesignsDirectory(), OrderCodeVersionsFile);
            if (!File.Exists(file))
                return versions;
            XmlDocument document = new XmlDocument();
            document.Load(file);
            foreach (XmlElement entry in document.SelectNodes("/OrderCodeVersions/OrderCodeVersion"))
            {
                versions[entry.GetAttribute("Letter")] = new OrderCodeVersionInfo(entry.GetAttribute("ConPackVersion"), entry.GetAttribute("IEDVersion"));
            }
            return versions;
        }

        /// <summary>
        /// &lt;root&gt;/Application Designs for the plug-in at &lt;root&gt;/PCMFrame/Bin/Tiger.dll.
        /// </summary>
        internal static string GetApplicationDesignsDirectory()
        {
            string root = Directory.GetParent(typeof(ConPackUtilities).Assembly.Location).Parent.Parent.FullName;
            return Path.Combine(root, TigerObject.APPLICATION_DESIGNS_PATH);
        }

        #endregion

        #region Node properties

        /// <summary>
        /// The node's application design file. A relative value is taken relative to "Application Designs".
        /// Without one on the node or an ancestor, the complete design of the node's order-code version
        /// (&lt;ConPack_Version&gt;/pc00_complete.xml); throws when there is no order-code version information
        /// either (callers then fall back to their default file).
        /// </summary>
        public static string GetADFilePath(IPCMNavigatorStructureObject nso)
        {
            if (FindNodeWithProperty(nso, ADFileProperty) == null && GetOrderCodeVersionInfo(nso) != null)
                return Path.Combine(Path.Combine(GetApplicationDesignsDirectory(), GetOrderCodeVersionInfo(nso).ConPack_Version), CompleteDesignFile);
            return GetFilePath(nso, ADFileProperty);
        }

        public static void SetADFilePath(IPCMNavigatorStructureObject nso, string path)
        {
            SetNodeProperty(nso, ADFileProperty, typeof(string), path);
        }

        /// <summary>
        /// The node's device file, with the same rules as GetADFilePath.
        /// </summary>
        public static string GetDeviceFilePath(IPCMNavigatorStructureObject nso)
        {
            return GetFilePath(nso, DeviceFileProperty);
        }

        public static void SetDeviceFilePath(IPCMNavigatorStructureObject nso, string path)
        {
            SetNodeProperty(nso, DeviceFileProperty, typeof(string), path);
        }

        /// <summary>
        /// The internal language name ("Language Support" folder, e.g. "EN"); "EN" when the node has none.
        /// </summary>
        public static string GetLanguage(IPCMNavigatorStructureObject nso)
        {
            object language = GetNodeProperty(nso, LanguageProperty);
            return language == null ? "EN" : language.ToString();
        }

        /// <summary>
        /// The standard folder name ("IEC", "ANSI" or "IEC61850"); "IEC" when the node has none.
        /// </summary>
        public static string GetStandard(IPCMNavigatorStructureObject nso)
        {
            object standard = GetNodeProperty(nso, StandardProperty);
            return standard == null ? "IEC" : standard.ToString();
        }

        /// <summary>
        /// Sets the flag that a common read/write is running on the node.
        /// </summary>
        public static void SetCRWOngoing(IPCMNavigatorStructureObject nso, bool ongoing)
        {
            SetNodeProperty(nso, CRWOngoingProperty, typeof(bool), ongoing);
        }

        private static string GetFilePath(IPCMNavigatorStructureObject nso, string property)
        {
            IPCMNavigatorStructureObject owner = FindNodeWithProperty(nso, property);
            if (owner == null)
                throw new InvalidOperationException(nso.Caption + " has no " + property + ".");
            return Path.Combine(GetApplicationDesignsDirectory(), (string)owner.Dso.GetPropertyValue(property));
        }

        // The value from the node or its nearest ancestor that has the property; null if none has.
        private static object GetNodeProperty(IPCMNavigatorStructureObject nso, string property)
        {
            IPCMNavigatorStructureObject owner = FindNodeWithProperty(nso, property);
            return owner == null ? null : owner.Dso.GetPropertyValue(property);
        }

        private static IPCMNavigatorStructureObject FindNodeWithProperty(IPCMNavigatorStructureObject nso, string property)
        {
            while (nso != null && !nso.Dso.HasProperty(property))
                nso = nso.GetParent();
            return nso;
        }

        // Sets the property on the node itself, creating it first when the node lacks it.
        private static void SetNodeProperty(IPCMNavigatorStructureObject nso, string property, Type type, object value)
        {
            if (!nso.Dso.HasProperty(property))
                nso.Dso.CreatePropertySpec(new PropertySpec(property, type));
            nso.Dso.SetPropertyValue(property, value);
        }

        #endregion

        #region Navigation

        /// <summary>
        /// The node itself or its nearest ancestor of the given type; null if there is none.
        /// </summary>
        public static IPCMNavigatorStructureObject GetParentNso(IPCMNavigatorStructureObject nso, DataStructureObjectType type)
        {
            while (nso != null && nso.Dso.DataStructureObjectType != type)
                nso = nso.GetParent();
            return nso;
        }

        /// <summary>
        /// All descendants of the node that are of the given type, parents before their children.
        /// </summary>
        public static List<IPCMNavigatorStructureObject> GetChildNsos(IPCMNavigatorStructureObject nso, DataStructureObjectType type)
        {
            List<IPCMNavigatorStructureObject> found = new List<IPCMNavigatorStructureObject>();
            IPCMNavigatorStructureObject[] children = nso.GetAllNodesOnObject();
            if (children == null)
                return found;
            foreach (IPCMNavigatorStructureObject child in children)
            {
                if (child.Dso.DataStructureObjectType == type)
                    found.Add(child);
                found.AddRange(GetChildNsos(child, type));
            }
            return found;
        }

        #endregion

        #region Languages

        /// <summary>
        /// Culture name for an internal language name, e.g. "en" or "EN" gives "en-US".
        /// </summary>
        public static string Map_to_CultureInfoName(string internalLanguageName)
        {
            return CultureInfo.CreateSpecificCulture(internalLanguageName).Name;
        }

        /// <summary>
        /// Internal language name (the "Language Support" folder) for a culture, e.g. en-US gives "EN";
        /// empty for a null culture.
        /// </summary>
        public static string Map_to_InternalLanguageName(CultureInfo culture)
        {
            if (culture == null)
                return "";
            return culture.TwoLetterISOLanguageName.ToUpperInvariant();
        }

        #endregion

        #region Files

        /// <summary>
        /// Decompresses a gzip file next to it, without its last extension ("a.xml.gz" gives "a.xml").
        /// Returns false when the file cannot be decompressed.
        /// </summary>
        public static bool GZipDecompress(string fileName, out string newFileName)
        {
            newFileName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));
            try
            {
                using (FileStream input = File.OpenRead(fileName))
                {
                    // Only a file with the gzip signature is decompressed, so no other file is overwritten.
                    if (input.ReadByte() != 0x1f || input.ReadByte() != 0x8b)
                        return false;
                    input.Position = 0;
                    using (GZipStream unzip = new GZipStream(input, CompressionMode.Decompress))
                    using (FileStream output = File.Create(newFileName))
                    {
                        unzip.CopyTo(output);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Application design, CDS and display configuration

        /// <summary>
        /// The FunctionID form "&lt;Node name&gt;+&lt;Name&gt;" (only the Node name when withName is false) of the
        /// FUNCTION object in the IED's AD file whose Node has the guid and, for a non-empty revision, whose Name
        /// ends with "_&lt;revision&gt;". The Node name is given without spaces, '(', ')', ',' and '/', as the
        /// readers compare it. Throws when there is none.
        /// </summary>
        public static string GetTypeNameWithGuid(Guid typeGuid, IPCMNavigatorStructureObject iedNso, bool withName, string revision)
        {
            XmlDocument ad = new XmlDocument();
            ad.Load(GetADFilePath(iedNso));
            foreach (XmlElement node in XMLHandler.GetXPathNodes(ad, "//commonSA:Object[@type='FUNCTION']/commonSA:Node"))
            {
                Guid guid;
                string name = node.ParentNode["Name", node.NamespaceURI].InnerText;
                if (Guid.TryParse(node.GetAttribute("guid"), out guid) && guid == typeGuid
                    && (string.IsNullOrEmpty(revision) || name.EndsWith("_" + revision)))
                {
                    string nodeName = node.GetAttribute("name").Replace(" ", "").Replace("(", "").Replace(")", "").Replace(",", "").Replace("/", "");
                    return withName ? nodeName + "+" + name : nodeName;
                }
            }
            throw new InvalidOperationException("No function with guid " + typeGuid + " in " + iedNso.Caption + ".");
        }

        /// <summary>
        /// Whether the parameter XML holds a parameter whose range depends on the IED (the active setting group).
        /// </summary>
        public static bool ContainsSpecialParameters(string parameterXml)
        {
            return parameterXml.Contains(ActiveSettingGroupParameter);
        }

        /// <summary>
        /// Hides the setting groups the node's IED does not have: the maximum of each active setting group
        /// parameter in the document is lowered to the IED's number of setting groups.
        /// </summary>
        public static void HideSpecialParameters(IPCMNavigatorStructureObject nso, XmlDocument doc)
        {
            foreach (XmlElement parameter in XMLHandler.GetXPathNodes(doc, "//commonSA:Parameter[@name='" + ActiveSettingGroupParameter + "'][@max]"))
            {
                int groups = TigerObject.GetNumberOfSettingGroups(nso);
                if (int.Parse(parameter.GetAttribute("max")) > groups)
                    parameter.SetAttribute("max", groups.ToString());
            }
        }

        /// <summary>
        /// Whether the IED's AD file has the combined monitoring menus (binary input and output values) that
        /// the monitoring functions' menus must be cut from.
        /// </summary>
        public static bool IsRequiredToFixMonitoringMenu(IPCMNavigatorStructureObject iedNso)
        {
            XmlDocument ad = new XmlDocument();
            ad.Load(GetADFilePath(iedNso));
            return XMLHandler.GetXPathNodes(ad, "//commonSA:Menu[@id='STD_Binary_input_values' or @id='STD_Binary_output_values']").Count > 0;
        }

        public bool PopulateCDSWithPreConfiguration(IPCMNavigatorStructureObject nso, List<string> requestedInstances, string iedType, object arg4, object arg5, bool flag1, bool flag2)
        {
            // Creates each requested instance (hardware module or function, e.g. LD0.XGGIO120 or CSWI1) in
            // the CDS from the node's type data. One without a type is reported and makes the result false;
            // instances the CDS already holds stay as they are. arg4, arg5 and the flags are not used.
            try
            {
                Tiger.CDS.CDSTypeDataDispatcher typeData = new Tiger.CDS.CDSTypeDataDispatcher();
                typeData.InitializeTypeData(nso);
                IDictionary<string, string> held = ((IPCMConfigurationDataServer)nso.Kernel.GetServiceTool("ConfigurationDataServer")).GetInstances(nso);
                bool complete = true;
                foreach (string instance in requestedInstances)
                {
                    DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.IHardwareModuleType module = typeData.FindModuleType(instance);
                    DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.IFunctionBlockType function = typeData.FindFunctionType(instance);
                    string type = module != null ? module.InternalTypeName : function != null ? function.InternalTypeName : null;
                    if (type == null)
                    {
                        new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(iedType + " type data has no type for " + instance + ".", DRAVEVIO.PCM.Utility.Logging.Category.Warning, "", nso.Caption);
                        complete = false;
                    }
                    else if (!held.ContainsKey(instance))
                        held.Add(instance, type);
                }
                return complete;
            }
            catch (Exception ex)
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Populating the CDS failed: " + ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Error, "", nso.Caption);
                return false;
            }
        }

        public void CreateHWModules(IPCMNavigatorStructureObject nso, List<string> requestedInstances, string iedType)
        {
            // Creates the hardware module instances in the CDS from the node's type data; throws at the first
            // instance that is no hardware module there. Instances already held stay as they are.
            Tiger.CDS.CDSTypeDataDispatcher typeData = new Tiger.CDS.CDSTypeDataDispatcher();
            typeData.InitializeTypeData(nso);
            IDictionary<string, string> held = ((IPCMConfigurationDataServer)nso.Kernel.GetServiceTool("ConfigurationDataServer")).GetInstances(nso);
            foreach (string instance in requestedInstances)
            {
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.IHardwareModuleType module = typeData.FindModuleType(instance);
                if (module == null)
                    throw new ArgumentException(iedType + " type data has no hardware module for " + instance + ".");
                if (!held.ContainsKey(instance))
                    held.Add(instance, module.InternalTypeName);
            }
        }

        public void StoreCDS(IPCMNavigatorStructureObject nso)
        {
            ((IPCMConfigurationDataServer)nso.Kernel.GetServiceTool("ConfigurationDataServer")).Store(nso);
        }

        public Dictionary<string, List<string>> GetSourceSignalsListFromPDS(IPCMNavigatorStructureObject iedNso)
        {
            // Source parameter name to the names of the target parameters its value is copied to.
            return ((IParameterDataServer)iedNso.Kernel.GetServiceTool("ParameterDataServer")).GetSourceSignals(iedNso);
        }

        public bool SynchronizeFunctions(IPCMNavigatorStructureObject iedNso)
        {
            // Brings the CDS application function instances of the IED in line with the logical nodes under
            // the IED in the plant (product) structure: an instance without a node is removed, a node named
            // as an application function gets an instance. True when the CDS changed.
            Tiger.CDS.CDSTypeDataDispatcher typeData = new Tiger.CDS.CDSTypeDataDispatcher();
            typeData.InitializeTypeData(iedNso);
            IDictionary<string, string> held = ((IPCMConfigurationDataServer)iedNso.Kernel.GetServiceTool("ConfigurationDataServer")).GetInstances(iedNso);
            IPCMNavigatorStructureObject plantIed = iedNso.Kernel.Navigator.GetStructure(DataStructureType.ENUM_PRODUCT_STRUCTURE).GetObject(iedNso.GuidValue);
            List<string> nodes = new List<string>();
            foreach (IPCMNavigatorStructureObject node in GetChildNsos(plantIed, DataStructureObjectType.LogicalNode))
                nodes.Add(node.Caption);
            bool changed = false;
            foreach (KeyValuePair<string, string> instance in new List<KeyValuePair<string, string>>(held))
            {
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.IFunctionBlockType function = (DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.IFunctionBlockType)typeData.FunctionBlockTypes[instance.Value];
                if (function != null && !function.IsSystemFunction && !nodes.Contains(instance.Key))
                    changed |= held.Remove(instance.Key);
            }
            foreach (string node in nodes)
            {
                DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.IFunctionBlockType function = typeData.FindFunctionType(node);
                if (function != null && !function.IsSystemFunction && !held.ContainsKey(node))
                {
                    held.Add(node, function.InternalTypeName);
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Reads the IED's satellite SLD files "Satellite1.sld", "Satellite2.sld", ... up to the first one the IED
        /// does not give, into a temporary folder of the node; returns their local paths.
        /// </summary>
        public List<string> ReadSatelliteSldFiles(IPCMNavigatorStructureObject nso, ref CommunicationHelper comHelper, string userName, string password)
        {
            List<string> files = new List<string>();
            string folder = Path.Combine(Path.GetTempPath(), "SLD_" + nso.GuidValue);
            Directory.CreateDirectory(folder);
            for (int i = 1; comHelper.ReadFileFromIED(nso, Path.Combine(folder, "Satellite" + i + ".sld"), userName, password, false); i++)
                files.Add(Path.Combine(folder, "Satellite" + i + ".sld"));
            return files;
        }

        /// <summary>
        /// Keeps the display configuration file and the satellite SLD files, as they are, on the IED's LHMI display.
        /// </summary>
        public bool ReadDisplayConfigurationFromFile(IPCMNavigatorStructureObject nso, object lhmiDisplay, IIED ied, string fileName, bool flag, List<string> satellites)
        {
            LHMIDisplay display = (LHMIDisplay)lhmiDisplay;
            display.FileName = Path.GetFileName(fileName);
            display.Configuration = File.ReadAllBytes(fileName);
            display.Satellites.Clear();
            foreach (string satellite in satellites)
                display.Satellites[Path.GetFileName(satellite)] = File.ReadAllBytes(satellite);
            return true;
        }

        /// <summary>
        /// Writes the display configuration kept on the LHMI display to the IED as the file it was read from;
        /// false when nothing was read, the IED is offline or the transfer fails.
        /// </summary>
        public bool DoWriteDisplayConfigurationToIED(IPCMNavigatorStructureObject nso, object lhmiDisplay, IIED ied, bool flag)
        {
            LHMIDisplay display = (LHMIDisplay)lhmiDisplay;
            CommunicationHelper comHelper = new CommunicationHelper();
            if (display.Configuration == null || comHelper.IsDeviceOnline(nso) != true)
                return false;
            string localFile = Path.Combine(Path.GetTempPath(), display.FileName);
            File.WriteAllBytes(localFile, display.Configuration);
            bool written = comHelper.WriteFileToIED(nso, display.FileName, localFile, null, null, true);
            File.Delete(localFile);
            return written;
        }

        #endregion
    }
}
