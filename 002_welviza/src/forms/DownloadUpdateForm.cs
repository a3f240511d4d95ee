using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using welviza.utils;

namespace welviza
{
    /// <summary>
    /// Downloads the installer of a newer version into the app-data folder, showing the progress,
    /// then starts it.
    /// </summary>
    public class DownloadUpdateForm : BaseForm
    {
        private readonly Label VersionLabel = new Label();
        private readonly ProgressBar DownloadProgressBar = new ProgressBar();
        private readonly string url;

        public DownloadUpdateForm(string version, string url)
        {
            this.url = url;
            Text = WTLocale.ProductName();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(400, 90);
            VersionLabel.SetBounds(12, 12, 376, 24);
            VersionLabel.Text = WTLocale.T("正在下载新版本 ", "Downloading the new version ") + version;
            DownloadProgressBar.SetBounds(12, 48, 376, 24);
            Controls.Add(VersionLabel);
            Controls.Add(DownloadProgressBar);
            Shown += (s, e) => Download();
        }

        private void Download()
        {
            string dstFile = WTUtils.AppDataFile(Path.GetFileName(new Uri(url).LocalPath));
            HttpUtils.DownloadFile(url, dstFile, (done, total) =>
            {
                Invoke(new Action(() =>
                {
                    DownloadProgressBar.Maximum = Math.Max(total, done);
                    DownloadProgressBar.Value = done;
                }));
            }, (file) =>
            {
                Invoke(new Action(() =>
                {
                    if (string.IsNullOrEmpty(file))
                    {
                        FormUtils.ShowErrMsgBox(WTLocale.T("下载失败", "The download failed"));
                    }
                    else
                    {
                        WTLog.FileLine("start installer: " + file);
                        WTUtils.StartProcess(file);
                    }
                    Close();
                }));
            });
        }
    }
}
