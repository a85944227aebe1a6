using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace ClientTK16L.PropertyGrid
{
    /// <summary>
    /// Выпадающий список значений свойства из коллекции, указанной его CollectionAttribute.
    /// Преобразование значений в текст и обратно выполняет конвертер T.
    /// </summary>
    public class CollectionConverter<T> : TypeConverter where T : TypeConverter, new()
    {
        /// <summary>
        /// One inner converter per instance. All text conversion goes through it, so T decides how
        /// the listed values are shown and parsed.
        /// </summary>
        private readonly T _converter = new T();

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Exclusive values make the property grid offer only the drop-down list, with no free
            // text entry.
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            ICollection values = null;
            // Context can be null outside a property grid. Then no attribute can be read and the
            // list stays empty.
            if (context != null && context.PropertyDescriptor != null)
            {
                CollectionAttribute attr = context.PropertyDescriptor.Attributes[typeof(CollectionAttribute)] as CollectionAttribute;
                if (attr != null) values = CollectionAttribute.GetCollection(attr.Key);
            }
            // The values are copied into a new ArrayList. A missing attribute or an unregistered
            // key gives an empty list instead of an error.
            return new StandardValuesCollection(values == null ? new ArrayList() : new ArrayList(values));
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return _converter.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return _converter.ConvertFrom(context, culture, value);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return _converter.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return _converter.ConvertTo(context, culture, value, destinationType);
        }
    }
}
