using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ClientTK16L.Tests
{
    /// <summary>
    /// Answers the modal dialogs a handler opens while it lives, as ControllerStandIn does for the
    /// panels: each new modal window (message boxes too) goes once to Answer, which fills it and
    /// presses its button or sets its DialogResult.
    /// </summary>
    internal sealed class ModalDialogs : IDisposable
    {
        private readonly Action<Form> _answer;
        private readonly HashSet<Form> _answered = new HashSet<Form>();
        private readonly Timer _timer = new Timer { Interval = 50 };

        public ModalDialogs(Action<Form> answer)
        {
            _answer = answer;
            _timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray().Where(f => f.Modal && _answered.Add(f)))
                    _answer(form);
            };
            _timer.Start();
        }

        /// <summary>
        /// A dialog's private control, e.g. its "btnOK"
        /// </summary>
        public static T Control<T>(Form form, string name) where T : Control
        {
            return (T) form.Controls.Find(name, true).Single();
        }

        public static bool IsMessageBox(Form form)
        {
            return form.GetType().FullName.Contains("MessageBox");
        }

        /// <summary>
        /// Types the file name into a file dialog and presses its Save/Open button (Mono's own file
        /// dialog: a form whose owner is the SaveFileDialog)
        /// </summary>
        public static void SaveAs(Form dialog, string file)
        {
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            object fileDialog = typeof(CommonDialog).GetNestedType("DialogForm", BindingFlags.NonPublic).GetField("owner", Private).GetValue(dialog);
            ((ComboBox) typeof(FileDialog).GetField("fileNameComboBox", Private).GetValue(fileDialog)).Text = file;
            ((Button) typeof(FileDialog).GetField("openSaveButton", Private).GetValue(fileDialog)).PerformClick();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
