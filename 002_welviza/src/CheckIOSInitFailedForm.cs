/*
 * Shows a diagnostic dialog for connecting an iPhone over USB. It reports whether the mobile
 * device service answers, whether a device is connected and whether its driver is present, and it
 * offers a one-click repair. CheckStatus resets the status labels, disables both buttons and runs
 * the probes on a worker thread. The results come back to the UI thread through Invoke and end in
 * OnCheckEnd, which fills the labels and re-enables the buttons. The fix button runs the repair on
 * another thread and then restarts the same check. The form ends with DialogResult OK only after a
 * manual recheck finds everything working; any other close becomes Ignore.
 */
namespace welviza
{
    using Microsoft.Win32;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Forms;
    using welviza.Properties;
    using welviza.utils;

    public class CheckIOSInitFailedForm : BaseForm
    {
        private IContainer components;
        private Button RecheckBtn;
        private Label AMDSLabel;
        private Label AMDStatusLabel;
        private Label InstallAMDSLabel;
        private Label label3;
        private PictureBox pictureBox1;
        private Label FAQLabel;
        private Label DriverLabel;
        private Label DevConnLabel;
        private Label DriverStatusLabel;
        private Label DevStatusLabel;
        private Button FixAllBtn;
        private Label FixTipsLabel;

        public CheckIOSInitFailedForm()
        {
            this.InitializeComponent();
            this.Text = WTLocale.ProductName();
            // FixTipsLabel stays hidden until a repair has run; FixAllBtn_Click shows it.
            this.FixTipsLabel.Text = WTLocale.AfterFix() + ", " + WTLocale.OrRestartComputer();
            this.FixTipsLabel.Visible = false;
            this.DevConnLabel.Text = WTLocale.DeviceIsConnected();
            this.DriverLabel.Text = WTLocale.DriverIsOk();
            this.AMDSLabel.Text = WTLocale.CheckItunesServerAvailable();
            this.AMDStatusLabel.Text = WTLocale.IsChecking();
            this.label3.Text = WTLocale.CheckItunesHintMsg();
            this.RecheckBtn.Text = WTLocale.CheckAgain();
            this.InstallAMDSLabel.Text = WTLocale.InstallAMDS();
            this.FixAllBtn.Text = WTLocale.FixOneClick();
            // The check's thread reports through Invoke, which needs the window handle.
            this.CreateHandle();
            // Passing true marks the first run, so a fully working result fills the labels but
            // shows no dialog and does not close the form.
            this.CheckStatus(true);
        }

        /// <summary>
        /// Starts one full probe cycle. Both buttons stay disabled until OnCheckEnd runs, so the
        /// buttons cannot start a second cycle while one is in progress. firstTime is inverted into
        /// OnCheckEnd's showDialog flag.
        /// </summary>
        private void CheckStatus(bool firstTime)
        {
            this.AMDStatusLabel.Text = WTLocale.IsChecking();
            this.DevStatusLabel.Text = WTLocale.IsChecking();
            this.DriverStatusLabel.Text = WTLocale.IsChecking();
            this.SetLabelColor(this.AMDStatusLabel, false);
            this.SetLabelColor(this.DevStatusLabel, false);
            this.SetLabelColor(this.DriverStatusLabel, false);
            this.RecheckBtn.Text = WTLocale.IsChecking();
            this.RecheckBtn.Enabled = false;
            this.FixAllBtn.Enabled = false;
            new Thread(delegate () {
                // The service probe runs off the UI thread, and its label is updated right away,
                // before the USB status query starts.
                bool amdsIsOk = IOSUtils.CheckAMDSIsOk();
                WTLog.FileLine("AMDS is ok? " + amdsIsOk);
                if (amdsIsOk)
                {
                    // Invoke waits for the UI thread to run the delegate, so this label changes
                    // before the worker moves on to the USB probe.
                    this.Invoke(new Action(delegate {
                        this.AMDStatusLabel.Text = WTLocale.Normal();
                        this.SetLabelColor(this.AMDStatusLabel, true);
                    }));
                }
                else
                {
                    this.Invoke(new Action(delegate {
                        this.AMDStatusLabel.Text = WTLocale.ServerNotRunning();
                        this.SetLabelColor(this.AMDStatusLabel, false);
                    }));
                }
                IOSDriverMgr mgr = new IOSDriverMgr();
                IPhoneUSBStatus status = mgr.GetUSBStatus();
                WTLog.FileLine("device usb status: " + status.ToString());
                // The service result and the USB status reach OnCheckEnd together. This is the
                // only place where RecheckBtn is re-enabled after a check.
                this.Invoke(new Action(delegate {
                    this.OnCheckEnd(!firstTime, amdsIsOk, status);
                }));
            }).Start();
        }

