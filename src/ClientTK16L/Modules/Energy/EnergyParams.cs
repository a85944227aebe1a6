using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;
using Quarerio.Energy.IO;

namespace ClientTK16L.Modules.Energy
{
    /// <summary>
    /// Параметры модуля энергоучета
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [Data]
    public class EnergyParams : IParams
    {
        /// <summary>
        /// Описание модуля, считанное с контроллера. В файл конфигурации не сохраняется.
        /// </summary>
        [XmlIgnore]
        public ENERGY_STRUCTURE InitEnergy;

        private bool _isParamsChange;

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // A local copy is needed because this cannot be passed by ref.
            EnergyParams energyParams = this;
            EnergyControl.ShowData(ownerControl, ref energyParams, updateParams);
        }

        public string Name
        {
            get { return "Энергоучет"; }
        }

        public string Tooltip
        {
            get { return "Модуль учета энергоресурсов"; }
        }

        [XmlIgnore]
        public DataTable Data
        {
            get { return null; }
            set { }
        }

        public bool IsParamsChange
        {
            get { return _isParamsChange; }
            set { _isParamsChange = value; }
        }
    }
}
