using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Quarerio.Common.Shared;
using Quarerio.Energy.Common;
using Quarerio.Energy.IO;
using Quarerio.Energy.TkClient;
using Quarerio.Public;
using Quarerio.Public.Exceptions;
using RemoteAdmin.Client;

namespace ClientTK16L.Modules.Energy
{
	/// <summary>
	/// Модуль энергоучета: чтение описания модуля из контроллера в дерево (точки учета и
	/// счетчики) и запись описания из дерева в контроллер
	/// </summary>
	public partial class EnergyControl : UserControl
	{
		/// <summary>
		/// These delegates match the controller callbacks, so Invoke can re-run each handler on the
		/// UI thread with the same arguments.
		/// </summary>
		private delegate void OnReadInitHandler(ENERGY_STRUCTURE moduleDesc, ErrorCode processErr, TMy_Exception exc);

		private delegate void OnWriteInitHandler(List<TI_SyncResult> tiSyncRes, ErrorCode processErr, TMy_Exception exc);

		private delegate void OnSessionIdUpdateHandler(ErrorCode processErr, TMy_Exception exc);

		/// <summary>
		/// One shared instance serves every panel; each ShowData call moves it into the new owner
		/// and rebinds it through Init.
		/// </summary>
		private static readonly EnergyControl _energyControl = new EnergyControl();

		/// <summary>
		/// Null until Init finds a controller for the params. While it is null, SetButtons keeps
		/// both buttons disabled.
		/// </summary>
		private ControllerBase _controller;

		private IUpdateParams _updateParams;

		private EnergyParams _energyParams = new EnergyParams();

		private FrmProcessSplash _frmProcessSplash;

		/// <summary>
		/// Held from SessionIdUpdate until OnSessionIdUpdate, which shows it only if the session ID
		/// was confirmed.
		/// </summary>
		private string _messageComplete = string.Empty;

		/// <summary>
		/// Set by the progress window's cancel, and reset only when a read opens that window. A
		/// write never sets it, so OnWriteInit does not check it.
		/// </summary>
		private bool _isCancel;

		// The points btnWrite_Click wrote; the XML write reports no list to count them by.
		private int _countWritten;

		public EnergyControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Null owner or params leaves the panel untouched.
		/// </summary>
		public static void ShowData(Control ownerControl, ref EnergyParams energyParams, IUpdateParams updateParams)
		{
			if (ownerControl == null || energyParams == null)
			{
				return;
			}
			// Adding the shared instance takes it out of its previous parent, since a control has
			// only one parent.
			ownerControl.Controls.Clear();
			ownerControl.Controls.Add(_energyControl);
			_energyControl.Dock = DockStyle.Fill;
			_energyControl.Init(ref energyParams, updateParams);
		}

