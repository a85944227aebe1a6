using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using Quarerio.Energy.Common;
using RemoteAdmin.Client;
using System.Reflection;
using System.Text;
using System.Collections;
using Quarerio.Common.Shared;
using ClientTK16L.Modules.Energy;
using ProtocolTK16L.DeviceTK16L;

namespace ClientTK16L
{
    /// <summary>
    /// Класс общих свойств и методов
    /// </summary>
    public static class Common
    {
        #region Consts

        /// <summary>
        /// Имя файла настроек программы
        /// </summary>
        public const string SettingsFileName = "settingsCTK.xml";

        /// <summary>
        /// Имя файла трассировки программы
        /// </summary>
        public const string TraceFileName = "traceCTK.txt";

        /// <summary>
        /// Имя файла ошибок программы
        /// </summary>
        public const string ErrorsFileName = "errorsCTK.txt";

        /// <summary>
        /// Имя конфигурации контроллера при расчете контрольной суммы
        /// Если задавать пустым именем - в расчем вместо имени фигурирует
        /// пустая строка
        /// </summary>
        public const string ConfigFileName = "Config.cfg";

        /// <summary>
        /// Формальная версия используемого VDProtocol
        /// </summary>
        public const ushort ProtocolVersion = 0x105;

        /// <summary>
        /// Формат даты и времени
        /// </summary>
        public const string DateTimeFormat = "dd.MM.yyyy HH:mm:ss";
        
        /// <summary>
        /// Имя компоненты для работы с универсальным счетчиком
        /// </summary>
        public const string EnergyModule = "Quarerio.DM.Energy.dll";
        public const string EnergyModuleCF35 = "Quarerio.DM.Energy.CF35.dll";
        public const string EnergyModuleMONO = "Quarerio.DM.Energy.MONO.dll";
        public const string EnergyModuleINCOTEXM250 = "Quarerio.DM.Energy.INCOTEX.M250.dll";

        /// <summary>
        /// Имя компоненты для работы с одним из специализированных счетчиков
        /// </summary>
        public const string EnergyPKEModule = "Quarerio.DM.Energy.PKE.dll";
        public const string EnergyM234Module = "Quarerio.DM.Energy.M234.dll";

        /// <summary>
        /// Имя компоненты для работы с навигационным приемником
        /// </summary>
        public const string UKModule = "Quarerio.DM.UK.dll";
        public const string UKModuleCF35 = "Quarerio.DM.UK.CF35.dll";
        public const string UKModuleMONO = "Quarerio.DM.UK.MONO.dll";

        /// <summary>
        /// Имя компоненты для работы с датчиком вибраций
        /// </summary>
        public const string TMDAModule = "Quarerio.DM.TMDA.dll";
        public const string TMDAModuleCF35 = "Quarerio.DM.TMDA.CF35.dll";
        public const string TMDAModuleMONO = "Quarerio.DM.TMDA.MONO.dll";

        /// <summary>
        /// Имя компоненты для работы с регистратором данных PIKA-16
        /// </summary>
        public const string PIKA16Module = "Quarerio.DM.PIKA16.dll";
        public const string PIKA16ModuleCF35 = "Quarerio.DM.PIKA16.CF35.dll";
        public const string PIKA16ModuleMONO = "Quarerio.DM.PIKA16.MONO.dll";

        /// <summary>
        /// Имя компоненты для работы с радиомодемами
        /// </summary>
        public const string RadioPortModule = "Quarerio.DM.RadioPort.dll";
        public const string RadioPortModuleCF35 = "Quarerio.DM.RadioPort.CF35.dll";
        public const string RadioPortModuleMONO = "Quarerio.DM.RadioPort.MONO.dll";

        /// <summary>
        /// Имя компоненты для работы с Модбас-устройвом
        /// </summary>
        public const string ModbusModule = "Quarerio.DM.ModbusUniversal.dll";
        public const string ModbusModuleCF35 = "Quarerio.DM.ModbusUniversal.CF35.dll";
        public const string ModbusModuleMONO = "Quarerio.DM.ModbusUniversal.MONO.dll";

        /// <summary>
        /// Имя компоненты для работы с PLC
        /// </summary>
        public const string PLCModule = "Quarerio.DM.PLC.dll";
        public const string PLCModuleCF35 = "Quarerio.DM.PLC.CF35.dll";
        public const string PLCModuleMONO = "Quarerio.DM.PLC.MONO.dll";
        public const string PLCModuleINCOTEXM250 = "Quarerio.DM.PLC.INCOTEX.M250.dll";

        /// <summary>
        /// Имя компоненты для работы с компонентой PLC
        /// </summary>
        public const string DiscoveryModule = "Quarerio.DM.Discovery.dll";
        public const string DiscoveryModuleCF35 = "Quarerio.DM.Discovery.CF35.dll";
        public const string DiscoveryModuleMONO = "Quarerio.DM.Discovery.MONO.dll";

        /// <summary>
        /// Имя компоненты для работы с скриптами
        /// </summary>
        public const string ScriptModule = "Quarerio.DM.Script.CF35.dll";

        /// <summary>
        /// Имя ядра для скриптов 
        /// </summary>
        public const string ScriptKernel = "ScriptKernel.CF35.exe";

        /// <summary>
        /// Идентификатор сессии для файла Web.config
        /// </summary>
        public const string SessionID = "ConfigTK16L, {0:dd.MM.yy HH:mm:ss.fff}";
        #endregion Consts

        #region Properties and Fields

