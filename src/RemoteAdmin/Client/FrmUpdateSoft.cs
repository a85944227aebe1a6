/*
 * Collects the settings for one software update run in a modal dialog: a list of endpoints, the
 * target and source paths, an optional startup file, portion size, retry count and three flags.
 * ShowUpdateSoft fills the controls from Settings.AppParams through InitState, shows the form, and
 * only after btnOK_Click has validated the paths and set the OK result does it copy the control
 * values into its out parameters and persist them with SaveState. Endpoints live only as strings
 * in the list box and are converted through Common on every read or write. The parameters group is
 * collapsed by shrinking the form by a height kept in _hideHeight.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace RemoteAdmin.Client
{
    public partial class FrmUpdateSoft : Form
    {
        /// <summary>
        /// One add/edit dialog instance serves both the Add and the Change buttons.
        /// </summary>
        private FrmAddIpAddress _addIpAddress = new FrmAddIpAddress();
        /// <summary>
        /// Pixels cut from the form height while the parameters group is hidden; zero means it is
        /// shown, and IsHideParams relies on that.
        /// </summary>
        private int _hideHeight = 0;

        public FrmUpdateSoft()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On cancel it returns false with every out value left at its default; ipEndPoint is only
        /// used when no endpoints were saved.
        /// </summary>
        public bool ShowUpdateSoft(BelrilixIPEndPoint ipEndPoint, out BelrilixIPEndPoint[] ipAddreses,
            out string programDirectory, out string programNewVersionDirectory,
            out string fileStartup, out uint sizePortion, out bool autoMode,
            out byte countTry, out bool replaceShutdown, out bool compress)
        {
            // Out parameters must be assigned before the early return on cancel.
            ipAddreses = null;
            programDirectory = string.Empty;
            programNewVersionDirectory = string.Empty;
            fileStartup = string.Empty;
            sizePortion = 0;
            autoMode = false;
            countTry = 0;
            replaceShutdown = false;
            compress = false;

            InitState(ipEndPoint);
            if (ShowDialog() != DialogResult.OK) return false;
            ipAddreses = IpEndPoints;
            programDirectory = tbxProgramDirectory.Text;
            programNewVersionDirectory = tbxProgramNewVersionDirectory.Text;
            fileStartup = tbxFileStartup.Text;
            sizePortion = (uint)numSizePortion.Value;
            autoMode = chbxAutoMode.Checked;
            countTry = (byte)numCountTry.Value;
            replaceShutdown = chbxReplaceShutdown.Checked;
            compress = chbxCompress.Checked;
            SaveState();
            return true;
        }

        private void InitState(BelrilixIPEndPoint ipEndPoint)
        {
            IpEndPoints = Settings.AppParams.UpdateEndPoints;
            tbxProgramDirectory.Text = Settings.AppParams.UpdateProgramDirectory;
            tbxProgramNewVersionDirectory.Text = Settings.AppParams.UpdateProgramNewVersionDirectory;
            tbxFileStartup.Text = Settings.AppParams.UpdateFileStartup;
            // The saved size and retry count must lie within the controls' ranges (1..1000000 and
            // 1..100, the NumericUpDown default maximum), since setting Value outside them throws.
            numSizePortion.Value = Settings.AppParams.UpdateSizePortion;
            chbxAutoMode.Checked = Settings.AppParams.UpdateAutoMode;
            numCountTry.Value = Settings.AppParams.UpdateCountTry;
            chbxReplaceShutdown.Checked = Settings.AppParams.UpdateReplaceShutdown;
            // Setting Checked in code does not raise Click, which is the event this handler is
            // wired to, so it is called here to enable or disable the startup-file controls to
            // match.
            chbxReplaceShutdown_CheckedChanged(chbxReplaceShutdown, EventArgs.Empty);
            chbxCompress.Checked = Settings.AppParams.UpdateCompress;
            // A null saved list also ends here, because the setter then leaves the list box empty
            // and the getter returns an empty array.
            if (IpEndPoints.Length == 0) IpEndPoints = new BelrilixIPEndPoint[] { ipEndPoint };
            // The dialog opens collapsed; HideParams returns early if already hidden, so the form
            // is not shrunk twice.
            HideParams();
        }

        private void SaveState()
        {
            Settings.AppParams.UpdateEndPoints = IpEndPoints;
            Settings.AppParams.UpdateProgramDirectory = tbxProgramDirectory.Text;
            Settings.AppParams.UpdateProgramNewVersionDirectory = tbxProgramNewVersionDirectory.Text;
            Settings.AppParams.UpdateFileStartup = tbxFileStartup.Text;
            Settings.AppParams.UpdateSizePortion = (uint)numSizePortion.Value;
            Settings.AppParams.UpdateAutoMode = chbxAutoMode.Checked;
            Settings.AppParams.UpdateCountTry = (byte)numCountTry.Value;
            Settings.AppParams.UpdateReplaceShutdown = chbxReplaceShutdown.Checked;
            Settings.AppParams.UpdatePauseAfterShutdown = Settings.AppParams.UpdatePauseAfterShutdown;
            Settings.AppParams.UpdateCompress = chbxCompress.Checked;
            Settings.Save();
        }

        private BelrilixIPEndPoint[] IpEndPoints
        {
            get
            {
                // Rebuilt from the list box on each read, in the order shown to the user.
                BelrilixIPEndPoint[] result = new BelrilixIPEndPoint[lbxIpAddress.Items.Count];
                for (int i = 0; i < lbxIpAddress.Items.Count; i++)
                    result[i] = Common.StrToIpEndPoint((string)lbxIpAddress.Items[i]);
                return result;
            }

            set
            {
                lbxIpAddress.Items.Clear();
                if (value != null)
                {
                    for (int i = 0; i < value.Length; i++)
                        lbxIpAddress.Items.Add(Common.IpEndPointToStr(value[i]));
                }
            }
        }

        /// <summary>
        /// The entry is added only when the add dialog confirms; duplicates are not checked.
        /// </summary>
        private void btnAddIpAddress_Click(object sender, EventArgs e)
        {
            BelrilixIPEndPoint ipEndPoint = new BelrilixIPEndPoint();
            if (_addIpAddress.ShowAddIpAddress(ref ipEndPoint))
                lbxIpAddress.Items.Add(Common.IpEndPointToStr(ipEndPoint));
        }

        private void btnDeeleteIpAddress_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so the click does nothing then.
            if (lbxIpAddress.SelectedIndex >= 0)
                lbxIpAddress.Items.RemoveAt(lbxIpAddress.SelectedIndex);
        }

        private void btnChangeIpAddress_Click(object sender, EventArgs e)
        {
            if (lbxIpAddress.SelectedIndex >= 0)
            {
                // The current entry prefills the dialog and is replaced in place, keeping its
                // position.
                BelrilixIPEndPoint ipEndPoint = Common.StrToIpEndPoint((string)lbxIpAddress.Items[lbxIpAddress.SelectedIndex]);
                if (_addIpAddress.ShowAddIpAddress(ref ipEndPoint))
                    lbxIpAddress.Items[lbxIpAddress.SelectedIndex] = Common.IpEndPointToStr(ipEndPoint);
            }
        }

        private void btnBrowseNewVersion_Click(object sender, EventArgs e)
        {
            browserNewVersion.SelectedPath = tbxProgramNewVersionDirectory.Text;
            if (browserNewVersion.ShowDialog() == DialogResult.OK)
            {
                tbxProgramNewVersionDirectory.Text = browserNewVersion.SelectedPath;
            }
        }

        private void btnBrowseStartup_Click(object sender, EventArgs e)
        {
			openFileStartup.FileName = tbxFileStartup.Text;
			openFileStartup.Filter = "Файл автозапуска (launcher.cfg)|launcher.cfg";
            if (openFileStartup.ShowDialog() == DialogResult.OK)
            {
				tbxFileStartup.Text = openFileStartup.FileName;
            }
        }

        private void chbxReplaceShutdown_CheckedChanged(object sender, EventArgs e)
        {
            tbxFileStartup.Enabled = chbxReplaceShutdown.Checked;
            btnBrowseStartup.Enabled = chbxReplaceShutdown.Checked;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!Directory.Exists(tbxProgramNewVersionDirectory.Text))
            {
                Common.ShowError(this, "Не найден путь к новой версии программы");
                tbxProgramNewVersionDirectory.Focus();
                return;
            }

            // tbxFileStartup is enabled only while chbxReplaceShutdown is checked, so the startup
            // file is required only in that mode.
            if (tbxFileStartup.Enabled && !File.Exists(tbxFileStartup.Text))
            {
                Common.ShowError(this, "Не найден файл автозапуска");
                tbxFileStartup.Focus();
                return;
            }

            // Setting DialogResult closes the modal form; any failed check above returns first and
            // keeps it open.
            DialogResult = DialogResult.OK;
        }

        private void btnParams_Click(object sender, EventArgs e)
        {
            if (IsHideParams) ShowParams(); else HideParams();
        }

        private void ShowParams()
        {
            if (!IsHideParams) return;
            Size size = Size;
            size.Height = Size.Height + _hideHeight;
            Size = size;
            _hideHeight = 0;
        }

        private void HideParams()
        {
            if (IsHideParams) return;
            // Cuts from the group box top to the client bottom: with a 532 client height and the
            // box at 298, 234 pixels go, leaving the buttons ending at 288 visible.
            _hideHeight = ClientSize.Height - gbxParams.Location.Y;
            Size size = Size;
            size.Height = Size.Height - _hideHeight;
            Size = size;
        }

        private bool IsHideParams
        {
            get { return _hideHeight > 0; }
        }
    }
}
