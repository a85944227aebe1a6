using System;
using System.IO;
using System.Reflection;

using Quarerio.Common.Shared;

namespace Radiokanal.Client
{
    /// <summary>
    /// Shared file names, paths and logging helpers.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Имя файла с параметрами работы
        /// </summary>
        public const string SettingsFileName = "settingsRKC.xml";

        /// <summary>
        /// Имя файла с данными трассировки
        /// </summary>
        public const string TraceFileName = "traceRKC.txt";

        /// <summary>
        /// Имя файла с данными ошибок
        /// </summary>
        public const string ErrorsFileName = "errorsRKC.txt";

        /// <summary>
        /// Директория кэширования трассы 
        /// </summary>
        public const string TraceCacheDirectory = "/Cache/RadiokanalClient/";

        /// <summary>
        /// Максимальное количество попыток предачи
        /// </summary>
        public const int MaxCountTrySend = 3;

        /// <summary>
        /// Получить путь к параметрам работы
        /// </summary>
        public static string GetSettingsPath()
        {
         // Settings are read from the executable's own folder.
         return GetCurrentPath();
        }

        /// <summary>
        /// Получить путь к файлам с журналами работы
        /// </summary>
        public static string GetLogPath()
        {
            // Only on Windows CE with TraceCache enabled do logs go to the fixed cache directory.
            // Everywhere else they go beside the executable.
            if (Environment.OSVersion.Platform == PlatformID.WinCE && Settings.AppParams.TraceCache)
            {
                return TraceCacheDirectory;
            }

            // An executable in C:\App gives C:\App\Logs.
            return Path.Combine(GetCurrentPath(), "Logs");
        }

        /// <summary>
        /// Установить трассу
        /// </summary>
        /// <param name="on">Признак включения трассы</param>
        public static void SetTrace(bool on)
        {
            if (on)
            {
                // The trace file follows GetLogPath, so the TraceCache setting also moves the
                // trace.
                BelrilixTrace.AddFileListener(Path.Combine(GetLogPath(), TraceFileName));
            }
            else
            {
                BelrilixTrace.RemoveFileListener();
            }
        }

        /// <summary>
        /// Параметры модема в строку
        /// </summary>
        public static string ModemParamsToStr(ModemParams modemParams)
        {
            return string.Format("ModemType={0}, NetNumber={1}, PortName={2}, BaudRate={3}, IpAddress={4}, TcpPort={5}, RsSwitchTime={6}, MaxCommandSize={7}, AnswerTimeout={8}", 
                SettingsAttribute.EnumToStr(modemParams.ModemType), 
                modemParams.NetNumber,
                modemParams.PortName,
                SettingsAttribute.EnumToStr(modemParams.BaudRate),
                modemParams.IpAddress, 
                modemParams.TcpPort, 
                modemParams.RsSwitchTime,
                modemParams.MaxCommandSize,
                modemParams.AnswerTimeout);
        }

        /// <summary>
        /// Параметры канала связи в строку
        /// </summary>
        public static string LineParamsToStr(LineParams lineParams)
        {
            return string.Format("TcpPort={0}, ListenTimeout={1}, NumberTK={2}, PathToTK=({3}), ProtocolType={4}, Version={5}", 
                lineParams.TcpPort,
                lineParams.ListenTimeout,
                lineParams.NumberTK,
                BelrilixDiagnose.DataToStr(lineParams.PathToTK),
                SettingsAttribute.EnumToStr(lineParams.ProtocolType),
                lineParams.Version);
        }

        /// <summary>
        /// Добавить запись в журнал
        /// </summary>
        public static void LogMessage(string message)
        {
            // Each log line goes both to the console and to the diagnostic trace. The trace copy
            // is tagged [LOG].
            Console.WriteLine(message);
            BelrilixDiagnose.WriteLine(string.Format("[LOG] {0}", message));
        }

        /// <summary>
        /// Добавить запись об ошибке в журнал
        /// </summary>
        public static void LogError(string message)
        {
          Console.WriteLine(string.Format("[ERROR] {0}", message));
            // The console copy is marked [ERROR], while the trace copy keeps the [LOG] tag and
            // goes through WriteError.
            BelrilixDiagnose.WriteError(string.Format("[LOG] {0}", message));
        }

        /// <summary>
        /// Добавить запись о предупреждении в журнал
        /// </summary>
        public static void LogWarning(string message)
        {
            Console.WriteLine(string.Format("[WARNING] {0}", message));
            BelrilixDiagnose.WriteWarning(string.Format("[LOG] {0}", message));
        }

        /// <summary>
        /// Получить текущий путь
        /// </summary>
        private static string GetCurrentPath()
        {
            // GetExecutingAssembly is the assembly holding this code, so the path is its file's
            // folder, not the process's working directory.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }
    }
}
