/*
 * Builds a fixed-size dialog with a multi-line message box, a one-line contact box and a Send
 * button, then sends what was typed as a Feedback. Sending is started from the button's click
 * handler, and the result comes back through a callback. The callback's handling is run on the
 * form's thread before any control or dialog is touched. A success thanks the user and closes the
 * form; a failure keeps it open with the typed text so it can be sent again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using welviza.utils;

namespace welviza
{
    /// <summary>
    /// Sends a Feedback with the user's text and contact, and says whether it went.
    /// </summary>
    public class FeedbackForm : BaseForm
    {
        private readonly TextBox ContentBox = new TextBox();
        private readonly TextBox ContactBox = new TextBox();
        private readonly Button SendBtn = new Button();

        public FeedbackForm()
        {
            Text = WTLocale.ProductName();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(400, 260);
            var contentLabel = new Label { Text = WTLocale.T("问题描述", "Your message"), Location = new Point(12, 8), AutoSize = true };
            ContentBox.Multiline = true;
            ContentBox.SetBounds(12, 28, 376, 130);
            var contactLabel = new Label { Text = WTLocale.T("联系方式", "Contact"), Location = new Point(12, 166), AutoSize = true };
            ContactBox.SetBounds(12, 186, 376, 24);
            SendBtn.Text = WTLocale.T("发送", "Send");
            SendBtn.SetBounds(288, 222, 100, 28);
            SendBtn.Click += SendBtn_Click;
            Controls.AddRange(new Control[] { contentLabel, ContentBox, contactLabel, ContactBox, SendBtn });
        }

        private void SendBtn_Click(object sender, EventArgs e)
        {
            // Disabled until the result arrives, so repeated clicks can't start a second send of
            // the same text.
            SendBtn.Enabled = false;
            var feedback = new Feedback { content = ContentBox.Text, contact = ContactBox.Text };
            // Invoke runs the result handling on the form's UI thread, whatever thread Send calls
            // back on, since controls and dialogs must be used from that thread.
            feedback.Send(success => Invoke(new Action(() =>
            {
                // Re-enabled on both outcomes, so after a failure the user can press Send again.
                SendBtn.Enabled = true;
                if (success)
                {
                    WTUtils.ShowInfoDialog(WTLocale.T("反馈已发送，谢谢！", "Sent, thank you!"), false);
                    Close();
                }
                else
                {
                    FormUtils.ShowErrMsgBox(WTLocale.T("发送失败，请稍后再试。", "Sending failed. Please try again later."));
                }
            })));
        }
    }
}
