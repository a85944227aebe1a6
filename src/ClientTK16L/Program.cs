/*
 * Starts the client. It hooks assembly resolution and exception handlers, fixes the thread's date
 * and time formats, turns command-line switches into global flags, loads the settings and sets up
 * the trace and error logs, then shows the splash screen and runs the main form. Order matters
 * here. The settings must be loaded before their trace options are read. The resolver is
 * registered before any code runs that could need the embedded spreadsheet library.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Reflection;
using RemoteAdmin.Client;
using Quarerio.Common.Shared;
using System.Globalization;

namespace ClientTK16L
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Registered first so that a later request for the embedded library can be served from
            // resources.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // формат вывода даты и времени
            CultureInfo current = (CultureInfo)CultureInfo.CurrentCulture.Clone();

            // Works on a clone because the culture returned by CurrentCulture is read-only. With
            // these patterns, 9 hours 5 minutes 7 seconds displays as 09:05:07, and the long date
            // is shown the same way as the short one.
            current.DateTimeFormat.ShortDatePattern = "dd.MM.yyyy";
            current.DateTimeFormat.ShortTimePattern = "HH:mm:ss";
            current.DateTimeFormat.LongDatePattern  = "dd.MM.yyyy";
            current.DateTimeFormat.LongTimePattern  = "HH:mm:ss";

            // Only this thread gets the culture; it is not made the default for other threads.
            Thread.CurrentThread.CurrentCulture = current;

            // Catches exceptions from any thread; ThreadException below catches those raised while
            // Windows Forms handles messages on the UI thread.
            AppDomain.CurrentDomain.UnhandledException += ApplicationException;
            Application.ThreadException += ApplicationThreadException;

            // режим работы программы
            if (ExistArgument(args, "-factory"))
            {
                // Flags are OR-ed, so -factory and -rtc together set both bits.
                Common.ProgramMode |= ProgramMode.Factory;
            }

            if (ExistArgument(args, "-rtc"))
            {
                Common.ProgramMode |= ProgramMode.TestRtc;
            }
            
            if (ExistArgument(args, "-ignore_ver_on_autoreads"))
            {
                Common.IgnoreVersionOnReadOnlyAutoReads = true;
            }

            // запуск программы на телемеханике 4
            if (ExistArgument(args, "-tel4"))
            {
                Common.TkClientServerId = "MAINSERVER";
            }

            // Инициализация глобальных настроек
            RemoteAdmin.Client.Common.PathToConfig = Common.PathToSettings;

            Settings.Load();

            // Trace defaults to true in XmlAppParams, so the trace file is also added when no
            // settings file could be read.
            if (Settings.AppParams.Trace)
            {
                BelrilixTrace.AddFileListener(Path.Combine(Common.PathToSettings, "traceCTK.txt"));
            }
            
            // The error log file is added whatever the Trace setting is.
            BelrilixDiagnose.AddErrorsListner(Path.Combine(Common.PathToSettings, "errorsCTK.txt"));

            BelrilixDiagnose.TraceLevel = Settings.AppParams.TraceLevel;
            
            Settings.AppParams.Trace = Settings.AppParams.Trace;

            // запись первоначальных журнальных сообщений в лог
            Common.Log("");
            Common.LogWarning(string.Format("******** START ({0}) ********", Common.GetVersion()));

            // запуск программы
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            Splash.ShowSplash(); // показать заставку

            // Blocks until the main form closes.
            Application.Run(new Main());
        }

        /// <summary>
        /// Compares one switch against every argument, with case ignored (third argument true). For
        /// example, "-FACTORY" matches "-factory". Returns false when nothing matches.
        /// </summary>
        private static bool ExistArgument(string[] args, string arg)
        {
            // перебрать все входные аргументы программы
            for (int i = 0; i < DataUtils.Length(args); i++)
            {
                if (DataUtils.EqualString(args[i], arg, true))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Обработчик исключений
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ex"></param>
        private static void ApplicationException(object sender, UnhandledExceptionEventArgs ex)
        {
            // ExceptionObject need not be an Exception; such objects are dropped without being
            // shown.
            Exception exception = ex.ExceptionObject as Exception;
            if (exception == null) return;

            Common.ShowException("Unhandled exception", exception);
        }

        private static void ApplicationThreadException(object sender, ThreadExceptionEventArgs ex)
        {
            Exception exception = ex.Exception;
            if (exception == null) return;

            Common.ShowException("Unhandled exception", exception);
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Every other assembly gets null, so the runtime handles it as usual.
            if (!args.Name.Contains("FlexCel"))
            {
                return null;
            }

            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            // The resource name is the default namespace plus the folder path of the embedded
            // file; if no such resource exists, the stream is null and resolution fails.
            using (var stream = currentAssembly.GetManifestResourceStream("ClientTK16L.DLL.FlexCel.dll"))
            {
                if (stream == null) return null;
                byte[] assemblyData = new byte[stream.Length];
                // The whole resource is read into memory and loaded from the byte array, so no
                // copy of the library needs to exist on disk.
                stream.Read(assemblyData, 0, (int)stream.Length);
                return Assembly.Load(assemblyData);
            }
        }
    }
}