		/// <summary>
		/// Replaces the points of the controller's Energy node by the measuring points (TI) of the
		/// description, each with its meters, and keeps the description in the Energy params for
		/// the next write. Does nothing if the controller has no Energy node.
		/// </summary>
		public static void FillEnergyItems(ENERGY_STRUCTURE energy, ControllerBase controller)
		{
			if (energy == null || controller == null)
			{
				return;
			}
			// The Energy node is looked up under the controller's own node, not directly under the
			// root.
			Item itemEnergy = Common.GetChildItem(Config.Params.RootItem, controller);
			itemEnergy = Common.GetChildItem(itemEnergy, ItemType.Energy);
			if (itemEnergy == null)
			{
				return;
			}
			// If the node's params are not EnergyParams, the description is not kept, but the
			// points below are still replaced.
			EnergyParams energyParams = itemEnergy.ItemParams as EnergyParams;
			if (energyParams != null)
			{
				energyParams.InitEnergy = energy;
			}
			// Only point children are removed. Any other child of the Energy node stays in place.
			itemEnergy.Items.RemoveAll(item => item.ItemType == ItemType.PointEnergy);
			// A null LIST_TI leaves the node with no points.
			for (int i = 0; energy.LIST_TI != null && i < energy.LIST_TI.Count; i++)
			{
				ENERGY_STRUCTURE.ENERGY_TI ti = energy.LIST_TI[i];
				PointEnergyParams pointParams = new PointEnergyParams();
				pointParams.ID = ti.PROP_.OTHER.SYSTEM_ID_3136;
				pointParams.Description = ti.PROP_.OTHER.LINE_NAME_3136;
				pointParams.CoefTransfI1 = (int) ti.PROP_.COEFF.I_PRIMARY_3136;
				pointParams.CoefTransfI2 = (int) ti.PROP_.COEFF.I_SECONDARY_3136;
				pointParams.CoefTransfU1 = (int) ti.PROP_.COEFF.U_PRIMARY_3136;
				pointParams.CoefTransfU2 = (int) ti.PROP_.COEFF.U_SECONDARY_3136;
				Item itemPoint;
				// A point that AddPoint refuses is skipped together with all its meters.
				if (!Common.AddPoint(itemEnergy, pointParams, false, out itemPoint))
				{
					continue;
				}
				for (int j = 0; ti.LIST_METERS != null && j < ti.LIST_METERS.Count; j++)
				{
					ENERGY_STRUCTURE.ENERGY_TI.ENERGY_METER meter = ti.LIST_METERS[j];
					MeterEnergyParams meterParams = new MeterEnergyParams();
					// A type code with no enum name still casts and is kept as a bare number.
					meterParams.MeterType = (enum_Energy_Meter_Type) meter.PROP_.OTHER.METER_TYPE_3082;
					meterParams.SerialNumber = meter.PROP_.OTHER.METER_FACTORY_NUMBER_3082;
					meterParams.LinkNumber = meter.PROP_.LINK_PARAM.METER_LINK_NUMBER_3082;
					meterParams.Password = meter.PROP_.LINK_PARAM.METER_PASSWORD_3082;
					meterParams.LinkParams = meter.PROP_.LINK_PARAM.METER_LINK_PARAMS_3082_PROTOCOL_FORMAT;
					meterParams.InputDateTime = meter.PROP_.OTHER.IN_DT_3082;
					meterParams.OutputDateTime = meter.PROP_.OTHER.OUT_DT_3082;
					// Only the first TK link is read. Without one, every TK setting below keeps
					// the MeterEnergyParams default.
					if (meter.LINK_TO_TK != null && meter.LINK_TO_TK.LIST_TK != null && meter.LINK_TO_TK.LIST_TK.Count > 0)
					{
						ENERGY_STRUCTURE.ENERGY_TI.ENERGY_METER.METER_LINK_TO_TK.TK.TK_PROP.TK_TK tk = meter.LINK_TO_TK.LIST_TK[0].PROP_.TK;
						meterParams.PhoneNumber = tk.TK_PHONENUMBER;
						meterParams.CorrectTime = tk.DO_TIME_SYNC_3168 > 0;
						meterParams.MaxDeltaDT = tk.MAX_DT_DELTA_3168;
						meterParams.MinDeltaDT = tk.MIN_DT_DELTA_3168;
						meterParams.DelayReadLastHalfHour = tk.SUBHOUR_READ_DELAY_3168;
						meterParams.DataLivePeriodCommon = tk.DATA_LIVE_PERIOD_COMMON_3168;
						// True whenever the description carries variable channels. GetListTI keeps
						// those channels only while this stays set.
						meterParams.ReadNminProfile = meter.CHANELS_VARIABLE != null;
						meterParams.DataLiveNminProfile = tk.DATA_LIVE_PERIOD_VARIABLE_3168;
						meterParams.ReadDataPeriodMin = tk.READ_COMMERCIAL_DATA_PERIOD_MIN;
						meterParams.ReadDataTryCount = tk.READ_COMMERCIAL_DATA_TRY_COUNT;
						// the description holds the drums' and journal's periods in seconds, the panel in minutes
						meterParams.ReadDrumsPeriodMin = tk.REFRESH_RATE_DRUMS_3168 / 60;
						// Integer division drops the remainder: 900 s gives 15, but 90 s gives 1,
						// which GetListTI writes back as 60.
						meterParams.ReadEventsPeriodMin = tk.REFRESH_RATE_JOURNAL_3168 / 60;
						// a line that is absent ("" in the description) is "Нет" for a reserve line
						meterParams.LineAddressMain = tk.METER_COMMERCIAL_COMMON_CHANNEL_3168 ?? new Quarerio.Protocols.TK16LEnergy.LineAddress();
						// A reserve line is in use exactly when the description has one. A missing
						// line is replaced by a default LineAddress, so the panel always has an
						// object to edit.
						meterParams.UseReserve = tk.METER_COMMERCIAL_RESERV_CHANNEL_3168 != null;
						meterParams.LineAddressReserve = tk.METER_COMMERCIAL_RESERV_CHANNEL_3168 ?? new Quarerio.Protocols.TK16LEnergy.LineAddress();
						meterParams.LineAddressMainCurrent = tk.METER_QUAL_COMMON_CHANNEL_3168 ?? new Quarerio.Protocols.TK16LEnergy.LineAddress();
						meterParams.UseReserveCurrent = tk.METER_QUAL_RESERV_CHANNEL_3168 != null;
						meterParams.LineAddressReserveCurrent = tk.METER_QUAL_RESERV_CHANNEL_3168 ?? new Quarerio.Protocols.TK16LEnergy.LineAddress();
						// mode None (0) means no current values are sent
						meterParams.SendCurrent = tk.QUAL_MODE_3168 != 0;
						meterParams.ModeCurrent = (Quarerio.Protocols.TK16LEnergy.QualityRequestMode) tk.QUAL_MODE_3168;
						meterParams.PeriodCurrent = tk.QUAL_REFRESH_TIME_3168;
					}
					Item itemMeter;
					Common.AddMeter(itemPoint, meterParams, false, out itemMeter);
				}
			}
			// Main.This is null when there is no main window, and the tree is then not redrawn.
			if (Main.This != null)
			{
				Main.This.ShowConfig();
			}
		}

