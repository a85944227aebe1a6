using Microsoft.Win32;

namespace Quarerio.TK_16L.Common
{
    /// <summary>
    /// Сторожевой таймер через драйвер WDT платы: те же вызовы ядра, что у системного варианта,
    /// но отсчёт времени ведёт драйвер (IsDriver), поэтому TTK16L_WatchDog свой секундомер не
    /// ведёт.
    /// </summary>
    internal class TTK16L_WatchDogAPI_WDT_DRIVER : TTK16L_WatchDogAPI_SYSTEM
    {
        private const string _subKeyDriver = @"Drivers\BuiltIn\WDT";

        internal override bool IsDriver
        {
            get { return true; }
        }

        /// <summary>
        /// Драйвер есть, если он зарегистрирован среди встроенных драйверов.
        /// </summary>
        internal static bool DetectDriver()
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(_subKeyDriver, false);
                if (key == null)
                    return false;
                key.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
