/*
 * Checks a remote JSON document for a newer release and, when one is found, opens a download
 * dialog on the given parent form. The static Check fetches on a worker thread and uses
 * parent.Invoke to show the dialog on the UI thread. AutoCheck does the same silently, but only
 * when the saved settings enable it. The instance Check fills updateInformation, which
 * ShowUpdateForm reads, so the instance Check must run first.
 */
namespace welviza
{
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Forms;
    using welviza.utils;

    internal class CheckUpdate
    {
        public UpdateInfo updateInformation;

        public static void AutoCheck(Form parent)
        {
            if (Settings.Load().auto_check_update)
            {
                Check(parent, true);
            }
        }

        public static void Check(Form parent, bool silence)
        {
            new Thread(delegate () {
                CheckUpdate update = new CheckUpdate();
                if (update.Check(silence))
                {
                    parent.Invoke(new MethodInvoker(delegate {
                        update.ShowUpdateForm(parent);
                    }));
                }
            }).Start();
        }

        /// <summary>
        /// Returns true only when the fetch succeeds, the parsed info has both url and version, and
        /// HasUpdate says the remote version is newer. With silence false, each failure and the
        /// up-to-date case show a message box; every failure path returns false.
        /// </summary>
        private bool Check(bool silence)
        {
            try
            {
                string s = HttpUtils.HttpGet("https://www.vcam-updates.example/vcam/latest.json");
                if (string.IsNullOrEmpty(s))
                {
                    if (!silence)
                    {
                        MessageBox.Show(null, WTLocale.GetUpdateInfoFailed(), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    return false;
                }
                WTLog.FileLine("check_update: \n" + s);
                UpdateInfo info = new JsonSerializer().Deserialize<UpdateInfo>(new JsonTextReader(new StringReader(s)));
                if (((info == null) || string.IsNullOrEmpty(info.url)) || string.IsNullOrEmpty(info.version))
                {
                    WTLog.FileLine("parse json failed!");
                    if (!silence)
                    {
                        MessageBox.Show(null, WTLocale.GetUpdateInfoFailed(), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    return false;
                }
                this.updateInformation = info;
                if (this.HasUpdate(Application.ProductVersion, info.version))
                {
                    return true;
                }
                if (!silence)
                {
                    MessageBox.Show(null, WTLocale.AlreadyNewestVersion(), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                return false;
            }
            catch (Exception exception)
            {
                // Exceptions from the request, from the parse, or from int.Parse inside HasUpdate
                // all land here and count as a failed lookup.
                WTLog.FileLine(exception);
                if (!silence)
                {
                    MessageBox.Show(null, WTLocale.GetUpdateInfoFailed(), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                return false;
            }
        }

        private bool HasUpdate(string localVersion, string remoteVersion)
        {
            string[] localParts = localVersion.Split(new char[] { '.' });
            string[] remoteParts = remoteVersion.Split(new char[] { '.' });
            if ((localParts.Length != 4) || (remoteParts.Length != 4))
            {
                return true;
            }
            for (int i = 0; i < 4; i++)
            {
                if (int.Parse(localParts[i]) < int.Parse(remoteParts[i]))
                {
                    return true;
                }
                if (int.Parse(localParts[i]) > int.Parse(remoteParts[i]))
                {
                    return false;
                }
            }
            return false;
        }

        public void ShowUpdateForm(Form parent)
        {
            DownloadUpdateForm form = new DownloadUpdateForm(this.updateInformation?.version, this.updateInformation?.url);
            form.ShowDialog(parent);
        }
    }
}
