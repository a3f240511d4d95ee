using System.Windows.Forms;

namespace welviza.utils
{
    public static class FormUtils
    {
        /// <summary>
        /// Shows form without blocking, centred on parent.
        /// </summary>
        public static void ShowForm(Form form, Form parent)
        {
            // a form shown without blocking is not centred by CenterParent
            form.StartPosition = FormStartPosition.Manual;
            CenterOn(form, parent);
            form.Show(parent);
        }

        /// <summary>
        /// Shows form as a dialog of parent, centred on it.
        /// </summary>
        public static DialogResult ShowDialogForm(Form form, Form parent)
        {
            form.StartPosition = FormStartPosition.CenterParent;
            return form.ShowDialog(parent);
        }

        private static void CenterOn(Form form, Form parent)
        {
            if (parent != null)
            {
                form.Location = new System.Drawing.Point(parent.Left + (parent.Width - form.Width) / 2, parent.Top + (parent.Height - form.Height) / 2);
            }
        }

        public static void ShowErrMsgBox(string msg)
        {
            WTLog.FileLine("error message: " + msg);
            MessageBox.Show(msg, WTLocale.ProductName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
