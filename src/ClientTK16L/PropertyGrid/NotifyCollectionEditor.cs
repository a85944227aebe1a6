/*
 * Extends the standard Windows Forms collection editor so that changes made in its dialog are
 * announced through one static PropertyValueChanged delegate, and so the dialog honours an
 * EnabledAttribute on the item type. The delegate fires when an item is added or removed, when a
 * value is edited in the dialog's inner property grid, and when OK is pressed. The dialog's
 * controls only exist once the form loads. So CreateCollectionForm just records the form and hooks
 * Load, and OnLoad then walks the control tree to set the title, attach handlers and enable or
 * disable buttons.
 */
using System;
using System.ComponentModel.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Quarerio.Common.Shared;


namespace ClientTK16L.PropertyGrid
{
    public class NotifyCollectionEditor : CollectionEditor
    {
        /// <summary>
        /// Static, so every editor instance shares it, and a subscriber hears about changes from
        /// any list's dialog. The event args are null for create, destroy and OK, so handlers must
        /// accept a null argument.
        /// </summary>
        public static PropertyValueChangedEventHandler PropertyValueChanged;
        bool _isReadOnly = false;        
        CollectionEditor.CollectionForm _collectionForm;

        public NotifyCollectionEditor(Type type) : base(type)
        {
        }

        protected override CollectionForm CreateCollectionForm()
        {
            _collectionForm = base.CreateCollectionForm();
            _collectionForm.Load += OnLoad;                        
            // The read-only state is fixed once per form from the item type (see GetReadOnly).
            _isReadOnly = GetReadOnly();
            return _collectionForm;
        }

        protected override object CreateInstance(Type itemType)
        {
            var o = base.CreateInstance(itemType);
            // Fires with null args right after the new item object is created.
            propertyGrid_PropertyValueChanged(this, null);
            return o;
        }

        protected override void DestroyInstance(object instance)
        {
            base.DestroyInstance(instance);
            propertyGrid_PropertyValueChanged(this, null);            
        }
        
        private void OnLoad(object sender, EventArgs e)
        {            
            if (_collectionForm == null)
                return;
            SetHeaderText(_collectionForm);            
            SetPropertyState(_collectionForm.Controls);
            SetEnabled(_collectionForm.Controls);
        }

        /// <summary>
        /// Re-applies the button states on every list selection change, so a read-only dialog keeps
        /// its buttons disabled.
        /// </summary>
        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (_collectionForm == null)
                return;
            SetEnabled(_collectionForm.Controls);
        }

        /// <summary>
        /// Recurses through every nested control. Buttons are matched by the base dialog's control
        /// names, so only buttons with these five names are toggled, and a name that does not match
        /// is skipped without error.
        /// </summary>
        private void SetEnabled(Control.ControlCollection controls)
        {            
            foreach (Control control in controls)
            {
                if (control is Button)
                {
                    var b = control as Button;
                    {
                        if (b.Name == "upButton" || b.Name == "downButton" ||
                            b.Name == "addButton" || b.Name == "removeButton" ||
                            b.Name=="okButton")
                            b.Enabled = !_isReadOnly;
                    }
                }                
                SetEnabled(control.Controls);
            }            
        }

        private void SetHeaderText(CollectionEditor.CollectionForm collectionForm)
        {
            // The title comes from the item class's SettingsAttribute, for example on
            // EditParamsTS; without one the form keeps its default title.
            var type = CollectionItemType;
            var atts = type.GetCustomAttributes(typeof(SettingsAttribute), false);
            if (atts == null || atts.Length == 0)
            {                
                return;
            }
            var attribute = (SettingsAttribute)atts[0];            
            collectionForm.Text = attribute.Text;            
        }

        /// <summary>
        /// Only an EnabledAttribute declared on the item class itself counts, since inherited ones
        /// are not searched. Without one, the items are editable.
        /// </summary>
        private bool GetReadOnly()
        {
            var type = CollectionItemType;
            var atts = type.GetCustomAttributes(typeof(EnabledAttribute), false);
            if (atts == null || atts.Length == 0)
            {
                return false;
            }
            var attribute = (EnabledAttribute)atts[0];            
            return !attribute.Enabled;
        }

        /// <summary>
        /// Walks every level of the control tree like SetEnabled. The inner grid gets the change
        /// hook and a visible help pane so Description texts show. The OK button and the list box
        /// named "listbox" are found and hooked by name.
        /// </summary>
        private void SetPropertyState(Control.ControlCollection controls)
        {   
            foreach(Control control in controls)
            {
                if (control is System.Windows.Forms.PropertyGrid)
                {
                    var pg = control as System.Windows.Forms.PropertyGrid;                    
                    pg.PropertyValueChanged += propertyGrid_PropertyValueChanged;                    
                    pg.HelpVisible = true;
                    pg.HelpBackColor = System.Drawing.SystemColors.Info;
                }
                if (control is Button)
                {
                    var btn = control as Button;
                    if (btn.Name == "okButton")
                    {
                        btn.Click += btnOK_Click;
                    }
                }
                if (control is ListBox)
                {
                    var lb = control as ListBox;
                    if (lb.Name == "listbox")
                    {
                        lb.SelectedIndexChanged += OnSelectedIndexChanged;
                    }
                }
                SetPropertyState(control.Controls);
            }
        }

        private void propertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            if (PropertyValueChanged != null) PropertyValueChanged(this, e);
            
        }

        /// <summary>
        /// OK fires one more notification with null args, in addition to the per-edit ones.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (PropertyValueChanged != null) PropertyValueChanged(this, null);            
        }
    }
}
