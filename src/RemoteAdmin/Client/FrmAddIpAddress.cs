using System;
using System.Net;
using System.Windows.Forms;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// Форма ввода IP адреса и порта контроллера.
    /// </summary>
    public partial class FrmAddIpAddress : Form
    {
        public FrmAddIpAddress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Показ формы ввода адреса.
        /// </summary>
        /// <param name="ipEndPoint">Адрес: на входе начальное значение, на выходе введенное.</param>
        /// <returns>True - пользователь ввел адрес.</returns>
        public bool ShowAddIpAddress(ref BelrilixIPEndPoint ipEndPoint)
        {
            tbxIpAddress.Text = ipEndPoint.IpAddress ?? string.Empty;
            numPort.Value = ipEndPoint.Port >= numPort.Minimum && ipEndPoint.Port <= numPort.Maximum ? ipEndPoint.Port : 3100;
            if (ShowDialog() != DialogResult.OK)
                return false;
            ipEndPoint = new BelrilixIPEndPoint(tbxIpAddress.Text, (int)numPort.Value);
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            IPAddress address;
            if (!IPAddress.TryParse(tbxIpAddress.Text, out address))
            {
                Common.ShowError(this, "Некорректный IP адрес");
                tbxIpAddress.Focus();
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
