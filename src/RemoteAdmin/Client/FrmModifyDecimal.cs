using System;
using System.Reflection;
using System.Windows.Forms;
using Quarerio.Common.Shared;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Редактор числового параметра настроек.
    /// </summary>
    public partial class FrmModifyDecimal : Form
    {
        public FrmModifyDecimal()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Изменить значение параметра.
        /// </summary>
        /// <param name="paramName">Имя параметра.</param>
        /// <param name="value">Значение, на выходе - типа type.</param>
        /// <param name="type">Числовой тип параметра.</param>
        /// <param name="member">Член настроек; его SettingsAttribute задает границы значения.</param>
        /// <returns>True - значение подтверждено пользователем.</returns>
        public static bool Modify(string paramName, ref object value, Type type, MemberInfo member)
        {
            using (FrmModifyDecimal frm = new FrmModifyDecimal())
            {
                frm.lblName.Text = paramName;
                decimal min, max;
                int decimalPlaces;
                // Integer types get their full range with no decimal places; float, double and
                // decimal get ±1000000000 with 3 decimal places.
                GetRange(type, out min, out max, out decimalPlaces);
                SettingsAttribute attr = member == null ? null : (SettingsAttribute)Attribute.GetCustomAttribute(member, typeof(SettingsAttribute));
                // The attribute range is used only when both bounds are set and min < max;
                // otherwise the type range stays.
                if (attr != null && attr.MinValue != null && attr.MaxValue != null)
                {
                    decimal attrMin = Convert.ToDecimal(attr.MinValue);
                    decimal attrMax = Convert.ToDecimal(attr.MaxValue);
                    if (attrMin < attrMax)
                    {
                        // Takes the overlap of the type range and the attribute range, e.g. byte
                        // with attribute -10..50 gives 0..50.
                        min = Math.Max(min, attrMin);
                        max = Math.Min(max, attrMax);
                    }
                }
                frm.numValue.Minimum = min;
                frm.numValue.Maximum = max;
                frm.numValue.DecimalPlaces = decimalPlaces;
                // Null starts at 0. The value is clamped because NumericUpDown.Value throws
                // outside Minimum..Maximum, e.g. 5000 with a maximum of 1000 shows 1000.
                decimal current = value == null ? 0 : Convert.ToDecimal(value);
                frm.numValue.Value = Math.Max(min, Math.Min(max, current));
                if (frm.ShowDialog() != DialogResult.OK)
                    return false;
                // Converted back to the given numeric type, so the caller gets a value of that
                // type and not a decimal.
                value = Convert.ChangeType(frm.numValue.Value, type);
                return true;
            }
        }

        private static void GetRange(Type type, out decimal min, out decimal max, out int decimalPlaces)
        {
            decimalPlaces = 0;
            if (type == typeof(byte)) { min = byte.MinValue; max = byte.MaxValue; }
            else if (type == typeof(sbyte)) { min = sbyte.MinValue; max = sbyte.MaxValue; }
            else if (type == typeof(ushort)) { min = ushort.MinValue; max = ushort.MaxValue; }
            else if (type == typeof(short)) { min = short.MinValue; max = short.MaxValue; }
            else if (type == typeof(uint)) { min = uint.MinValue; max = uint.MaxValue; }
            else if (type == typeof(int)) { min = int.MinValue; max = int.MaxValue; }
            else if (type == typeof(ulong)) { min = ulong.MinValue; max = ulong.MaxValue; }
            else if (type == typeof(long)) { min = long.MinValue; max = long.MaxValue; }
            else
            {
                // float, double, decimal
                min = -1000000000m;
                max = 1000000000m;
                decimalPlaces = 3;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }
    }
}
