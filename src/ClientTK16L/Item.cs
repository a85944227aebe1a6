using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Quarerio.Common.Shared;

namespace ClientTK16L
{
    /// <summary>
    /// Элемент дерева конфигурации. Хранится в файле конфигурации (XML) вместе с параметрами
    /// категории и дочерними элементами.
    /// </summary>
    [Serializable]
    [ExcludeObfuscation]
    public class Item
    {
        /// <summary>
        /// Тип элемента
        /// </summary>
        public ItemType ItemType = ItemType.None;

        /// <summary>
        /// Параметры элемента (IParams). Тип сохраняется в XML, поэтому классы параметров
        /// помечены DataAttribute и передаются сериализатору как дополнительные типы.
        /// </summary>
        public object ItemParams = null;

        /// <summary>
        /// Дочерние элементы
        /// </summary>
        public List<Item> Items = new List<Item>();

        /// <summary>
        /// Владелец элемента. Не сохраняется: после загрузки восстанавливается InitOwnerItems.
        /// </summary>
        [XmlIgnore]
        public Item OwnerItem = null;

        public Item()
        {
        }

        public Item(Item ownerItem)
        {
            OwnerItem = ownerItem;
        }

        /// <summary>
        /// Имя элемента - имя его параметров
        /// </summary>
        [XmlIgnore]
        public string Name
        {
            get
            {
                IParams itemParams = ItemParams as IParams;
                if (itemParams == null) return string.Empty;
                return itemParams.Name;
            }
        }

        /// <summary>
        /// Описание элемента - подсказка его параметров
        /// </summary>
        [XmlIgnore]
        public string Description
        {
            get
            {
                IParams itemParams = ItemParams as IParams;
                if (itemParams == null) return string.Empty;
                return itemParams.Tooltip;
            }
        }

        /// <summary>
        /// Сортировка дочерних элементов: по типу, внутри типа по имени
        /// </summary>
        public void Sort()
        {
            // List.Sort is not stable, so equal keys keep their order through the index.
            List<Item> items = new List<Item>(Items);
            Items.Sort(delegate(Item item1, Item item2)
            {
                int result = item1.ItemType.CompareTo(item2.ItemType);
                if (result == 0) result = string.Compare(item1.Name, item2.Name, StringComparison.CurrentCulture);
                if (result == 0) result = items.IndexOf(item1).CompareTo(items.IndexOf(item2));
                return result;
            });
        }

        /// <summary>
        /// Установить владельцев всех дочерних элементов (после загрузки из файла)
        /// </summary>
        public static void InitOwnerItems(Item ownerItem)
        {
            if (ownerItem == null || ownerItem.Items == null) return;
            for (int i = 0; i < ownerItem.Items.Count; i++)
            {
                ownerItem.Items[i].OwnerItem = ownerItem;
                InitOwnerItems(ownerItem.Items[i]);
            }
        }
    }
}
