using System;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace ClientTK16L.Modules.Energy
{
    /// <summary>
    /// Параметры точки измерения
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    [Data]
    public class PointEnergyParams : IParams
    {
        /// <summary>
        /// Идентификатор точки измерения (уникален в модуле)
        /// </summary>
        public string ID = string.Empty;

        /// <summary>
        /// Описание точки измерения
        /// </summary>
        public string Description = string.Empty;

        /// <summary>
        /// Коэффициент трансформации тока: первичная и вторичная обмотки
        /// </summary>
        public int CoefTransfI1 = 1;
        public int CoefTransfI2 = 1;

        /// <summary>
        /// Коэффициент трансформации напряжения: первичная и вторичная обмотки
        /// </summary>
        public int CoefTransfU1 = 1;
        public int CoefTransfU2 = 1;

        private bool _isParamsChange;

        /// <summary>
        /// The point has no panel of its own: it is set up in the add dialog.
        /// </summary>
        public void Show(Control ownerControl, IUpdateParams updateParams)
        {
            // A local copy is needed because this cannot be passed by ref.
            PointEnergyParams pointEnergyParams = this;
            PointEnergyControl.ShowData(ownerControl, ref pointEnergyParams, updateParams);
        }

        public string Name
        {
            get { return ID; }
        }

        public string Tooltip
        {
            get { return string.Format("Точка измерения {0} {1}", ID, Description); }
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
