/*
 * Wraps a standard TypeConverter T and clamps numbers typed into a grid row into a range before T
 * parses them. Conversion to text and the CanConvert checks go straight to T.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Quarerio.Common.Shared;


namespace ClientTK16L.PropertyGrid
{
    public class BorderConverter<T> : TypeConverter where T : TypeConverter
    {        
        readonly TypeConverter _typeConverter;

        public BorderConverter()
        {
            // T is built through Activator, so it needs a public parameterless constructor. Each
            // BorderConverter holds its own inner converter.
            _typeConverter = Activator.CreateInstance(typeof (T)) as TypeConverter;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return _typeConverter.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type t)
        {
            return _typeConverter.CanConvertTo(context, t);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Default bounds come from public static MinValue/MaxValue fields on the incoming
            // value's own type. Grid input is a string, which has no such fields, so both bounds
            // stay null in that case.
            Type type = value.GetType();
            object min = null;
            object max = null;
            FieldInfo fi = type.GetField("MinValue");
            if (fi != null)
                min = fi.GetValue(null);
            fi = type.GetField("MaxValue");
            if (fi != null)
                max = fi.GetValue(null);

            // A SettingsAttribute on the edited property replaces those bounds. If its MinValue
            // equals its MaxValue, that counts as no range and the attribute is ignored.
            SettingsAttribute stgs = (context.PropertyDescriptor.Attributes[typeof(SettingsAttribute)] as SettingsAttribute);

            if (stgs != null)
            {
                if (!stgs.MinValue.Equals(stgs.MaxValue))
                {
                    min = stgs.MinValue;
                    max = stgs.MaxValue;
                }
            }

            decimal valueTmp;
            // Example for Number with Settings 1..255: "0" parses to 0, which is below 1, so the
            // value becomes "1"; "300" becomes "255". Text that is not a decimal goes to T
            // unchanged, and T decides whether it is valid.
            if (decimal.TryParse(Convert.ToString(value), out valueTmp))
            {
                if (min != null && valueTmp < Convert.ToDecimal(min))
                {
                    value = Convert.ChangeType(min, value.GetType());
                }
                if (max != null && valueTmp > Convert.ToDecimal(max))
                {
                    value = Convert.ChangeType(max, value.GetType());
                }
            }
            return _typeConverter.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context,
                                         CultureInfo culture, object value, Type destType)
        {
            return _typeConverter.ConvertTo(context, culture, value, destType);
        }
    }
}
