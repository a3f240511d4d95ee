namespace welviza
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.SidePanel = new System.Windows.Forms.Panel();
            this.PreviewPanel = new System.Windows.Forms.Panel();
            this.AndroidRadio = new System.Windows.Forms.RadioButton();
            this.IOSRadio = new System.Windows.Forms.RadioButton();
            this.DeviceListPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.RefreshBtn = new System.Windows.Forms.Button();
            this.DisconnectBtn = new System.Windows.Forms.Button();
            this.FoundLabel = new System.Windows.Forms.Label();
            this.FoundListPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.IPTextBox = new System.Windows.Forms.TextBox();
            this.AddIPBtn = new System.Windows.Forms.Button();
            this.FlipCheckBox = new System.Windows.Forms.CheckBox();
            this.VerticalCheckBox = new System.Windows.Forms.CheckBox();
            this.Use1080PCheckBox = new System.Windows.Forms.CheckBox();
            this.SmoothCheckBox = new System.Windows.Forms.CheckBox();
            this.AutoUpdateCheckBox = new System.Windows.Forms.CheckBox();
            this.CheckUpdateBtn = new System.Windows.Forms.Button();
            this.FeedbackBtn = new System.Windows.Forms.Button();
            this.IOSCheckBtn = new System.Windows.Forms.Button();
            this.HelpBtn = new System.Windows.Forms.Button();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.SidePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // AndroidRadio
            // 
            this.AndroidRadio.Checked = true;
            this.AndroidRadio.Location = new System.Drawing.Point(8, 8);
            this.AndroidRadio.Name = "AndroidRadio";
            this.AndroidRadio.Size = new System.Drawing.Size(100, 22);
            this.AndroidRadio.Text = "Android";
            this.AndroidRadio.CheckedChanged += new System.EventHandler(this.DeviceTypeRadio_CheckedChanged);
            // 
            // IOSRadio
            // 
            this.IOSRadio.Location = new System.Drawing.Point(112, 8);
            this.IOSRadio.Name = "IOSRadio";
            this.IOSRadio.Size = new System.Drawing.Size(100, 22);
            this.IOSRadio.Text = "iPhone";
            this.IOSRadio.CheckedChanged += new System.EventHandler(this.DeviceTypeRadio_CheckedChanged);
            // 
            // DeviceListPanel
            // 
            this.DeviceListPanel.AutoScroll = true;
            this.DeviceListPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.DeviceListPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.DeviceListPanel.WrapContents = false;
            this.DeviceListPanel.Location = new System.Drawing.Point(8, 34);
            this.DeviceListPanel.Name = "DeviceListPanel";
            this.DeviceListPanel.Size = new System.Drawing.Size(244, 180);
            // 
            // RefreshBtn
            // 
            this.RefreshBtn.Location = new System.Drawing.Point(8, 218);
            this.RefreshBtn.Name = "RefreshBtn";
            this.RefreshBtn.Size = new System.Drawing.Size(118, 26);
            this.RefreshBtn.Text = welviza.utils.WTLocale.T("刷新", "Refresh");
            this.RefreshBtn.Click += new System.EventHandler(this.RefreshBtn_Click);
            // 
            // DisconnectBtn
            // 
            this.DisconnectBtn.Location = new System.Drawing.Point(134, 218);
            this.DisconnectBtn.Name = "DisconnectBtn";
            this.DisconnectBtn.Size = new System.Drawing.Size(118, 26);
            this.DisconnectBtn.Text = welviza.utils.WTLocale.T("断开", "Disconnect");
            this.DisconnectBtn.Click += new System.EventHandler(this.DisconnectBtn_Click);
            // 
            // FoundLabel
            // 
            this.FoundLabel.Location = new System.Drawing.Point(8, 250);
            this.FoundLabel.Name = "FoundLabel";
            this.FoundLabel.Size = new System.Drawing.Size(244, 18);
            this.FoundLabel.Text = welviza.utils.WTLocale.T("局域网中的手机", "Phones on the network");
            // 
            // FoundListPanel
            // 
            this.FoundListPanel.AutoScroll = true;
            this.FoundListPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.FoundListPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.FoundListPanel.WrapContents = false;
            this.FoundListPanel.Location = new System.Drawing.Point(8, 270);
            this.FoundListPanel.Name = "FoundListPanel";
            this.FoundListPanel.Size = new System.Drawing.Size(244, 100);
            // 
            // IPTextBox
            // 
            this.IPTextBox.Location = new System.Drawing.Point(8, 376);
            this.IPTextBox.Name = "IPTextBox";
            this.IPTextBox.Size = new System.Drawing.Size(170, 24);
            // 
            // AddIPBtn
            // 
            this.AddIPBtn.Location = new System.Drawing.Point(184, 375);
            this.AddIPBtn.Name = "AddIPBtn";
            this.AddIPBtn.Size = new System.Drawing.Size(68, 26);
            this.AddIPBtn.Text = welviza.utils.WTLocale.T("添加", "Add");
            this.AddIPBtn.Click += new System.EventHandler(this.AddIPBtn_Click);
            // 
            // FlipCheckBox
            // 
            this.FlipCheckBox.Location = new System.Drawing.Point(8, 408);
            this.FlipCheckBox.Name = "FlipCheckBox";
            this.FlipCheckBox.Size = new System.Drawing.Size(120, 22);
            this.FlipCheckBox.Text = welviza.utils.WTLocale.T("镜像", "Flip");
            this.FlipCheckBox.CheckedChanged += new System.EventHandler(this.FlipCheckBox_CheckedChanged);
            // 
            // VerticalCheckBox
            // 
            this.VerticalCheckBox.Location = new System.Drawing.Point(132, 408);
            this.VerticalCheckBox.Name = "VerticalCheckBox";
            this.VerticalCheckBox.Size = new System.Drawing.Size(120, 22);
            this.VerticalCheckBox.Text = welviza.utils.WTLocale.T("竖屏", "Vertical");
            this.VerticalCheckBox.CheckedChanged += new System.EventHandler(this.VerticalCheckBox_CheckedChanged);
            // 
            // Use1080PCheckBox
            // 
            this.Use1080PCheckBox.Location = new System.Drawing.Point(8, 432);
            this.Use1080PCheckBox.Name = "Use1080PCheckBox";
            this.Use1080PCheckBox.Size = new System.Drawing.Size(120, 22);
            this.Use1080PCheckBox.Text = "1080P";
            this.Use1080PCheckBox.CheckedChanged += new System.EventHandler(this.Use1080PCheckBox_CheckedChanged);
            // 
            // SmoothCheckBox
            // 
            this.SmoothCheckBox.Location = new System.Drawing.Point(132, 432);
            this.SmoothCheckBox.Name = "SmoothCheckBox";
            this.SmoothCheckBox.Size = new System.Drawing.Size(120, 22);
            this.SmoothCheckBox.Text = welviza.utils.WTLocale.T("无线流畅显示", "Smooth wireless");
            this.SmoothCheckBox.CheckedChanged += new System.EventHandler(this.SmoothCheckBox_CheckedChanged);
            // 
            // AutoUpdateCheckBox
            // 
            this.AutoUpdateCheckBox.Location = new System.Drawing.Point(8, 456);
            this.AutoUpdateCheckBox.Name = "AutoUpdateCheckBox";
            this.AutoUpdateCheckBox.Size = new System.Drawing.Size(244, 22);
            this.AutoUpdateCheckBox.Text = welviza.utils.WTLocale.T("自动检查更新", "Check updates at start");
            this.AutoUpdateCheckBox.CheckedChanged += new System.EventHandler(this.AutoUpdateCheckBox_CheckedChanged);
            // 
            // CheckUpdateBtn
            // 
            this.CheckUpdateBtn.Location = new System.Drawing.Point(8, 484);
            this.CheckUpdateBtn.Name = "CheckUpdateBtn";
            this.CheckUpdateBtn.Size = new System.Drawing.Size(118, 26);
            this.CheckUpdateBtn.Text = welviza.utils.WTLocale.T("检查更新", "Check update");
            this.CheckUpdateBtn.Click += new System.EventHandler(this.CheckUpdateBtn_Click);
            // 
            // FeedbackBtn
            // 
            this.FeedbackBtn.Location = new System.Drawing.Point(134, 484);
            this.FeedbackBtn.Name = "FeedbackBtn";
            this.FeedbackBtn.Size = new System.Drawing.Size(118, 26);
            this.FeedbackBtn.Text = welviza.utils.WTLocale.T("反馈", "Feedback");
            this.FeedbackBtn.Click += new System.EventHandler(this.FeedbackBtn_Click);
            // 
            // IOSCheckBtn
            // 
            this.IOSCheckBtn.Location = new System.Drawing.Point(8, 514);
            this.IOSCheckBtn.Name = "IOSCheckBtn";
            this.IOSCheckBtn.Size = new System.Drawing.Size(118, 26);
            this.IOSCheckBtn.Text = welviza.utils.WTLocale.T("iPhone 检测", "iPhone check");
            this.IOSCheckBtn.Click += new System.EventHandler(this.IOSCheckBtn_Click);
            // 
            // HelpBtn
            // 
            this.HelpBtn.Location = new System.Drawing.Point(134, 514);
            this.HelpBtn.Name = "HelpBtn";
            this.HelpBtn.Size = new System.Drawing.Size(118, 26);
            this.HelpBtn.Text = welviza.utils.WTLocale.T("帮助", "Help");
            this.HelpBtn.Click += new System.EventHandler(this.HelpBtn_Click);
            // 
            // StatusLabel
            // 
            this.StatusLabel.Location = new System.Drawing.Point(8, 546);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(244, 18);
            this.StatusLabel.Text = welviza.utils.WTLocale.Disconnected();
            // 
            // SidePanel
            // 
            this.SidePanel.Controls.Add(this.AndroidRadio);
            this.SidePanel.Controls.Add(this.IOSRadio);
            this.SidePanel.Controls.Add(this.DeviceListPanel);
            this.SidePanel.Controls.Add(this.RefreshBtn);
            this.SidePanel.Controls.Add(this.DisconnectBtn);
            this.SidePanel.Controls.Add(this.FoundLabel);
            this.SidePanel.Controls.Add(this.FoundListPanel);
            this.SidePanel.Controls.Add(this.IPTextBox);
            this.SidePanel.Controls.Add(this.AddIPBtn);
            this.SidePanel.Controls.Add(this.FlipCheckBox);
            this.SidePanel.Controls.Add(this.VerticalCheckBox);
            this.SidePanel.Controls.Add(this.Use1080PCheckBox);
            this.SidePanel.Controls.Add(this.SmoothCheckBox);
            this.SidePanel.Controls.Add(this.AutoUpdateCheckBox);
            this.SidePanel.Controls.Add(this.CheckUpdateBtn);
            this.SidePanel.Controls.Add(this.FeedbackBtn);
            this.SidePanel.Controls.Add(this.IOSCheckBtn);
            this.SidePanel.Controls.Add(this.HelpBtn);
            this.SidePanel.Controls.Add(this.StatusLabel);
            this.SidePanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.SidePanel.Name = "SidePanel";
            this.SidePanel.Size = new System.Drawing.Size(260, 570);
            // 
            // PreviewPanel
            // 
            this.PreviewPanel.BackColor = System.Drawing.Color.Black;
            this.PreviewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PreviewPanel.Name = "PreviewPanel";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1000, 570);
            this.Controls.Add(this.PreviewPanel);
            this.Controls.Add(this.SidePanel);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.SidePanel.ResumeLayout(false);
            this.SidePanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel SidePanel;
        private System.Windows.Forms.Panel PreviewPanel;
        private System.Windows.Forms.RadioButton AndroidRadio;
        private System.Windows.Forms.RadioButton IOSRadio;
        private System.Windows.Forms.FlowLayoutPanel DeviceListPanel;
        private System.Windows.Forms.Button RefreshBtn;
        private System.Windows.Forms.Button DisconnectBtn;
        private System.Windows.Forms.Label FoundLabel;
        private System.Windows.Forms.FlowLayoutPanel FoundListPanel;
        private System.Windows.Forms.TextBox IPTextBox;
        private System.Windows.Forms.Button AddIPBtn;
        private System.Windows.Forms.CheckBox FlipCheckBox;
        private System.Windows.Forms.CheckBox VerticalCheckBox;
        private System.Windows.Forms.CheckBox Use1080PCheckBox;
        private System.Windows.Forms.CheckBox SmoothCheckBox;
        private System.Windows.Forms.CheckBox AutoUpdateCheckBox;
        private System.Windows.Forms.Button CheckUpdateBtn;
        private System.Windows.Forms.Button FeedbackBtn;
        private System.Windows.Forms.Button IOSCheckBtn;
        private System.Windows.Forms.Button HelpBtn;
        private System.Windows.Forms.Label StatusLabel;
    }
}