		/// <summary>
		/// Builds the description to write from the tree: each point and meter keeps the entry
		/// read from the controller with the same ID or serial number, with the values edited in
		/// the tree written over it; a point or meter added in the tree starts from a new entry.
		/// </summary>
		private List<ENERGY_STRUCTURE.ENERGY_TI> GetListTI()
		{
			// Returned empty when the Energy node is missing. In that case btnWrite_Click sends a
			// description with no points.
			List<ENERGY_STRUCTURE.ENERGY_TI> list = new List<ENERGY_STRUCTURE.ENERGY_TI>();
			Item itemEnergy = Common.GetChildItem(Config.Params.RootItem, _energyParams);
			if (itemEnergy == null)
			{
				return list;
			}
			// With no description read yet, every point and meter starts from a new entry.
			ENERGY_STRUCTURE init = _energyParams.InitEnergy ?? new ENERGY_STRUCTURE();
			// Points are written in tree order, not in the order they were read.
			foreach (Item itemPoint in itemEnergy.Items)
			{
				PointEnergyParams pointParams = itemPoint.ItemParams as PointEnergyParams;
				if (itemPoint.ItemType != ItemType.PointEnergy || pointParams == null)
				{
					continue;
				}
				ENERGY_STRUCTURE.ENERGY_TI ti = init.LIST_TI == null ? null :
					init.LIST_TI.Find(t => t.PROP_.OTHER.SYSTEM_ID_3136 == pointParams.ID);
				// Taken before LIST_METERS is replaced below, so meters can still be matched
				// against those read.
				List<ENERGY_STRUCTURE.ENERGY_TI.ENERGY_METER> oldMeters = ti != null ? ti.LIST_METERS : null;
				if (ti == null)
				{
					ti = new ENERGY_STRUCTURE.ENERGY_TI();
				}
				ti.PROP_.OTHER.SYSTEM_ID_3136 = pointParams.ID;
				ti.PROP_.OTHER.LINE_NAME_3136 = pointParams.Description;
				ti.PROP_.COEFF.I_PRIMARY_3136 = pointParams.CoefTransfI1;
				ti.PROP_.COEFF.I_SECONDARY_3136 = pointParams.CoefTransfI2;
				ti.PROP_.COEFF.U_PRIMARY_3136 = pointParams.CoefTransfU1;
				ti.PROP_.COEFF.U_SECONDARY_3136 = pointParams.CoefTransfU2;
				// Meters of the entry that are not in the tree are left out of the description.
				ti.LIST_METERS = new List<ENERGY_STRUCTURE.ENERGY_TI.ENERGY_METER>();
				foreach (Item itemMeter in itemPoint.Items)
				{
					MeterEnergyParams meterParams = itemMeter.ItemParams as MeterEnergyParams;
					if (itemMeter.ItemType != ItemType.MeterEnergy || meterParams == null)
					{
						continue;
					}
					ENERGY_STRUCTURE.ENERGY_TI.ENERGY_METER meter = oldMeters == null ? null :
						oldMeters.Find(m => m.PROP_.OTHER.METER_FACTORY_NUMBER_3082 == meterParams.SerialNumber);
					if (meter == null)
					{
						meter = new ENERGY_STRUCTURE.ENERGY_TI.ENERGY_METER();
						// a meter with no link to the TK is dropped when the description is read
						meter.LINK_TO_TK.LIST_TK.Add(new ENERGY_STRUCTURE.ENERGY_TI.ENERGY_METER.METER_LINK_TO_TK.TK { ACT = 1 });
					}
					meter.ParentTI = ti;
					meter.PROP_.OTHER.METER_TYPE_3082 = (int) meterParams.MeterType;
					meter.PROP_.OTHER.METER_FACTORY_NUMBER_3082 = meterParams.SerialNumber;
					meter.PROP_.OTHER.IN_DT_3082 = meterParams.InputDateTime;
					meter.PROP_.OTHER.OUT_DT_3082 = meterParams.OutputDateTime;
					meter.PROP_.LINK_PARAM.METER_LINK_NUMBER_3082 = meterParams.LinkNumber;
					meter.PROP_.LINK_PARAM.METER_PASSWORD_3082 = meterParams.Password;
					// A new meter got its TK entry just above. A meter taken from the read
					// description is expected to carry one, since meters without it are dropped on
					// reading.
					ENERGY_STRUCTURE.ENERGY_TI.ENERGY_METER.METER_LINK_TO_TK.TK.TK_PROP.TK_TK tk = meter.LINK_TO_TK.LIST_TK[0].PROP_.TK;
					tk.TK_PHONENUMBER = meterParams.PhoneNumber;
					tk.DO_TIME_SYNC_3168 = meterParams.CorrectTime ? 1 : 0;
					tk.MAX_DT_DELTA_3168 = meterParams.MaxDeltaDT;
					tk.MIN_DT_DELTA_3168 = meterParams.MinDeltaDT;
					tk.SUBHOUR_READ_DELAY_3168 = meterParams.DelayReadLastHalfHour;
					tk.DATA_LIVE_PERIOD_COMMON_3168 = meterParams.DataLivePeriodCommon;
					// the panel gives no integration period for a new N-min profile: only the one read is kept
					meter.CHANELS_VARIABLE = meterParams.ReadNminProfile ? meter.CHANELS_VARIABLE : null;
					tk.DATA_LIVE_PERIOD_VARIABLE_3168 = meterParams.DataLiveNminProfile;
					tk.READ_COMMERCIAL_DATA_PERIOD_MIN = meterParams.ReadDataPeriodMin;
					tk.READ_COMMERCIAL_DATA_TRY_COUNT = meterParams.ReadDataTryCount;
					// Back to seconds: 15 min is written as 900.
					tk.REFRESH_RATE_DRUMS_3168 = meterParams.ReadDrumsPeriodMin * 60;
					tk.REFRESH_RATE_JOURNAL_3168 = meterParams.ReadEventsPeriodMin * 60;
					meter.PROP_.LINK_PARAM.METER_LINK_PARAMS_3082_PROTOCOL_FORMAT = meterParams.LinkParams;
					// the TK_TK setters keep the string form written to the description in step
					tk.METER_COMMERCIAL_COMMON_CHANNEL_3168 = meterParams.LineAddressMain;
					// Null when unused, so reading the description back gives UseReserve false.
					tk.METER_COMMERCIAL_RESERV_CHANNEL_3168 = meterParams.UseReserve ? meterParams.LineAddressReserve : null;
					// the current values' lines apply only while they are sent (the panel disables them otherwise)
					tk.METER_QUAL_COMMON_CHANNEL_3168 = meterParams.SendCurrent ? meterParams.LineAddressMainCurrent : null;
					tk.METER_QUAL_RESERV_CHANNEL_3168 = meterParams.SendCurrent && meterParams.UseReserveCurrent ? meterParams.LineAddressReserveCurrent : null;
					// Mode 0 when nothing is sent, which reading turns back into SendCurrent
					// false.
					tk.QUAL_MODE_3168 = meterParams.SendCurrent ? (int) meterParams.ModeCurrent : 0;
					// The period is written even when current values are not sent.
					tk.QUAL_REFRESH_TIME_3168 = meterParams.PeriodCurrent;
					ti.LIST_METERS.Add(meter);
				}
				list.Add(ti);
			}
			return list;
		}

