using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Resources;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using Utils = DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities.ConPackUtilities;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CDS
{
    /// <summary>
    /// CDS type data of an IED: function blocks from the FUNCTION objects of its AD file, and housings,
    /// hardware modules (with channels and bitmaps), system functions (with signals) and the IED bitmap
    /// from its device file. Function block descriptions come from the AD file's ad.resources.
    /// </summary>
    /// <remarks>
    /// Device file elements (anywhere in the file, so one file can serve as AD and device file):
    /// &lt;Bitmap&gt;base64 PNG&lt;/Bitmap&gt; (under the root element);
    /// &lt;Function name internalTypeName? id? visibility structurePath category version&gt; with Input/Output signals;
    /// &lt;Module name internalTypeName? id? description functionType variantName type&gt; with InputsBitmap,
    /// OutputsBitmap and Input/Output channels; &lt;Housing name description numberOfSlots&gt; with
    /// &lt;Slot position module/&gt;. Input/Output: name internalTypeName? id? description visibility quantity.
    /// A type without an id gets one from its internal type name (which defaults to its name).
    /// </remarks>
    public class CDSTypeDataDispatcher : IPCMCDSTypeData
    {
        /// <summary>Names of the function blocks that have no description in the resources.</summary>
        public List<string> missingFBDescs = new List<string>();

        /// <summary>Function block types by internal type name.</summary>
        public IDictionary FunctionBlockTypes { get; } = new OrderedDictionary();

        /// <summary>Hardware module types by internal type name.</summary>
        public IDictionary HardwareModuleTypes { get; } = new OrderedDictionary();

        /// <summary>Housing types by name.</summary>
        public IDictionary HousingTypes { get; } = new OrderedDictionary();

        public IIEDTypeDescriptor IEDTypeDescriptor { get; protected set; }

        public void InitializeTypeData(IPCMNavigatorStructureObject nso)
        {
            string adFile = Utils.GetADFilePath(nso);
            XmlDocument ad = Load(adFile);
            XmlDocument device = Load(Utils.GetDeviceFilePath(nso));
            string resources = Path.Combine(Path.GetDirectoryName(adFile), "Language Support", Utils.GetLanguage(nso), Utils.GetStandard(nso), "ad.resources");
            Dictionary<string, string> descriptions = new Dictionary<string, string>();
            if (File.Exists(resources))
            {
                using (ResourceReader reader = new ResourceReader(resources))
                    foreach (DictionaryEntry entry in reader)
                        descriptions[(string)entry.Key] = entry.Value as string;
            }
            missingFBDescs.Clear();
            FunctionBlockTypes.Clear();
            HardwareModuleTypes.Clear();
            HousingTypes.Clear();

            foreach (XmlElement o in ad.GetElementsByTagName("*"))
            {
                if (o.Prefix == "commonSA" && o.LocalName == "Object" && string.Equals(o.GetAttribute("type"), "FUNCTION", StringComparison.OrdinalIgnoreCase))
                    AddFunction(o, o.SelectSingleNode(".//*[local-name()='Name']").InnerText, false, descriptions);
            }
            foreach (XmlElement f in device.GetElementsByTagName("Function"))
                AddFunction(f, f.GetAttribute("name"), true, descriptions);
            foreach (XmlElement m in device.GetElementsByTagName("Module"))
            {
                HardwareModuleType module = new HardwareModuleType(m, (IFunctionBlockType)FunctionBlockTypes[m.GetAttribute("functionType")]);
                HardwareModuleTypes[module.InternalTypeName] = module;
            }
            foreach (XmlElement h in device.GetElementsByTagName("Housing"))
                HousingTypes[h.GetAttribute("name")] = new HousingType(h, HardwareModuleTypes);
            IEDTypeDescriptor = new IEDTypeDescriptor(TypeItem.ReadBitmap(device.DocumentElement, "Bitmap"));
        }

        /// <summary>
        /// The hardware module type whose function is the instance's logical node (the part after the
        /// last '.', e.g. XGGIO120 of LD0.XGGIO120), or null.
        /// </summary>
        public IHardwareModuleType FindModuleType(string instance)
        {
            string ln = instance.Substring(instance.LastIndexOf('.') + 1);
            foreach (IHardwareModuleType module in HardwareModuleTypes.Values)
                if (module.FunctionType != null && string.Equals(module.FunctionType.Name, ln, StringComparison.OrdinalIgnoreCase))
                    return module;
            return null;
        }

        /// <summary>The function block type named as the instance's logical node, or null.</summary>
        public IFunctionBlockType FindFunctionType(string instance)
        {
            string ln = instance.Substring(instance.LastIndexOf('.') + 1);
            foreach (IFunctionBlockType function in FunctionBlockTypes.Values)
                if (string.Equals(function.Name, ln, StringComparison.OrdinalIgnoreCase))
                    return function;
            return null;
        }

        private void AddFunction(XmlElement e, string name, bool isSystemFunction, Dictionary<string, string> descriptions)
        {
            string description;
            if (!descriptions.TryGetValue(name, out description))
                missingFBDescs.Add(name);
            FunctionBlockType function = new FunctionBlockType(e, name, description == null ? "" : description, isSystemFunction);
            FunctionBlockTypes[function.InternalTypeName] = function;
        }

        private static XmlDocument Load(string file)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(file);
            return document;
        }
    }
}
