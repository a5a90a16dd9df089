// Stand-in for the host framework (not the real host): globalized property display names.
using System;
using System.ComponentModel;
using System.Resources;

namespace DRAVEVIO.PCM.ObjectTypes.FI
{
    /// <summary>
    /// Names the resource key that holds a property's display name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class GlobalizedPropertyAttribute : Attribute
    {
        public GlobalizedPropertyAttribute(string name)
        {
            Name = name;
        }

        /// <summary>Resource key of the display name.</summary>
        public string Name { get; }

        /// <summary>Resource table the key belongs to (informational; the key is read from the owner's resource manager).</summary>
        public string Table { get; set; }
    }

    /// <summary>
    /// Base for objects whose browsable properties get display names from a resource manager.
    /// </summary>
    public class GlobalizedObject
    {
        private readonly ResourceManager _resourceManager;

        public GlobalizedObject(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
        }

        /// <summary>
        /// Returns the object's browsable public properties, each named from the resource manager.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            PropertyDescriptorCollection own = TypeDescriptor.GetProperties(this, new Attribute[] { BrowsableAttribute.Yes }, true);
            PropertyDescriptorCollection result = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor pd in own)
                result.Add(new GlobalizedPropertyDescriptor(pd, _resourceManager));
            return result;
        }

        /// <summary>
        /// Wraps a property descriptor and gives it a display name from the resource manager.
        /// </summary>
        private class GlobalizedPropertyDescriptor : PropertyDescriptor
        {
            private readonly PropertyDescriptor _inner;
            private readonly ResourceManager _resourceManager;

            public GlobalizedPropertyDescriptor(PropertyDescriptor inner, ResourceManager resourceManager)
                : base(inner)
            {
                _inner = inner;
                _resourceManager = resourceManager;
            }

            /// <summary>The text under the attribute's key, or the property name when there is none.</summary>
            public override string DisplayName
            {
                get
                {
                    GlobalizedPropertyAttribute attribute = (GlobalizedPropertyAttribute)Attributes[typeof(GlobalizedPropertyAttribute)];
                    string text = null;
                    if (attribute != null && _resourceManager != null)
                        text = _resourceManager.GetString(attribute.Name);
                    return string.IsNullOrEmpty(text) ? Name : text;
                }
            }

            public override Type ComponentType => _inner.ComponentType;
            public override bool IsReadOnly => _inner.IsReadOnly;
            public override Type PropertyType => _inner.PropertyType;
            public override bool CanResetValue(object component) => _inner.CanResetValue(component);
            public override object GetValue(object component) => _inner.GetValue(component);
            public override void ResetValue(object component) => _inner.ResetValue(component);
            public override void SetValue(object component, object value) => _inner.SetValue(component, value);
            public override bool ShouldSerializeValue(object component) => _inner.ShouldSerializeValue(component);
        }
    }
}