        /// <summary>
        /// Starts the install on the UI thread and does not recheck afterwards; the recheck button
        /// shows the new state.
        /// </summary>
        private void InstallAMDSLabel_Click(object sender, EventArgs e)
        {
            WTUtils.InstallAMDS();
            WTLog.FileLine("install AMDS");
        }

        private void FAQLabel_Click(object sender, EventArgs e)
        {
            WTUtils.OpenTutorialFAQPage();
            WTLog.FileLine("open tutorial faq page");
        }

        /// <summary>
        /// The driver is repaired only when DriverIsOk reports a problem; otherwise driverOk stays
        /// true. The service is then probed again, and the outcome is logged before the UI is
        /// updated.
        /// </summary>
        private void FixAllBtn_Click(object sender, EventArgs e)
        {
            this.FixAllBtn.Text = WTLocale.Fixing();
            this.FixAllBtn.Enabled = false;
            WTLog.FileLine("fix all btn click");
            new Thread(delegate () {
                bool driverOk = true;
                IOSDriverMgr fixMgr = new IOSDriverMgr();
                if (!fixMgr.DriverIsOk())
                {
                    driverOk = fixMgr.FixAll();
                    fixMgr = new IOSDriverMgr();
                }
                bool amdsOk = IOSUtils.CheckAMDSIsOk();
                WTLog.FileLine("fix result: driver ok? " + driverOk + ", amds ok? " + amdsOk);
                // If the service process is not running, the install is started instead of
                // reporting success. FixDone appears only when the service is running and the
                // driver step succeeded or was not needed.
                this.Invoke(new Action(delegate {
                    this.FixAllBtn.Text = WTLocale.FixOneClick();
                    this.FixAllBtn.Enabled = true;
                    // Nothing hides this hint again, so it stays visible for the rest of the
                    // form's life.
                    this.FixTipsLabel.Visible = true;
                    if (!IOSUtils.IsAppleMobileDeviceServerRunning())
                    {
                        WTLog.FileLine("fix: AMDS not running, install it");
                        WTUtils.InstallAMDS();
                    }
                    else if (driverOk)
                    {
                        WTUtils.ShowInfoDialog(WTLocale.FixDone(), false);
                    }
                    // The labels show the state after the fix, whether or not it worked.
                    this.CheckStatus(true);
                }));
            }).Start();
        }

