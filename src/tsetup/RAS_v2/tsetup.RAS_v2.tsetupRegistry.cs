/*
 * Records modem and VPN connection state as registry values under one key opened when the class is
 * first used, and reads modem settings from that key and from per-device keys under ExtModems.
 * Setters write the values plus a UTC update timestamp and swallow every exception, so a failed
 * write goes unnoticed by the caller. Getters first reset their out value, return true when the
 * read and cast succeed, and return false on any exception, including a missing key. Modem number
 * 1 uses the bare value names; any other number is appended to each name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;
using Quarerio.Common.Shared;

namespace tsetup.RAS_v2
{
    /// <summary>
    /// All members are static and share the _regKeyTsetup handle; there is no per-instance state.
    /// </summary>
    public class tsetupRegistry
    {
        /// <summary>
        ///     Корневая папка ключей tsetup
        /// </summary>
        private const string _constRootKey = @"SOFTWARE\NPF QUARERIO\TSETUP";

        /// <summary>
        ///     Формат записи даты-времени в реестр
        /// </summary>
        public const string DateTimeFormat = "dd-MM-yyyy HH:mm:ss";

        /// <summary>
        ///     Имя глобального события проверки состояния модема
        /// </summary>
        public const string RasCheckSignalLevelEventName = "RasCheckSignalLevelEvent";

        private static IFormatProvider culture = new CultureInfo("en-US", true);
        /// <summary>
        /// CreateSubKey opens the key for writing and creates it when absent, once for the whole
        /// class. An exception here surfaces as TypeInitializationException on first use of any
        /// member.
        /// </summary>
        private static RegistryKey _regKeyTsetup = Registry.LocalMachine.CreateSubKey(_constRootKey);

        /// <summary>
        ///     Записать параметры Gsm_Gprs подключения в реестр
        /// </summary>
        /// <param name="modemNum"></param>
        /// <param name="connection_type"></param>
        /// <param name="connection_status"></param>
        /// <param name="connection_ip"></param>
        /// <param name="connection_gateway"></param>
        public static void SetParamsGSM_GPRS(ERasConnectionType connection_type, int modemNum,
                                             ERasConnectionStatus connection_status, string connection_ip,
                                             string connection_gateway)
        {
            // Null addresses are replaced by empty strings so the IP and gateway values can still
            // be written.
            if (connection_ip == null)
                connection_ip = string.Empty;
            if (connection_gateway == null)
                connection_gateway = string.Empty;

            try
            {
                // Modem 1 keeps the unsuffixed names; modem 2 writes ModemConnectionType2 and so
                // on. Every other value, zero and negatives included, takes the suffix.
                if (modemNum == 1)
                {
                    // Type and status go in as DWord values, IP and gateway as String values.
                    _regKeyTsetup.SetValue("ModemConnectionType", connection_type, RegistryValueKind.DWord);
                    _regKeyTsetup.SetValue("ModemConnectionStatus", connection_status, RegistryValueKind.DWord);
                    _regKeyTsetup.SetValue("ModemConnectionIp", connection_ip, RegistryValueKind.String);
                    _regKeyTsetup.SetValue("ModemConnectionGateway", connection_gateway, RegistryValueKind.String);
                    // The timestamp is UTC in DateTimeFormat (day-month-year, 24-hour clock), so
                    // readers have to parse it with that same format.
                    _regKeyTsetup.SetValue("ModemConnectionUpdateDt", DateTime.UtcNow.ToString(DateTimeFormat),
                                           RegistryValueKind.String);
                }
                else
                {
                    _regKeyTsetup.SetValue("ModemConnectionType" + modemNum, connection_type, RegistryValueKind.DWord);
                    _regKeyTsetup.SetValue("ModemConnectionStatus" + modemNum, connection_status, RegistryValueKind.DWord);
                    _regKeyTsetup.SetValue("ModemConnectionIp" + modemNum, connection_ip, RegistryValueKind.String);
                    _regKeyTsetup.SetValue("ModemConnectionGateway" + modemNum, connection_gateway, RegistryValueKind.String);
                    _regKeyTsetup.SetValue("ModemConnectionUpdateDt" + modemNum, DateTime.UtcNow.ToString(DateTimeFormat), RegistryValueKind.String);                    
                }


            }
            catch
            {
            }
        }

        /// <summary>
        ///     Записать последний код ошибки GSM подключения в реестр
        /// </summary>
        /// <param name="error_code">Код ошибки</param>
        public static void SetGsmLastError(int error_code)
        {
            try
            {
                // One value with no modem suffix, overwritten by whichever modem reports last.
                _regKeyTsetup.SetValue("ModemConnectionLastError", error_code, RegistryValueKind.DWord);
            }
            catch
            {
            }
        }

        /// <summary>
        ///     Записать параметры Vpn подключения в реестр
        /// </summary>
        /// <param name="connection_status"></param>
        /// <param name="connection_ip"></param>
        /// <param name="connection_gateway"></param>
        public static void SetParamsVPN(ERasConnectionStatus connection_status, string connection_ip,
                                        string connection_gateway)
        {
            if (connection_ip == null)
                connection_ip = string.Empty;
            if (connection_gateway == null)
                connection_gateway = string.Empty;

            try
            {
                // VPN values carry no modem suffix, so only one VPN connection is recorded.
                _regKeyTsetup.SetValue("VpnConnectionStatus", connection_status, RegistryValueKind.DWord);
                _regKeyTsetup.SetValue("VpnConnectionIp", connection_ip, RegistryValueKind.String);
                _regKeyTsetup.SetValue("VpnConnectionGateway", connection_gateway, RegistryValueKind.String);
                _regKeyTsetup.SetValue("VpnConnectionUpdateDt", DateTime.UtcNow.ToString(DateTimeFormat),
                                       RegistryValueKind.String);
            }
            catch
            {
            }
        }

        /// <summary>
        ///     Записать код ошибки Vpn подключения в реестр
        /// </summary>
        /// <param name="error_code">Код ошибки</param>
        public static void SetVpnLastError(int error_code)
        {
            try
            {
                _regKeyTsetup.SetValue("VpnConnectionLastError", error_code, RegistryValueKind.DWord);
            }
            catch
            {
            }
        }

        /// <summary>
        ///     Записать уровень передачи GSM модема в реестр
        /// </summary>
        /// <param name="signal_level">Уровень передачи</param>
        public static void SetModemSignalLevel(int signal_level, int modemNum)
        {
            try
            {
                // Same suffix rule as SetParamsGSM_GPRS; readers must use the exact names, which
                // contain "Modem" twice.
                if (modemNum == 1)
                {
                    _regKeyTsetup.SetValue("ModemModemSignalLevel", signal_level, RegistryValueKind.DWord);
                    _regKeyTsetup.SetValue("ModemModemSignalLevelUpdateDt", DateTime.UtcNow.ToString(DateTimeFormat),
                                           RegistryValueKind.String);
                }
                else
                {
                    _regKeyTsetup.SetValue("ModemModemSignalLevel" + modemNum, signal_level, RegistryValueKind.DWord);
                    _regKeyTsetup.SetValue("ModemModemSignalLevelUpdateDt" + modemNum, DateTime.UtcNow.ToString(DateTimeFormat),
                                           RegistryValueKind.String);
                }

            }
            catch
            {
            }
        }


        /// <summary>
        ///     Записать идентификатор соты GSM модема в реестр
        /// </summary>
        /// <param name="cellId">Идентификатор соты</param>
        public static void SetModemСellId(int cellId, int modemNum)
        {
            try
            {
                // Same naming rule; the cell ID and the signal level each carry their own update
                // timestamp.
                if (modemNum == 1)
                {
                    _regKeyTsetup.SetValue("ModemModemCellId", cellId, RegistryValueKind.DWord);
                    _regKeyTsetup.SetValue("ModemModemCellIdUpdateDt", DateTime.UtcNow.ToString(DateTimeFormat),
                                           RegistryValueKind.String);
                }
                else
                {
                    _regKeyTsetup.SetValue("ModemModemCellId" + modemNum, cellId, RegistryValueKind.DWord);
                    _regKeyTsetup.SetValue("ModemModemCellIdUpdateDt" + modemNum, DateTime.UtcNow.ToString(DateTimeFormat),
                                           RegistryValueKind.String);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///     Получить скорость COM-порта модема Simcom 3G из реестра
        /// </summary>
        /// <param name="rate">Скорость COM-порта</param>
        /// <returns>true - ОК</returns>
        public static bool Get3gModemPortBaund(out int rate)
        {
            rate = 0;
            try
            {
                // A missing value yields the default 0 and still returns true; a value stored as
                // anything but a DWord makes the cast throw, so the method returns false with rate
                // 0.
                rate = (int) _regKeyTsetup.GetValue("Simcom3gCOMRate", 0);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        ///     Получить время для ожидания открытия порта в мс
        /// </summary>
        /// <param name="time">Время в мс</param>
        /// <returns>true - ОК</returns>
        public static bool GetPowerOnTime(out int time)
        {
            time = 0;
            try
            {
                // Same pattern: missing means 0 with true, a wrong value kind means false.
                time = (int) _regKeyTsetup.GetValue("SimcomPowerOnTime", 0);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        ///     Получить время для ожидания закрытия порта в мс
        /// </summary>
        /// <param name="time">Время в мс</param>
        /// <returns>true - ОК</returns>
        public static bool GetPowerOffTime(out int time)
        {
            time = 0;
            try
            {
                // As GetPowerOnTime, for SimcomPowerOffTime.
                time = (int) _regKeyTsetup.GetValue("SimcomPowerOffTime", 0);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        ///     Получить набор дополнительных команд модема из реестра
        /// </summary>
        /// <param name="cmdList">Набор команд</param>
        /// <returns>true - ОК</returns>
        public static bool GetModemCmdList(out string[] cmdList)
        {
            cmdList = null;
            try
            {
                // Checking the name list first turns an absent value into false.
                var list = new List<string>(_regKeyTsetup.GetValueNames());
                if (!list.Contains("MODEM_CMD_LIST"))
                    return false;
                // The cast succeeds only for a multi-string value; any other kind throws and the
                // method returns false.
                cmdList = (string[]) _regKeyTsetup.GetValue("MODEM_CMD_LIST");

                if (cmdList == null)
                    return false;

                return true;
            }
            catch
            {
            }
            return false;
        }

        #region COM-порт модема

        /// <summary>
        ///     Получить номер COM-порта модема из  реестра
        /// </summary>
        /// <param name="port">Номер порта</param>
        /// <returns>
        ///     true - ОК
        /// </returns>
        public static bool GetModemPort(out string port)
        {
            port = null;
            try
            {
                // OpenSubKey returns null when the key is absent and the next line then throws;
                // the catch turns that, and a missing Port value, into false.
                RegistryKey key = Registry.LocalMachine.OpenSubKey("ExtModems\\SIMCOM");
                port = (string) key.GetValue("Port");
                // Drops the last character of the stored value: "COM3:" becomes "COM3". An empty
                // value makes Substring throw, giving false.
                port = port.Substring(0, port.Length - 1);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <returns>
        ///     true - ОК
        /// </returns>
        public static bool GetModemName(out string name)
        {
            name = null;
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("ExtModems\\SIMCOM");
                // Unlike the port getter, an absent FriendlyName gives null with true; only a
                // missing key gives false.
                name = (string) key.GetValue("FriendlyName");
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        ///     Получить реестровый ключ записей USB-модема
        /// </summary>
        /// <param name="regKey">Реестровый ключ записей USB-модема</param>
        /// <returns>
        ///     true - ОК
        /// </returns>
        public static bool GetUsbModemDrvRegKey(out string regKey)
        {
            regKey = string.Empty;
            try
            {
                // A missing value returns an empty string and true.
                regKey = (string) _regKeyTsetup.GetValue("UsbDrvRegKey", string.Empty);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Reads the target key path from UsbDrvRegKey and writes Index there as a DWord; the
        /// outcome goes to the console instead of a return value.
        /// </summary>
        public static void SetUsbSerIndex(int index)
        {
            string regKey;
            if (!GetUsbModemDrvRegKey( out regKey))
                return;

            try
            {
                // Registry.SetValue expects a full key name beginning with a root hive name and
                // creates the key when needed; an empty or root-less path throws
                // ArgumentException, which is printed. The @ before regKey only marks a verbatim
                // identifier and does not change the string.
                Registry.SetValue(@regKey, "Index", index, RegistryValueKind.DWord);
                Console.WriteLine("OK");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return;
        }

        /// <summary>
        /// Получить номер COM-порта USB GSM модема1 из  реестра
        /// </summary>
        /// <param name="port">Номер порта</param>
        /// <returns>
        /// true - ОК
        /// </returns>
        public static bool GetUsbGsm1ModemPort(out string port)
        {
            port = null;
            try
            {
                // Same steps as GetModemPort, reading the USB_GSM1 key, including removal of the
                // last character.
                var key = Registry.LocalMachine.OpenSubKey("ExtModems\\USB_GSM1");
                port = (string)key.GetValue("Port");
                port = port.Substring(0, port.Length -1);
                return true;
            }
            catch
            { }
            return false;
        }

        /// <returns>
        /// true - ОК
        /// </returns>
        public static bool GetUsbGsm1ModemName(out string name)
        {
            name = null;
            try
            {
                // Same as GetModemName for USB_GSM1: an absent value gives null with true.
                var key = Registry.LocalMachine.OpenSubKey("ExtModems\\USB_GSM1");
                name = (string)key.GetValue("FriendlyName");
                return true;
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// Получить номер COM-порта USB GSM модема2 из  реестра
        /// </summary>
        /// <param name="port">Номер порта</param>
        /// <returns>
        /// true - ОК
        /// </returns>
        public static bool GetUsbGsm2ModemPort(out string port)
        {
            port = null;
            try
            {
                // Same steps as GetModemPort for the USB_GSM2 key.
                var key = Registry.LocalMachine.OpenSubKey("ExtModems\\USB_GSM2");
                port = (string)key.GetValue("Port");
                port = port.Substring(0, port.Length - 1);
                return true;
            }
            catch
            { }
            return false;
        }

        /// <returns>
        /// true - ОК
        /// </returns>
        public static bool GetUsbGsm2ModemName(out string name)
        {
            name = null;
            try
            {
                // Same as GetModemName for USB_GSM2.
                var key = Registry.LocalMachine.OpenSubKey("ExtModems\\USB_GSM2");
                name = (string)key.GetValue("FriendlyName");
                return true;
            }
            catch
            { }
            return false;
        }

        #endregion
    }
}
