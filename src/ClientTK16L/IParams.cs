using System.Windows.Forms;
using System.Data;

namespace ClientTK16L
{
    /// <summary>
    /// Интерфейс доступа к услуге/параметрам
    /// </summary>
    public interface IParams
    {
        /// <summary>
        /// Отобразить на клиенте окно с данной категорией параметров
        /// </summary>
        /// <param name="ownerControl">Владелец</param>
        /// <param name="updateParams">Интерфейс для обновления параметров (в конфигурационный и в контроллер)</param>
        void Show(Control ownerControl,IUpdateParams updateParams);
   
        /// <summary>
        /// Имя параметра
        /// </summary>
        string Name { get; }
            
        /// <summary>
        /// Описание параметра
        /// </summary>
        string Tooltip { get; }

        /// <summary>
        /// Параметры категории
        /// </summary>
        DataTable Data { get; set;}

        /// <summary>
        /// Признак наличия изменений в параметрах
        /// </summary>
        bool IsParamsChange {get; set;}
    }

    /// <summary>
    /// Passed to IParams.Show so a category window can push its changes back. Show names two
    /// targets, the configuration and the controller, one for each method here.
    /// </summary>
    public interface IUpdateParams
    {
        void UpdateParams();
        void UpdateConfig();
    }
}
