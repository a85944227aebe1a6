using System;
using System.Reflection;
using System.Windows.Forms;
using Quarerio.Common.Shared;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Редактор строкового параметра настроек.
    /// </summary>
    public partial class FrmModifyString : Form
    {
        public FrmModifyString()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Изменить значение параметра.
        /// </summary>
        /// <param name="paramName">Имя параметра.</param>
        /// <param name="value">Значение.</param>
        /// <param name="member">Член настроек; пароль (SettingsAttribute.Password) вводится скрыто.</param>
        /// <returns>True - значение подтверждено пользователем.</returns>
        public static bool Modify(string paramName, ref string value, MemberInfo member)
        {
            using (FrmModifyString frm = new FrmModifyString())
            {
                frm.lblName.Text = paramName;
                SettingsAttribute attr = member == null ? null : (SettingsAttribute)Attribute.GetCustomAttribute(member, typeof(SettingsAttribute));
                // PasswordChar only masks input. The current value is still loaded into the box
                // and returned as typed.
                if (attr != null && attr.Password)
                    frm.tbxValue.PasswordChar = '*';
                frm.tbxValue.Text = value ?? string.Empty;
                if (frm.ShowDialog() != DialogResult.OK)
                    return false;
                // Not trimmed. A null value comes back as an empty string when the user presses
                // OK.
                value = frm.tbxValue.Text;
                return true;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }
    }
}
