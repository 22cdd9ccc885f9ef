// Stand-in for DevExpress.XtraEditors (DevExpress WinForms is not served): the form, the message box
// and the editors the library uses, each a plain WinForms control.
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    /// <summary>Shows the real WinForms message box and returns its answer.</summary>
    public static class XtraMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }

    public class XtraForm : Form { }
    public class TextEdit : TextBox { }
    public class MemoEdit : TextBox { public MemoEdit() { Multiline = true; ScrollBars = ScrollBars.Both; } }
    public class SimpleButton : Button { }
    public class LabelControl : Label { }
    public class ListBoxControl : ListBox { }
}
