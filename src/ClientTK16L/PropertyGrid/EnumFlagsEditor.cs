using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Quarerio.Common.Shared;

namespace ClientTK16L.PropertyGrid
{
    /// <summary>
    /// Редактор битовой маски (перечисление с [Flags]) в PropertyGrid: выпадающий список
    /// флажков, по одному на каждое значение с ненулевым битом.
    /// </summary>
    public class EnumFlagsEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider == null || value == null || !value.GetType().IsEnum) return value;
            IWindowsFormsEditorService service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (service == null) return value;

            Type enumType = value.GetType();
            long current = Convert.ToInt64(value);
            CheckedListBox list = new CheckedListBox();
            list.CheckOnClick = true;
            list.BorderStyle = BorderStyle.None;
            foreach (object enumValue in Enum.GetValues(enumType))
            {
                long bits = Convert.ToInt64(enumValue);
                // Only single flags are listed; zero and combined values are not.
                if (bits == 0 || (bits & (bits - 1)) != 0) continue;
                string text = SettingsAttribute.EnumToStr(enumValue);
                list.Items.Add(new FlagItem(enumValue, string.IsNullOrEmpty(text) ? enumValue.ToString() : text), (current & bits) == bits);
            }
            service.DropDownControl(list);

            long result = 0;
            foreach (FlagItem item in list.CheckedItems)
            {
                result |= Convert.ToInt64(item.Value);
            }
            return Enum.ToObject(enumType, result);
        }

        private class FlagItem
        {
            public readonly object Value;
            private readonly string _text;

            public FlagItem(object value, string text)
            {
                Value = value;
                _text = text;
            }

            public override string ToString()
            {
                return _text;
            }
        }
    }
}