        /// <summary>
        /// Disposes the designer container, if there is one, before the base form disposes itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the controls and wires the three click handlers. The constructor or
        /// CheckStatus overwrites every visible text set here, except FAQLabel's.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(CheckIOSInitFailedForm));
            this.RecheckBtn = new Button();
            this.AMDSLabel = new Label();
            this.AMDStatusLabel = new Label();
            this.InstallAMDSLabel = new Label();
            this.label3 = new Label();
            this.pictureBox1 = new PictureBox();
            this.FAQLabel = new Label();
            this.DriverLabel = new Label();
            this.DevConnLabel = new Label();
            this.DriverStatusLabel = new Label();
            this.DevStatusLabel = new Label();
            this.FixAllBtn = new Button();
            this.FixTipsLabel = new Label();
            ((ISupportInitialize) this.pictureBox1).BeginInit();
            base.SuspendLayout();
            this.RecheckBtn.AutoSize = true;
            this.RecheckBtn.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.RecheckBtn.Font = new Font("微软雅黑", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.RecheckBtn.Location = new Point(15, 345);
            this.RecheckBtn.MinimumSize = new Size(120, 0);
            this.RecheckBtn.Name = "RecheckBtn";
            this.RecheckBtn.Padding = new Padding(6, 3, 6, 3);
            this.RecheckBtn.Size = new Size(120, 0x21);
            this.RecheckBtn.TabIndex = 0x11;
            this.RecheckBtn.Text = "Periksa semula";
            this.RecheckBtn.UseVisualStyleBackColor = true;
            this.RecheckBtn.Click += new EventHandler(this.RecheckBtn_Click);
            this.AMDSLabel.Font = new Font("微软雅黑", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.AMDSLabel.Location = new Point(11, 0x97);
            this.AMDSLabel.MaximumSize = new Size(270, 0);
            this.AMDSLabel.MinimumSize = new Size(270, 0x23);
            this.AMDSLabel.Name = "AMDSLabel";
            this.AMDSLabel.Size = new Size(270, 0x23);
            this.AMDSLabel.TabIndex = 0x17;
            this.AMDSLabel.Text = "Dịch vụ AppleMobileDeviceService có khả dụng không?";
            this.AMDSLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.AMDStatusLabel.AutoSize = true;
            this.AMDStatusLabel.Font = new Font("微软雅黑", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.AMDStatusLabel.Location = new Point(0x13a, 0x97);
            this.AMDStatusLabel.MaximumSize = new Size(130, 0);
            this.AMDStatusLabel.MinimumSize = new Size(130, 0x23);
            this.AMDStatusLabel.Name = "AMDStatusLabel";
            this.AMDStatusLabel.Size = new Size(130, 0x23);
            this.AMDStatusLabel.TabIndex = 0x19;
            this.AMDStatusLabel.Text = "स्थापित किया गया है";
            this.AMDStatusLabel.TextAlign = ContentAlignment.MiddleRight;
            this.InstallAMDSLabel.AutoSize = true;
            this.InstallAMDSLabel.Cursor = Cursors.Hand;
            this.InstallAMDSLabel.Font = new Font("微软雅黑", 9f, FontStyle.Underline, GraphicsUnit.Point, 0x86);
            this.InstallAMDSLabel.ForeColor = Color.RoyalBlue;
            this.InstallAMDSLabel.Location = new Point(12, 0x12e);
            this.InstallAMDSLabel.Name = "InstallAMDSLabel";
            this.InstallAMDSLabel.Size = new Size(0xba, 0x11);
            this.InstallAMDSLabel.TabIndex = 0x1a;
            this.InstallAMDSLabel.Text = "安装AppleMobileDeviceService";
            this.InstallAMDSLabel.Click += new EventHandler(this.InstallAMDSLabel_Click);
            this.label3.AutoSize = true;
            this.label3.Font = new Font("微软雅黑", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.label3.Location = new Point(12, 0xd1);
            this.label3.MaximumSize = new Size(440, 0);
            this.label3.MinimumSize = new Size(440, 70);
            this.label3.Name = "label3";
            this.label3.Size = new Size(440, 70);
            this.label3.TabIndex = 0x1b;
            this.label3.Text = "【星影伴侣】连接【iPhone】设备依赖于AppleMobileDeviceService，因此您需要安装AppleMobileDeviceService。如果您使用iPhone设备，请先安装AppleMobileDeviceService，然后点击再次检查。";
            this.label3.TextAlign = ContentAlignment.MiddleLeft;
            this.pictureBox1.Image = Resources.logo;
            this.pictureBox1.Location = new Point(9, 7);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(0x3b, 0x34);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0x1c;
            this.pictureBox1.TabStop = false;
            this.FAQLabel.AutoSize = true;
            this.FAQLabel.Cursor = Cursors.Hand;
            this.FAQLabel.Font = new Font("微软雅黑", 9f, FontStyle.Underline, GraphicsUnit.Point, 0x86);
            this.FAQLabel.ForeColor = Color.RoyalBlue;
            this.FAQLabel.Location = new Point(0x19c, 0x161);
            this.FAQLabel.Name = "FAQLabel";
            this.FAQLabel.Size = new Size(0x20, 0x11);
            this.FAQLabel.TabIndex = 0x1d;
            this.FAQLabel.Text = "FAQ";
            this.FAQLabel.Click += new EventHandler(this.FAQLabel_Click);
            this.DriverLabel.AutoSize = true;
            this.DriverLabel.Font = new Font("微软雅黑", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.DriverLabel.Location = new Point(11, 0x6d);
            this.DriverLabel.MaximumSize = new Size(270, 0);
            this.DriverLabel.MinimumSize = new Size(0, 0x23);
            this.DriverLabel.Name = "DriverLabel";
            this.DriverLabel.Size = new Size(0x5c, 0x23);
            this.DriverLabel.TabIndex = 30;
            this.DriverLabel.Text = "驱动是否安装？";
            this.DriverLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.DevConnLabel.AutoSize = true;
            this.DevConnLabel.Font = new Font("微软雅黑", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.DevConnLabel.Location = new Point(11, 0x45);
            this.DevConnLabel.MinimumSize = new Size(0, 0x23);
            this.DevConnLabel.Name = "DevConnLabel";
            this.DevConnLabel.Size = new Size(0x56, 0x23);
            this.DevConnLabel.TabIndex = 0x1f;
            this.DevConnLabel.Text = "设备是否连接?";
            this.DevConnLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.DriverStatusLabel.AutoSize = true;
            this.DriverStatusLabel.Font = new Font("微软雅黑", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.DriverStatusLabel.Location = new Point(0x13a, 0x6d);
            this.DriverStatusLabel.MaximumSize = new Size(130, 0);
            this.DriverStatusLabel.MinimumSize = new Size(130, 0x23);
            this.DriverStatusLabel.Name = "DriverStatusLabel";
            this.DriverStatusLabel.Size = new Size(130, 0x23);
            this.DriverStatusLabel.TabIndex = 0x20;
            this.DriverStatusLabel.Text = "正常";
            this.DriverStatusLabel.TextAlign = ContentAlignment.MiddleRight;
            this.DevStatusLabel.AutoSize = true;
            this.DevStatusLabel.Font = new Font("微软雅黑", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.DevStatusLabel.Location = new Point(0x13a, 0x45);
            this.DevStatusLabel.MaximumSize = new Size(130, 0);
            this.DevStatusLabel.MinimumSize = new Size(130, 0x23);
            this.DevStatusLabel.Name = "DevStatusLabel";
            this.DevStatusLabel.Size = new Size(130, 0x23);
            this.DevStatusLabel.TabIndex = 0x21;
            this.DevStatusLabel.Text = "已连接";
            this.DevStatusLabel.TextAlign = ContentAlignment.MiddleRight;
            this.FixAllBtn.AutoSize = true;
            this.FixAllBtn.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.FixAllBtn.Font = new Font("微软雅黑", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.FixAllBtn.Location = new Point(0xb1, 0x159);
            this.FixAllBtn.MinimumSize = new Size(120, 0);
            this.FixAllBtn.Name = "FixAllBtn";
            this.FixAllBtn.Padding = new Padding(6, 3, 6, 3);
            this.FixAllBtn.Size = new Size(0xb7, 0x21);
            this.FixAllBtn.TabIndex = 0x22;
            this.FixAllBtn.Text = "Sửa lỗi một lần nhấp chuột";
            this.FixAllBtn.UseVisualStyleBackColor = true;
            this.FixAllBtn.Click += new EventHandler(this.FixAllBtn_Click);
            this.FixTipsLabel.AutoSize = true;
            this.FixTipsLabel.ForeColor = Color.Red;
            this.FixTipsLabel.Location = new Point(0x56, 0x10);
            this.FixTipsLabel.MaximumSize = new Size(380, 0);
            this.FixTipsLabel.MinimumSize = new Size(0, 0x22);
            this.FixTipsLabel.Name = "FixTipsLabel";
            this.FixTipsLabel.Size = new Size(0x16f, 0x22);
            this.FixTipsLabel.TabIndex = 0x23;
            this.FixTipsLabel.Text = "Please unplug the connection cable and reconnect the phone and computer";
            this.FixTipsLabel.TextAlign = ContentAlignment.MiddleLeft;
            base.AutoScaleDimensions = new SizeF(96f, 96f);
            base.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.White;
            base.ClientSize = new Size(0x1d1, 0x196);
            base.Controls.Add(this.FixTipsLabel);
            base.Controls.Add(this.FixAllBtn);
            base.Controls.Add(this.DevStatusLabel);
            base.Controls.Add(this.DriverStatusLabel);
            base.Controls.Add(this.DevConnLabel);
            base.Controls.Add(this.DriverLabel);
            base.Controls.Add(this.FAQLabel);
            base.Controls.Add(this.pictureBox1);
            base.Controls.Add(this.InstallAMDSLabel);
            base.Controls.Add(this.AMDStatusLabel);
            base.Controls.Add(this.AMDSLabel);
            base.Controls.Add(this.RecheckBtn);
            base.Controls.Add(this.label3);
            this.Cursor = Cursors.IBeam;
            this.Font = new Font("微软雅黑", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.ForeColor = SystemColors.ControlText;
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Icon = (Icon) manager.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "CheckIOSInitFailedForm";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "星影伴侣";
            ((ISupportInitialize) this.pictureBox1).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// A manual recheck passes false, which lets OnCheckEnd show the success dialog and close
        /// the form.
        /// </summary>
        private void RecheckBtn_Click(object sender, EventArgs e)
        {
            this.CheckStatus(false);
        }

        /// <summary>
        /// Green marks a passing item, and red marks a failing or unfinished one; CheckStatus
        /// paints all three status labels red while probing.
        /// </summary>
        private void SetLabelColor(Label label, bool ok)
        {
            if (ok)
            {
                label.ForeColor = Color.Green;
            }
            else
            {
                label.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// Splits the combined USB status into a device label and a driver label. An unknown device
        /// state is painted green like a connected one, so in those cases only the driver can show
        /// red. For example, CONNECTED_ERR_DRIVER gives a green Connected and a red DriverError. A
        /// value outside the nine listed leaves both labels at the red checking text set by
        /// CheckStatus.
        /// </summary>
        private void SetPhoneStatus(IPhoneUSBStatus status)
        {
            if (status == IPhoneUSBStatus.CONNECTED_OK)
            {
                this.DevStatusLabel.Text = WTLocale.Connected();
                this.SetLabelColor(this.DevStatusLabel, true);
                this.DriverStatusLabel.Text = WTLocale.AlreadyInstalled();
                this.SetLabelColor(this.DriverStatusLabel, true);
            }
            else if (status == IPhoneUSBStatus.CONNECTED_ERR_DRIVER)
            {
                this.DevStatusLabel.Text = WTLocale.Connected();
                this.SetLabelColor(this.DevStatusLabel, true);
                this.DriverStatusLabel.Text = WTLocale.DriverError();
                this.SetLabelColor(this.DriverStatusLabel, false);
            }
            else if (status == IPhoneUSBStatus.CONNECTED_NO_DRIVER)
            {
                this.DevStatusLabel.Text = WTLocale.Connected();
                this.SetLabelColor(this.DevStatusLabel, true);
                this.DriverStatusLabel.Text = WTLocale.NotInstalled();
                this.SetLabelColor(this.DriverStatusLabel, false);
            }
            else if (status == IPhoneUSBStatus.NO_DEVICE_HAS_DRIVER)
            {
                this.DevStatusLabel.Text = WTLocale.Disconnected();
                this.SetLabelColor(this.DevStatusLabel, false);
                this.DriverStatusLabel.Text = WTLocale.AlreadyInstalled();
                this.SetLabelColor(this.DriverStatusLabel, true);
            }
            else if (status == IPhoneUSBStatus.NO_DEVICE_NO_DRIVER)
            {
                this.DevStatusLabel.Text = WTLocale.Disconnected();
                this.SetLabelColor(this.DevStatusLabel, false);
                this.DriverStatusLabel.Text = WTLocale.NotInstalled();
                this.SetLabelColor(this.DriverStatusLabel, false);
            }
            else if (status == IPhoneUSBStatus.NO_DEVICE_ERR_DRIVER)
            {
                this.DevStatusLabel.Text = WTLocale.Disconnected();
                this.SetLabelColor(this.DevStatusLabel, false);
                this.DriverStatusLabel.Text = WTLocale.DriverError();
                this.SetLabelColor(this.DriverStatusLabel, false);
            }
            else if (status == IPhoneUSBStatus.UNKNOWN_NO_DRIVER)
            {
                this.DevStatusLabel.Text = WTLocale.Unknown();
                this.SetLabelColor(this.DevStatusLabel, true);
                this.DriverStatusLabel.Text = WTLocale.NotInstalled();
                this.SetLabelColor(this.DriverStatusLabel, false);
            }
            else if (status == IPhoneUSBStatus.UNKNOWN_ERR_DRIVER)
            {
                this.DevStatusLabel.Text = WTLocale.Unknown();
                this.SetLabelColor(this.DevStatusLabel, true);
                this.DriverStatusLabel.Text = WTLocale.DriverError();
                this.SetLabelColor(this.DriverStatusLabel, false);
            }
            else if (status == IPhoneUSBStatus.UNKNOWN_HAS_DRIVER)
            {
                this.DevStatusLabel.Text = WTLocale.Unknown();
                this.SetLabelColor(this.DevStatusLabel, true);
                this.DriverStatusLabel.Text = WTLocale.AlreadyInstalled();
                this.SetLabelColor(this.DriverStatusLabel, true);
            }
        }

        private void OnCheckEnd(bool showDialog, bool amdsIsOk, IPhoneUSBStatus status)
        {
            this.SetPhoneStatus(status);
            this.RecheckBtn.Text = WTLocale.CheckAgain();
            this.RecheckBtn.Enabled = true;
            this.FixAllBtn.Enabled = true;
            // Success needs a passing service probe, a status of CONNECTED_OK or
            // UNKNOWN_HAS_DRIVER, and showDialog. For example, a manual recheck with the service
            // running and UNKNOWN_HAS_DRIVER shows the dialog. The same result from the first
            // check or after a fix only updates the labels.
            if ((amdsIsOk && ((status == IPhoneUSBStatus.CONNECTED_OK) || (status == IPhoneUSBStatus.UNKNOWN_HAS_DRIVER))) && showDialog)
            {
                WTUtils.ShowInfoDialog(WTLocale.EverythingIsOk(), false);
                // On a form shown with ShowDialog, setting DialogResult closes it, and OnClosed
                // keeps the OK value.
                base.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// base.OnClosed runs first, so Closed handlers still see the original result. Afterwards,
        /// any close without OK, such as the title bar button, is reported as Ignore.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (base.DialogResult != DialogResult.OK)
            {
                base.DialogResult = DialogResult.Ignore;
            }
        }
    }
}
