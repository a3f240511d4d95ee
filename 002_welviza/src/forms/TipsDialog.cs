using System;
using System.Drawing;
using System.Windows.Forms;
using welviza.utils;

namespace welviza.forms
{
    /// <summary>
    /// A message with up to three buttons: OK, a second choice (No) and Cancel. A button with an
    /// empty text is not shown.
    /// </summary>
    public class TipsDialog : BaseForm
    {
        private readonly Label MsgLabel = new Label();
        private readonly FlowLayoutPanel ButtonLayout = new FlowLayoutPanel();

        public TipsDialog(string msg, string okText, string secondText, string cancelText)
        {
            Text = WTLocale.ProductName();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 180);

            MsgLabel.Dock = DockStyle.Fill;
            MsgLabel.Padding = new Padding(12);
            MsgLabel.Text = msg;
            ButtonLayout.Dock = DockStyle.Bottom;
            ButtonLayout.FlowDirection = FlowDirection.RightToLeft;
            ButtonLayout.Height = 40;
            AddButton(cancelText, DialogResult.Cancel);
            AddButton(secondText, DialogResult.No);
            AddButton(okText, DialogResult.OK);
            Controls.Add(MsgLabel);
            Controls.Add(ButtonLayout);
        }

        private void AddButton(string text, DialogResult result)
        {
            if (string.IsNullOrEmpty(text)) return;
            var button = new Button { Text = text, DialogResult = result, AutoSize = true };
            ButtonLayout.Controls.Add(button);
        }

        /// <summary>
        /// Shows the question as a dialog of parent and hands the button pressed to callback.
        /// </summary>
        public static void ShowQuestion(BaseForm parent, string msg, string okText, string secondText, string cancelText, Action<DialogResult> callback)
        {
            using (var dialog = new TipsDialog(msg, okText, secondText, cancelText))
            {
                var result = parent != null ? parent.ShowDialogFormInCenter(dialog) : dialog.ShowDialog();
                callback?.Invoke(result);
            }
        }
    }
}
