using System;
using System.ComponentModel;
using System.Globalization;

namespace ClientTK16L.PropertyGrid
{
    /// <summary>
    /// Показывает в PropertyGrid только дату (дд.ММ.гггг), без времени.
    /// </summary>
    public class DateConverter : DateTimeConverter
    {
        private const string _format = "dd.MM.yyyy";

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is DateTime)
                return ((DateTime)value).ToString(_format);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            DateTime date;
            if (text != null && DateTime.TryParseExact(text.Trim(), _format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return base.ConvertFrom(context, culture, value);
        }
    }
}