		private void btnRead_Click(object sender, EventArgs e)
		{
			// Set only once the request is accepted and the timer runs. Until then, finally calls
			// Complete, which re-enables the buttons and disconnects.
			bool flag = false;
			try
			{
				Common.Log(string.Format("Чтение описания модуля энергоучета, LineInfoTK16L={0}, AnswerTimeout={1}, MaxPortionSize={2}", _controller.LineInfoTK16L, _controller.AnswerTimeout, Common.GetMaxPortionSize(_controller)));
				SetButtons(false);
				if (!_controller.Connected && !_controller.Connect(true))
				{
					return;
				}
				// Attached before the request, so an answer that arrives at once finds the
				// handler.
				_controller.OnReadInitHnd = OnReadInit;
				if (!_controller.ClientEnergy.GetModuleDescription(Common.GetMaxPortionSize(_controller), OnProgress))
				{
					Common.LogError("Ошибка чтения описания модуля энергоучета");
				}
				else
				{
					// Opens the progress window and clears _isCancel for this read.
					RestartTimeout(true);
					flag = true;
				}
			}
			catch (Exception ex)
			{
				Common.ShowException("Чтение описания модуля энергоучета", ex);
			}
			finally
			{
				if (!flag)
				{
					Complete();
				}
			}
		}

