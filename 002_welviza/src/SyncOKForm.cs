/*
 * Shows the notice that appears after a successful sync, replacing the designer's texts with
 * localized strings. Its checkbox stores the inverse of its state in Settings.ShowSyncOk.
 */
using System;
using System.Windows.Forms;
using welviza.utils;


namespace welviza
{
    public partial class SyncOKForm : Form
    {
        public SyncOKForm()
        {
            InitializeComponent();

            Control.CheckForIllegalCrossThreadCalls = false; //设置对其他线程中的控件进行操作

            ShowCheckBox.Checked = false;
            Text = WTLocale.ProductName();
            YesBtn.Text = WTLocale.IGotIt();
            ShowCheckBox.Text = WTLocale.NoMoreHint();
            MainLabel.Text = WTLocale.SyncSuccessHintMsg();
        }

        private void YesBtn_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void ShowCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Checked means "no more hint", so ShowSyncOk becomes false.
            Settings.ShowSyncOk = !ShowCheckBox.Checked;
        }

        private void CloseBtn_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