        /// <summary>
        /// Путь к файлу частроек
        /// </summary>
        public static string PathToSettings = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName), "Logs");

        /// <summary>
        /// Режим работы программы. 
        /// На данный момент только для для нужд PluginCOIV.
        /// </summary>
        public static ProgramMode ProgramMode = ProgramMode.None;

        /// <summary>
        /// При автоматическом чтении данных для режима ReadOnly не сравнивает
        /// версии на ПК с версиями на контроллере. Вместо этого всегда
        /// автоматически синхронизирует данные с контроллера.
        /// Применяется для работы PluginCOIV. Обычно этот функционал не нужен, 
        /// т.к. приложение Config работает в режиме Full и состязается
        /// за контроллер с PluginCOIV - доступ не в режиме ReadOnly
        /// поэтому сравнение версий используется.
        /// </summary>
        public static bool IgnoreVersionOnReadOnlyAutoReads = false;

        /// <summary>
        /// Строка идентификации клиентской части.
        /// Присылается контроллеру. К ней клиент имеет возможность получить
        /// доступ.
        /// </summary>
        public static string TkClientServerId = "Config16L";

        /// <summary>
        /// Временный список значений перечисления
        /// </summary>
        private static readonly List<string> _values = new List<string>();

        /// <summary>
        /// Культура для разбора номеров версий
        /// </summary>
        private static readonly System.Globalization.CultureInfo _culture = new System.Globalization.CultureInfo("en-US", true);

        static Common()
        {
            // The culture is built with user overrides allowed, so the decimal separator is pinned
            // to "." here. Otherwise a version string such as "1.5" could fail to parse on a
            // machine whose settings use another separator.
            _culture.NumberFormat.NumberDecimalSeparator = ".";
        }
        #endregion Properties and Fields

        #region Convert

        /// <summary>
        /// Преобразование строки в структуру IP-адрес + порт.
        /// </summary>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        public static BelrilixIPEndPoint StrToIpEndPoint(string endPoint)
        {
            BelrilixIPEndPoint ipEndPoint = new BelrilixIPEndPoint();
            string[] points = endPoint.Split(new char[] { ':' });
            // Split never returns null and always yields at least one part, so the address is
            // always set. Text without a colon leaves the port at its default, and a non-numeric
            // port throws FormatException. Parts after a second colon are ignored.
            if (points != null && points.Length > 0) ipEndPoint.IpAddress = points[0];
            if (points != null && points.Length > 1) ipEndPoint.Port = Convert.ToInt32(points[1]);
            return ipEndPoint;
        }

        /// <summary>
        /// Преобразование структуры IP-адрес + порт в строку.
        /// </summary>
        /// <param name="ipEndPoint"></param>
        /// <returns></returns>
        public static string IpEndPointToStr(BelrilixIPEndPoint ipEndPoint)
        {
            // The result, e.g. "host:10001", parses back through StrToIpEndPoint.
            return String.Format("{0}:{1}", ipEndPoint.IpAddress, ipEndPoint.Port);
        }
        #endregion Convert

        #region Log

        /// <summary>
        /// Событие добавления записи в лог
        /// </summary>
        private static LogEventHandler cf = null;
        public static event LogEventHandler LogEvent
        {
            // Synchronized on a static accessor locks on the Common type, so concurrent subscribe
            // and unsubscribe calls do not lose handlers.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { cf += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { cf -= value; }
        }

        /// <summary>
        /// Добавление информации в лог
        /// </summary>
        /// <param name="info"></param>
        public static void Log(string info)
        {
            BelrilixDiagnose.WriteLine(info);
            // The diagnose writer gets the raw text. Subscribers get it prefixed with a dd.MM.yy
            // HH:mm:ss.fff timestamp.
            OnLog(String.Format("{0:dd.MM.yy HH:mm:ss.fff} {1}", DateTime.Now, info));
        }

        /// <summary>
        /// Последнее сообщение об ошибке
        /// </summary>
        public static string LastErrorMessage = String.Empty;

        /// <summary>
        /// Добавление предупреждения в лог
        /// </summary>
        /// <param name="info"></param>
        public static void LogWarning(string info)
        {
            BelrilixDiagnose.WriteWarning(info);
            OnLog(String.Format("{0:dd.MM.yy HH:mm:ss.fff} WARNING {1}", DateTime.Now, info));
        }

        /// <summary>
        /// Добавление ошибки в лог
        /// </summary>
        /// <param name="info"></param>
        public static void LogError(string info)
        {
            BelrilixDiagnose.WriteError(info);
            OnLog(String.Format("{0:dd.MM.yy HH:mm:ss.fff} ERROR: {1}", DateTime.Now, info));
            // Only errors and exceptions update LastErrorMessage. Plain and warning entries leave
            // it unchanged.
            LastErrorMessage = info;
        }

        /// <summary>
        /// Добавление исключения в лог
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ex"></param>
        public static void LogException(string info, Exception ex)
        {
            BelrilixDiagnose.WriteException(info, ex);
            OnLog(String.Format("{0:dd.MM.yy HH:mm:ss.fff} ERROR: {1}, Message={2}", DateTime.Now, info, ex.Message));
            // LastErrorMessage keeps the exception text, not the context string passed in info.
            LastErrorMessage = ex.Message;
        }

        /// <summary>
        /// Отображение информации
        /// </summary>
        /// <param name="info"></param>
        public static void ShowInfo(string info)
        {
            ShowInfo(Main.This, info, true);
        }

        /// <summary>
        /// Отображение информации
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ownerForm"></param>
        /// <param name="showMessage"></param>
        public static void ShowInfo(Form ownerForm, string info, bool showMessage)
        {
            // Marshalling happens only when a dialog will be shown. With showMessage false, the
            // log line is written on the calling thread. A null owner shows the box without an
            // owner window.
            if (showMessage && ownerForm != null && ownerForm.InvokeRequired)
            {
                ShowErrorHandler showInfoHandler = ShowInfo;
                ownerForm.Invoke(showInfoHandler, new object[] { ownerForm, info, showMessage });
            }
            else
            {
                Log(info);
                if (showMessage) MessageBox.Show(ownerForm, info, "Информация", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Отображение ошибки
        /// </summary>
        /// <param name="info"></param>
        public static void ShowError(string info)
        {
            ShowError(Main.This, info, true);
        }

        /// <summary>
        /// Отобрадение ошибки
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ownerForm"></param>
        /// <param name="showMessage"></param>
        public static void ShowError(Form ownerForm, string info, bool showMessage)
        {
            // Same marshalling rule as ShowInfo. LogError also updates LastErrorMessage.
            if (showMessage && ownerForm != null && ownerForm.InvokeRequired)
            {
                ShowErrorHandler showErrorHandler = ShowError;
                ownerForm.Invoke(showErrorHandler, new object[] { ownerForm, info, showMessage });
            }
            else
            {
                LogError(info);
                if (showMessage) MessageBox.Show(ownerForm, info, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Отображение исключения
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ex"></param>
        public static void ShowException(string info, Exception ex)
        {
            ShowException(Main.This, info, ex, true);
        }

        /// <summary>
        /// Отображение исключения
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ex"></param>
        /// <param name="ownerForm"></param>
        /// <param name="showMessage"></param>
        public static void ShowException(Form ownerForm, string info, Exception ex, bool showMessage)
        {
            // Same marshalling rule as ShowInfo. The dialog shows both the context text and the
            // exception message.
            if (showMessage && ownerForm != null && ownerForm.InvokeRequired)
            {
                ShowExceptionHandler showErrorHandler = ShowException;
                ownerForm.Invoke(showErrorHandler, new object[] { ownerForm, info, ex, showMessage });
            }
            else
            {
                LogException(info, ex);
                if (showMessage) MessageBox.Show(ownerForm, String.Format("Ошибка при выполнении операции: \r\n{0}\r\n\r\n{1}", info, ex.Message), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Преобразование данных в строку
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string DataToStr(byte[] data)
        {
            return BelrilixDiagnose.DataToStr(data);
        }

        /// <summary>
        /// Добавить запись в лог
        /// </summary>
        /// <param name="message"></param>
        private static void OnLog(string message)
        {
            // With no subscribers the formatted line is dropped. The diagnose writer has already
            // received the text.
            if (cf != null) cf(message);
        }
        #endregion Log

        #region Tree

        /// <summary>
        /// Получение родительского Item по типу
        /// </summary>
        /// <param name="childItem"></param>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public static Item GetParentItem(Item childItem, ItemType itemType)
        {
            // The walk stops before the root, so the root is never returned even when its type
            // matches. An item already of the requested type returns itself.
            if (childItem == null || childItem == Config.Params.RootItem) return null;
            if (childItem.ItemType == itemType) return childItem;
            return GetParentItem(childItem.OwnerItem, itemType);
        }

        /// <summary>
        /// Получение родительского Item по своим параметрам
        /// </summary>
        public static Item GetParentItem(IParams itemParams, ItemType itemType)
        {
            Item childItem = GetChildItem(Config.Params.RootItem, itemParams);
            return GetParentItem(childItem, itemType);
        }

        /// <summary>
        /// Получение дочернего Item по своим параметрам
        /// </summary>
        /// <param name="parentItem"></param>
        /// <param name="itemParams"></param>
        /// <returns></returns>
        public static Item GetChildItem(Item parentItem, object itemParams)
        {
            if (parentItem == null) return null;
            for (int i = 0; i < parentItem.Items.Count; i++)
            {
                // Params are compared by reference, because the parameter is typed object, so an
                // equal but distinct params object is not found. The search is depth-first, so the
                // first match in tree order wins.
                if (parentItem.Items[i].ItemParams == itemParams) return parentItem.Items[i];
                Item childItem = GetChildItem(parentItem.Items[i], itemParams);
                if (childItem != null) return childItem;
            }
            return null;
        }

        /// <summary>
        /// Получение дочернего Item по типу
        /// </summary>
        /// <param name="parentItem"></param>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public static Item GetChildItem(Item parentItem, ItemType itemType)
        {
            if (parentItem == null) return null;
            for (int i = 0; i < parentItem.Items.Count; i++)
            {
                // Depth-first: a match deep under an earlier sibling is returned before a direct
                // child further down the list.
                if (parentItem.Items[i].ItemType == itemType) return parentItem.Items[i];
                Item childItem = GetChildItem(parentItem.Items[i], itemType);
                if (childItem != null) return childItem;
            }
            return null;
        }

        /// <summary>
        /// Получение списка всех дочерних Item, удовлетворяющих определенному
        /// типу
        /// </summary>
        /// <param name="parentItem"></param>
        /// <param name="itemType"></param>
        /// <param name="itemList"></param>
        /// <returns></returns>
        public static void GetChildItemList(Item parentItem, ItemType itemType, List<Item> itemList)
        {
            // The list is appended to, not cleared. Matches nested under other matches are also
            // collected.
            if (parentItem == null || itemList == null) return;
            for (int i = 0; i < parentItem.Items.Count; i++)
            {
                if (parentItem.Items[i].ItemType == itemType) itemList.Add(parentItem.Items[i]);
                GetChildItemList(parentItem.Items[i], itemType, itemList);
            }
        }

        /// <summary>
        /// Получение родительских параметров моля по типу и параметру дочернего Item
        /// </summary>
        /// <param name="itemParams"></param>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public static IParams GetParentParams(IParams itemParams, ItemType itemType)
        {
            IParams parentParams = null;
            Item childItem = GetChildItem(Config.Params.RootItem, itemParams);
            // The result is null when the params are not in the tree, when no ancestor has the
            // type, or when that ancestor's params are not IParams.
            if (childItem != null) childItem = GetParentItem(childItem, itemType);
            if (childItem != null && childItem.ItemType == itemType && childItem.ItemParams is IParams) parentParams = childItem.ItemParams as IParams;
            return parentParams;
        }

        /// <summary>
        /// Установка признака роителя об измененении конфигурации
        /// </summary>
        /// <param name="item"></param>
        /// <param name="setParent"></param>
        public static void SetChangeParams(bool value, Item item, bool setParent)
        {
            if (item == null || item == Config.Params.RootItem) return;
            if (item.ItemParams is IParams)
            {
                // SaveEnabled is raised only when the flag actually changes, and it is never
                // lowered here.
                if ((item.ItemParams as IParams).IsParamsChange != value) Config.SaveEnabled = true;
                (item.ItemParams as IParams).IsParamsChange = value;
            }
            // With setParent, every ancestor up to but not including the root gets the same value,
            // so clearing the flag on a child clears it on its parents too.
            if (setParent) SetChangeParams(value, item.OwnerItem, true);
        }

        /// <summary>
        /// Установка признака роителя об измененении конфигурации
        /// </summary>
        /// <param name="itemParams"></param>
        /// <param name="parentItemType"></param>
        public static void SetChangeParams(bool value, IParams itemParams, ItemType parentItemType)
        {
            Item childItem = GetChildItem(Config.Params.RootItem, itemParams);
            // If no ancestor of the type exists, childItem becomes null and nothing is marked.
            if (childItem != null && childItem.ItemType != parentItemType) childItem = GetParentItem(childItem, parentItemType);
            SetChangeParams(value, childItem, true);
        }

        /// <summary>
        /// Добавление Item
        /// </summary>
        /// <param name="ownerItem"></param>
        /// <param name="itemType"></param>
        /// <param name="itemParams"></param>
        /// <returns></returns>
        public static Item AddItem(Item ownerItem, ItemType itemType, IParams itemParams)
        {
            // Appending is an insert at the end. Position must lie between 0 and the current child
            // count.
            return InsertItem(ownerItem.Items.Count, ownerItem, itemType, itemParams);
        }

        /// <summary>
        /// Вставка дочернего Item
        /// </summary>
        /// <param name="position"></param>
        /// <param name="ownerItem"></param>
        /// <param name="itemType"></param>
        /// <param name="itemParams"></param>
        /// <returns></returns>
        public static Item InsertItem(int position, Item ownerItem, ItemType itemType, IParams itemParams)
        {
            Item item = new Item(ownerItem);
            item.ItemType = itemType;
            item.ItemParams = itemParams;
            ownerItem.Items.Insert(position, item);
            return item;
        }

        /// <summary>
        /// Обходчик дерева. Проверка: является ли контрол дочерним от основного окна.
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public static bool ControlInMain(Control control)
        {
            // Returns true only if the topmost parent is the main window. A control in another
            // top-level form, or one not yet parented, gives false.
            if (control.Parent == null) return control == Main.This;
            else return ControlInMain(control.Parent);
        }
        #endregion Tree

        #region Data, DataGridView

        /// <summary>
        /// Установить диапазон дат для отображения в DataGridViw
        /// </summary>
        /// <param name="dateStart"></param>
        /// <param name="dateEnd"></param>
        public static void SetDateRange(ref DateTime dateStart, ref DateTime dateEnd)
        {
            // The start moves to midnight and the end to 23:59:59 of its day, so 14:30 on both
            // dates spans both whole days. Ticks after 23:59:59 on the last day fall outside the
            // range. Both results have an unspecified DateTimeKind.
            dateStart = new DateTime(dateStart.Year, dateStart.Month, dateStart.Day, 0, 0, 0);
            dateEnd = new DateTime(dateEnd.Year, dateEnd.Month, dateEnd.Day, 23, 59, 59);
        }

        /// <summary>
        /// Установить источник данных для таблицы
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="param"></param>
        /// <param name="dataTable"></param>
        /// <param name="dataGridView"></param>
        public static void SetDataSource(Control owner, IParams param, DataTable dataTable, DataGridView dataGridView)
        {
            if (owner.InvokeRequired)
            {
                // A call from another thread is re-run on the control's thread. Invoke blocks
                // until that run finishes.
                SetDataSourceHandler1 setDataSource = SetDataSource;
                owner.Invoke(setDataSource, new object[] { owner, param, dataTable, dataGridView });
                return;
            }
            // The table is stored on the params before the grid is touched, even when it is null.
            param.Data = dataTable;
            // Detaching first clears the columns generated for the previous table.
            dataGridView.DataSource = null;
            if (dataTable != null)
            {
                // Any earlier sort on the view is dropped, so rows appear in table order.
                dataTable.DefaultView.Sort = String.Empty;
                dataGridView.DataSource = dataTable;
                for (int i = 0; i < dataGridView.Columns.Count; i++)
                {
                    dataGridView.Columns[i].HeaderText = dataTable.Columns[i].Caption;
                }
            }
            // Widths are first measured from the displayed cells.
            for (int i = 0; i < dataGridView.Columns.Count; i++)
            {
                dataGridView.Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            }
            // Each measured width is then frozen, so later data or scrolling does not resize the
            // column and the user can still drag it. This step needs the widths set by the loop
            // above.
            for (int i = 0; i < dataGridView.Columns.Count; i++)
            {
                int width = dataGridView.Columns[i].Width;
                dataGridView.Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                dataGridView.Columns[i].Width = width;
            }
            dataGridView.Refresh();
        }
        #endregion Data, DataGridView

        #region Errors

        /// <summary>
        /// Получить Item по имени
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="itemRoot"></param>
        /// <returns></returns>
        public static Item GetItem(String itemName, Item itemRoot)
        {
            if (itemRoot == null) return null;
            for (int i = 0; i < itemRoot.Items.Count; i++)
            {
                // Only direct children are searched. The name match is case-sensitive and the
                // first hit wins.
                if (itemRoot.Items[i].Name == itemName) return itemRoot.Items[i];
            }
            return null;
        }
        #endregion Errors

        #region Controller

        /// <summary>
        /// Добавить контроллер
        /// </summary>
        /// <param name="itemRoot"></param>
        /// <param name="itemType"></param>
        /// <param name="itemParams"></param>
        /// <returns></returns>
        public static Item AddController(Item itemRoot, ItemType itemType, IParams itemParams)
        {
            Item itemController = AddItem(itemRoot, itemType, itemParams);
            // The root is sorted right after the controller is added and before its children are
            // created. The fixed order below sets the order in which those children appear.
            itemRoot.Sort();
            AdminParams adminParams = new AdminParams();
            AddItem(itemController, ItemType.Administration, adminParams);
            NetworkParams networkParams = new NetworkParams();
            AddItem(itemController, ItemType.Network, networkParams);
            TimeParams timeParams = new TimeParams();
            AddItem(itemController, ItemType.Time, timeParams);
            ModemParams modemParams = new ModemParams();
            AddItem(itemController, ItemType.Modem, modemParams);
            JournalUspdParams journalUspdParams = new JournalUspdParams();
            AddItem(itemController, ItemType.JournalUSPD, journalUspdParams);
            // Only a ControllerModem gets a VirtualPorts node, placed before Modules.
            if (itemType == ItemType.ControllerModem)
            {
                VirtualPortsParams virtualPortsParams = new VirtualPortsParams();
                AddItem(itemController, ItemType.VirtualPorts, virtualPortsParams);
            }
            ModulesParams modulesParams = new ModulesParams();
            AddItem(itemController, ItemType.Modules, modulesParams);
            return itemController;
        }

        /// <summary>
        /// Добавить точку измерения
        /// </summary>
        /// <param name="itemEnergy"></param>
        /// <param name="pointEnergyParams"></param>
        /// <param name="checkUnique"></param>
        /// <param name="point"></param>
        public static bool AddPoint(Item itemEnergy, PointEnergyParams pointEnergyParams, bool checkUnique, out Item point)
        {
            point = null;
            if (itemEnergy == null) return false;
            // Uniqueness is checked only among the direct children of itemEnergy, by ID. On a
            // clash an error dialog is shown over the main window and nothing is added. With
            // checkUnique false, duplicates are accepted.
            if (checkUnique)
            {
                for (int i = 0; i < itemEnergy.Items.Count; i++)
                {
                    if (itemEnergy.Items[i].ItemType == ItemType.PointEnergy && itemEnergy.Items[i].ItemParams is PointEnergyParams)
                    {
                        PointEnergyParams param = itemEnergy.Items[i].ItemParams as PointEnergyParams;
                        if (param.ID == pointEnergyParams.ID)
                        {
                            ShowError(String.Format("Не удается добавить точку измерения \"{0}\".\r\nТочка измерения уже существует\r\nЗадайте другой идентификатор.", pointEnergyParams.ID));
                            return false;
                        }
                    }
                }
            }
            point = AddItem(itemEnergy, ItemType.PointEnergy, pointEnergyParams);
            return true;
        }

        /// <summary>
        /// Добавить счетчик
        /// </summary>
        /// <param name="itemPoint"></param>
        /// <param name="meterEnergyParams"></param>
        /// <param name="checkUnique"></param>
        /// <param name="meter"></param>
        public static bool AddMeter(Item itemPoint, MeterEnergyParams meterEnergyParams, bool checkUnique, out Item meter)
        {
            meter = null;
            if (itemPoint == null) return false;
            // Uniqueness is checked only among the direct children of itemPoint, by serial number.
            // A clash shows an error and adds nothing.
            if (checkUnique)
            {
                for (int i = 0; i < itemPoint.Items.Count; i++)
                {
                    if (itemPoint.Items[i].ItemType == ItemType.MeterEnergy && itemPoint.Items[i].ItemParams is MeterEnergyParams)
                    {
                        MeterEnergyParams param = itemPoint.Items[i].ItemParams as MeterEnergyParams;
                        if (param.SerialNumber == meterEnergyParams.SerialNumber)
                        {
                            ShowError(String.Format("Не удается добавить счетчик \"{0}\".\r\nСчетчик уже существует\r\nЗадайте другой серийный номер.", meterEnergyParams.SerialNumber));
                            return false;
                        }
                    }
                }
            }
            // Every meter gets profile, drums and both journal nodes. SetMeterState then adds or
            // removes the Mercury-only stores after them.
            meter = AddItem(itemPoint, ItemType.MeterEnergy, meterEnergyParams);
            ProfileEnergyParams profileEnergyParams = new ProfileEnergyParams();
            AddItem(meter, ItemType.ProfileEnergy, profileEnergyParams);
            DrumsEnergyParams drumsEnergyParams = new DrumsEnergyParams();
            AddItem(meter, ItemType.DrumsEnergy, drumsEnergyParams);
            JournalMeterParams journalMeterEnergyParams = new JournalMeterParams();
            AddItem(meter, ItemType.JournalMeterEnergy, journalMeterEnergyParams);
            JournalWorkParams journalWorkEnergyParams = new JournalWorkParams();
            AddItem(meter, ItemType.JournalWorkEnergy, journalWorkEnergyParams);
            SetMeterState(meter, meterEnergyParams);
            return true;
        }

        /// <summary>
        /// Установить состояние счетчика
        /// </summary>
        /// <param name="meter"></param>
        /// <param name="meterEnergyParams"></param>
        /// <returns></returns>
        public static bool SetMeterState(Item meter, MeterEnergyParams meterEnergyParams)
        {
            if (meter == null) return false;
            bool result = false;
            // GetChildItem searches the whole subtree of the meter, not only its direct children.
            Item itemPower = GetChildItem(meter, ItemType.PowerStore);
            // Power, tariff and command stores exist only for Mercury meters. Missing ones are
            // added for Mercury, and present ones are removed for any other type. The result tells
            // whether the tree changed, so a second call with the same type returns false.
            if (meterEnergyParams.MeterType == enum_Energy_Meter_Type.Mercury)
            {
                if (itemPower == null)
                {
                    PowerStoreParams powerStoreParams = new PowerStoreParams();
                    AddItem(meter, ItemType.PowerStore, powerStoreParams);
                    result = true;
                }
            }
            else
            {
                if (itemPower != null)
                {
                    DeleteItem(itemPower);
                    result = true;
                }
            }
            Item itemTariff = GetChildItem(meter, ItemType.TariffStore);
            if (meterEnergyParams.MeterType == enum_Energy_Meter_Type.Mercury)
            {
                if (itemTariff == null)
                {
                    TariffStoreParams tariffStoreParams = new TariffStoreParams();
                    AddItem(meter, ItemType.TariffStore, tariffStoreParams);
                    result = true;
                }
            }
            else
            {
                if (itemTariff != null)
                {
                    DeleteItem(itemTariff);
                    result = true;
                }
            }
            Item itemCommand = GetChildItem(meter, ItemType.CommandStore);
            if (meterEnergyParams.MeterType == enum_Energy_Meter_Type.Mercury)
            {
                if (itemCommand == null)
                {
                    CommandStoreParams commandStoreParams = new CommandStoreParams();
                    AddItem(meter, ItemType.CommandStore, commandStoreParams);
                    result = true;
                }
            }
            else
            {
                if (itemCommand != null)
                {
                    DeleteItem(itemCommand);
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Добавить общие параметры для группы счетчиков энергоресурсов
        /// </summary>
        /// <param name="itemOwner"></param>
        /// <param name="adminGlobalParams"></param>
        /// <returns></returns>
        public static Item AddAdminGlobal(Item itemOwner, AdminGlobalParams adminGlobalParams)
        {
            Item itemAdminGlobal = AddItem(itemOwner, ItemType.AdministrationGlobal, adminGlobalParams);
            return itemAdminGlobal;
        }

        /// <summary>
        /// Удалить Item
        /// </summary>
        /// <param name="item"></param>
        public static void DeleteItem(Item item)
        {
            // The root and detached items are left as they are. Removal does not touch any change
            // flag.
            if (item == null || item.OwnerItem == null) return;
            Item parent = item.OwnerItem;
            parent.Items.Remove(item);
        }

        /// <summary>
        /// Добавить радмодем
        /// </summary>
        /// <param name="itemRoot"></param>
        /// <param name="modemParams"></param>
        /// <returns></returns>
        public static Item AddModem(Item itemRoot, RadioModemParams modemParams)
        {
            Item itemController = AddItem(itemRoot, ItemType.RadioModem, modemParams);
            itemRoot.Sort();
            return itemController;
        }
        #endregion Controller

        #region PLC

        /// <summary>
        /// Добавить концентратор PLC
        /// </summary>
        /// <param name="itemParent"></param>
        /// <param name="devicePLCParams"></param>
        /// <param name="checkUnique"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool AddDevicePLC(Item itemParent, ClientTK16L.Modules.PLC.DevicePLCParams devicePLCParams, bool checkUnique, out Item device)
        {
            device = null;
            if (itemParent == null) return false;
            if (checkUnique)
            {
                // Uniqueness is checked only among direct children, by DeviceParams.Id.
                for (int i = 0; i < itemParent.Items.Count; i++)
                {
                    if (itemParent.Items[i].ItemType == ItemType.DevicePLC && itemParent.Items[i].ItemParams is ClientTK16L.Modules.PLC.DevicePLCParams)
                    {
                        ClientTK16L.Modules.PLC.DevicePLCParams param = itemParent.Items[i].ItemParams as ClientTK16L.Modules.PLC.DevicePLCParams;
                        if (param.DeviceParams.Id == devicePLCParams.DeviceParams.Id)
                        {
                            ShowError(String.Format("Не удается добавить концентратор \"{0}\".\r\nКонцентратор уже существует\r\nЗадайте другой идентификатор.", devicePLCParams.DeviceParams.Id));
                            return false;
                        }
                    }
                }
            }
            // Every new concentrator gets a work store and a topology node.
            device = AddItem(itemParent, ItemType.DevicePLC, devicePLCParams);
            ClientTK16L.Modules.PLC.WorkStorePLCParams workStorePLCParams = new ClientTK16L.Modules.PLC.WorkStorePLCParams();
            AddItem(device, ItemType.WorkStorePLC, workStorePLCParams);
            ClientTK16L.Modules.PLC.TopologyPLCParams topologyPLCParams = new ClientTK16L.Modules.PLC.TopologyPLCParams();
            AddItem(device, ItemType.TopologyPLC, topologyPLCParams);
            return true;
        }

        /// <summary>
        /// Добавить счетчик PLC
        /// </summary>
        /// <param name="itemParent"></param>
        /// <param name="meterPLCParams"></param>
        /// <param name="checkUnique"></param>
        /// <param name="meter"></param>
        /// <returns></returns>
        public static bool AddMeterPLC(Item itemParent, ClientTK16L.Modules.PLC.MeterPLCParams meterPLCParams, bool checkUnique, out Item meter)
        {
            meter = null;
            if (itemParent == null) return false;
            if (checkUnique)
            {
                // Uniqueness is checked only among direct children, by DeviceParams.Serial.
                for (int i = 0; i < itemParent.Items.Count; i++)
                {
                    if (itemParent.Items[i].ItemType == ItemType.MeterPLC && itemParent.Items[i].ItemParams is ClientTK16L.Modules.PLC.MeterPLCParams)
                    {
                        ClientTK16L.Modules.PLC.MeterPLCParams param = itemParent.Items[i].ItemParams as ClientTK16L.Modules.PLC.MeterPLCParams;
                        if (param.DeviceParams.Serial == meterPLCParams.DeviceParams.Serial)
                        {
                            ShowError(String.Format("Не удается добавить счетчик \"{0}\".\r\nСчетчик уже существует\r\nЗадайте другой серийный номер.", meterPLCParams.DeviceParams.Serial));
                            return false;
                        }
                    }
                }
            }
            // Every new PLC meter gets all six stores, in this order.
            meter = AddItem(itemParent, ItemType.MeterPLC, meterPLCParams);
            ClientTK16L.Modules.PLC.DrumsPLCParams drumsPLCParams = new ClientTK16L.Modules.PLC.DrumsPLCParams();
            AddItem(meter, ItemType.DrumsPLC, drumsPLCParams);
            ClientTK16L.Modules.PLC.PowerStorePLCParams powerStorePLCParams = new ClientTK16L.Modules.PLC.PowerStorePLCParams();
            AddItem(meter, ItemType.PowerStorePLC, powerStorePLCParams);
            ClientTK16L.Modules.PLC.TariffStorePLCParams tariffStorePLCParams = new ClientTK16L.Modules.PLC.TariffStorePLCParams();
            AddItem(meter, ItemType.TariffStorePLC, tariffStorePLCParams);
            ClientTK16L.Modules.PLC.MeterStorePLCParams meterStorePLCParams = new ClientTK16L.Modules.PLC.MeterStorePLCParams();
            AddItem(meter, ItemType.MeterStorePLC, meterStorePLCParams);
            ClientTK16L.Modules.PLC.CommandStorePLCParams commandStorePLCParams = new ClientTK16L.Modules.PLC.CommandStorePLCParams();
            AddItem(meter, ItemType.CommandStorePLC, commandStorePLCParams);
            ClientTK16L.Modules.PLC.ProfileStorePLCParams profileStorePLCParams = new ClientTK16L.Modules.PLC.ProfileStorePLCParams();
            AddItem(meter, ItemType.ProfileStorePLC, profileStorePLCParams);
            return true;
        }
        #endregion PLC
       
        #region Helpers

        /// <summary>
        /// Заполнить выпадающий список значениями перечисления
        /// </summary>
        public static void FillValues(ComboBox comboBox, Type type)
        {
            FillValues(comboBox.Items, type);
            // The first entry is selected only when something was added.
            if (comboBox.Items.Count > 0) comboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Заполнить выпадающий список значениями перечисления
        /// </summary>
        public static void FillValues(IList list, Type type)
        {
            // The list is cleared first, so the call replaces its content rather than appending.
            list.Clear();
            // The instance supplies the object each field value is read from. For an enum this is
            // its zero value.
            object obj = Activator.CreateInstance(type);
            FieldInfo[] fieldInfo = type.GetFields();
            if (fieldInfo != null)
            {
                for (int i = 0; i < fieldInfo.Length; i++)
                {
                    object value = fieldInfo[i].GetValue(obj);
                    string str = SettingsAttribute.EnumToStr(value);
                    // Values whose text is null or empty are left out, so list positions need not
                    // match the positions of the enum members.
                    if (!String.IsNullOrEmpty(str)) list.Add(str);
                }
            }
        }

        /// <summary>
        /// Заполнить таблицу значением "Данные отсутствуют"
        /// </summary>
        /// <param name="dataTable"></param>
        public static void SetDataNotExist(ref DataTable dataTable)
        {
            // Passed by ref because a null table is replaced with a new one that the caller must
            // receive.
            if (dataTable == null) dataTable = new DataTable();
            dataTable.Columns.Clear();
            DataColumn colInfo = new DataColumn("colInfo", typeof(string));
            colInfo.Caption = "Информация";
            dataTable.Columns.Add(colInfo);
            DataRow row = dataTable.NewRow();
            row["colInfo"] = "Данные в контроллере отсутствуют";
            dataTable.Rows.Add(row);
        }

        /// <summary>
        /// Установка доступности контрола с вызовом из потока контрола
        /// в случае, когда метод был вызван из другого потока
        /// </summary>
        /// <param name="control">Основной контрол</param>
        /// <param name="enabled"></param>
        public static void SetEnabled(Control control, bool enabled)
        {
            if (!control.InvokeRequired)
            {
                control.Enabled = enabled;
            }
            else
            {
                SetEnabledHandler setEnabled = SetEnabled;
                control.Invoke(setEnabled, new Object[] { control, enabled });
            }
        }

        /// <summary>
        /// Получить параметры канала
        /// </summary>
        public static void GetChannelParams(enum_Energy_Meter_ChannelType channelType,
          out string caption, out int divider)
        {
            caption = SettingsAttribute.EnumToStr(channelType);
            divider = 1;
            // A channel type without text keeps divider 1 and a null caption.
            if (caption == null) return;
            // _values is a shared static list refilled on each call, so its content holds only
            // until the next fill.
            FillValues(_values, typeof(MeasureActiveEnergy));
            for (int i = 0; i < _values.Count; i++)
            {
                // The unit is matched only as the last word of the caption, after a space. Replace
                // then swaps every occurrence of that text in the caption, not only the trailing
                // one.
                if (caption.EndsWith(" " + _values[i]))
                {
                    // The divider is the numeric value of the unit chosen in the settings, so the
                    // values of that enum act as scale factors.
                    divider = Convert.ToInt32(Config.Params.MeasureActiveEnergy);
                    caption = caption.Replace(_values[i], SettingsAttribute.EnumToStr(Config.Params.MeasureActiveEnergy));
                    break;
                }
            }
            // This runs even after an active unit matched, and it checks the caption as already
            // rewritten by the active step.
            FillValues(_values, typeof(MeasureReactiveEnergy));
            for (int i = 0; i < _values.Count; i++)
            {
                if (caption.EndsWith(" " + _values[i]))
                {
                    divider = Convert.ToInt32(Config.Params.MeasureReactiveEnergy);
                    caption = caption.Replace(_values[i], SettingsAttribute.EnumToStr(Config.Params.MeasureReactiveEnergy));
                    return;
                }
            }
        }

        /// <summary>
        /// Проверка параметров на корректность ввода
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="errorProvider"></param>
        public static bool IsCorrect(Control owner, ErrorProvider errorProvider)
        {
            // The children are walked from a copy: under Mono GetError adds an error window beside
            // the control, so the live collection grows while it is walked. A TabControl refuses
            // such a window, and no error is ever set on a tab page, so tab pages are not asked.
            Control[] controls = new Control[owner.Controls.Count];
            owner.Controls.CopyTo(controls, 0);
            for (int i = 0; i < controls.Length; i++)
            {
                // A control reported as disabled is not judged by its own error text, but its
                // children are still visited. The first error found ends the scan.
                if (controls[i].Enabled && !(controls[i] is TabPage) && errorProvider.GetError(controls[i]) != String.Empty) return false;
                if (!IsCorrect(controls[i], errorProvider)) return false;
            }
            return true;
        }

        /// <summary>
        /// Изменено ли значение в PropertyGrid
        /// </summary>
        public static bool IsValueChanged(PropertyValueChangedEventArgs e)
        {
            // Under Mono the grid raises PropertyValueChanged only for a value that changed, and
            // passes the new value as OldValue, so there each such event is a change.
            return API.IsUnix() || e == null || e.OldValue == null || e.ChangedItem == null || !e.OldValue.Equals(e.ChangedItem.Value);
        }

        /// <summary>
        /// Проверить версию протокола
        /// </summary>
        /// <param name="version">Инит. версия</param>
        /// <param name="minVersion">мин. Версия</param>
        /// <returns></returns>
        public static bool CheckProtocolVersion(string version, string minVersion)
        {
            // Versions are compared as decimal numbers, not part by part, so "1.10" parses as 1.1
            // and ranks below "1.9". If either string fails to parse, the result is false, so an
            // unreadable version never passes the check.
            double dVersion;
            if (!Double.TryParse(version, System.Globalization.NumberStyles.Any,
              _culture, out dVersion)) return false;
            double dMinVersion;
            if (!Double.TryParse(minVersion, System.Globalization.NumberStyles.Any,
              _culture, out dMinVersion)) return false;
            return dVersion >= dMinVersion;
        }

        /// <summary>
        /// Получить TcpPort по номеру линии и типу удаленного устройств
        /// </summary>
        /// <param name="lineNumber">Номер линии</param>
        /// <param name="deviceType">Тип устройства</param>
        /// <returns></returns>
        public static ushort GetTcpPort(byte lineNumber, DeviceType deviceType)
        {
            // Device types without a case below return port 0.
            ushort tcpPort = 0;
            switch (deviceType)
            {
                case DeviceType.E422:
                    tcpPort = (ushort)(lineNumber * 1000);
                    break;
                case DeviceType.ERS422:
                    // ERS422 uses one fixed port whatever the line number, and GetDeviceType
                    // relies on this exact value.
                    tcpPort = 4660;
                    break;
                case DeviceType.TK16L:
                    tcpPort = (ushort)(10000 + lineNumber);
                    break;
            }
            return tcpPort;
        }

        /// <summary>
        /// Получить тип устройства от номера порта
        /// </summary>
        /// <param name="tcpPort"></param>
        /// <returns></returns>
        public static DeviceType GetDeviceType(ushort tcpPort)
        {
            // This reverses GetTcpPort by port range only and does not recover the line number.
            // Any port below 10000 other than 4660, including 0, is taken as E422.
            if (tcpPort == 4660) return DeviceType.ERS422;
            if (tcpPort >= 10000) return DeviceType.TK16L;
            return DeviceType.E422;
        }

        /// <summary>
        /// Получить список файлов из xml-данных
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static string[] GetFiles(string xml)
        {
            List<string> list = new List<string>();
            MemoryStream ms = new MemoryStream();
            try
            {
                // Empty input gives an empty array, never null. The finally block still closes the
                // stream.
                if (String.IsNullOrEmpty(xml)) return list.ToArray();
                byte[] str = Encoding.UTF8.GetBytes(xml);
                ms.Write(str, 0, str.Length);
                ms.Seek(0, SeekOrigin.Begin);
                XmlReader reader = XmlReader.Create(ms);
                while (reader.Read())
                {
                    // Any node named "file" at any depth counts. End tags and elements without a
                    // name attribute add nothing.
                    if (reader.Name != "file") continue;
                    string name = reader.GetAttribute("name");
                    if (!String.IsNullOrEmpty(name)) list.Add(name);
                }
            }
            catch (Exception e)
            {
                // A parse error is logged, not thrown, and the names read before it are still
                // returned.
                LogException("Common.GetFiles", e);
            }
            finally
            {
                ms.Close();
            }
            return list.ToArray();
        }

        /// <summary>
        /// Получить версию приложения
        /// </summary>
        /// <returns></returns>
        public static string GetVersion()
        {
            return String.Format("Assembly=({0})", Assembly.GetExecutingAssembly().GetName().Version.ToString());
        }

        /// <summary>
        /// Состояние контактов счетчика в строковом представлении
        /// </summary>
        public static string StateToStr(bool state)
        {
            if (state) return "Замкнут";
            return "Разомкнут";
        }

        /// <summary>
        /// Определить размер порции данных. Зависит от таймаута ответа.
        /// </summary>
        /// <param name="controller"></param>
        /// <returns></returns>
        public static ushort GetMaxPortionSize(ControllerBase controller)
        {
            if (controller is ControllerParams)
            {
                // A response timeout above 45000 limits each portion to 1024 bytes. Otherwise
                // 15360 bytes (15 x 1024) are used. Anything that is not a ControllerParams also
                // gets 1024.
                if ((controller as ControllerParams).AnswerTimeout > 45000) return 1024;
                else return 15360;
            }
            else return 1024;
        }

        /// <summary>
        /// Получить значение перечисления со всеми выбранными флагами
        /// </summary>
        /// <param name="typeEnum"></param>
        /// <returns></returns>
        public static Enum GetAllEnumValues(Type typeEnum)
        {
            Array values = Enum.GetValues(typeEnum);
            if (values == null || values.Length == 0) return null;
            // For a non-flags enum the result is the first entry of Enum.GetValues. That array is
            // sorted by unsigned magnitude, not by declaration order.
            Enum enumValue = (Enum)values.GetValue(0);
            object[] atributs = typeEnum.GetCustomAttributes(typeof(FlagsAttribute), false);
            if (atributs == null || atributs.Length == 0 || !(atributs[0] is FlagsAttribute)) return enumValue;   // если тип enum не является битовой маской
            // For a flags enum every value is OR-ed together, e.g. members 1, 2 and 4 give 7. An
            // enum with no members has already returned null.
            long valueLong = 0L;
            for (int i = 0; i < values.Length; i++)
            {
                valueLong = valueLong | Convert.ToInt64(values.GetValue(i));
            }
            enumValue = (Enum)Enum.ToObject(typeEnum, valueLong);
            return enumValue;
        }

        /// <summary>
        /// Получить путь к итему в виде строки
        /// </summary>
        /// <param name="itemParams"></param>
        /// <param name="itemType"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static string GetFullName(IParams itemParams, ItemType itemType, char separator)
        {
            Item item = GetChildItem(Config.Params.RootItem, itemParams);
            // If the params are not in the tree or have no ancestor of the type, the result is an
            // empty string.
            if (item != null) item = GetParentItem(item, itemType);
            return GetFullName(item, separator);
        }

        /// <summary>
        /// Получить путь к итему в виде строки
        /// </summary>
        /// <param name="item"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static string GetFullName(Item item, char separator)
        {
            if (item == null) return String.Empty;
            if (item.OwnerItem == Config.Params.RootItem || item.OwnerItem == null) return item.Name;
            // Names are joined from the top-level item down, e.g. controller, point and meter with
            // '/' give "Ctrl/Point/Meter". Items directly under the root give just their own name.
            return String.Format("{0}{1}{2}", GetFullName(item.OwnerItem, separator), separator, item.Name);
        }

        /// <summary>
        /// Проверка, установлен ли .NET 4.5 
        /// </summary>
        /// <returns>true - установлен, false - не установлен</returns>
        public static bool IsDotNet45()
        {
            if (Environment.Version.Major > 4) return true;
            if (Environment.Version.Major == 4)
            {
                if (Environment.Version.Minor > 0)
                    return true;
                // .NET 4.5 and later update 4.0 in place and still report major 4, minor 0, so
                // only the revision tells them apart. Revisions above 17000 are treated as 4.5.
                if (Environment.Version.Revision > 17000)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Получить контроллер по параметрам любого объекта
        /// </summary>
        /// <param name="itemParams"></param>
        /// <returns></returns>
        public static ControllerBase GetController(IParams itemParams)
        {
            // A plain controller is looked for first, then a modem controller. The result is null
            // if the params sit under neither.
            ControllerBase controller = (ControllerBase)GetParentParams(itemParams, ItemType.Controller) ?? (ControllerBase)GetParentParams(itemParams, ItemType.ControllerModem);
            return controller;
        }
        #endregion Helpers
    }
}
