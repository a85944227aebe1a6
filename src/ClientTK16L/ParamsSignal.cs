/*
 * Wraps one signal-state object for a property grid and shows its raw signal level three ways: as
 * the stored number, as dBm and as a percentage, with the last two computed on each read.
 */
using System;
using System.ComponentModel;
using Quarerio.Common.Shared;
using ClientTK16L.PropertyGrid;

namespace ClientTK16L
{
    [Settings("Параметры сигнала")]
    [ExcludeObfuscation]
    [TypeConverter(typeof(PropertySorter))]
    public class ParamsSignal
    {
        private StateSignal _stateSignal;

        public ParamsSignal(StateSignal stateSignal)
        {
            _stateSignal = stateSignal;
        }

        [DisplayName("Дата/время")]
        [Category("1. Состояние сигнала")]
        [Description("Дата/время обновления состояния сигнала")]
        [PropertyOrder(10)]
        public string SignalDateTime
        {
            get { return _stateSignal.DateTime; }
        }

        [PropertyOrder(20)]
        [DisplayName("Уровень сигнала, RSSI")]
        [Description("Уровень сигнала, RSSI")]
        [Category("1. Состояние сигнала")]
        public int SignalLevel
        {
            // Returned as stored, with no range check, so out-of-range levels appear here as
            // numbers while the two derived properties show text.
            get { return _stateSignal.SignalLevel; }
        }

        [DisplayName("Уровень сигнала, dBm")]
        [PropertyOrder(30)]
        [Description("Уровень сигнала, dBm")]
        [Category("1. Состояние сигнала")]
        public string SignalDecibel
        {
            get 
            {
                // Only levels 0 through 31 are converted, and anything else, such as -1 or 32,
                // shows as "Неопределен". A valid level maps to -113 plus 2 per step: 0 gives
                // -113, 15 gives -83 and 31 gives -51.
                if(_stateSignal.SignalLevel < 0 || _stateSignal.SignalLevel >31)
                {
                    return "Неопределен";
                }
                return (-113 + 2 * _stateSignal.SignalLevel).ToString(); 
            }
        }

        [Description("Уровень сигнала, %")]
        [PropertyOrder(40)]
        [DisplayName("Уровень сигнала, %")]
        [Category("1. Состояние сигнала")]
        public string SignalProcent
        {
            get { 
                if(_stateSignal.SignalLevel < 0 || _stateSignal.SignalLevel >31)
                {
                    return "Неопределен";
                }
                // This uses the same 0–31 check as SignalDecibel. Integer division truncates
                // before Convert.ToInt32 sees the result, so 15 gives 1500/31 = 48 and 31 gives
                // exactly 100.
                return Convert.ToInt32(100*_stateSignal.SignalLevel/31).ToString(); 
            }
        }
    }
}
