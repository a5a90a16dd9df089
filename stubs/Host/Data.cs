// Stand-in for the host framework (not the real host): data structure objects, property specs, the property bag
// and enumerated values of the property grid, and the project data server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Data.Events;

namespace DRAVEVIO.PCM.Data.EnumTypes
{
    /// <summary>
    /// Kind of a data structure object. Names that the plug-in uses for the same node share a value:
    /// the IED node (IED, DSO_IED, IedNso, Composite_IED, OCTProductObjectType), the logical node
    /// (LogicalNode, Ln), and the function nodes of the two parameter/menu paths (IEC61850 = 406,
    /// VisualLogic = 1040, which the menu code compares as numbers; FunctionGroup/TigerFunctionTemplate,
    /// SvgFormula/TigerApplicationClass1).
    /// </summary>
    public enum DataStructureObjectType
    {
        DataStructureRoot = 1,
        IedSystemNso = 2,
        IED = 3,
        DSO_IED = IED,
        IedNso = IED,
        Composite_IED = IED,
        OCTProductObjectType = IED,
        DSO_IEDGROUP = 4,
        DSO_SUBNETWORK = 5,
        DSO_BAY = 6,
        Bay = 7,
        IEC61850SubStation = 8,
        IEC61850SubNetwork = 9,
        CRW600MObject = 10,
        LogicalNode = 11,
        Ln = LogicalNode,
        FunctionGroup = 12,
        TigerFunctionTemplate = FunctionGroup,
        SvgFormula = 13,
        TigerApplicationClass1 = SvgFormula,
        TigerApplication = 14,
        IEC61850 = 406,
        VisualLogic = 1040
    }

    /// <summary>Kind of a navigator structure.</summary>
    public enum DataStructureType
    {
        ENUM_PRODUCT_STRUCTURE,
        ESTRUCTURE_SCL,
        IEC61850SA,
        Logical,
        ParameterBase,
        SCLDataStructure
    }
}

namespace DRAVEVIO.PCM.Data.Events
{
    /// <summary>Arguments of the project-closed notification.</summary>
    public class ProjectClosedPostEventArgs : EventArgs
    {
    }

    /// <summary>Arguments of the project-opened notification.</summary>
    public class ProjectOpenedPostEventArgs : EventArgs
    {
    }

    public delegate void ProjectOpenedPostEventHandler(ProjectOpenedPostEventArgs e);

    public delegate void ProjectClosedPostEventHandler(object sender, ProjectClosedPostEventArgs e);
}

namespace DRAVEVIO.PCM.Data
{
    /// <summary>The data behind a navigator node: typed properties grouped in named tables.</summary>
    public interface IDataStructureObject
    {
        bool HasProperty(string name);
        bool HasProperty(string name, string table);
        object GetPropertyValue(string name);
        object GetPropertyValue(string name, string table);
        void SetPropertyValue(string name, object value);
        void SetPropertyValue(string name, string table, object value);
        DataStructureObjectType DataStructureObjectType { get; }
        void CreatePropertySpec(PropertySpec spec);
        void DeletePropertySpec(string name, string table);
        PropertySpec GetPropertySpec(string name);
        bool HasPropertyTable(string table);
        PropertySpecTable GetPropertyTable();
    }

    /// <summary>Description of one property: name, type, default value and attributes.</summary>
    public class PropertySpec
    {
        public PropertySpec(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public Type Type { get; }

        public object DefaultValue { get; set; }

        public Attribute[] Attributes { get; set; } = new Attribute[0];
    }

    /// <summary>The property specs of a data structure object.</summary>
    public class PropertySpecTable
    {
        public PropertySpecTable(IEnumerable<PropertySpec> properties)
        {
            Properties = properties.ToList();
        }

        public IEnumerable Properties { get; }
    }

    /// <summary>
    /// Data structure object with property tables; the name-only members look through all tables in
    /// creation order, and new properties without a table go to <see cref="DefaultTable"/>.
    /// </summary>
    public class DataStructureObject : IDataStructureObject
    {
        public const string DefaultTable = "Default";

        private readonly List<Entry> _entries = new List<Entry>();

        public DataStructureObject(DataStructureObjectType type)
        {
            DataStructureObjectType = type;
        }

        public DataStructureObjectType DataStructureObjectType { get; }

        /// <summary>The structures (DataStructureType values) that have a node on this object.</summary>
        public ArrayList DataStructureTypeCollection { get; } = new ArrayList();

        public bool HasProperty(string name) => Find(name) != null;

        public bool HasProperty(string name, string table) => Find(name, table) != null;

        public object GetPropertyValue(string name) => ValueOf(Find(name));

        public object GetPropertyValue(string name, string table) => ValueOf(Find(name, table));

        public void SetPropertyValue(string name, object value) => Set(Find(name), name, DefaultTable, value);

        public void SetPropertyValue(string name, string table, object value) => Set(Find(name, table), name, table, value);

        public void CreatePropertySpec(PropertySpec spec) => CreatePropertySpec(spec, DefaultTable);

