using System.IO;
using System.Reflection;
using Quarerio.Common.Shared;
using static Quarerio.TK_16L.Kernel.Settings;

namespace tsetup
{
    public static class Common
    {
        /// <summary>
        ///     Имя файла настроек ТСетапа
        /// </summary>
        public const string SettingsFileName = "settingsDLP.xml";

        /// <summary>
        ///     Имя файла журнала событий ТСетапа
        /// </summary>
        public const string TraceFileName = "tsetup.log";

        /// <summary>
        ///     Имя файла журнала ошибок ТСетапа
        /// </summary>
        public const string ErrorsFileName = "errorsDLP.txt";

        /// <summary>
        ///     Путь к каталогу кэша журналов на ОС WindowsCe
        /// </summary>
        public const string TraceCacheDirectory = @"\";

        /// <summary>
        ///     Пауза запуска ТСетапа в мсек на случай неопределенной обстановки на устройстве при его старте.
        /// </summary>
        public const int PauseOnStart = 30000;


        /// <summary>
        ///     Проверяет наличие параметра
        /// </summary>
        /// <param name="args">Массив параметров</param>
        /// <param name="arg">Искомый параметр</param>
        /// <returns>true - параметр найден</returns>
        public static bool ExistArgument(ref string[] args, string arg)
        {
            // The matched argument is blanked in the caller's array, so later checks see only
            // arguments not yet consumed. Only the first match is consumed.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == arg)
                {
                    args[i] = string.Empty; // удаляем проверенный параметр из списка аргументов
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     Проверяет наличие параметра
        /// </summary>
        /// <param name="args">Массив параметров</param>
        /// <param name="arg">Искомый параметр</param>
        /// <param name="strValue">
        ///     Следующий за найденным параметром параметр, если искомый параметр имеет со следующим за ним параметром
        ///     ключ-значение
        /// </param>
        /// <returns>
        ///     true - параметр найден и следующий за ним параметр найден и его значение входит в строку strValue
        /// </returns>
        public static bool GetExistArgumentValue(ref string[] args, string arg, out string strValue)
        {
            strValue = string.Empty;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == arg)
                {
                    args[i] = string.Empty; // удаляем проверенный параметр из списка аргументов
                    // A flag at the end with no value after it is still blanked, and the call
                    // returns false. A value that is found stays in args.
                    if (i + 1 >= args.Length)
                    {
                        return false;
                    }
                    strValue = args[i + 1];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     Возвращает путь к лог-файлам.
        /// Соответствует пути archive.dialup  в techsc.cfg.
        /// Если отсутствует, то возвращает текущий путь приложения.
        /// </summary>
        /// <param name="useCache">
        /// true - возвращать путь к каталогу кэша, если используется файл storage card и включен флаг модема cache
        /// </param>
        public static string GetLogPath(bool useCache)
        {
            // On Windows CE and Unix, logs go to the Dialup folder under the archive directory, or
            // to the root cache directory when both useCache and Modem.TraceCache are set. Other
            // platforms use the folder of the executing module.
            if (API.IsWindowsCE() || API.IsUnix())
            {
                if (useCache && Modem.TraceCache)
                {
                    return TraceCacheDirectory;
                }
                return Path.Combine(AppParams.ModuleArchiveDirectory, "Dialup");
            }
            return GetCurrentPath();
        }

        /// <summary>
        ///     Возвращает полный путь к папке конфигурации
        /// </summary>
        /// <returns></returns>
        public static string GetSettingsPath()
        {
            // Windows CE and Unix use fixed device folders. Elsewhere settings sit next to the
            // executing module.
            if (API.IsWindowsCE())
            {
                return @"\NANDFLASH\TK16L";
            }
            if (API.IsUnix())
            {
                return @"/user_app/TK16L";
            }
            return GetCurrentPath();
        }

        /// <summary>
        ///     Устанавливает трассировку сеансов связи модема
        /// </summary>
        /// <param name="on">true - вести трассировку</param>
        public static void SetTrace(bool on)
        {
            // The current file listener is removed first. False just turns tracing off, and true
            // re-attaches it at the current log path.
            BelrilixTrace.RemoveFileListener();
            if (on)
            {
                // useCache is true, so the trace goes to the cache directory when modem trace
                // caching is on.
                BelrilixTrace.AddFileListener(Path.Combine(GetLogPath(true), TraceFileName));
            }
        }


        private static string GetCurrentPath()
        {
            // This is the folder of the first module of this assembly, not the process working
            // directory.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }
    }
}
