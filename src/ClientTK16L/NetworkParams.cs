using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace ClientTK16L
{
    /// <summary>
    /// Сетевые параметры контроллера. Считываются с контроллера и записываются в него, в файл
    /// конфигурации не сохраняются.
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [Data]
    public class NetworkParams : IParams
    {
        /// <summary>
        /// Сетевое имя контроллера
        /// </summary>
        [XmlIgnore]
        public string ControllerName = string.Empty;

        /// <summary>
        /// Настройки сетевых интерфейсов
        /// </summary>
        [XmlIgnore]
        public RemoteAdmin.Client.NetworkSettings[] NetworkSettings = null;

        private bool _isParamsChange;

        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // A local copy is needed because this cannot be passed by ref.
            NetworkParams networkParams = this;
            NetworkControl.ShowData(ownerControl, ref networkParams, updateParams);
        }

        public string Name
        {
            get { return "Сеть"; }
        }

        public string Tooltip
        {
            get { return "Сетевые параметры контроллера"; }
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
