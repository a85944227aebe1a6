using System;
using System.Windows.Forms;
using Quarerio.Common.Shared;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Форма установки пароля пользователя контроллера.
    /// </summary>
    public partial class FrmSetPassword : Form
    {
        /// <summary>
        /// Combo items are added in this order, and ShowSetPassword maps SelectedIndex back through
        /// this array, so the two must stay in step. None is never offered.
        /// </summary>
        private static readonly UserType[] _userTypes = new UserType[] { UserType.Admin, UserType.Support, UserType.User };

        public FrmSetPassword()
        {
            InitializeComponent();
            for (int i = 0; i < _userTypes.Length; i++)
                cbxUserType.Items.Add(SettingsAttribute.EnumToStr(_userTypes[i]));
            // DropDownList style plus this preselection keeps SelectedIndex at 0 or above, so the
            // lookup in ShowSetPassword never gets -1.
            cbxUserType.SelectedIndex = 0;
        }

        /// <summary>
        /// Показ формы установки пароля.
        /// </summary>
        /// <param name="userType">Пользователь.</param>
        /// <param name="password">Новый пароль.</param>
        /// <param name="shutdownAfterSet">Если true, перезагрузить контроллер после установки.</param>
        /// <returns>True - пользователь ввел параметры.</returns>
        public bool ShowSetPassword(out UserType userType, out string password, out bool shutdownAfterSet)
        {
            userType = UserType.None;
            password = string.Empty;
            shutdownAfterSet = false;
            if (ShowDialog() != DialogResult.OK)
                return false;
            userType = _userTypes[cbxUserType.SelectedIndex];
            password = tbxPassword.Text;
            shutdownAfterSet = chbxShutdown.Checked;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Returning without setting DialogResult keeps the dialog open. Two empty fields
            // match, so an empty password is accepted.
            if (tbxPassword.Text != tbxConfirm.Text)
            {
                Common.ShowError(this, "Пароль и подтверждение не совпадают");
                tbxConfirm.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