		private void btnWrite_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show("Сохранить описание модуля энергоучета в TK16L ?", "Сохранение", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
			{
				return;
			}
			bool flag = false;
			try
			{
				Common.Log(string.Format("Сохранение описания модуля энергоучета, LineInfoTK16L={0}, AnswerTimeout={1}", _controller.LineInfoTK16L, _controller.AnswerTimeout));
				SetButtons(false);
				// The description read is reused, so parts not edited in the tree are written back
				// as read. Its LIST_TI is replaced in place inside InitEnergy.
				ENERGY_STRUCTURE energy = _energyParams.InitEnergy ?? new ENERGY_STRUCTURE();
				// Built before connecting, so a failure here ends without opening a connection.
				energy.LIST_TI = GetListTI();
				// Kept for the success message when the answer carries no per-point results.
				_countWritten = energy.LIST_TI.Count;
				if (!_controller.Connected && !_controller.Connect(true))
				{
					return;
				}
				_controller.OnWriteInitHnd = OnWriteInit;
				if (!_controller.ClientEnergy.SyncDescriptionDirectXml(energy))
				{
					Common.LogError("Ошибка сохранения описания модуля энергоучета");
				}
				else
				{
					RestartTimeout(false);
					flag = true;
				}
			}
			catch (Exception ex)
			{
				Common.ShowException("Сохранение описания модуля энергоучета", ex);
			}
			finally
			{
				if (!flag)
				{
					Complete();
				}
			}
		}

		/// <summary>
		/// Each portion restarts the timer, so the timeout limits silence between portions.
		/// </summary>
		private void OnProgress(int readed, int total)
		{
			if (InvokeRequired)
			{
				// BeginInvoke does not block the reading thread while the UI updates.
				BeginInvoke(new GetModuleDescProgressDelegate(OnProgress), readed, total);
				return;
			}
			RestartTimeout(false);
			if (_frmProcessSplash != null && total > 0)
			{
				// A total of 0 is skipped to avoid division by zero, and Math.Min caps the bar at
				// 100. For example, 30 of 120 shows 25.
				_frmProcessSplash.ShowInfo("Чтение описания модуля энергоучета", Math.Min(100, readed*100/total));
			}
		}

		private void OnCancel()
		{
			// Set before disconnecting, so an OnReadInit arriving afterwards drops the
			// description.
			_isCancel = true;
			StopTimeout();
			if (_controller.ClientManager.Connected)
			{
				_controller.Disconnect();
			}

			Complete();
		}

