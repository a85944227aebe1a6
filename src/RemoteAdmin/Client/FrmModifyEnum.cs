using System;
using System.Windows.Forms;
using Quarerio.Common.Shared;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Редактор параметра-перечисления настроек.
    /// </summary>
    public partial class FrmModifyEnum : Form
    {
        public FrmModifyEnum()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Изменить значение параметра.
        /// </summary>
        /// <param name="paramName">Имя параметра.</param>
        /// <param name="value">Значение перечисления type.</param>
        /// <param name="type">Тип перечисления.</param>
        /// <returns>True - значение подтверждено пользователем.</returns>
        public static bool Modify(string paramName, ref object value, Type type)
        {
            using (FrmModifyEnum frm = new FrmModifyEnum())
            {
                frm.lblName.Text = paramName;
                // Combo item indices match positions in this array, and the final value is read
                // back by index, so items must not be sorted or filtered.
                Array values = Enum.GetValues(type);
                for (int i = 0; i < values.Length; i++)
                {
                    frm.cbxValue.Items.Add(SettingsAttribute.EnumToStr(values.GetValue(i)));
                    // A boxed enum does not equal a value boxed as its underlying integer, so such
                    // a value selects nothing.
                    if (value != null && values.GetValue(i).Equals(value))
                        frm.cbxValue.SelectedIndex = i;
                }
                // A null or unmatched value falls back to the first member. An empty enum leaves
                // -1, and the dialog then returns false.
                if (frm.cbxValue.SelectedIndex < 0 && frm.cbxValue.Items.Count > 0)
                    frm.cbxValue.SelectedIndex = 0;
                if (frm.ShowDialog() != DialogResult.OK || frm.cbxValue.SelectedIndex < 0)
                    return false;
                value = values.GetValue(frm.cbxValue.SelectedIndex);
                return true;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }
    }
}