        /// <summary>Adds a property (with no value yet) to the given table.</summary>
        public void CreatePropertySpec(PropertySpec spec, string table)
        {
            _entries.Add(new Entry { Table = table, Spec = spec });
        }

        public void DeletePropertySpec(string name, string table)
        {
            _entries.RemoveAll(e => e.Spec.Name == name && e.Table == table);
        }

        public PropertySpec GetPropertySpec(string name) => Find(name)?.Spec;

        public bool HasPropertyTable(string table) => _entries.Any(e => e.Table == table);

        public PropertySpecTable GetPropertyTable() => new PropertySpecTable(_entries.Select(e => e.Spec));

        /// <summary>The table that holds the property, or null (for the host's property grid).</summary>
        public string GetPropertyTableName(string name) => Find(name)?.Table;

        private Entry Find(string name) => _entries.FirstOrDefault(e => e.Spec.Name == name);

        private Entry Find(string name, string table) => _entries.FirstOrDefault(e => e.Spec.Name == name && e.Table == table);

        // A property that was never set reads as its spec's default value; an unknown one as null.
        private static object ValueOf(Entry entry) => entry == null ? null : entry.HasValue ? entry.Value : entry.Spec.DefaultValue;

        private void Set(Entry entry, string name, string table, object value)
        {
            if (entry == null)
            {
                entry = new Entry { Table = table, Spec = new PropertySpec(name, value?.GetType() ?? typeof(object)) };
                _entries.Add(entry);
            }
            entry.Value = value;
            entry.HasValue = true;
        }

        private class Entry
        {
            public string Table;
            public PropertySpec Spec;
            public object Value;
            public bool HasValue;
        }
    }

    /// <summary>
    /// The type descriptor a property grid shows for a data structure object: one property per spec of
    /// its property table, with the spec's attributes, read from and written to the owner.
    /// </summary>
    public class PropertyBag : CustomTypeDescriptor
    {
        public PropertyBag(IDataStructureObject owner)
        {
            Owner = owner;
        }

        public IDataStructureObject Owner { get; }

        public override PropertyDescriptorCollection GetProperties() => GetProperties(null);

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return new PropertyDescriptorCollection(Owner.GetPropertyTable().Properties.Cast<PropertySpec>()
                .Select(spec => (PropertyDescriptor)new SpecDescriptor(Owner, spec))
                .Where(p => attributes == null || p.Attributes.Contains(attributes)).ToArray());
        }

        public override object GetPropertyOwner(PropertyDescriptor pd) => this;

        private class SpecDescriptor : PropertyDescriptor
        {
            private readonly IDataStructureObject _owner;
            private readonly PropertySpec _spec;

            public SpecDescriptor(IDataStructureObject owner, PropertySpec spec)
                : base(spec.Name, spec.Attributes)
            {
                _owner = owner;
                _spec = spec;
            }

            public override Type ComponentType => typeof(PropertyBag);

            public override bool IsReadOnly => false;

            public override Type PropertyType => _spec.Type;

            public override bool CanResetValue(object component) => false;

            public override object GetValue(object component) => _owner.GetPropertyValue(_spec.Name);

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
                _owner.SetPropertyValue(_spec.Name, value);
                OnValueChanged(component, EventArgs.Empty);
            }

            public override bool ShouldSerializeValue(object component) => false;
        }
    }

    /// <summary>One choice of an enumerated property.</summary>
    public class EnumeratedValue
    {
        public EnumeratedValue(object value, string description)
        {
            Value = value;
            Description = description;
        }

        public object Value { get; }

        public string Description { get; }

        public override string ToString() => Description;
    }

    /// <summary>The fixed choices of an enumerated property.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class EnumeratedValuesAttribute : Attribute
    {
        public EnumeratedValuesAttribute(params EnumeratedValue[] values)
        {
            Values = values;
        }

        public IEnumerable Values { get; }
    }

    /// <summary>Choices of a property that are read from another property of the same object.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class DynamicEnumeratedValuesAttribute : Attribute
    {
        public DynamicEnumeratedValuesAttribute(string sourcePropertyName)
        {
            SourcePropertyName = sourcePropertyName;
        }

        public string SourcePropertyName { get; }

        /// <summary>The items of the source property's value (a single value gives one choice).</summary>
        public object[] GetValues(IDataStructureObject dso)
        {
            object value = dso.GetPropertyValue(SourcePropertyName);
            if (value == null)
                return new object[0];
            if (value is IEnumerable items && !(value is string))
                return items.Cast<object>().ToArray();
            return new[] { value };
        }
    }

    /// <summary>The project data server: tells listeners that a project was opened or closed.</summary>
    public class ProjectDataServer
    {
        public event ProjectOpenedPostEventHandler OpenProjectPostEvent;

        public event ProjectClosedPostEventHandler CloseProjectPostEvent;

        public void RaiseOpenProjectPost()
        {
            OpenProjectPostEvent?.Invoke(new ProjectOpenedPostEventArgs());
        }

        public void RaiseCloseProjectPost()
        {
            CloseProjectPostEvent?.Invoke(this, new ProjectClosedPostEventArgs());
        }
    }
}