		private void OnReadInit(ENERGY_STRUCTURE moduleDesc, ErrorCode processErr, TMy_Exception exc)
		{
			if (InvokeRequired)
			{
				OnReadInitHandler method = OnReadInit;
				// Invoke blocks the calling thread until the handler has run on the UI thread.
				Invoke(method, moduleDesc, processErr, exc);
				return;
			}
			try
			{
				Common.Log(string.Format("Завершение чтения описания модуля энергоучета, Exception={0}, ErrorCode={1}, IsCancel={2}", (exc != null) ? exc.Message : string.Empty, (int)processErr, _isCancel));
				// Stopping the timer first keeps a timeout from firing during handling. It also
				// closes the progress window.
				StopTimeout();
				if (_isCancel)
				{
					// A cancelled read shows nothing, and finally still runs Complete.
					return;
				}
				if (exc != null)
				{
					Common.ShowException("Чтение описания модуля энергоучета", exc);
					return;
				}
				if (processErr != ErrorCode.OK)
				{
					Common.LogError(string.Format("Ошибка чтения описания модуля энергоучета, ErrorCode={0}", (int)processErr));
					Common.ShowError(string.Format("Ошибка чтения описания модуля энергоучета.\r\n {0}", ErrorMessage.GetErrorMessage(processErr)));
					return;
				}
				// A null description counts as empty, which removes every point from the tree.
				FillEnergyItems(moduleDesc ?? new ENERGY_STRUCTURE(), _controller);
				// The tree now matches the controller, so it is marked unchanged.
				Common.SetChangeParams(false, _energyParams, ItemType.Energy);
				if (_updateParams != null)
				{
					_updateParams.UpdateParams();
				}
				// Saving the configuration is enabled only after a successful read.
				Config.SaveEnabled = true;
				Common.ShowInfo(string.Format("Чтение описания модуля энергоучета - OK.\r\nКол-во точек учета={0}", moduleDesc != null && moduleDesc.LIST_TI != null ? moduleDesc.LIST_TI.Count : 0));
			}
			catch (Exception ex)
			{
				Common.ShowException("Чтение описания модуля энергоучета", ex);
			}
			finally
			{
				Complete();
			}
		}

		private void OnWriteInit(List<TI_SyncResult> tiSyncRes, ErrorCode processErr, TMy_Exception exc)
		{
			if (InvokeRequired)
			{
				OnWriteInitHandler method = OnWriteInit;
				Invoke(method, tiSyncRes, processErr, exc);
				return;
			}
			// Set once the session ID update has started. From then on, its own callback ends the
			// operation through Complete.
			bool flag = false;
			try
			{
				Common.Log(string.Format("Завершение записи описания модуля энергоучета, Exception={0}, ErrorCode={1}", (exc != null) ? exc.Message : string.Empty, (int)processErr));
				StopTimeout();
				if (exc != null)
				{
					Common.ShowException("Запись описания модуля энергоучета", exc);
					return;
				}
				if (processErr != ErrorCode.OK)
				{
					Common.LogError(string.Format("Ошибка записи описания модуля энергоучета, ErrorCode={0}", (int)processErr));
					Common.ShowError(string.Format("Ошибка записи описания модуля энергоучета.\r\n {0}", ErrorMessage.GetErrorMessage(processErr)));
					return;
				}
				// A point the kernel or the module refused is reported by its ID.
				string refused = string.Empty;
				for (int i = 0; tiSyncRes != null && i < tiSyncRes.Count; i++)
				{
					if (tiSyncRes[i].KernelErrCode != ErrorCode.OK || tiSyncRes[i].ModuleErrCode != ErrorCode.OK)
					{
						// For the same point, a kernel error is reported in preference to a module
						// error.
						refused += string.Format("\r\n{0}: {1}", tiSyncRes[i].TI_ID, ErrorMessage.GetErrorMessage(tiSyncRes[i].KernelErrCode != ErrorCode.OK ? tiSyncRes[i].KernelErrCode : tiSyncRes[i].ModuleErrCode));
					}
				}
				if (refused != string.Empty)
				{
					Common.ShowError("Ошибка записи точек учета:" + refused);
					// Any refused point stops here: the tree stays marked changed and no session
					// ID is written.
					return;
				}
				Common.SetChangeParams(false, _energyParams, ItemType.Energy);
				if (_updateParams != null)
				{
					_updateParams.UpdateParams();
				}
				flag = true;
				// The count comes from the results when there are any, otherwise from the points
				// sent.
				SessionIdUpdate(string.Format("Запись описания модуля энергоучета - OK.\r\nКол-во точек учета={0}", tiSyncRes != null ? tiSyncRes.Count : _countWritten));
			}
			catch (Exception ex)
			{
				Common.ShowException("Запись описания модуля энергоучета", ex);
			}
			finally
			{
				if (!flag)
				{
					Complete();
				}
			}
		}

