using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using Quarerio.Common.Shared;

namespace ClientTK16L.PropertyGrid
{
    /// <summary>
    /// Показывает значения перечисления текстом их атрибута Settings и принимает этот текст
    /// обратно. Значения без текста в выпадающий список не попадают.
    /// </summary>
    public class EnumTypeConverter : EnumConverter
    {
        private readonly Type _enumType;

        public EnumTypeConverter(Type type)
            : base(type)
        {
            _enumType = type;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return destType == typeof(string) || base.CanConvertTo(context, destType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            if (destType == typeof(string) && value != null && value.GetType() == _enumType)
            {
                string text = SettingsAttribute.EnumToStr(value);
                if (!string.IsNullOrEmpty(text)) return text;
            }
            return base.ConvertTo(context, culture, value, destType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
        {
            return srcType == typeof(string) || base.CanConvertFrom(context, srcType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text != null)
            {
                foreach (object enumValue in Enum.GetValues(_enumType))
                {
                    if (SettingsAttribute.EnumToStr(enumValue) == text) return enumValue;
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            ArrayList values = new ArrayList();
            foreach (object enumValue in Enum.GetValues(_enumType))
            {
                if (!string.IsNullOrEmpty(SettingsAttribute.EnumToStr(enumValue))) values.Add(enumValue);
            }
            return new StandardValuesCollection(values);
        }
    }
}
