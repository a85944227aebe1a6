/*
 * Gives list-valued grid rows a one-line summary. Any ICollection shows its count, so three
 * entries give "< Список[3]... >". Anything else, including null, gives "< Список... >". Only
 * conversion to string is offered.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace ClientTK16L.PropertyGrid
{
    public class CollectionTextConverter: TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return destType == typeof(System.String);        
        }

        public override Object ConvertTo(ITypeDescriptorContext context,
            CultureInfo culture, Object value, Type destType)
        {
            if (value is ICollection)
            {
                return string.Format("< Список[{0}]... >", ((ICollection)value).Count);
            }
            return string.Format("< Список... >");
        }
    }
}
