/*
 * Shows a modal dialog that lists one settings section at a time, picked from a combo box, and
 * lets the user view, edit, reset and download those settings before confirming an upload. Each
 * section is a settings object found through SettingsType. Reflection reads its members that carry
 * SettingsAttribute, filtered by the current user's access and by attribute filters, into a
 * two-column list. Edits go through type-specific editor dialogs, are written back into the object
 * by reflection, and are checked for COM port clashes. ShowSettings must be the entry point,
 * because it runs InitState before the dialog opens and SaveState after an OK.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using Quarerio.DM.Energy;
using Quarerio.DM.ModbusUniversal;
using Quarerio.DM.TMDA;
using Quarerio.DM.UK;
using Quarerio.TK_16L.Kernel;

namespace RemoteAdmin.Client
{
	public partial class FrmSettingsTK16L : Form
	{
		/// <summary>
		/// Set only by the combo box handler, so it always matches the selected combo entry. Every
		/// load, show, write and reset works on this section.
		/// </summary>
		private SettingsType _settingsType;
		/// <summary>
		/// Null disables the Download button, and btnDownload_Click returns at once without it.
		/// </summary>
		private ProcessProtocol _processProtocol;

		public FrmSettingsTK16L()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Returns false when the dialog is cancelled, leaving the outs at an empty file name,
		/// TK16L and false. On OK, settingsFile is the settings object's own file, and the upload
		/// itself is left to the caller.
		/// </summary>
		public bool ShowSettings(Control owner, ProcessProtocol processProtocol, out string settingsFile, out SettingsType settingsType, out bool shutdownAfterUpdate)
		{
			settingsFile = String.Empty;
			settingsType = SettingsType.TK16L;
			shutdownAfterUpdate = false;

			// Filling the form here, before ShowDialog, means any automatic download runs while
			// the dialog is not yet visible.
			InitState(processProtocol);

			if (ShowDialog(owner) != DialogResult.OK)
				return false;

			// Read after the dialog closes, so it reflects the section the user last selected, not
			// the one restored at start.
			settingsFile = GetSettingsFileName(_settingsType);
			settingsType = _settingsType;
			shutdownAfterUpdate = chbxShutdownController.Checked;

			SaveState();

			return true;
		}
		private void InitState(ProcessProtocol processProtocol)
		{
			Cursor prevCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				_processProtocol = processProtocol;

				// Setting SelectedIndex inside this call already fires
				// cbxTypeSettings_SelectedIndexChanged, so _settingsType is valid from here on.
				FillTypeSettings();

				chbxShutdownController.Checked = Settings.AppParams.SettingsRestartController;
				// The stored value is the combo's display text, as written by SaveState. If that
				// text is not in the list, IndexOf gives -1 and the first entry is used instead.
				cbxTypeSettings.SelectedIndex = cbxTypeSettings.Items.IndexOf(Settings.AppParams.SettingsType);
				if (cbxTypeSettings.SelectedIndex == -1)
					cbxTypeSettings.SelectedIndex = 0;
				btnDownloadSettings.Enabled = _processProtocol != null;
				// Only Admin or Support users may confirm an upload. The button is also the form's
				// AcceptButton.
				btnUploadSettings.Enabled = AccessGranted(UserType.Admin | UserType.Support);

				ReadLocalSettings();
				ShowCurrentSettings();
			}
			finally
			{
				Cursor.Current = prevCursor;
			}
			// This runs outside the try/finally, so the wait cursor is already restored during the
			// download. Passing null as the event args suppresses the success message box.
			if (btnDownloadSettings.Enabled)
				btnDownload_Click(this, null);
		}
		private void SaveState()
		{
			// This stores the attribute text shown in the combo, not the enum name. InitState
			// matches on that same text.
			Settings.AppParams.SettingsType = cbxTypeSettings.Text;
			Settings.AppParams.SettingsRestartController = chbxShutdownController.Checked;
			Settings.Save();
		}
		/// <summary>
		/// Builds the combo from every public SettingsType field that has a SettingsAttribute,
		/// using the attribute text as the label. The label is mapped back to the enum to check
		/// read access, and sections the user cannot read are left out.
		/// </summary>
		private void FillTypeSettings()
		{
			cbxTypeSettings.Items.Clear();
			Type type = typeof(SettingsType);
			FieldInfo[] fields = type.GetFields();
			if (fields != null)
			{
				for (int i = 0; i < fields.Length; i++)
				{
					SettingsAttribute attr = GetSettingsAttribute(fields[i]);
					if (attr != null)
					{
						String value = attr.Text;
						SettingsType settingsType = (SettingsType) SettingsAttribute.StrToEnum(value, typeof (SettingsType));
						if (SettingsReadAccessGranded(settingsType))
							cbxTypeSettings.Items.Add(value);
					}
				}
			}
			if (cbxTypeSettings.Items.Count > 0)
				cbxTypeSettings.SelectedIndex = 0;
		}
		private void rbtnPosition_Click(object sender, EventArgs e)
		{
		}
		private void cbxTypeSettings_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The label is converted back to the enum, so the attribute text must round-trip
			// through StrToEnum.
			_settingsType = (SettingsType)SettingsAttribute.StrToEnum(cbxTypeSettings.Text, typeof(SettingsType));
			tbxSettingsFileName.Text = Path.GetFileName(GetSettingsFileName(_settingsType));

			ShowCurrentSettings();
		}
		private void lvSettings_SelectedIndexChanged(object sender, EventArgs e)
		{
			btnModifySettings.Enabled = EnabledModifySelectParam();
		}
		/// <summary>
		/// Resets the current section and reloads it, so the list shows whatever the loader now
		/// produces. Errors are reported in a message box rather than thrown.
		/// </summary>
		private void btnDefault_Click(object sender, EventArgs e)
		{
			try
			{
				RemoveSettings(_settingsType);
				ReadLocalSettings();
				ShowCurrentSettings();
			}
			catch (Exception ex)
			{
				Common.ShowException(this, "Установка настроек по умолчанию", ex);
			}
		}
		private void btnDownload_Click(object sender, EventArgs e)
		{
			try
			{
				if (_processProtocol == null)
					return;

				// The local file name also decides the remote file name and the local target
				// directory for the download.
				String settingsFile = GetSettingsFileName(_settingsType);
				String remoteDirectory = String.Empty;
				if (!_processProtocol.ReadSettingsPath(_settingsType, out remoteDirectory, false))
				{
					MessageBox.Show("Ошибка при чтении пути к файлу настройки", "Настройки", MessageBoxButtons.OK,
									MessageBoxIcon.Error, MessageBoxDefaultButton.Button1,
									MessageBoxOptions.ServiceNotification);
					return;
				}

				if (settingsFile == null)
					settingsFile = String.Empty;
				if (remoteDirectory == null)
					remoteDirectory = String.Empty;

				// The local file is kept in memory and deleted before downloading. If the download
				// fails it is written back, so a failed download leaves the previous local copy in
				// place.
				byte[] localCopy = File.Exists(settingsFile) ? File.ReadAllBytes(settingsFile) : null;
				if (File.Exists(settingsFile))
					File.Delete(settingsFile);
				// The remote path is the controller's settings directory joined with the local
				// file's name, for example a remote directory plus the kernel file name.
				if (!_processProtocol.DownloadFile(Path.Combine(remoteDirectory, Path.GetFileName(settingsFile)), Path.GetDirectoryName(settingsFile), Settings.AppParams.SettingsSizePortion, 1, true, false))
				{
					if (localCopy != null)
						File.WriteAllBytes(settingsFile, localCopy);
					MessageBox.Show("Ошибка при скачивании файла настроек", "Настройки", MessageBoxButtons.OK,
									MessageBoxIcon.Error, MessageBoxDefaultButton.Button1,
									MessageBoxOptions.ServiceNotification);
					return;
				}
				
				ReadLocalSettings();
				ShowCurrentSettings();

				// e is null only on the automatic call from InitState, so the success message
				// appears only when the user clicks the button.
				if (e != null)
					MessageBox.Show("Скачивание файла настроек - OK", "Настройки", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				Common.ShowException(this, "Скачивание файла настроек", ex);
			}
		}
		private void btnUpdate_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show("Сохранить настройки в TK16L ?", "Сохранение", MessageBoxButtons.OKCancel,
						   MessageBoxIcon.Question) != DialogResult.OK)
				return;
			
			// Setting DialogResult closes the modal form, and ShowDialog then returns OK to
			// ShowSettings. Cancelling the confirmation keeps the dialog open.
			DialogResult = DialogResult.OK;
		}
		/// <summary>
		/// Kernel-backed sections are cleared through their own settings object, because they share
		/// one file with other sections. Every other type has its whole settings file deleted.
		/// </summary>
		private void RemoveSettings(SettingsType settingsType)
		{
			if (settingsType == SettingsType.TK16L)
				Quarerio.TK_16L.Kernel.Settings.AppParams.RemoveSettings();
			else if (settingsType == SettingsType.TK16L_ResetModem)
				Quarerio.TK_16L.Kernel.Settings.ResetModemParams.RemoveSettings();
			else if (settingsType == SettingsType.TK16L_TimeSinc)
				Quarerio.TK_16L.Kernel.Settings.TimeSincParams.RemoveSettings();
			else if (settingsType == SettingsType.Radiochannel)
				Quarerio.TK_16L.Kernel.Settings.Radiokanal.RemoveSettings();
			else if (settingsType == SettingsType.Modem)
				Quarerio.TK_16L.Kernel.Settings.Modem.RemoveSettings();
			else if (settingsType == SettingsType.Retranslate)
				Quarerio.TK_16L.Kernel.Settings.RetranslateParams.RemoveSettings();
			else if (settingsType == SettingsType.RtuEmulator)
				Quarerio.TK_16L.Kernel.Settings.RtuParams.RemoveSettings();
			else if (settingsType == SettingsType.VpnClient)
				Quarerio.TK_16L.Kernel.Settings.VpnParams.RemoveSettings();
			else
			{
				String fileName = GetSettingsFileName(settingsType);
				if (File.Exists(fileName))
					File.Delete(fileName);
			}
		}

		private String GetSettingsFileName(SettingsType settingsType)
		{
			// Every kernel-backed type shares the kernel file. The settings object's own file is
			// used, so download, list and upload meet on one file (beside the executable on
			// Windows, in the kernel's settings folder under Unix).
			String settingsFile = Quarerio.TK_16L.Kernel.Settings.FileName;
			if (settingsType == SettingsType.Energy)
				settingsFile = Quarerio.DM.Energy.Settings.FileName;
			else if (settingsType == SettingsType.ModbusUniversal)
				settingsFile = Quarerio.DM.ModbusUniversal.Settings.FileName;
			else if (settingsType == SettingsType.UK)
				settingsFile = Quarerio.DM.UK.Settings.FileName;
			else if (settingsType == SettingsType.RemoteAdmin)
				settingsFile = RemoteAdmin.Settings.FileName;
			else if (settingsType == SettingsType.TMDA)
				settingsFile = Quarerio.DM.TMDA.Settings.FileName;
			return settingsFile;
		}
		/// <summary>
		/// Sections without a settings object or without a SettingsAttribute on the object's type
		/// are readable by everyone.
		/// </summary>
		private bool SettingsReadAccessGranded(SettingsType settingsType)
		{
			object settings = GetSettingsObject(settingsType);
			if (settings == null)
				return true;
			SettingsAttribute attr = GetSettingsAttribute(settings.GetType());
			if (attr == null)
				return true;
			return AccessGranted(attr.ReadAccess);
		}
		/// <summary>
		/// Grants access only when every bit of the current user type is in the mask. For example,
		/// user Admin with mask Admin|Support gives Admin &amp; (Admin|Support) == Admin, which is
		/// true.
		/// </summary>
		private bool AccessGranted(UserType accessUsers)
		{
			return (Common.UserType & accessUsers) == Common.UserType;
		}
		/// <summary>
		/// A member with a filter is shown only when the sibling member named by FilterParam equals
		/// one of FilterValues. Without a filter it is always shown. If no readable member has that
		/// name, the member is hidden.
		/// </summary>
		private bool FilterGranted(object settings, SettingsAttribute attr)
		{
			if (settings == null || attr == null || attr.FilterParam == null || attr.FilterParam == string.Empty || attr.FilterValues == null || attr.FilterValues.Length == 0)
				return true;
			
			Type settingsType = settings.GetType();
			MemberInfo[] members = settingsType.GetMembers();
			if(members != null)
			{
				for (int i = 0; i < members.Length; i++)
				{
					if (members[i].Name != attr.FilterParam)
						continue;
					object value = null;
					if (!GetMemberValue(settings, members[i], out value))
						continue;
					if (attr.FilterValues != null)
						for (int valuesIndex = 0; valuesIndex < attr.FilterValues.Length; valuesIndex++)
						{
							if (value == null && attr.FilterValues[valuesIndex] == null)
								return true;
							// Equals on a boxed value needs the same runtime type, so an int value
							// never matches a long filter value.
							if (value != null && value.Equals(attr.FilterValues[valuesIndex]))
								return true;
						}
				}
			}
			return false;
		}
		/// <summary>
		/// Copies edited list values back into the current settings object by reflection. It writes
		/// at most one member per call: the first member whose list value differs from the object's
		/// value. Only UK, TMDA and ModbusUniversal are saved to disk here; other sections change
		/// in memory only.
		/// </summary>
		private void WriteLocalSettings()
		{
			object settings = GetSettingsObject(_settingsType);
			if (settings == null)
				return;
			bool changed = false;
			Type settingsType = settings.GetType();
			MemberInfo[] members = settingsType.GetMembers();
			if (members != null)
			{
				for (int i = 0; i < members.Length; i++)
				{
					for (int item = 0; item < lvSettings.Items.Count; item++)
					{
						// Each list row's Tag holds the MemberInfo it came from, and that is how
						// rows are matched to members.
						if (lvSettings.Items[item].Tag as MemberInfo != members[i])
							continue;
						object value = null;
						if (!GetMemberValue(settings, members[i], out value))
							continue;
						// The comparison uses the stored real value, not the caption, so masked
						// password rows compare correctly.
						if (GetParamValue(lvSettings.Items[item]) == ValueToStr(value))
							break;
						Type type = null;
						if (!GetMemberType(settings, members[i], out type))
							continue;
						object newValue = StrToValue(GetParamValue(lvSettings.Items[item]), type);
						if (members[i].MemberType == MemberTypes.Property)
							settingsType.GetProperty(members[i].Name).SetValue(settings, newValue, null);
						else if (members[i].MemberType == MemberTypes.Field)
							settingsType.GetField(members[i].Name).SetValue(settings, newValue);
						else
							continue;
						changed = true;
						break;
					}
					if (changed)
						break;
				}
			}
			if (changed)
			{
				if (_settingsType == SettingsType.UK)
					Quarerio.DM.UK.Settings.Save();
				else if (_settingsType == SettingsType.TMDA)
					Quarerio.DM.TMDA.Settings.Save();
				else if (_settingsType == SettingsType.ModbusUniversal)
					Quarerio.DM.ModbusUniversal.Settings.Save();
			}
		}
		/// <summary>
		/// Load failures are shown to the user and swallowed, so the caller goes on to display
		/// whatever the settings object holds.
		/// </summary>
		private void ReadLocalSettings()
        {
            try
            {
                if(_settingsType == SettingsType.Energy)
                    Quarerio.DM.Energy.Settings.Load();
                else if(_settingsType == SettingsType.ModbusUniversal)
                    Quarerio.DM.ModbusUniversal.Settings.Load(false);
                else if(_settingsType == SettingsType.UK)
                    Quarerio.DM.UK.Settings.Load(false);
                else if (_settingsType == SettingsType.RemoteAdmin)
                    RemoteAdmin.Settings.Load();
                else if (_settingsType == SettingsType.TMDA)
                    Quarerio.DM.TMDA.Settings.Load(false);
                else
                    Quarerio.TK_16L.Kernel.Settings.Load();
            }
            catch (Exception ex)
            {
                Common.ShowException(this, "Чтение настроек", ex);
            }
        }
		/// <summary>
		/// Maps each section to its live settings object. Several sections share the kernel
		/// settings. Types not listed return null, and an empty list is shown for them.
		/// </summary>
		private object GetSettingsObject(SettingsType settingsType)
		{
			if (settingsType == SettingsType.TK16L)
				return Quarerio.TK_16L.Kernel.Settings.AppParams;
			if (settingsType == SettingsType.TK16L_ResetModem)
				return Quarerio.TK_16L.Kernel.Settings.ResetModemParams;
			if (settingsType == SettingsType.TK16L_TimeSinc)
				return Quarerio.TK_16L.Kernel.Settings.TimeSincParams;
			if (settingsType == SettingsType.Radiochannel)
				return Quarerio.TK_16L.Kernel.Settings.Radiokanal;
			if (settingsType == SettingsType.Modem)
				return Quarerio.TK_16L.Kernel.Settings.Modem;
			if (settingsType == SettingsType.Energy)
				return Quarerio.DM.Energy.Settings.AppParams;
			if (settingsType == SettingsType.ModbusUniversal)
			    return Quarerio.DM.ModbusUniversal.Settings.AppParams;
			if (settingsType == SettingsType.UK)
				return Quarerio.DM.UK.Settings.AppParams;
			if (settingsType == SettingsType.RemoteAdmin)
                return RemoteAdmin.Settings.AppParams;
			if (settingsType == SettingsType.TMDA)
				return Quarerio.DM.TMDA.Settings.AppParams;
			if (settingsType == SettingsType.Retranslate)
                return Quarerio.TK_16L.Kernel.Settings.RetranslateParams;
            if (settingsType == SettingsType.RtuEmulator)
                return Quarerio.TK_16L.Kernel.Settings.RtuParams;
			if (settingsType == SettingsType.VpnClient)
				return Quarerio.TK_16L.Kernel.Settings.VpnParams;
			return null;
		}
		private void ShowCurrentSettings()
		{
			try
			{
				ShowSettings(GetSettingsObject(_settingsType));
			}
			catch (Exception ex)
			{
				Common.ShowException(this, "Отображение настроек", ex);
			}
		}
		/// <summary>
		/// Rebuilds the list from scratch and restores the previous selection by position. If the
		/// new list is shorter than that index, nothing is selected.
		/// </summary>
		private void ShowSettings(object settings)
		{
			lvSettings.BeginUpdate();
			int index = -1;
			try
			{
				if(lvSettings.SelectedItems != null && lvSettings.SelectedItems.Count > 0)
					index = lvSettings.SelectedItems[0].Index;
				lvSettings.Items.Clear();
				if (settings == null)
					return;
				Type settingsType = settings.GetType();
				MemberInfo[] members = settingsType.GetMembers();
				if (members != null)
				{
					for (int i = 0; i < members.Length; i++)
					{
						SettingsAttribute attr = GetSettingsAttribute(members[i]);
						if (attr == null)
							continue;
						if (!AccessGranted(attr.ReadAccess))
							continue;
						if (!FilterGranted(settings, attr))
							continue;
						object value = null;
						if (!GetMemberValue(settings, members[i], out value))
							continue;
						String strValue = ValueToStr(value);
						String captionValue = strValue;
						// For password members the list shows asterisks, while SetParamValue keeps
						// the real value in the sub-item's Tag.
						if (attr.Password)
							captionValue = ValueToPassword(strValue);
						String[] paramText = {attr.Text, captionValue};
						ListViewItem item = new ListViewItem(paramText);
						item.Tag = members[i];
						SetParamValue(item, strValue, captionValue);
						lvSettings.Items.Add(item);
					}
				}
			}
			finally
			{
				if(index >= 0 && index < lvSettings.Items.Count)
					lvSettings.Items[index].Selected = true;
				lvSettings.EndUpdate();
			}
		}
		/// <summary>
		/// Opens an editor chosen by member and type. A cancelled editor leaves everything
		/// unchanged. After an edit the value is written back and the list is redrawn, and then COM
		/// ports are checked. A member type that matches no branch gets no editor.
		/// </summary>
		private void btnModifySettings_Click(object sender, EventArgs e)
		{
			if (!EnabledModifySelectParam())
				return;
			MemberInfo member = GetSelectMemberInfo();
			if (member == null)
				return;
			// The settings object is fetched before the write, and CheckComPort later compares it
			// against the busy-port table.
			object oldSettings = GetSettingsObject(_settingsType);
			Type memberType = null;
			if (!GetMemberType(oldSettings, member, out memberType))
				return;
			if (lvSettings.SelectedItems == null || lvSettings.SelectedItems.Count == 0)
				return;
			ListViewItem item = lvSettings.SelectedItems[0];
			String paramSettings = GetParamName(item);
			String strValue = GetParamValue(item);
			object value = StrToValue(strValue, memberType);
			SettingsAttribute attr = GetSettingsAttribute(member);
			// The kernel TimeZone member has its own editor, ahead of the generic string editor.
			if (_settingsType == SettingsType.TK16L && member.Name == "TimeZone")
			{
				string timeZone = Convert.ToString(value);
				if(!FrmModifyTimeZone.Modify(paramSettings, ref timeZone))
					return;
				SetParamValue(item, ValueToStr(timeZone));
			}
			else if (attr != null && attr.Check == SettingsAttribute.CheckSettings.ModemInitString)
			{
				string strInitValue = Convert.ToString(value);
				if (!FrmModifyInitModem.Modify(paramSettings, ref strInitValue))
					return;
				SetParamValue(item, ValueToStr(strInitValue));
			}
			else if (memberType == typeof (bool))
			{
				bool strBoolValue = Convert.ToBoolean(value);
				if (!FrmModifyBool.Modify(paramSettings, ref strBoolValue))
					return;
				SetParamValue(item, ValueToStr(strBoolValue));
			}
			else if (IsDecimalType(memberType))
			{
				object newValue = value;
				if (!FrmModifyDecimal.Modify(paramSettings, ref newValue, memberType, member))
					return;
				SetParamValue(item, ValueToStr(newValue));
			}
			else if (memberType == typeof (string))
			{
				string newValue = Convert.ToString(value);
				if (!FrmModifyString.Modify(paramSettings, ref newValue, member))
					return;
				SetParamValue(item, ValueToStr(newValue));
			}
			else if (memberType.IsEnum)
			{
				object newValue = value;
				if (!FrmModifyEnum.Modify(paramSettings, ref newValue, memberType))
					return;
				SetParamValue(item, ValueToStr(newValue));
			}
			WriteLocalSettings();
			ShowCurrentSettings();
			// On a port clash, the list has been rebuilt, so the old item is stale. The row is
			// found again by its member, the original value is restored and saved, and the editor
			// reopens. This repeats until the user picks a free port or cancels.
			if (!CheckComPort(oldSettings, member))
			{
				foreach (ListViewItem row in lvSettings.Items)
					if (row.Tag as MemberInfo == member)
						item = row;
				SetParamValue(item, strValue);
				WriteLocalSettings();
				ShowCurrentSettings();
				//Изменить выбранный порт еще раз
				btnModifySettings_Click(sender, e);
			}
		}
		/// <summary>
		/// Returns false and warns the user when the member's COM port is also used by another
		/// settings object. It checks the port of the first table entry for this object, then the
		/// port of the last such entry. For example, if the entries are [A:3, B:5, A:5], checking A
		/// first tests port 3 (free), then port 5, which clashes with B.
		/// </summary>
		private bool CheckComPort(object settings, MemberInfo member)
		{
			SettingsAttribute attr = GetSettingsAttribute(member);
			if (attr == null || attr.Check != SettingsAttribute.CheckSettings.ComPort)
				return true;

			object[] allSettings = null;
			byte[] comPorts = Quarerio.TK_16L.Kernel.Common.GetBusyComPorts(out allSettings);
			// If the busy-port table is missing or the two arrays differ in length, the check
			// passes.
			if (allSettings == null || comPorts == null || allSettings.Length != comPorts.Length)
				return true;
			byte currentPort = 0;
			for (int i = 0; i < allSettings.Length; i++)
			{
				if (allSettings[i] == settings)
				{
					currentPort = comPorts[i];
					break;
				}
			}
			//Проверка на однократное вхождение порта
			for (int i = 0; i < allSettings.Length; i++)
			{
				if (allSettings[i] != settings && comPorts[i] == currentPort)
				{
					SettingsType st = GetSettingsType(allSettings[i]);
					MessageBox.Show(string.Format("Порт COM{0} уже используется. См. \"{1}\"\r\nУстановите другой COM порт", currentPort, SettingsAttribute.EnumToStr(st)), "Изменить", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
			}
			for (int i = allSettings.Length - 1; i >= 0; i--)
			{
				if (allSettings[i] == settings)
				{
					if (currentPort == comPorts[i])
						break;
					currentPort = comPorts[i];
					break;
				}
			}
			for (int i = 0; i < allSettings.Length; i++)
			{
				if (allSettings[i] != settings && comPorts[i] == currentPort)
				{
					SettingsType st = GetSettingsType(allSettings[i]);
					MessageBox.Show(string.Format("Порт COM{0} уже используется. См. \"{1}\"\r\nУстановите другой COM порт", currentPort, SettingsAttribute.EnumToStr(st)), "Изменить", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Reverse lookup from a settings object to its section by comparing references, skipping
		/// enum fields without the attribute. If nothing matches it falls back to TK16L.
		/// </summary>
		private SettingsType GetSettingsType(object settings)
		{
			Type type = typeof (SettingsType);
			FieldInfo[] fields = type.GetFields();
			if (fields == null)
				return SettingsType.TK16L;
			for (int index = 0; index < fields.Length; index++)
			{
				SettingsAttribute attr = GetSettingsAttribute(fields[index]);
				if (attr != null)
				{
					SettingsType st = (SettingsType) fields[index].GetValue(null);
					if (GetSettingsObject(st) == settings)
						return st;
				}
			}
			return SettingsType.TK16L;
		}
		private MemberInfo GetSelectMemberInfo()
		{
			if (lvSettings.SelectedItems == null || lvSettings.SelectedItems.Count == 0)
				return null;
			MemberInfo member = lvSettings.SelectedItems[0].Tag as MemberInfo;
			return member;
		}
		/// <summary>
		/// A member without a SettingsAttribute is editable by everyone. Otherwise WriteAccess
		/// decides, as AccessGranted does.
		/// </summary>
		private bool EnabledModifySelectParam()
		{
			MemberInfo member = GetSelectMemberInfo();
			if (member == null)
				return false;
			SettingsAttribute attr = GetSettingsAttribute(member);
			if (attr == null)
				return true;
			return AccessGranted(attr.WriteAccess);
		}
		/// <summary>
		/// Every numeric primitive, including float, double and decimal, goes to the numeric
		/// editor.
		/// </summary>
		private bool IsDecimalType(Type type)
		{
			if (type == typeof(byte) ||
				type == typeof(sbyte) || 
				type == typeof(ushort) || 
				type == typeof (short) || 
				type == typeof (uint) || 
				type == typeof (int) || 
				type == typeof (ulong) || 
				type == typeof (long) || 
				type == typeof (float) || 
				type == typeof (double) || 
				type == typeof (decimal))
				return true;
			return false;
		}
		private void lvSettings_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (btnModifySettings.Enabled)
				btnModifySettings.PerformClick();
		}
		/// <summary>
		/// Enums are shown through their attribute text, so StrToValue can turn that text back into
		/// the enum.
		/// </summary>
		private String ValueToStr(object value)
		{
			if (value == null)
				return String.Empty;
			if (value.GetType().IsEnum)
				return SettingsAttribute.EnumToStr(value);
			return value.ToString();
		}
		/// <summary>
		/// One asterisk per character, so "abc" becomes "***". Null gives an empty string.
		/// </summary>
		private String ValueToPassword(String value)
		{
			String str = "";
			if (value != null)
				for (int i = 0; i < value.Length; i++)
					str += "*";
			return str;
		}
		/// <summary>
		/// Convert.ChangeType uses the current culture and throws on text that does not parse, for
		/// example "abc" for an int.
		/// </summary>
		private object StrToValue(String text, Type type)
		{
			if (type.IsEnum)
				return SettingsAttribute.StrToEnum(text, type);
			return Convert.ChangeType(text, type);
		}
		private bool GetMemberValue(object settings, MemberInfo member, out object value)
		{
			value = null;
			if (settings == null || member == null)
				return false;
			Type settingsType = settings.GetType();
			if (member.MemberType == MemberTypes.Property)
				value = settingsType.GetProperty(member.Name).GetValue(settings, null);
			else if (member.MemberType == MemberTypes.Field)
				value = settingsType.GetField(member.Name).GetValue(settings);
			else
				return false;
			return true;
		}
		private bool GetMemberType(object settings, MemberInfo member, out Type type)
		{
			type = null;
			if (settings == null || member == null)
				return false;
			Type settingsType = settings.GetType();
			if (member.MemberType == MemberTypes.Property)
				type = settingsType.GetProperty(member.Name).PropertyType;
			else if (member.MemberType == MemberTypes.Field)
				type = settingsType.GetField(member.Name).FieldType;
			else
				return false;
			return true;
		}
		/// <summary>
		/// Only the first SettingsAttribute declared directly on the member or type counts, because
		/// inherited attributes are not searched.
		/// </summary>
		private SettingsAttribute GetSettingsAttribute(ICustomAttributeProvider customAttribute)
		{
			Object[] attributes = customAttribute.GetCustomAttributes(typeof(SettingsAttribute), false);
			if(attributes == null || attributes.Length == 0 || !(attributes[0] is SettingsAttribute))
				return null;
			return (SettingsAttribute)attributes[0];
		}
		private String GetParamName(ListViewItem item)
		{
			if(item.SubItems.Count > 0)
				return item.SubItems[0].Text;
			return string.Empty;
		}
		/// <summary>
		/// The real value lives in the second sub-item's Tag, because the visible text may be
		/// masked.
		/// </summary>
		private String GetParamValue(ListViewItem item)
		{
			if (item.SubItems.Count > 1)
				return Convert.ToString(item.SubItems[1].Tag);
			return string.Empty;
		}
		private void SetParamValue(ListViewItem item, String value)
		{
			SetParamValue(item, value, value);
		}
		/// <summary>
		/// Does nothing for rows without a second column.
		/// </summary>
		private void SetParamValue(ListViewItem item, String value, String caption)
		{
			if (item.SubItems.Count <= 1)
				return;
			item.SubItems[1].Text = caption;
			item.SubItems[1].Tag = value;
		}

		/// <summary>
		/// Splits the list width 60/40 and leaves 7 pixels for the scroll bar. For a width of 398
		/// this gives 238 and 159 - 7 = 152.
		/// </summary>
		private void lvSettings_Resize(object sender, EventArgs e)
		{
			if(lvSettings.Columns.Count != 2)
				return;
			lvSettings.Columns[0].Width = (int)(lvSettings.Width * 0.6);
			lvSettings.Columns[1].Width = (int)(lvSettings.Width * 0.4) - 7; //7 - Vertical scroll bar
		}
	}
}
