/*
 * Wraps an existing PropertyDescriptor and passes value access, converter, editor, child
 * properties and change events straight through to it. Only two answers differ:
 * ShouldSerializeValue is always true, and IsReadOnly can be overridden by an EnabledAttribute.
 * PropertySorter wraps every property it returns in this class. The base constructor receives the
 * wrapped descriptor, so Name and Attributes match it, and that is how PropertySorter can still
 * read PropertyOrderAttribute through the wrapper.
 */
using System;
using System.ComponentModel;

namespace ClientTK16L.PropertyGrid
{
    public class BoldPropertyDescriptor : PropertyDescriptor
    {
        private PropertyDescriptor _propertyDescriptor = null;

        public BoldPropertyDescriptor(PropertyDescriptor propertyDescriptor)
            : base(propertyDescriptor)
        {
            _propertyDescriptor = propertyDescriptor;
        }

        /// <summary>
        /// A PropertyGrid draws values it would serialize in bold, so answering true makes every
        /// wrapped row bold even when it holds its default value.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        public override bool IsReadOnly
        {
            // The first EnabledAttribute found decides the answer. Enabled false makes the row
            // read-only, and Enabled true makes it editable even if the wrapped descriptor is
            // read-only. Without the attribute, the wrapped descriptor's own answer is used.
            get
            {
                var ac = _propertyDescriptor.Attributes;
                for (int i = 0; i < ac.Count; i++)
                {
                    var a = ac[i];
                    if (a is EnabledAttribute)
                        return !(a as EnabledAttribute).Enabled;
                }
                return _propertyDescriptor.IsReadOnly;
            }
        }

        public override Type ComponentType
        {
            get
            {
                return _propertyDescriptor.ComponentType;
            }
        }

        public override TypeConverter Converter
        {
            get
            {
                return _propertyDescriptor.Converter;
            }
        }

        public override bool IsLocalizable
        {
            get
            {
                return _propertyDescriptor.IsLocalizable;
            }
        }

        public override Type PropertyType
        {
            get
            {
                return _propertyDescriptor.PropertyType;
            }
        }

        public override bool SupportsChangeEvents
        {
            get
            {
                return _propertyDescriptor.SupportsChangeEvents;
            }
        }

        public override void AddValueChanged(object component, EventHandler handler)
        {
            _propertyDescriptor.AddValueChanged(component, handler);
        }

        public override bool CanResetValue(object component)
        {
            return _propertyDescriptor.CanResetValue(component);
        }

        /// <summary>
        /// Equality and hashing both defer to the wrapped descriptor, so the wrapper hashes like
        /// the property it wraps.
        /// </summary>
        public override bool Equals(object obj)
        {
            return _propertyDescriptor.Equals(obj);
        }

        public override PropertyDescriptorCollection GetChildProperties(object instance, Attribute[] filter)
        {
            return _propertyDescriptor.GetChildProperties(instance, filter);
        }

        public override object GetEditor(Type editorBaseType)
        {
            return _propertyDescriptor.GetEditor(editorBaseType);
        }

        public override int GetHashCode()
        {
            return _propertyDescriptor.GetHashCode();
        }

        public override object GetValue(object component)
        {
            return _propertyDescriptor.GetValue(component);
        }

        public override void RemoveValueChanged(object component, EventHandler handler)
        {
            _propertyDescriptor.RemoveValueChanged(component, handler);
        }

        public override void ResetValue(object component)
        {
            _propertyDescriptor.ResetValue(component);
        }

        public override void SetValue(object component, object value)
        {
            _propertyDescriptor.SetValue(component, value);
        }
    }
}
