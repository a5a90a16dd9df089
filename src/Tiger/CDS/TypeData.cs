using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CDS
{
    /// <summary>
    /// Common part of a type read from an element of the AD or device file: name, description,
    /// internal type name and identifier.
    /// </summary>
    public abstract class TypeItem
    {
        protected TypeItem(XmlElement e, string name, string description)
        {
            Name = name;
            Description = description;
            InternalTypeName = e.HasAttribute("internalTypeName") ? e.GetAttribute("internalTypeName") : name;
            TypeObjectId = e.HasAttribute("id") ? new Guid(e.GetAttribute("id")) : IdOf(InternalTypeName);
        }

        public string Name { get; }

        public string Description { get; }

        public string InternalTypeName { get; }

        public Guid TypeObjectId { get; }

        /// <summary>The identifier of a type without an "id" attribute: taken from its internal type name.</summary>
        public static Guid IdOf(string internalTypeName)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(internalTypeName)));
        }

        /// <summary>The PNG bitmap held base64-coded in the named child element, or null.</summary>
        public static Bitmap ReadBitmap(XmlElement e, string child)
        {
            XmlElement b = e[child];
            return b == null ? null : new Bitmap(new MemoryStream(Convert.FromBase64String(b.InnerText)));
        }
    }

    /// <summary>
    /// A binary input or output: a channel of a hardware module or a signal of a function block
    /// (an Input or Output element; the element name is its direction).
    /// </summary>
    public class SignalType : TypeItem, ISignalType, IChannelType
    {
        public SignalType(XmlElement e)
            : base(e, e.GetAttribute("name"), e.GetAttribute("description"))
        {
            Direction = e.LocalName;
            Visibility = e.GetAttribute("visibility");
            Quantity = e.GetAttribute("quantity");
        }

        public object Direction { get; }

        public object Visibility { get; }

        public object Quantity { get; }

        /// <summary>The Input (or Output) children of an element as signal types.</summary>
        public static List<SignalType> Read(XmlElement e, string direction)
        {
            List<SignalType> signals = new List<SignalType>();
            foreach (XmlNode n in e.ChildNodes)
                if (n.NodeType == XmlNodeType.Element && n.LocalName == direction)
                    signals.Add(new SignalType((XmlElement)n));
            return signals;
        }
    }

    /// <summary>A function block type: a FUNCTION object of the AD file, or a system function of the device file.</summary>
    public class FunctionBlockType : TypeItem, IFunctionBlockType
    {
        public FunctionBlockType(XmlElement e, string name, string description, bool isSystemFunction)
            : base(e, name, description)
        {
            Visibility = e.GetAttribute("visibility");
            StructurePath = e.GetAttribute("structurePath");
            CategoryName = e.GetAttribute("category");
            Version = e.GetAttribute("version");
            IsSystemFunction = isSystemFunction;
            List<SignalType> signals = SignalType.Read(e, "Input");
            signals.AddRange(SignalType.Read(e, "Output"));
            SignalTypeDescriptors = signals;
        }

        public object Visibility { get; }

        public string StructurePath { get; }

        public string CategoryName { get; }

        public object Version { get; }

        public bool IsSystemFunction { get; }

        public IEnumerable SignalTypeDescriptors { get; }
    }

    /// <summary>A hardware module type of the device file with its channels, bitmaps and function.</summary>
    public class HardwareModuleType : TypeItem, IHardwareModuleType
    {
        public HardwareModuleType(XmlElement e, IFunctionBlockType functionType)
            : base(e, e.GetAttribute("name"), e.GetAttribute("description"))
        {
            FunctionType = functionType;
            VariantName = e.GetAttribute("variantName");
            Type = e.GetAttribute("type");
            HwModuleBitmapBinaryInputs = ReadBitmap(e, "InputsBitmap");
            HwModuleBitmapBinaryOutputs = ReadBitmap(e, "OutputsBitmap");
            BinaryInputChannelTypeDescriptors = SignalType.Read(e, "Input");
            BinaryOutputChannelTypeDescriptors = SignalType.Read(e, "Output");
        }

        public IFunctionBlockType FunctionType { get; }

        public string VariantName { get; }

        public object Type { get; }

        public Bitmap HwModuleBitmapBinaryInputs { get; }

        public Bitmap HwModuleBitmapBinaryOutputs { get; }

        public IEnumerable BinaryInputChannelTypeDescriptors { get; }

        public IEnumerable BinaryOutputChannelTypeDescriptors { get; }
    }

    /// <summary>A housing type: its slots, each holding a module type.</summary>
    public class HousingType : IHousingType
    {
        public HousingType(XmlElement e, IDictionary moduleTypes)
        {
            Name = e.GetAttribute("name");
            Description = e.GetAttribute("description");
            NumberOfSlots = int.Parse(e.GetAttribute("numberOfSlots"));
            List<IHardwareModuleType> modules = new List<IHardwareModuleType>();
            List<SlotConfiguration> slots = new List<SlotConfiguration>();
            foreach (XmlElement slot in e.GetElementsByTagName("Slot"))
            {
                string module = slot.GetAttribute("module");
                slots.Add(new SlotConfiguration(module, slot.GetAttribute("position")));
                IHardwareModuleType type = (IHardwareModuleType)moduleTypes[module];
                if (type != null && !modules.Contains(type))
                    modules.Add(type);
            }
            ModuleTypes = modules;
            ValidHousingConfigurations = slots;
        }

        public string Name { get; }

        public string Description { get; }

        public int NumberOfSlots { get; }

        public IEnumerable ModuleTypes { get; }

        public IEnumerable ValidHousingConfigurations { get; }
    }

    /// <summary>One slot of a housing: the module type (by internal type name) and the position.</summary>
    public class SlotConfiguration : ISlotConfigurationDescriptor
    {
        public SlotConfiguration(object hwModuleType, object position)
        {
            HwModuleType = hwModuleType;
            Position = position;
        }

        public object HwModuleType { get; }

        public object Position { get; }
    }

    /// <summary>Type description of the whole IED: its bitmap.</summary>
    public class IEDTypeDescriptor : IIEDTypeDescriptor
    {
        public IEDTypeDescriptor(Bitmap iedBitmap)
        {
            IedBitmap = iedBitmap;
        }

        public Bitmap IedBitmap { get; }
    }
}