		/// <summary>
		/// A write ends by stamping a session ID; the success text is shown once it is confirmed.
		/// </summary>
		private void SessionIdUpdate(string messageComplete)
		{
			bool flag = false;
			try
			{
				// The ID is the fixed prefix followed by the local time to milliseconds, with a
				// two-digit year.
				string text = string.Format("ConfigTK16L, {0:dd.MM.yy HH:mm:ss.fff}", DateTime.Now);
				Common.Log(string.Format("Обновление идентификатора сессии, SessionID={0}", text));
				// Stored before the request so OnSessionIdUpdate can show it.
				_messageComplete = messageComplete;
				_controller.OnSessionIdUpdateHnd = OnSessionIdUpdate;
				if (!_controller.ClientEnergy.SetSessionId(text))
				{
					Common.LogError("Ошибка обновления идентификатора сессии");
				}
				else
				{
					RestartTimeout(false);
					flag = true;
				}
			}
			catch (Exception ex)
			{
				Common.ShowException("Обновление идентификатора сессии", ex);
			}
			finally
			{
				if (!flag)
				{
					Complete();
				}
			}
		}

		private void OnSessionIdUpdate(ErrorCode processErr, TMy_Exception exc)
		{
			if (InvokeRequired)
			{
				OnSessionIdUpdateHandler method = OnSessionIdUpdate;
				Invoke(method, processErr, exc);
				return;
			}
			try
			{
				StopTimeout();
				if (exc != null)
				{
					Common.ShowException("Обновление идентификатора сессии", exc);
					return;
				}
				if (processErr != ErrorCode.OK)
				{
					Common.ShowError(string.Format("Ошибка обновления идентификатора сессии.\r\n {0}", ErrorMessage.GetErrorMessage(processErr)));
					return;
				}
				Common.ShowInfo(_messageComplete);
			}
			catch (Exception ex)
			{
				Common.ShowException("Обновление идентификатора сессии", ex);
			}
			finally
			{
				Complete();
			}
		}

		private void tmTimeout_Tick(object sender, EventArgs e)
		{
			StopTimeout();
			if (_controller != null)
			{
				Common.ShowError("Нет ответа");
				Complete();
			}
		}

		/// <summary>
		/// One second over the answer timeout. Only reading opens the progress window, which can
		/// cancel it.
		/// </summary>
		private void RestartTimeout(bool startProgress)
		{
			// Disabling first restarts the countdown from zero.
			tmTimeout.Enabled = false;
			// For example, an AnswerTimeout of 5000 gives 6000 ms.
			tmTimeout.Interval = _controller.AnswerTimeout + 1000;
			tmTimeout.Enabled = true;
			if (startProgress)
			{
				_isCancel = false;
				if (_frmProcessSplash != null)
				{
					// A window left from an earlier read is disposed before a new one is opened.
					_frmProcessSplash.Dispose();
				}
				_frmProcessSplash = new FrmProcessSplash(string.Empty, OnCancel);
				_frmProcessSplash.ShowInfo("Чтение описания модуля энергоучета", 0);
				_frmProcessSplash.Show(Main.This, false);
			}
		}

		private void StopTimeout()
		{
			tmTimeout.Enabled = false;
			// This also closes a read's progress window, so any answer or timeout removes it.
			if (_frmProcessSplash != null)
			{
				_frmProcessSplash.Dispose();
				_frmProcessSplash = null;
			}
		}

		private void Complete()
		{
			SetButtons(true);
			if (_controller != null)
			{
				// All three callbacks are detached, whichever operation was running.
				_controller.OnReadInitHnd = null;
				_controller.OnWriteInitHnd = null;
				_controller.OnSessionIdUpdateHnd = null;
				// Unlike JournalMeterControl, this disconnects even while other work is in
				// process.
				if (_controller.ClientManager.Connected)
				{
					_controller.Disconnect();
				}
			}
		}

		/// <summary>
		/// Reading is always allowed; saving needs Admin or Support.
		/// </summary>
		private void SetButtons(bool enabled)
		{
			UserType userType = Config.Params.UserType;
			Common.SetEnabled(btnRead, enabled && _controller != null);
			Common.SetEnabled(btnWrite, enabled && _controller != null && (userType == UserType.Admin || userType == UserType.Support));
		}

		private void Init(ref EnergyParams energyParams, IUpdateParams updateParams)
		{
			_energyParams = energyParams;
			_updateParams = updateParams;
			// A null controller leaves both buttons disabled.
			_controller = Common.GetController(_energyParams);
			SetButtons(true);
		}
	}
}
