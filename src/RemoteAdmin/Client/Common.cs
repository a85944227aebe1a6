/*
 * Shared helpers for the remote administration client UI: a serializable IP/port pair with string
 * conversion, and logging to the diagnostic trace and to an optional LogEvent subscriber. It also
 * provides error dialogs that move to the form's thread when needed, combo-box filling from a
 * type's fields, and texts for command result codes. LogError and LogException also store a
 * message in LastErrorMessage, and ShowError and ShowException log before showing a message box. A
 * separate class holds network interface settings, with every string starting out empty.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using Quarerio.Common.Shared;
using RA = RemoteAdmin.Protocol;

namespace RemoteAdmin.Client
{
    /// <summary>
    /// IP адрес и порт.
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [System.Runtime.InteropServices.ComVisible(true)]
    public struct BelrilixIPEndPoint
    {
        /// <summary>
        /// Kept as text; it is not parsed or validated here.
        /// </summary>
        public string IpAddress;
        public int Port;
        
        public BelrilixIPEndPoint(string ipAddress, int port)
        {
            IpAddress = ipAddress;
            Port = port;
        }
    }

    /// <summary>
    /// Общие функции приложения.
    /// </summary>
    public static class Common
    {
        public const string SettingsFile = "settingsRAC.xml";
        public const string TraceFileName = "traceRAC.txt";
        public const string ErrorsFileName = "errorsRAC.txt";

        #region Module types
        // Тип модуля - энергоучет. //
        public const UInt16 EnergyModuleType = 0xC02;
        // Тип модуля - ModbusUniversal. //
        public const UInt16 ModbusUniversalModuleType = 0x5DC;
        // Тип модуля - Узел связи Узел учета. //
        public const UInt16 UKModuleType = 0x25;

        // Тип модуля - ТМДА. //
        public const UInt16 TMDAModuleType = 0x193;
        #endregion

        public const string TK16LSettingsPath = @"\NANDFLASH\TK16L";

        /// <summary>
        /// Directory of the running assembly's first module, computed once when the class is first
        /// used.
        /// </summary>
        public static string PathToConfig = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        /// <summary>
        /// Defaults to Admin.
        /// </summary>
        public static UserType UserType = UserType.Admin;

        /// <summary>
        /// Optional subscriber that receives each log line with its timestamp prefix; with none,
        /// OnLog does nothing.
        /// </summary>
        public static LogEventHandler LogEvent;
        /// <summary>
        /// Updated only by LogError and LogException; Log and LogWarning leave it as is.
        /// </summary>
        public static string LastErrorMessage = string.Empty;

        #region Функции для работы со строками преобравзания
        /// <summary>
        /// Преобразовать строку в IP адрес и порт.
        /// </summary>
        /// <param name="endPoint">Строка.</param>
        /// <returns>IP адрес и порт.</returns>
        public static BelrilixIPEndPoint StrToIpEndPoint(string endPoint)
        {
            BelrilixIPEndPoint result = new BelrilixIPEndPoint();

            // Например: "127.0.0.1:16664" //
            string[] splitAddr = endPoint.Split(':');
            // Split never returns null or an empty array, so the first part is always taken. Text
            // without ':' becomes the whole address with Port 0, and a null endPoint throws.
            if (splitAddr != null && splitAddr.Length > 0)
                result.IpAddress = splitAddr[0];

            // Convert.ToInt32 throws on a non-numeric port. With "a:1:2" the port is 1 and the
            // rest is ignored.
            if (splitAddr != null && splitAddr.Length > 1)
                result.Port = Convert.ToInt32(splitAddr[1]);

            return result;
        }

        /// <summary>
        /// Преобразовать ip адрес и порт в строку.
        /// </summary>
        /// <param name="ipEndPoint">Параметры.</param>
        /// <returns>Строка.</returns>
        public static string IpEndPointToStr(BelrilixIPEndPoint ipEndPoint)
        {
            // The inverse of StrToIpEndPoint for a plain host and port.
            return string.Format("{0}:{1}", ipEndPoint.IpAddress, ipEndPoint.Port);
        }
        #endregion

        #region Функции для вывода сообщений
        /// <summary>
        /// Вывести информацию в лог.
        /// </summary>
        /// <param name="info">Информация.</param>
        public static void Log(string info)
        {
            BelrilixDiagnose.WriteLine(info);
            // The timestamp is day.month, a two-digit year, then time with milliseconds; Warning
            // and Error lines add their tag after it.
            OnLog(string.Format("{0:dd.MM.yy HH:mm:ss.fff} {1}", DateTime.Now, info));
        }

        /// <summary>
        /// Вывести информацию о предупреждении в лог.
        /// </summary>
        /// <param name="info">Информация.</param>
        public static void LogWarning(string info)
        {
            BelrilixDiagnose.WriteWarning(info);
            OnLog(string.Format("{0:dd.MM.yy HH:mm:ss.fff} WARNING {1}", DateTime.Now, info));
        }

        /// <summary>
        /// Вывести информацию об ошибке в лог.
        /// </summary>
        /// <param name="info">Информация.</param>
        public static void LogError(string info)
        {
            BelrilixDiagnose.WriteError(info);
            OnLog(string.Format("{0:dd.MM.yy HH:mm:ss.fff} ERROR: {1}", DateTime.Now, info));

            LastErrorMessage = info;
        }

        /// <summary>
        /// Вывести информацию об ошибке в лог.
        /// </summary>
        /// <param name="info">Информация.</param>
        public static void LogException(string info, Exception ex)
        {
            BelrilixDiagnose.WriteException(info, ex);
            OnLog(string.Format("{0:dd.MM.yy HH:mm:ss.fff} ERROR: {1}, Message={2}", DateTime.Now, info, ex.Message));

            // Only the exception text is stored here, not info.
            LastErrorMessage = ex.Message;
        }

        /// <summary>
        /// The signature matches the three-argument ShowError, so that method can re-enter itself
        /// through Invoke.
        /// </summary>
        public delegate void ShowErrorHandler(Form ownerForm, string info, bool showMessage);
        /// <summary>
        /// Вывести информацию об ошибке.
        /// </summary>
        /// <param name="ownerForm">Родительское окно.</param>
        /// <param name="info">Информация.</param>
        public static void ShowError(Form ownerForm, string info)
        {
            // By default the message box is shown.
            ShowError(ownerForm, info, true);
        }

        /// <summary>
        /// Вывести информацию об ошибке.
        /// </summary>
        /// <param name="ownerForm">Родительское окно.</param>
        /// <param name="info">Информация.</param>
        /// <param name="showMessage">Показывать сообщение.</param>
        public static void ShowError(Form ownerForm, string info, bool showMessage)
        {
            // Only calls that show a box are moved to the form's thread; log-only calls run on the
            // current thread.
            if (showMessage && ownerForm != null && ownerForm.InvokeRequired)
            {
                ShowErrorHandler handler = new ShowErrorHandler(ShowError);
                // Invoke waits until the UI thread has logged and the user has closed the box. The
                // call then returns without logging a second time.
                ownerForm.Invoke(handler, ownerForm, info, showMessage);

                return;
            }

            LogError(info);

            if (showMessage)
                MessageBox.Show(ownerForm, info, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public delegate void ShowExceptionHandler(Form ownerForm, string info,Exception ex, bool showMessage);
        /// <summary>
        /// Вывести информацию об ошибке.
        /// </summary>
        /// <param name="ownerForm">Родительское окно.</param>
        /// <param name="info">Информация.</param>
        public static void ShowException(Form ownerForm, string info, Exception ex)
        {
            ShowException(ownerForm, info, ex, true);
        }

        /// <summary>
        /// Вывести информацию об ошибке.
        /// </summary>
        /// <param name="ownerForm">Родительское окно.</param>
        /// <param name="info">Информация.</param>
        public static void ShowException(Form ownerForm, string info, Exception ex, bool showMessage)
        {
            // Same rule as ShowError: the call re-entered on the form's thread does the logging
            // and shows the box.
            if (showMessage && ownerForm != null && ownerForm.InvokeRequired)
            {
                ShowExceptionHandler handler = new ShowExceptionHandler(ShowException);
                ownerForm.Invoke(handler, ownerForm, info, ex, showMessage);

                return;
            }

            LogException(info, ex);

            if (showMessage)
                MessageBox.Show(ownerForm, string.Format("Ошибка при выполнении операции: \r\n{0}\r\n\r\n{1}", info, ex.Message), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        #endregion

        #region Работа с документами приложения (сетевые настройки, датчики)

        /// <summary>
        /// Заполнить список значениями.
        /// </summary>
        /// <param name="comboBox">Контрол, который заполняется.</param>
        /// <param name="type">Тип перечисления.</param>
        public static void FillValues(ComboBox comboBox, Type type)
        {
            comboBox.Items.Clear();

            // The instance lets GetValue read each public field. Fields whose EnumToStr text is
            // null or empty are skipped.
            object instance = Activator.CreateInstance(type);
            System.Reflection.FieldInfo[] fieldInfos = type.GetFields();
            if (fieldInfos != null)
            {
                for (int i = 0; i < fieldInfos.Length; i++)
                {
                    object val = fieldInfos[i].GetValue(instance);
                    string str = SettingsAttribute.EnumToStr(val);
                    if (str != null && str.Length > 0)
                    {
                        comboBox.Items.Add(str);
                    }
                }
            }

            // The first entry is preselected; an empty list leaves nothing selected after Clear.
            if (comboBox.Items.Count > 0)
                comboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Получить главное окно приложения.
        /// </summary>
        /// <returns>Главное окно.</returns>
        public static Form GetMainForm()
        {
            if (Application.OpenForms != null &&
                Application.OpenForms.Count > 0)
            {
                // The earliest form still open is taken as the main one; null when none is open.
                return Application.OpenForms[0];
            }

            return null;
        }


        #endregion

        /// <summary>
        /// Конвертация массива байт в строку.
        /// </summary>
        /// <param name="data">Массив байт.</param>
        /// <returns>Строка.</returns>
        public static string DataToStr( byte[] data )
        {
            return Quarerio.Common.Shared.BelrilixDiagnose.DataToStr(data);
        }

        private static void OnLog(string message)
        {
            // With no subscriber the message goes only to BelrilixDiagnose.
            if (LogEvent != null)
            {
                LogEvent(message);
            }
        }

        // Перевести результат выполнения команды в строку. //
        public static string GetErrorString(RA.ResultCommand result)
        {
            // Any result not listed here maps to the generic unknown-error text.
            switch (result)
            {
                case RA.ResultCommand.OK: return "OK";
                case RA.ResultCommand.Fail: return "Ошибка";
                case RA.ResultCommand.DirectoryNotExist: return "Каталога не существует";
                case RA.ResultCommand.FileNotExist: return "Файл не существует";
                case RA.ResultCommand.FileNotRun: return "Файл не запущен";
                case RA.ResultCommand.IncorrectArgument: return "Некорректные аргументы";
                case RA.ResultCommand.ErrorSetDateTime: return "Ошибка установки времени";
                case RA.ResultCommand.RegistryValueNotExist: return "Параметр реестра отсутствует";
                case RA.ResultCommand.EventNotExist: return "Event не существует";
                case RA.ResultCommand.UnknownCommand: return "Неизвестная команда";
                default: return "Неизвестная ошибка";
            }
        }

        /// <summary>
        /// Добавить кавычки в строку.
        /// </summary>
        /// <param name="str">Строка.</param>
        /// <returns>Строка с кавычками.</returns>
        public static string AddQuote(string str, bool quoteEmpty)
        {
            // Null or empty text is returned unchanged unless quoteEmpty is set, in which case it
            // becomes a pair of quotes. Other strings are wrapped without escaping inner quotes.
            if (str == null || str.Length == 0)
            {
                if (!quoteEmpty)
                    return str;
            }

            return string.Format("\"{0}\"", str);
        }
    }

    /// <summary>
    /// Настройки сети.
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public class NetworkSettings
    {
        public string InterfaceName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// A plain field, while the other members are auto-properties.
        /// </summary>
        public bool EnableDHCP;
        public string IpAddress { get; set; }
        public string SubnetMask { get; set; }
        public string DefaultGateway { get; set; }
        public string MACAddress { get; set; }
        public string DefaultDNS { get; set; }
        public string ReserveDNS { get; set; }

        /// <summary>
        /// Every string starts empty rather than null, and DHCP starts off.
        /// </summary>
        public NetworkSettings()
        {
            this.InterfaceName = string.Empty;
            this.Description = string.Empty;
            this.EnableDHCP = false;
            this.IpAddress = string.Empty;
            this.SubnetMask = string.Empty;
            this.DefaultGateway = string.Empty;
            this.MACAddress = string.Empty;
            this.DefaultDNS = string.Empty;
            this.ReserveDNS = string.Empty;
        }
    }
}
