/*
 * Lets the user view, reset, read from the device and write back a set of settings, edited in a
 * PropertyGrid dialog and carried as Modbus RTU frames over a Remote_IP485_Port. ShowConfig
 * creates the form and stores a fallback IP address. On Load, and after each reset or successful
 * read, the grid is bound to the static _editConfig, so edits persist from one opening of the
 * dialog to the next within the process. A read opens a port from the config's LinkParams, sends
 * an info request (function 17), then reads 24 holding registers and decodes them into a new
 * EditConfig. A write sends one write-single-register frame per parameter and stops at the first
 * missing or bad reply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows.Forms;
using Quarerio.Common;
using Quarerio.Common.SerialPort_IP485;
using Quarerio.Common.Shared;
using ClientTK16L.PropertyGrid;
using Quarerio.DM.TMDA.Protocol;

namespace ClientTK16L.Modules.PIKA16
{
    /// <summary>
    /// Конфигурация ПИК А16
    /// </summary>
    public class ConfigPIKA16 : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnReadConfig;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.PropertyGrid propsConfig;
        private System.Windows.Forms.Button btnDefault;
        private System.Windows.Forms.Button btnSaveConfig;
        //
        /// <summary>
        /// Адрес подключенного устройства
        /// </summary>
        private string _ipAddress = string.Empty;
        /// <summary>
        /// Буфер получения данных
        /// </summary>
        private byte[] _buffer = new byte[300];
        //
        public ConfigPIKA16()
        {
            // Builds the controls and wires the Load, PropertyValueChanged and button Click
            // handlers, so RefreshConfig first runs when the form loads.
            this.InitializeComponent();
        }
        //
        /// <summary>
        /// Показать конфигурационное окно
        /// </summary>
        /// <param name="ipAddress"></param>
        public static void ShowConfig(string ipAddress)
        {
            // Init must run before ShowDialog, which blocks until the dialog closes. The button
            // handlers call OpenPort, which falls back to the stored address for every line type
            // except IP485.
            ConfigPIKA16 form = new ConfigPIKA16();
            form.Init(ipAddress);
            form.ShowDialog();
        }
        //
        private void Init(string ipAddress)
        {
            _ipAddress = ipAddress;
        }
        //
        private void ConfigPIKA16_Load(object sender, EventArgs e)
        {
            // Binds the grid to the static _editConfig, so a second opening of the dialog shows
            // the values left by the previous one rather than defaults.
            this.RefreshConfig();
        }
        //
        private void propsConfig_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Redraws the grid so values changed as a side effect of a setter appear at once, such
            // as the delays that are recomputed when BaudRate or Parity is edited.
            this.propsConfig.Refresh();
        }
        //
        private void btnDefault_Click(object sender, EventArgs e)
        {
            // Replaces the shared config with defaults, link parameters included, so the
            // connection settings also return to their initial values.
            _editConfig = new EditConfig();
            this.RefreshConfig();
        }
        //
        private void btnReadConfig_Click(object sender, EventArgs e)
        {
            // The previous cursor is kept so the finally block can restore it whether the read
            // succeeds, fails or throws.
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            //
            this.btnReadConfig.Enabled = false;
            //
            try
            {
                CommandResult commandResult;
                EditConfig config;
                // The read uses the link parameters currently shown in the grid. On any result
                // other than OK the handler returns before touching _editConfig.
                this.ReadConfig(_editConfig.LinkParams, out commandResult, out config);
                //
                if (commandResult == CommandResult.NotAnswer || commandResult == CommandResult.None)
                {
                    // Reached when either of the two requests got an empty reply.
                    Common.ShowError("Нет ответа от ПИК А16");
                    return;
                }
                //
                if (commandResult == CommandResult.IncorrectAnswer)
                {
                    // Reached when a reply had the wrong address, function code or CRC, or held
                    // register data that failed to decode.
                    Common.ShowError("Некорректный ответ от ПИК А16");
                    return;
                }
                //
                config.LinkParams = _editConfig.LinkParams;
                // DecodeReadConfig creates its config with default link parameters, so the line
                // above copies the current connection settings in before the read config replaces
                // the shared one.
                _editConfig = config;
                this.RefreshConfig();
                //
                Common.ShowInfo("Чтение параметров ПИК А16 - ОК");
            }
            catch (Exception ex)
            {
                // Exceptions from opening or using the port end up here. ReadConfig has already
                // closed an open port in its own finally block.
                Common.ShowException("Чтение параметров ПИК А16", ex);
            }
            finally
            {
                // Runs on every path, including the early returns after an error message, so the
                // button never stays disabled.
                this.btnReadConfig.Enabled = true;
                Cursor.Current = oldCursor;
            }
        }
        //
        private void btnSaveConfig_Click(object sender, EventArgs e)
        {
            // Writing changes the device, so nothing is sent unless the user confirms with OK.
            if (MessageBox.Show("Записать параметры ПИК А16 ?", "Сохранение",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
            {
                return;
            }
            //
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            //
            this.btnSaveConfig.Enabled = false;
            //
            try
            {
                CommandResult commandResult;
                // Sends every parameter in the shared config, including values typed into the grid
                // that were never read from the device.
                this.WriteConfig(_editConfig, out commandResult);
                //
                if (commandResult == CommandResult.NotAnswer || commandResult == CommandResult.None)
                {
                    Common.ShowError("Нет ответа от ПИК А16");
                    return;
                }
                //
                if (commandResult == CommandResult.IncorrectAnswer)
                {
                    // Registers written before the failing one keep their new values; nothing is
                    // undone.
                    Common.ShowError("Некорректный ответ от ПИК А16");
                    return;
                }
                //
                Common.ShowInfo("Запись параметров ПИК А16 - ОК");
            }
            catch (Exception ex)
            {
                Common.ShowException("Запись параметров ПИК А16", ex);
            }
            finally
            {
                this.btnSaveConfig.Enabled = true;
                Cursor.Current = oldCursor;
            }
        }
        //
        /// <summary>
        /// Запись параметров
        /// </summary>
        /// <param name="config"></param>
        /// <param name="commandResult"></param>
        private void WriteConfig(EditConfig config, out CommandResult commandResult)
        {
            // Logs the full config being written, link parameters included.
            Common.Log(string.Format("ConfigPIKA16.WriteConfig, Config=({0})", EditConfigToStr(config)));
            //
            commandResult = CommandResult.None;
            // Declared outside the try block so the finally block can close a port that opened,
            // even if a later step throws.
            Remote_IP485_Port remotePort = null;
            //
            try
            {
                // If OpenPort throws, remotePort stays null and the finally block skips closing
                // it.
                remotePort = OpenPort(config.LinkParams);
                //
                List<CommandParams> commandParams_l = new List<CommandParams>();
                //
                // Базовый адрес ПИК в сети Modbus
                commandParams_l.Add(new CommandParams() { Address = 0x00, Value = config.BaseAddress });
                //
                // Скорость и четность при передачей
                ushort parityAndBaud = (ushort)((ushort)config.BaudRate & 0x0007);
                // Bits 0–2 of register 1 hold the speed code and bits 6–7 hold the parity code.
                // Example: Baud9600 (3) with Even (1) gives 3 | (1 << 6) = 0x43.
                parityAndBaud |= (ushort)(((ushort)config.Parity & 0x03) << 6);
                commandParams_l.Add(new CommandParams() { Address = 0x01, Value = parityAndBaud });
                //
                // Задержка в приеме байта для определения завершения посылки
                ushort delay = (ushort)(config.ReceiveDelay * 1000 / 100);
                // ReceiveDelay is in milliseconds and is scaled by 1000 / 100 = 10, so the
                // register holds tenths of a millisecond. For example, 4 ms becomes 40, and 4.15
                // ms becomes 41 because the ushort cast truncates.
                commandParams_l.Add(new CommandParams() { Address = 0x02, Value = delay });
                //
                // Задержка в передаче байта
                delay = (ushort)(config.SendDelay * 1000 / 100);
                // Uses the same tenths-of-a-millisecond scale as the receive delay; the default 5
                // ms is sent as 50.
                commandParams_l.Add(new CommandParams() { Address = 0x03, Value = delay });
                //
                // Коэффициенты калибровки ТИТ на соответствующих соответствующих сканерах
                for (int scanerNumber = 0; scanerNumber < 16; scanerNumber++)
                {
                    // The one KoeffKalibrTIT value goes to all 16 registers 0x08–0x17, one per
                    // scanner. DecodeReadConfig reads back only register 0x08.
                    commandParams_l.Add(new CommandParams() {
                        Address = (ushort)(0x08 + scanerNumber), Value = config.KoeffKalibrTIT });
                }
                //
                // Запись параметров
                for (int i = 0; i < commandParams_l.Count; i++)
                {
                    // Each frame is rebuilt in the shared _buffer from one register address and
                    // value, with the Modbus address from the link parameters.
                    byte[] cmnd = this.CommandWriteConfig(commandParams_l[i].Address, commandParams_l[i].Value, config.LinkParams);
                    //
                    byte[] answer;
                    // SendCommand does one write and one read. An empty answer means nothing came
                    // back.
                    this.SendCommand(remotePort, cmnd, out answer);
                    //
                    if (answer.Length == 0)
                    {
                        // Stops at the first register without a reply, so the remaining registers
                        // are never sent.
                        commandResult = CommandResult.NotAnswer;
                        Common.LogError("ConfigPIKA16.WriteConfig - Fail, Not answer");
                        return;
                    }
                    //
                    if (!this.DecodeWriteConfig(answer, config.LinkParams))
                    {
                        // A reply failing the address, function or CRC check ends the write here,
                        // with the same partial effect as a missing reply.
                        commandResult = CommandResult.IncorrectAnswer;
                        Common.LogError("ConfigPIKA16.WriteConfig - Fail, Incorrect answer");
                        return;
                    }
                }
                //
                commandResult = CommandResult.OK;
            }
            finally
            {
                // Closes only a port that was created and is still open, so this also runs safely
                // after an early return.
                if (remotePort != null && remotePort.IsOpen)
                {
                    remotePort.Close();
                }
            }
            //
            Common.Log(string.Format("ConfigPIKA16.WriteConfig - OK, CommandResult={0}", commandResult.EnumToStr()));
        }
        //
        /// <summary>
        /// Открыть порт
        /// </summary>
        /// <param name="linkParams"></param>
        /// <returns></returns>
        private Remote_IP485_Port OpenPort(EditLinkParams linkParams)
        {
            // IP485 lines use the address from the link parameters; every other line type uses the
            // address passed to ShowConfig.
            string ipAddress = _ipAddress;
            if (linkParams.LineType == LineType.IP485) { ipAddress = linkParams.IPAddress; }
            // The TCP port depends on line type and number; for non-RS232 lines it also depends on
            // the device type.
            ushort tcpPort = this.GetTcpPort(linkParams.LineType, linkParams.LineNumber, linkParams.DeviceType);
            // The LineNumber members have values 1–4, and that byte is what the port receives as
            // its line number.
            Remote_IP485_Port remotePort = new Remote_IP485_Port(ipAddress, tcpPort, (byte)linkParams.LineNumber, true);
            // Open may throw. The callers handle that in their try/finally and in the click
            // handlers' catch.
            remotePort.Open();
            //
            uint linkSpeed;
            Parity linkParity;
            // GetParams turns the link's enum values into a numeric speed and a
            // System.IO.Ports.Parity. If the speed string does not parse, 9600 is used.
            linkParams.GetParams(out linkSpeed, out linkParity);
            //
            // Установка параметров канала
            remotePort.SetReadPortSettings((int)linkSpeed, 8, StopBits.One, linkParity, true, true, true);
            //
            // Установка таймаутов
            remotePort.SetPortTimeouts(50, 0, 3000, 0, uint.MaxValue);
            //
            return remotePort;
        }
        //
        /// <summary>
        /// Получить TCP порт подключения
        /// </summary>
        /// <param name="lineType"></param>
        /// <param name="lineNumber"></param>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        private ushort GetTcpPort(LineType lineType, ConfigPIKA16.LineNumber lineNumber, DeviceType deviceType)
        {
            // RS232 lines map to fixed ports, counting down by 1000 from 10000: Line1 gives 9000,
            // Line2 8000 and Line4 6000. Device type is ignored for them.
            if (lineType == LineType.RS232)
            {
                return (ushort)(10000 - (ushort)lineNumber * 1000);
            }
            //
            return Common.GetTcpPort((byte)lineNumber, deviceType);
        }
        //
        private static EditConfig _editConfig = new EditConfig();
        //
        /// <summary>
        /// Обновить конфигурацию
        /// </summary>
        private void RefreshConfig()
        {
            // SelectedObject is reassigned because _editConfig may now be a different instance
            // after a reset or a read; Refresh then redraws the grid.
            propsConfig.SelectedObject = _editConfig;
            propsConfig.Refresh();
        }
        //
        /// <summary>
        /// Чтение параметров
        /// </summary>
        /// <param name="linkParams"></param>
        /// <param name="commandResult"></param>
        /// <param name="config"></param>
        private void ReadConfig(EditLinkParams linkParams, out CommandResult commandResult, out EditConfig config)
        {
            Common.Log(string.Format("ConfigPIKA16.ReadConfig, LinkParams=({0})", EditLinkParamsToStr(linkParams)));
            //
            commandResult = CommandResult.None;
            // config stays null on every failure path, so callers must check commandResult before
            // using it. The closing log line runs only after a successful read.
            config = null;
            Remote_IP485_Port remotePort = null;
            //
            try
            {
                // Both requests share this single open port; it is closed in the finally block
                // however the method exits.
                remotePort = OpenPort(linkParams);
                //
                // Чтение информации о ПИК А16
                //
                byte[] cmnd = this.CommandReadInfo(linkParams);
                //
                byte[] answer;
                // The info request only confirms that a device at this Modbus address answers with
                // function 17. The payload of that reply is not decoded.
                this.SendCommand(remotePort, cmnd, out answer);
                //
                if (answer.Length == 0)
                {
                    // The configuration read is never attempted when the info request got no
                    // reply.
                    commandResult = CommandResult.NotAnswer;
                    Common.LogError("ConfigPIKA16.ReadConfig - Fail, Not answer");
                    return;
                }
                //
                if (!this.DecodeReadInfo(answer, linkParams))
                {
                    // A wrong address, function or CRC in the info reply stops the read before the
                    // register request is sent.
                    commandResult = CommandResult.IncorrectAnswer;
                    Common.LogError("ConfigPIKA16.ReadConfig - Fail, Incorrect answer");
                    return;
                }
                //
                // Чтение параметров ПИК А16
                //
                cmnd = this.CommandReadConfig(linkParams);
                //
                this.SendCommand(remotePort, cmnd, out answer);
                //
                if (answer.Length == 0)
                {
                    // The device answered the info request but sent nothing back for the register
                    // read.
                    commandResult = CommandResult.NotAnswer;
                    Common.LogError("ConfigPIKA16.ReadConfig - Fail, Not answer");
                    return;
                }
                //
                if (!this.DecodeReadConfig(answer, linkParams, out config))
                {
                    // A failed decode still leaves a non-null config in the out parameter, but the
                    // caller ignores it because the result is not OK.
                    commandResult = CommandResult.IncorrectAnswer;
                    Common.LogError("ConfigPIKA16.ReadConfig - Fail, Incorrect answer");
                    return;
                }
                //
                commandResult = CommandResult.OK;
            }
            finally
            {
                // Same cleanup as in WriteConfig: the port is closed only if it was opened and is
                // still open.
                if (remotePort != null && remotePort.IsOpen)
                {
                    remotePort.Close();
                }
            }
            //
            Common.Log(string.Format("ConfigPIKA16.ReadConfig - OK, CommandResult={0}, Config=({1})",
                commandResult.EnumToStr(), EditConfigToStr(config)));
        }
        //
        /// <summary>
        /// Посылка команды
        /// </summary>
        /// <param name="remotePort"></param>
        /// <param name="cmnd"></param>
        /// <param name="answer"></param>
        private void SendCommand(Remote_IP485_Port remotePort, byte[] cmnd, out byte[] answer)
        {
            // The command is logged before sending, so a failed exchange still shows what was
            // sent.
            Common.Log(string.Format("ConfigPIKA16.SendCommand, Cmnd=({0})", cmnd.DataToStr(true)));
            //
            remotePort.Write(cmnd, 0, cmnd.Length);
            // The reply is read into the same 300-byte _buffer the command builders fill. One Read
            // call is taken as the whole reply; for example, a 24-register read reply is 3 + 48 +
            // 2 = 53 bytes.
            int readLen = remotePort.Read(ref _buffer, 0, _buffer.Length);
            // Only the readLen bytes actually received form the answer. Callers treat a
            // zero-length answer as no reply.
            answer = DataUtils.GetData(_buffer, 0, readLen);
            //
            Common.Log(string.Format("ConfigPIKA16.SendCommand - OK, Answer=({0})", answer.DataToStr(true)));
        }
        //
        /// <summary>
        /// Проверка CRC
        /// </summary>
        /// <param name="cmnd"></param>
        /// <returns></returns>
        private bool CheckCRC(byte[] cmnd)
        {
            // A frame of two bytes or fewer has no data in front of the CRC and is rejected.
            if (cmnd.Length <= 2) { return false; }
            //
            // Расчет CRC
            ushort crc = DataUtils.CRC16(cmnd, 0, cmnd.Length - 2);
            //
            // Преобразование CRC из команды
            int ind = cmnd.Length - 2;
            ushort crcCmnd;
            // The CRC is read from the last two bytes with the false flag. The frame builders use
            // the same flag when appending theirs, so both sides agree on byte order.
            if (!DataUtils.DataToUInt16(cmnd, ref ind, false, out crcCmnd)) { return false; }
            //
            return crc == crcCmnd;
        }
        //
        private string EditConfigToStr(EditConfig config)
        {
            // Returns an empty string for null so the log call after a read never throws on a
            // missing config.
            if (config == null) { return string.Empty; }
            return string.Format("LinkParams=({0}), BaseAddress={1}, BaudRate={2}, Parity={3}, " +
                "ReceiveDelay={4}, SendDelay={5}, KoeffKalibrTIT={6}", EditLinkParamsToStr(config.LinkParams),
                config.BaseAddress, config.BaudRate.EnumToStr(), config.Parity.EnumToStr(),
                config.ReceiveDelay, config.SendDelay, config.KoeffKalibrTIT);
        }
        //
        private string EditLinkParamsToStr(EditLinkParams linkParams)
        {
            // Same null handling as EditConfigToStr, which calls this method for its nested link
            // parameters.
            if (linkParams == null) { return string.Empty; }
            return string.Format("LineType={0}, LineNumber={1}, IPAddress={2}, " +
                    "DeviceType={3}, ModbusAddress={4}, BaudRate={5}, Parity={6}", linkParams.LineType.EnumToStr(),
                    linkParams.LineNumber.EnumToStr(), linkParams.IPAddress, linkParams.DeviceType.EnumToStr(),
                    linkParams.ModbusAddress, linkParams.BaudRate.EnumToStr(), linkParams.Parity.EnumToStr());
        }
        //
        /// <summary>
        /// Команда записи параметров
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        /// <param name="linkParams"></param>
        /// <returns></returns>
        private byte[] CommandWriteConfig(ushort address, ushort value, EditLinkParams linkParams)
        {
            // Builds a Modbus write-single-register frame (function 06): address byte, function
            // byte, then register and value written with the true flag, then a CRC16 over those 6
            // bytes written with the false flag. The frame is 8 bytes in all.
            int ind = 0;
            DataUtils.ByteToData(linkParams.ModbusAddress, ref _buffer, ref ind);      // Адрес
            DataUtils.ByteToData(06, ref _buffer, ref ind);                         // Функция
            DataUtils.UInt16ToData(address, ref _buffer, ref ind, true);            // Адрес
            DataUtils.UInt16ToData(value, ref _buffer, ref ind, true);              // Знечение
            // The CRC covers every byte written so far, which is everything except the CRC itself.
            ushort crc = DataUtils.CRC16(_buffer, 0, ind);
            DataUtils.UInt16ToData(crc, ref _buffer, ref ind, false);               // CRC16
            // ind is now 8, so exactly the frame is returned, not the rest of the 300-byte buffer.
            return DataUtils.GetData(_buffer, 0, ind);
        }
        //
        /// <summary>
        /// Разбор ответа из команды записи параметров
        /// </summary>
        /// <param name="answer"></param>
        /// <param name="linkParams"></param>
        /// <returns></returns>
        private bool DecodeWriteConfig(byte[] answer, EditLinkParams linkParams)
        {
            // A write reply is checked only for address, function and CRC. The echoed register and
            // value are not compared with what was sent.
            if (!this.CheckAnswer(answer, 06, linkParams))
            {
                return false;
            }
            //
            // Правильный ответ из 8 байт
            //
            return true;
        }
        //
        /// <summary>
        /// Команда для чтения информации о ПИК А16
        /// </summary>
        /// <returns></returns>
        private byte[] CommandReadInfo(EditLinkParams linkParams)
        {
            // The frame is the address byte, function 17 and a CRC16, 4 bytes in all.
            int ind = 0;
            DataUtils.ByteToData(linkParams.ModbusAddress, ref _buffer, ref ind);      // Адрес
            DataUtils.ByteToData(17, ref _buffer, ref ind);                            // Фукция
            ushort crc = DataUtils.CRC16(_buffer, 0, ind);
            DataUtils.UInt16ToData(crc, ref _buffer, ref ind, false);                  // CRC16
            return DataUtils.GetData(_buffer, 0, ind);
        }
        //
        /// <summary>
        /// Разбор ответа из команды чтения информации о ПИК А16
        /// </summary>
        /// <param name="answer"></param>
        /// <param name="linkParams"></param>
        /// <returns></returns>
        private bool DecodeReadInfo(byte[] answer, EditLinkParams linkParams)
        {
            // Checked only for address, function and CRC; its content is not used.
            if (!this.CheckAnswer(answer, 17, linkParams))
            {
                return false;
            }
            //
            // Правильный ответ из 6 байт
            //
            return true;
        }
        //
        /// <summary>
        /// Команда для чтения конфигурации ПИК А16
        /// </summary>
        /// <returns></returns>
        private byte[] CommandReadConfig(EditLinkParams linkParams)
        {
            // Asks, with function 03, for 24 (0x18) holding registers starting at register 0. That
            // covers 0x00–0x17: the four link and delay registers and the 16 calibration registers
            // written by WriteConfig.
            int ind = 0;
            DataUtils.ByteToData(linkParams.ModbusAddress, ref _buffer, ref ind);      // Адрес
            DataUtils.ByteToData(03, ref _buffer, ref ind);                            // Команда
            DataUtils.UInt16ToData(0x0000, ref _buffer, ref ind, true);                // Старший и младший байты первой читаемой сущности
            DataUtils.UInt16ToData(0x0018, ref _buffer, ref ind, true);                // Старший и младший байты количества сущностей
            ushort crc = DataUtils.CRC16(_buffer, 0, ind);
            DataUtils.UInt16ToData(crc, ref _buffer, ref ind, false);                  // CRC16
            return DataUtils.GetData(_buffer, 0, ind);
        }
        //
        /// <summary>
        /// Дешифрация конфигурации ПИК А16
        /// </summary>
        /// <param name="answer"></param>
        /// <param name="linkParams"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        private bool DecodeReadConfig(byte[] answer, EditLinkParams linkParams, out EditConfig config)
        {
            // Created before any check so the out value is never null, even when false is
            // returned.
            config = new EditConfig();
            // A Modbus exception reply carries a different function code and fails here, as does
            // any reply from another address or with a bad CRC.
            if (!this.CheckAnswer(answer, 0x03, linkParams)) { return false; }
            //
            int ind = 3;
            // Register data starts at offset 3, after the address, function and byte-count bytes;
            // the byte count itself is not checked. Each register is two bytes, read with the true
            // flag to match how they are written.
            ushort val;
            // Базовый адрес
            if (!DataUtils.DataToUInt16(answer, ref ind, true, out val)) { return false; }
            // Only the low byte of register 0 is kept as the base address.
            config.BaseAddress = (byte)val;
            // Скорость и четность
            if (!DataUtils.DataToUInt16(answer, ref ind, true, out val)) { return false; }
            // Order matters here. Assigning BaudRate and then Parity runs their setters, which
            // recompute both delays; the device's own delays are read afterwards and overwrite
            // those computed values.
            config.BaudRate = (LinkBaudRate)(val & 0x0007);
            // The three-bit mask always gives 0–7, and each of those codes has a LinkBaudRate
            // member with a display string.
            if (SettingsAttribute.EnumToStr(config.BaudRate).Length == 0) { return false; }
            config.Parity = (LinkParity)((val >> 6) & 0x03);
            // The two-bit parity field can hold 3, which no LinkParity member has. A code with an
            // empty display string rejects the whole reply.
            if (SettingsAttribute.EnumToStr(config.Parity).Length == 0) { return false; }
            // Пауза на приеме
            if (!DataUtils.DataToUInt16(answer, ref ind, true, out val)) { return false; }
            // Converts tenths of a millisecond back to milliseconds, the reverse of WriteConfig:
            // 40 gives 4.0 ms and 41 gives 4.1 ms.
            config.ReceiveDelay = ((double)val) * 100 / 1000;
            // Пауза на передаче
            if (!DataUtils.DataToUInt16(answer, ref ind, true, out val)) { return false; }
            config.SendDelay = ((double)val) * 100 / 1000;
            //
            // Коэффициент калибровки ТИТ на первом сканере
            ind = 3 + 8 * 2;
            // Skips registers 4–7 to reach register 8 at byte offset 3 + 8·2 = 19. Only the first
            // scanner's coefficient is read; the other 15 are not.
            if (!DataUtils.DataToUInt16(answer, ref ind, true, out val)) { return false; }
            // The raw 16-bit value is stored unchanged, the same form WriteConfig sends.
            config.KoeffKalibrTIT = val;
            //
            return true;
        }
        //
        private bool CheckAnswer(byte[] answer, byte function, EditLinkParams linkParams)
        {
            // Every decoder calls this first. It reads the first two bytes, so an answer that is
            // too short also fails.
            int ind = 0;
            byte dataByte;
            // Проверка адреса
            if (!DataUtils.DataToByte(answer, ref ind, out dataByte)) { return false; }
            // A reply from a different Modbus address is rejected even if its CRC is valid.
            if (dataByte != linkParams.ModbusAddress) { return false; }
            // Проверка функции
            if (!DataUtils.DataToByte(answer, ref ind, out dataByte)) { return false; }
            // Guards against a reply to another request being taken for this one.
            if (dataByte != function) { return false; }
            // Проверка CRC
            if (!this.CheckCRC(answer)) { return false; }
            //
            return true;
        }
        //
        protected override void Dispose(bool disposing)
        {
            // Releases components held by the container, such as the image list, before the base
            // form disposes its controls.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        //
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigPIKA16));
            this.btnReadConfig = new System.Windows.Forms.Button();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.propsConfig = new System.Windows.Forms.PropertyGrid();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnDefault = new System.Windows.Forms.Button();
            this.btnSaveConfig = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnReadConfig
            // 
            this.btnReadConfig.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnReadConfig.ImageIndex = 0;
            this.btnReadConfig.ImageList = this.imageList;
            this.btnReadConfig.Location = new System.Drawing.Point(383, 28);
            this.btnReadConfig.Name = "btnReadConfig";
            this.btnReadConfig.Size = new System.Drawing.Size(80, 23);
            this.btnReadConfig.TabIndex = 1;
            this.btnReadConfig.Text = "Считать";
            this.btnReadConfig.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnReadConfig.UseVisualStyleBackColor = true;
            this.btnReadConfig.Click += new System.EventHandler(this.btnReadConfig_Click);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Magenta;
            this.imageList.Images.SetKeyName(0, "refresh_16.bmp");
            this.imageList.Images.SetKeyName(1, "pencil_16.bmp");
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.propsConfig);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(351, 375);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Параметры ПИК А16";
            // 
            // propsConfig
            // 
            this.propsConfig.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propsConfig.HelpBackColor = System.Drawing.SystemColors.Info;
            this.propsConfig.Location = new System.Drawing.Point(3, 16);
            this.propsConfig.Name = "propsConfig";
            this.propsConfig.Size = new System.Drawing.Size(345, 356);
            this.propsConfig.TabIndex = 15;
            this.propsConfig.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propsConfig_PropertyValueChanged);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.Location = new System.Drawing.Point(383, 149);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(80, 23);
            this.btnClose.TabIndex = 4;
            this.btnClose.Text = "Закрыть";
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // btnDefault
            // 
            this.btnDefault.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDefault.Location = new System.Drawing.Point(383, 109);
            this.btnDefault.Name = "btnDefault";
            this.btnDefault.Size = new System.Drawing.Size(80, 23);
            this.btnDefault.TabIndex = 5;
            this.btnDefault.Text = "Сбросить";
            this.btnDefault.UseVisualStyleBackColor = true;
            this.btnDefault.Click += new System.EventHandler(this.btnDefault_Click);
            // 
            // btnSaveConfig
            // 
            this.btnSaveConfig.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSaveConfig.ImageIndex = 1;
            this.btnSaveConfig.ImageList = this.imageList;
            this.btnSaveConfig.Location = new System.Drawing.Point(383, 68);
            this.btnSaveConfig.Name = "btnSaveConfig";
            this.btnSaveConfig.Size = new System.Drawing.Size(80, 23);
            this.btnSaveConfig.TabIndex = 6;
            this.btnSaveConfig.Text = "Сохранить";
            this.btnSaveConfig.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnSaveConfig.UseVisualStyleBackColor = true;
            this.btnSaveConfig.Click += new System.EventHandler(this.btnSaveConfig_Click);
            // 
            // ConfigPIKA16
            // 
            this.AcceptButton = this.btnReadConfig;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(482, 399);
            this.Controls.Add(this.btnSaveConfig);
            this.Controls.Add(this.btnDefault);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnReadConfig);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigPIKA16";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Параметры ПИК А16";
            this.Load += new System.EventHandler(this.ConfigPIKA16_Load);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        //
        /// <summary>
        /// Команда
        /// </summary>
        private struct CommandParams
        {
            /// <summary>
            /// Адрес параметра
            /// </summary>
            public ushort Address;
            /// <summary>
            /// Значение параметра
            /// </summary>
            public ushort Value;
        }
        //
        /// <summary>
        /// Результат выполнения команды
        /// </summary>
        private enum CommandResult
        {
            /// <summary>
            /// Ничего
            /// </summary>
            [Settings("None")]
            None,
            /// <summary>
            /// ОК
            /// </summary>
            [Settings("OK")]
            OK,
            /// <summary>
            /// Нет ответа от устройства
            /// </summary>
            [Settings("NotAnswer")]
            NotAnswer,
            /// <summary>
            /// Некорректный ответ
            /// </summary>
            [Settings("IncorrectAnswer")]
            IncorrectAnswer
        }
        //
        public enum LineNumber
        {
            /// <summary>
            /// The values 1–4 are cast to byte for Remote_IP485_Port and used in the RS232 TCP port
            /// formula, so they must stay 1-based.
            /// </summary>
            [Settings("1")]
            Line1 = 1,
            [Settings("2")]
            Line2 = 2,
            [Settings("3")]
            Line3 = 3,
            [Settings("4")]
            Line4 = 4
        }
        //
        /// <summary>
        /// Скорость связи
        /// </summary>
        [Serializable]
        [ExcludeObfuscation]
        [Settings("Скорость")]
        public enum LinkBaudRate
        {
            /// <summary>
            /// The member values 0–7 are the codes packed into bits 0–2 of register 1. GetParams
            /// parses the display strings as numeric speeds, and SetParams looks them up from one.
            /// </summary>
            [Settings("1200")]
            Baud1200 = 0,
            [Settings("2400")]
            Baud2400 = 1,
            [Settings("4800")]
            Baud4800 = 2,
            [Settings("9600")]
            Baud9600 = 3,
            [Settings("19200")]
            Baud19200 = 4,
            [Settings("38400")]
            Baud38400 = 5,
            [Settings("57600")]
            Baud57600 = 6,
            [Settings("115200")]
            Baud115200 = 7
        }
        //
        /// <summary>
        /// Четность
        /// </summary>
        [Serializable]
        [ExcludeObfuscation]
        [Settings("Четность")]
        public enum LinkParity
        {
            /// <summary>
            /// The member values are the codes packed into bits 6–7 of register 1; code 3 has no
            /// member.
            /// </summary>
            [Settings("Нет")]
            None = 0,
            [Settings("Чет.")]
            Even = 1,
            [Settings("Нечет.")]
            Odd = 2
        }
        //
        /// <summary>
        /// Коэффициент усиления ТИТ
        /// </summary>
        [Serializable]
        [ExcludeObfuscation]
        [Settings("Коэффициент усиления ТИТ")]
        public enum KoeffGain
        {
            /// <summary>
            /// Codes 0–5, with the display string giving the gain, so Gain05 has the highest code
            /// but the smallest gain.
            /// </summary>
            [Settings("1")] 
            Gain1 = 0,
            [Settings("2")] 
            Gain2 = 1,
            [Settings("4")] 
            Gain4 = 2,
            [Settings("8")] 
            Gain8 = 3,
            [Settings("16")] 
            Gain16 = 4,
            [Settings("0.5")] 
            Gain05 = 5
        }
        //
        /// <summary>
        /// Конфигурация ПИК А16
        /// </summary>
        [ExcludeObfuscation]
        [TypeConverter(typeof(PropertySorter))]
        public class EditConfig
        {
            /// <summary>
            /// Параметры связи c ПИК А16
            /// </summary>
            [Category("1.Параметры связи")]
            [Description("Параметры связи c ПИК А16")]
            [PropertyOrder(10)]
            [DisplayName("Параметры связи")]
            public EditLinkParams LinkParams
            {
                get { return _linkParams; }
                set { _linkParams = value; }
            }
            /// <summary>
            /// Базовый Modbus адрес ПИК А16
            /// </summary>
            [PropertyOrder(20)]
            [Category("2.Параметры ПИК А16")]
            [DisplayName("Базовый Modbus адрес")]
            [Description("Базовый Modbus адрес")]
            public byte BaseAddress
            {
                get { return _baseAddress; }
                set { _baseAddress = value; }
            }
            /// <summary>
            /// Скорость передачи данных
            /// </summary>
            [Category("2.Параметры ПИК А16")]
            [DisplayName("Скорость")]
            [Description("Скорость передачи данных")]
            [PropertyOrder(30)]
            [TypeConverter(typeof(EnumTypeConverter))]
            public LinkBaudRate BaudRate
            {
                get { return _baudRate; }
                set
                {
                    // Setting the speed recomputes both delays from the time taken by 3.5
                    // characters, at 10 bits per character or 11 with parity. At 9600 with Even
                    // parity: 3.5 × 11 × 1000 / 9600 ≈ 4.01, rounded to 4.0 ms, which gives
                    // SendDelay 5.0.
                    _baudRate = value;
                    //
                    int byteLen = 10;
                    if (Parity != LinkParity.None) { byteLen++; }
                    double delay = 3.5 * (((double)byteLen) * 1000 / this.GetBaudRate(_baudRate));
                    delay = Math.Round(delay, 1);
                    // Clamped to 2–25 ms. At 115200 without parity the 0.3 ms result becomes 2; at
                    // 1200 with parity about 32.1 ms becomes 25.
                    if (delay < 2) { delay = 2; }
                    if (delay > 25) { delay = 25; }
                    //
                    ReceiveDelay = delay;
                    // After this setter SendDelay is always ReceiveDelay plus 1 ms, so it ranges
                    // from 3 to 26 ms. Any delay typed in earlier is overwritten.
                    SendDelay = ReceiveDelay + 1;
                }
            }
            /// <summary>
            /// Четность при передаче данных
            /// </summary>
            [DisplayName("Четность")]
            [PropertyOrder(40)]
            [TypeConverter(typeof(EnumTypeConverter))]
            [Category("2.Параметры ПИК А16")]
            [Description("Четность при передаче данных")]
            public LinkParity Parity
            {
                get { return _parity; }
                set
                {
                    _parity = value;
                    // Assigning BaudRate to itself reruns the delay calculation with the new
                    // parity, so changing parity also replaces both delays.
                    BaudRate = BaudRate;
                }
            }
            /// <summary>
            /// Максимальная пауза на приеме байта
            /// Время приема 3.5 символов. Расчитывается автоматически при изменении скорости
            /// </summary>
            [PropertyOrder(50)]
            [TypeConverter(typeof(BorderConverter<DoubleConverter>))]
            [Settings(MinValue = 2, MaxValue = 25)]
            [Category("2.Параметры ПИК А16")]
            [DisplayName("Пауза на приеме, мс")]
            [Description("Максимальная пауза при приеме байта. Время приема 3.5 байтов. Расчитывается автоматически при изменении скорости или четности")]
            public double ReceiveDelay
            {
                get { return _receiveDelay; }
                // Grid edits and device reads set the field directly. The next BaudRate or Parity
                // change replaces the value.
                set { _receiveDelay = value; }
            }
            /// <summary>
            /// Максимальная пауза на передачу байта
            /// Время передачи 3.5 символов + 1 мс. Расчитывается автоматически при изменении скорости
            /// </summary>
            [PropertyOrder(60)]
            [TypeConverter(typeof(BorderConverter<DoubleConverter>))]
            [Settings(MinValue = 2, MaxValue = 25)]
            [Category("2.Параметры ПИК А16")]
            [DisplayName("Пауза при передаче, мс")]
            [Description("Максимальная пауза при передаче байта. Время приема 3.5 байтов + 1 мс. Расчитывается автоматически при изменении скорости или четности")]
            public double SendDelay
            {
                get { return _sendDelay; }
                set { _sendDelay = value; }
            }
            /// <summary>
            /// Коэффициент калибровки первого ТИТ
            /// </summary>
            [PropertyOrder(100)]
            [Category("2.Параметры ПИК А16")]
            [DisplayName("Коэффициент калибровки ТИТ")]
            [Description("Коэффициент калибровки для ТИТ")]
            public ushort KoeffKalibrTIT
            {
                get { return _koeffKalibrTIT; }
                set { _koeffKalibrTIT = value; }
            }
            //
            private int GetBaudRate(LinkBaudRate baudRate)
            {
                if (baudRate == LinkBaudRate.Baud1200) { return 1200; }
                if (baudRate == LinkBaudRate.Baud2400) { return 2400; }
                if (baudRate == LinkBaudRate.Baud4800) { return 4800; }
                if (baudRate == LinkBaudRate.Baud9600) { return 9600; }
                if (baudRate == LinkBaudRate.Baud19200) { return 19200; }
                if (baudRate == LinkBaudRate.Baud38400) { return 38400; }
                if (baudRate == LinkBaudRate.Baud57600) { return 57600; }
                if (baudRate == LinkBaudRate.Baud115200) { return 115200; }
                // Maps enum codes to numeric speeds for the delay formula. A value outside the
                // enum, such as one from an unchecked cast, falls back to 9600.
                return 9600;
            }
            //
            private EditLinkParams _linkParams = new EditLinkParams();
            /// <summary>
            /// The default base address equals the default ModbusAddress in EditLinkParams.
            /// </summary>
            private byte _baseAddress = 0x20;
            private LinkBaudRate _baudRate = LinkBaudRate.Baud9600;
            private LinkParity _parity = LinkParity.Even;
            /// <summary>
            /// Unless edited, this value is written to all 16 calibration registers.
            /// </summary>
            private ushort _koeffKalibrTIT = 0x7AE1;
            /// <summary>
            /// 4 and 5 ms match what the BaudRate setter gives for the 9600/Even defaults. Field
            /// initializers bypass the setters, so these are set here directly.
            /// </summary>
            private double _receiveDelay = 4;
            private double _sendDelay = 5;
        }
        //
        /// <summary>
        /// Параметры линии связи
        /// </summary>
        [ExcludeObfuscation]
        [Settings("Параметры связи")]
        [TypeConverter(typeof(PropertySorter))]
        public class EditLinkParams : FilterablePropertyBase
        {
            /// <summary>
            /// With no initializer this holds the default LineType value, which decides whether
            /// OpenPort uses IPAddress.
            /// </summary>
            private LineType _lineType;
            /// <summary>
            /// Тип подлючения по линии передачи данных
            /// </summary>
            [Description("Тип линии передачи данных"), DisplayName("Тип линии")]
            [PropertyOrder(10)]
            public LineType LineType
            {
                get { return _lineType; }
                set { _lineType = value; }
            }
            /// <summary>
            /// Номер линии передачи данных
            /// </summary>
            [Description("Номер линии передачи данных (1-4)"), DisplayName("Номер линии")]
            [TypeConverter(typeof(EnumTypeConverter))]
            [PropertyOrder(20)]
            public LineNumber LineNumber
            {
                get { return _lineNumber; }
                set { _lineNumber = value; }
            }
            /// <summary>
            /// IP адрес подлюченного устройства
            /// </summary>
            [Description("IP адрес подключенного устройства"), DisplayName("IP адрес")]
            [DynamicPropertyFilter("LineType", "IP485")]
            [PropertyOrder(30)]
            public string IPAddress
            {
                // Used by OpenPort only when LineType is IP485; otherwise the address passed to
                // ShowConfig is used.
                get { return _ipAddress; }
                set { _ipAddress = value; }
            }
            /// <summary>
            /// Тип подключенного устройства
            /// </summary>
            [Description("Тип подключенного устройства"), DisplayName("Тип устройства")]
            [TypeConverter(typeof(EnumTypeConverter))]
            [DynamicPropertyFilter("LineType", "IP485")]
            [PropertyOrder(40)]
            public DeviceType DeviceType { get; set; }
            /// <summary>
            /// Modbus адрес
            /// </summary>
            [Description("Modbus адрес"), DisplayName("Modbus адрес")]
            [PropertyOrder(50)]
            public byte ModbusAddress
            {
                get { return _modbusAddress; }
                set { _modbusAddress = value; }
            }
            /// <summary>
            /// Скорость передачи данных
            /// </summary>
            [Description("Скорость передачи данных"), DisplayName("Скорость")]
            [TypeConverter(typeof(EnumTypeConverter))]
            [PropertyOrder(60)]
            public LinkBaudRate BaudRate
            {
                get { return _baudRate; }
                set { _baudRate = value; }
            }
            /// <summary>
            /// Четность при передаче данных
            /// </summary>
            [Description("Четность при передаче данных"), DisplayName("Четность")]
            [TypeConverter(typeof(EnumTypeConverter))]
            [PropertyOrder(70)]
            public LinkParity Parity
            {
                get { return _parity; }
                set { _parity = value; }
            }
            //
            public override string ToString()
            {
                // The IP address and device type appear only for IP485 lines, the same condition
                // named in those properties' DynamicPropertyFilter attributes.
                if (this.LineType == LineType.IP485)
                {
                    return string.Format("{0}, Линия={1}, IP={2}, Устройство={3}, Адрес={4}", SettingsAttribute.EnumToStr(this.LineType),
                        SettingsAttribute.EnumToStr(this.LineNumber), this.IPAddress, SettingsAttribute.EnumToStr(this.DeviceType), this.ModbusAddress);
                }
                return string.Format("{0}, Линия={1}, Адрес={2}", SettingsAttribute.EnumToStr(this.LineType), 
                    SettingsAttribute.EnumToStr(this.LineNumber), this.ModbusAddress);
            }
            //
            /// <summary>
            /// Установка параметров
            /// </summary>
            /// <param name="baudRate"></param>
            /// <param name="parity"></param>
            public void SetParams(uint baudRate, Parity parity)
            {
                // The numeric speed is turned into an invariant-culture string and looked up among
                // the LinkBaudRate display strings through StrToEnum.
                this.BaudRate = (LinkBaudRate)SettingsAttribute.StrToEnum(
                    baudRate.ToString(System.Globalization.CultureInfo.InvariantCulture), typeof(LinkBaudRate));
                //
                if (parity == System.IO.Ports.Parity.Odd)
                {
                    this.Parity = LinkParity.Odd;
                }
                else if (parity == System.IO.Ports.Parity.Even)
                {
                    this.Parity = LinkParity.Even;
                }
                else
                {
                    // Any parity other than Odd and Even, including Mark and Space, becomes None.
                    this.Parity = LinkParity.None;
                }
            }
            //
            /// <summary>
            /// Получение параметров
            /// </summary>
            /// <param name="baudRate"></param>
            /// <param name="parity"></param>
            public void GetParams(out uint baudRate, out Parity parity)
            {
                // The display string of each LinkBaudRate member is its numeric speed. If it does
                // not parse, 9600 is used.
                if (!uint.TryParse(SettingsAttribute.EnumToStr(this.BaudRate), out baudRate))
                {
                    baudRate = 9600;
                }
                //
                if (this.Parity == LinkParity.Odd)
                {
                    parity = System.IO.Ports.Parity.Odd;
                }
                else if (this.Parity == LinkParity.Even)
                {
                    parity = System.IO.Ports.Parity.Even;
                }
                else
                {
                    // None is the fallback for any LinkParity value other than Odd or Even.
                    parity = System.IO.Ports.Parity.None;
                }
            }
            //
            // Переменные
            //
            private LineNumber _lineNumber = LineNumber.Line1;
            /// <summary>
            /// The speed and parity defaults, 9600 with Even parity, match the defaults of
            /// EditConfig's device settings.
            /// </summary>
            private LinkBaudRate _baudRate = LinkBaudRate.Baud9600;
            private LinkParity _parity = LinkParity.Even;
            private string _ipAddress = "192.168.0.123";
            /// <summary>
            /// The default Modbus address, 0x20, is also EditConfig's default base address.
            /// </summary>
            private byte _modbusAddress = 0x20;
        }
    }
}
