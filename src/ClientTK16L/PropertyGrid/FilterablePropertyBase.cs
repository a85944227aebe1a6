using System;
using System.ComponentModel;

namespace ClientTK16L.PropertyGrid
{
    /// <summary>
    /// Базовый класс объектов PropertyGrid, скрывающий свойства с DynamicPropertyFilterAttribute,
    /// пока управляющее свойство не имеет одно из указанных значений.
    /// </summary>
    public class FilterablePropertyBase : ICustomTypeDescriptor
    {
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return FilterProperties(TypeDescriptor.GetProperties(this, attributes, true));
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return FilterProperties(TypeDescriptor.GetProperties(this, true));
        }

        private PropertyDescriptorCollection FilterProperties(PropertyDescriptorCollection properties)
        {
            PropertyDescriptorCollection result = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor property in properties)
            {
                if (IsVisible(property, properties)) result.Add(property);
            }
            return result;
        }

        /// <summary>
        /// Every filter on the property must match: its controlling property's value, as the enum
        /// member name or ToString, must be one of the comma-separated names.
        /// </summary>
        private bool IsVisible(PropertyDescriptor property, PropertyDescriptorCollection properties)
        {
            foreach (Attribute attribute in property.Attributes)
            {
                DynamicPropertyFilterAttribute filter = attribute as DynamicPropertyFilterAttribute;
                if (filter == null) continue;
                PropertyDescriptor control = properties[filter.PropertyName];
                if (control == null) continue;
                object value = control.GetValue(this);
                string valueText = value == null ? string.Empty : value.ToString();
                bool found = false;
                foreach (string showOn in filter.ShowOn.Split(','))
                {
                    if (showOn.Trim() == valueText) { found = true; break; }
                }
                if (!found) return false;
            }
            return true;
        }

        #region ICustomTypeDescriptor

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion
    }
}
