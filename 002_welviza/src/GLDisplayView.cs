/*
 * A WinForms user control that hosts the video surface and the overlays drawn on it. The surface
 * is either an OpenGL control or a CPU image view, swapped in by SetDisplayView. Around it sit a
 * tutorial cover image, a quality hint, a status panel with CPU, memory, FPS and delay readouts,
 * and hover tips shown through OverlayLayoutMgr. Frames reach RenderFrame and go to a
 * RenderManager that exists only after OnConnectStart, so frames sent earlier are dropped.
 * OnFrameRendered reports each drawn frame's size, and curDisplayWidth, which it and RenderFrame
 * share, gates the checks that compare the stream resolution with the native 1080p/720p mode.
 */
using OpenTK;
using OpenTK.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using welviza.driver;
using System.Runtime.CompilerServices;
using welviza.forms;
using welviza.utils;
using welviza.comps;

namespace welviza
{
    public class GLDisplayView : UserControl
    {
        /// <summary>
        /// Null until OnConnectStart; every use goes through ?., so earlier resize, sharpness and
        /// render calls do nothing.
        /// </summary>
        private RenderManager renderMgr;
        private readonly MainForm mainForm;
		internal readonly OverlayLayoutMgr overlayMgr;

        /// <summary>
        /// Set by OnConnectStatusChanged; while false, showing or hiding a hover tip asks renderMgr
        /// for an explicit GL render.
        /// </summary>
        private bool isConnected;
        private Control curDisplayView;
        /// <summary>
        /// Starts false, so the SetCoverImage(true) call in OnLoad loads the iOS image; a call with
        /// the current value returns without reloading.
        /// </summary>
        private bool curIsIos;
        /// <summary>
        /// Hysteresis counter for WarnLabel, kept near the 0..4 range by UpdateStatusInfo.
        /// </summary>
        private int preWarnCount;
        /// <summary>
        /// Width of the last rendered frame; 0 means no frame since the last index-0 frame, and the
        /// quality checks then return early.
        /// </summary>
        private int curDisplayWidth;

        private System.ComponentModel.IContainer components;

        #region UI Component

        private System.Windows.Forms.PictureBox CoverTutorialImageBox;
        private System.Windows.Forms.FlowLayoutPanel QualityHintLayout;
        private System.Windows.Forms.PictureBox QualityHintIcon;
        private System.Windows.Forms.Label QaulityHintLabel;
        private System.Windows.Forms.FlowLayoutPanel StatusInfoFlowLayout;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label FPSLabel;
        private System.Windows.Forms.Label MemInfoLabel;
        private System.Windows.Forms.Label CPUInfoLabel;
        private System.Windows.Forms.Label DebugLabel;
        private System.Windows.Forms.Label WarnLabel;
        private System.Windows.Forms.Panel OverlayLayout;
        private System.Windows.Forms.PictureBox ADPosImageView;
        private System.Windows.Forms.Label StatusTipFloatLabel;
        private System.Windows.Forms.Button ADCloseBtn;
        private System.Windows.Forms.FlowLayoutPanel StatusHintFlowLayout;

        #endregion

        public GLDisplayView(MainForm mainForm)
        {
            this.mainForm = mainForm;
            InitializeComponent();

            this.SuspendLayout();

			// The overlay panel is repositioned, sent back and hidden until a display view is
			// attached by SetDisplayView.
			OverlayLayout.Parent = this;
			OverlayLayout.Location = new Point(0, 0);
            OverlayLayout.SendToBack();
            OverlayLayout.Visible = false;

			// Must follow InitializeComponent because it needs the designer-created controls, and
			// it is sized once here because OnSizeChanged skips overlayMgr while it is null.
			overlayMgr = new OverlayLayoutMgr(OverlayLayout, ADPosImageView, ADCloseBtn, StatusHintFlowLayout, StatusTipFloatLabel);
            overlayMgr.OnResize(this.Width, this.Height);
			
            QaulityHintLabel.Text = WTLocale.QualityHint();
            QualityHintLayout.Visible = false;

            CoverTutorialImageBox.Location = new Point(0, 0);
            CoverTutorialImageBox.Size = new Size(this.Width, this.Height);

            // Right-aligns the status panel with a 3 px margin; with the designer width 732 and
            // panel width 220, X = 732 - 220 - 3 = 509.
            StatusInfoFlowLayout.Location = new Point(this.Width - StatusInfoFlowLayout.Width - 3, 3);
            StatusInfoFlowLayout.Visible = false;

            WarnLabel.Visible = false;
            DebugLabel.Visible = false;
            DebugLabel.Text = "";
            FPSLabel.Text = "";
            CPUInfoLabel.Text = "";
            MemInfoLabel.Text = "";

            CPUInfoLabel.MouseEnter += CPUInfoLabel_MouseEnter;
            CPUInfoLabel.MouseLeave += CPUInfoLabel_MouseLeave;

            MemInfoLabel.MouseEnter += MemInfoLabel_MouseEnter;
            MemInfoLabel.MouseLeave += MemInfoLabel_MouseLeave;

            FPSLabel.MouseEnter += FPSLabel_MouseEnter;
            FPSLabel.MouseLeave += FPSLabel_MouseLeave;

            Load += OnLoad;

            this.ResumeLayout(false);
        }

        private void OnLoad(object sender, EventArgs e)
        {
            OverlayLayout.SendToBack();
            
            try
            {
                // Image.FromFile in SetCoverImage can throw if the file is missing; the error is
                // only logged, so the control still loads without a cover image.
                WTNative.UseDefaultImage(true);
                WTNative.SetFlipEnable(Settings.FlipSwitch);
                SetCoverImage(true);

                CoverTutorialImageBox.Visible = true;
                CoverTutorialImageBox.BringToFront();
            }
            catch (Exception ex)
            {
                WTLog.FileLine(ex);
            }
        }

        /// <summary>
        /// InitializeComponent sets Size before overlayMgr is assigned, which raises this override
        /// early; the null check skips the overlay layout in that case.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (overlayMgr != null)
            {
                overlayMgr.OnResize(this.Width, this.Height);
                CoverTutorialImageBox.Size = new Size(this.Width, this.Height);
                StatusInfoFlowLayout.Location = new Point(this.Width - StatusInfoFlowLayout.Width - 3, 3);
            }
            
            renderMgr?.Resize(this.Width, this.Height);

            WTLog.i("GLDisplayView size changed: " + this.Width + ", " + this.Height);
        }

        /// <summary>
        /// Creates a fresh image view on each call and installs it as the CPU-rendered display.
        /// </summary>
        internal MyImageView SetCPUDisplayView()
        {
            var cpuView = new MyImageView();
            SetDisplayView(cpuView, false);
            
            return cpuView;
        }

        /// <summary>
        /// Records the render type in Settings, then replaces any previous display control with dv,
        /// sized to fill this control.
        /// </summary>
        internal void SetDisplayView(Control dv, bool isopengl)
        {
            Settings.SetRenderType(isopengl ? RenderType.OpenGL : RenderType.CPU );
            
            this.SuspendLayout();

            CoverTutorialImageBox.SendToBack();

            // The old view is only removed from Controls here, not disposed.
            if (curDisplayView != null)
            {
                this.Controls.Remove(curDisplayView);
            }

            this.Controls.Add(dv);

            if (dv is UserControl)
            {
                ((UserControl)dv).AutoScaleMode = AutoScaleMode.Dpi;
            }

            dv.BackColor = Color.Black;
            dv.Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            dv.Location = new Point(0, 0);
            dv.Size = new Size(this.Width, this.Height);
            dv.Name = "DisplayView_" + dv.GetType()?.ToString();

            curDisplayView = dv;

            OverlayLayout.Visible = true;
            
            // For OpenGL the overlay stays a sibling inside this control and the GL view is
            // raised; for CPU rendering the overlay becomes a transparent child of the image view
            // so it paints over the image.
            if (isopengl)
            {
                OverlayLayout.Parent = this;
                dv.BringToFront();
            }
            else
            {
                OverlayLayout.Parent = dv;
                OverlayLayout.BackColor = Color.Transparent;
            }

            // Raised after the display view so the quality hint and the status panel stay above
            // it.
            QualityHintLayout.BringToFront();

            StatusInfoFlowLayout.Visible = true;
            StatusInfoFlowLayout.BringToFront();

            this.ResumeLayout(true);
        }

        public void SetSharpeness(float sharpness)
        {
            renderMgr?.SetSharpeness(sharpness);
        }

        /// <summary>
        /// Creates the RenderManager once; later calls reuse it.
        /// </summary>
        public void OnConnectStart()
        {
            if (renderMgr == null)
            {
                renderMgr = new RenderManager(this);
            }
        }

        /// <summary>
        /// Only a connect hides the cover image and disables the default image; a disconnect just
        /// clears the flag.
        /// </summary>
        public void OnConnectStatusChanged(bool connected)
        {
            isConnected = connected;
            if (connected)
            {
                WTNative.UseDefaultImage(false);
                CoverTutorialImageBox.Visible = false;
            }
        }

        public void OnServerConfigLoaded(ServerConfig config)
        {
            overlayMgr.UpdateADPos(config);
        }

        public void SetCoverImage(bool isIos)
        {
            if (curIsIos == isIos) return;

            curIsIos = isIos;
            string path = isIos ? WTLocale.IOSTutorialImgPath() : WTLocale.AndroidTutorialImgPath();
            // Backslashes in the installed path are turned into forward slashes before loading.
            CoverTutorialImageBox.Image = Image.FromFile(WTUtils.AppInstalledFilePath(path).Replace('\\', '/'));
        }

		/// <summary>
		/// Refreshes the status readouts from ConnectStatus; OnFrameRendered calls it every 30th
		/// frame.
		/// </summary>
		public void UpdateStatusInfo()
        {
            float cpuUsage = ConnectStatus.cpuUsage;
            // A negative usage value hides its label rather than showing a number; the label
            // reappears once the value is non-negative again.
            if (cpuUsage >= 0)
            {
                CPUInfoLabel.Text = string.Format("CPU: {0}%", Convert.ToDouble(cpuUsage).ToString("0.00"));
                
                if (!CPUInfoLabel.Visible)
                    CPUInfoLabel.Visible = true;
            }
            else
            {
                if (CPUInfoLabel.Visible)
                    CPUInfoLabel.Visible = false;
            }

            float ramUsage = ConnectStatus.ramUsage;
            if (ramUsage >= 0)
            {
                MemInfoLabel.Text = string.Format("Mem: {0}%", Convert.ToDouble(ramUsage).ToString("0.00"));
                
                if (!MemInfoLabel.Visible)
                    MemInfoLabel.Visible = true;
            }
            else
            {
                if (MemInfoLabel.Visible)
                    MemInfoLabel.Visible = false;
            }
            
            // A negative average is shown as 30. The value counts as low only when strictly
            // between 0 and 16, so 0 or a negative value never turns the label red.
            var fps = ConnectStatus.averageDisplayFPS >= 0 ? ConnectStatus.averageDisplayFPS : 30;
            FPSLabel.Text = string.Format("FPS: {0}", fps);
            
            var lowfps = ConnectStatus.averageDisplayFPS > 0 && ConnectStatus.averageDisplayFPS < 16;
            FPSLabel.ForeColor = lowfps ? Color.Red : Color.DarkSeaGreen;

            // The thresholds are strict: 90.0% memory or 85.0% CPU stay green.
            var highMemUsage = ConnectStatus.ramUsage > 90f;
            MemInfoLabel.ForeColor = highMemUsage ? Color.Red : Color.DarkSeaGreen;

            var highCpuUsage = ConnectStatus.cpuUsage > 85f;
            CPUInfoLabel.ForeColor = highCpuUsage ? Color.Red : Color.DarkSeaGreen;

            // From preWarnCount 0, four consecutive bad refreshes raise it to 4 and the fifth
            // shows WarnLabel and resets the count to 3. Good refreshes count down, and the label
            // hides only on the refresh that finds the count below 1, e.g. four good refreshes
            // after reaching 3.
            if (WTUtils.IS_CONSOLE_MODE && (lowfps || highCpuUsage || highMemUsage))
            {
                if (preWarnCount > 3)
                {
                    preWarnCount = 3;
                    WarnLabel.Visible = true;
                }
                else
                {
                    preWarnCount++;
                }
            }
            else
            {
                if (preWarnCount < 1)
                {
                    WarnLabel.Visible = false;
                }
                else
                {
                    preWarnCount--;
                }
            }

            if (WTUtils.IS_CONSOLE_MODE)
            {
                DebugLabel.Visible = true;
                // The placeholder order differs from the argument order: bitrate ({1}) comes first
                // and network FPS ({0}) comes last.
                DebugLabel.Text = string.Format("{1} kbps / {2} ms({3}/{4}/{5}) / {0} fps",
                    ConnectStatus.averageNetworkFPS,
                    ConnectStatus.averageBitrateKbits,
                    ConnectStatus.AverageAllDelayMs(),
                    ConnectStatus.averageCameraDelayMs,
                    ConnectStatus.averageNetworkDelayMs,
                    ConnectStatus.averageDisDelayMsFromReceive);
            }
            else
            {
                bool isIos = ConnectStatus.ConnectDeviceIsIOS();
                // Outside console mode the delay line is shown only for iOS clients with version
                // above 2 or other clients with version above 1.
                DebugLabel.Visible = isIos && ConnectStatus.mobileClientVersion > 2 ||
                                     !isIos && ConnectStatus.mobileClientVersion > 1;
                if (DebugLabel.Visible)
                {
                    DebugLabel.Text = string.Format("{0} ms ({1} / {2} / {3})",
                        ConnectStatus.AverageAllDelayMs(),
                        ConnectStatus.averageCameraDelayMs,
                        ConnectStatus.averageNetworkDelayMs,
                        ConnectStatus.averageDisDelayMsFromReceive);
                }
            }
        }

        /// <summary>
        /// Centres the tip under the status panel; with the designer sizes, x = 509 + (220 - 200) /
        /// 2 = 519 and y = 5 + 48 + 3 = 56. Nothing is shown while the cover image is up.
        /// </summary>
        private void ShowStatusTipFloatLabel(string text, Color color)
        {
            if (CoverTutorialImageBox.Visible) return;
            int x = StatusInfoFlowLayout.Location.X + (StatusInfoFlowLayout.Width - StatusTipFloatLabel.Width) / 2;
            int y = StatusInfoFlowLayout.Location.Y + StatusInfoFlowLayout.Size.Height + 3;
            overlayMgr.ShowStatusTipFloatLabel(text, color, x, y);
            if (!isConnected)
            {
                renderMgr?.GLRender();
            }
        }

        private void DismissStatusTipFloatLabel()
        {
            overlayMgr.HideStatusTipFloatLabel();
            if (!isConnected && !CoverTutorialImageBox.Visible)
            {
                renderMgr?.GLRender();
            }
        }

        private void CPUInfoLabel_MouseEnter(object sender, EventArgs e)
        {
            string str = WTLocale.CPUUsage() + ":\n\n";
            Color color = Color.White;
            // The red fore colour set by UpdateStatusInfo serves as the high-usage flag, so the
            // tip matches what the label currently shows.
            if (CPUInfoLabel.ForeColor != Color.Red)
            {
                str += WTLocale.CPUUsageNormal();
            }
            else
            {
                color = Color.Red;
                str += WTLocale.CPUUsageTooHigh();
            }
            ShowStatusTipFloatLabel(str, color);
        }

        private void CPUInfoLabel_MouseLeave(object sender, EventArgs e)
        {
            DismissStatusTipFloatLabel();
        }

        private void MemInfoLabel_MouseEnter(object sender, EventArgs e)
        {
            string str = WTLocale.MemUsage() + ":\n\n";
            Color color = Color.White;
            if (MemInfoLabel.ForeColor != Color.Red)
            {
                str += WTLocale.MemUsageNormal();
            }
            else
            {
                color = Color.Red;
                str += WTLocale.MemUsageTooHigh();
            }
            ShowStatusTipFloatLabel(str, color);
        }

        private void MemInfoLabel_MouseLeave(object sender, EventArgs e)
        {
            DismissStatusTipFloatLabel();
        }

        private void FPSLabel_MouseEnter(object sender, EventArgs e)
        {
            Color color = FPSLabel.ForeColor == Color.Red ? Color.Red : Color.White;
            ShowStatusTipFloatLabel(WTLocale.FPSHint(), color);
        }

        private void FPSLabel_MouseLeave(object sender, EventArgs e)
        {
            DismissStatusTipFloatLabel();
        }

        /// <summary>
        /// Shows the quality hint when the stream width and the native driver mode disagree; the
        /// icon depends on which side is 1080p.
        /// </summary>
        public void UpdateDriverStatus()
        {
            if (curDisplayWidth == 0)
            {
                // no frame rendered
                return;
            }

            // A width of 1920 or 1080 counts as 1080p; any other width, e.g. 1280, counts as not.
            bool is1080p = curDisplayWidth == 1920 || curDisplayWidth == 1080;
            if (WTNative.Is1080p() == is1080p)
            {
                QualityHintLayout.Visible = false;
            }
            else
            {
                QualityHintLayout.Visible = true;
                QualityHintIcon.Image = is1080p ? Properties.Resources.ic_hint_2 : Properties.Resources.ic_hint;
            }
        }

        /// <summary>
        /// Returns true only when it asks MainForm to switch drivers. Without force, a visible hint
        /// blocks the switch and false is returned; when the width and the mode agree, the hint is
        /// hidden.
        /// </summary>
        public bool CheckOrSwitchQaulity(bool force)
        {
            if (curDisplayWidth == 0)
            {
                // no frame rendered
                return false;
            }

            bool is1080p = curDisplayWidth == 1920 || curDisplayWidth == 1080;
            if (is1080p && !WTNative.Is1080p())
            {
                if (!force && QualityHintLayout.Visible) return false;

                mainForm.SwitchDriverTo(true, force, DriverType.T_1080p);
                return true;
            }

            if (!is1080p && WTNative.Is1080p())
            {
                if (!force && QualityHintLayout.Visible) return false;

                mainForm.SwitchDriverTo(true, force, DriverType.T_720p);
                return true;
            }

            QualityHintLayout.Visible = false;
            return false;
        }

        public void RenderFrame(DecodeFrame frame)
        {
            // Index 0 resets curDisplayWidth, so the next OnFrameRendered runs the quality check
            // again even if the width is unchanged.
            if (frame.index == 0)
            {
                curDisplayWidth = 0;
                WTLog.FileLine("render frame: " + frame.index + ", " + frame.width + ", " + frame.height);
            }

            renderMgr?.RenderFrame(frame);
        }

        /// <summary>
        /// The quality check and the 1080p tip run only when the width differs from the previous
        /// frame, not on every frame.
        /// </summary>
        internal void OnFrameRendered(int frameCount, int width, int height)
        {
            if (curDisplayWidth != width)
            {
                curDisplayWidth = width;
                if (!CheckOrSwitchQaulity(false))
                {
                    // Reached only when no switch was requested; either dimension being 1920
                    // triggers the tip unless it was turned off.
                    if (width == 1920 || height == 1920)
                    {
                        string key = "show_1080p_switch_tips";
                        if (!Settings.NoMoreHint(key))
                        {
                            string msg = WTLocale.Using1080pHintMsg();
                            msg += "\n\n" + WTLocale.ClickToView() + ":    《" + WTLocale.LiveAppResSettingTutorial() + "》";
                            TipsDialog.ShowQuestion(mainForm, msg, WTLocale.Confirm(), WTLocale.NoMoreHint(), "", (result) =>
                            {
                                // OK or Yes opens the tutorial page; any other result, including
                                // closing the dialog, stores the no-more-hint flag.
                                if (result == DialogResult.OK || result == DialogResult.Yes)
                                {
                                    WTUtils.OpenHDAdjustTutorialPage();
                                }
                                else
                                {
                                    Settings.SetNoMoreHint(key, true);
                                }
                            });
                        }
                    }
                }
            }

            mainForm.OnFrameRendered(frameCount, width, height);
            // Refreshes every 30 frames, at counts 0, 30, 60 and so on.
            if (frameCount % 30 == 0)
            {
                UpdateStatusInfo();
            }
        }

        /// <summary>
        /// The panel, label and icon clicks all force the check, bypassing the visible-hint guard.
        /// </summary>
        private void ResFlowLayout_Click(object sender, EventArgs e)
        {
            CheckOrSwitchQaulity(true);
        }

        private void QaulityHintLabel_Click(object sender, EventArgs e)
        {
            CheckOrSwitchQaulity(true);
        }

        private void QualityHintIcon_Click(object sender, EventArgs e)
        {
            CheckOrSwitchQaulity(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; the constructor and SetDisplayView later override several positions,
        /// sizes and visibilities set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.QualityHintLayout = new System.Windows.Forms.FlowLayoutPanel();
            this.QualityHintIcon = new System.Windows.Forms.PictureBox();
            this.QaulityHintLabel = new System.Windows.Forms.Label();
            this.CoverTutorialImageBox = new System.Windows.Forms.PictureBox();
            this.StatusInfoFlowLayout = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.FPSLabel = new System.Windows.Forms.Label();
            this.MemInfoLabel = new System.Windows.Forms.Label();
            this.CPUInfoLabel = new System.Windows.Forms.Label();
            this.DebugLabel = new System.Windows.Forms.Label();
            this.WarnLabel = new System.Windows.Forms.Label();
            this.OverlayLayout = new System.Windows.Forms.Panel();
            this.StatusHintFlowLayout = new System.Windows.Forms.FlowLayoutPanel();
            this.StatusTipFloatLabel = new System.Windows.Forms.Label();
            this.ADCloseBtn = new System.Windows.Forms.Button();
            this.ADPosImageView = new System.Windows.Forms.PictureBox();
            this.QualityHintLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.QualityHintIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.CoverTutorialImageBox)).BeginInit();
            this.StatusInfoFlowLayout.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.OverlayLayout.SuspendLayout();
            this.StatusHintFlowLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ADPosImageView)).BeginInit();
            this.SuspendLayout();
            // 
            // QualityHintLayout
            // 
            this.QualityHintLayout.AutoSize = true;
            this.QualityHintLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.QualityHintLayout.BackColor = System.Drawing.Color.Transparent;
            this.QualityHintLayout.BackgroundImage = global::welviza.Properties.Resources.bg_quality_hint;
            this.QualityHintLayout.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.QualityHintLayout.Controls.Add(this.QualityHintIcon);
            this.QualityHintLayout.Controls.Add(this.QaulityHintLabel);
            this.QualityHintLayout.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.QualityHintLayout.Location = new System.Drawing.Point(4, 4);
            this.QualityHintLayout.Margin = new System.Windows.Forms.Padding(0);
            this.QualityHintLayout.MinimumSize = new System.Drawing.Size(0, 28);
            this.QualityHintLayout.Name = "QualityHintLayout";
            this.QualityHintLayout.Size = new System.Drawing.Size(187, 28);
            this.QualityHintLayout.TabIndex = 36;
            this.QualityHintLayout.Click += new System.EventHandler(this.ResFlowLayout_Click);
            // 
            // QualityHintIcon
            // 
            this.QualityHintIcon.Image = global::welviza.Properties.Resources.ic_hint_2;
            this.QualityHintIcon.Location = new System.Drawing.Point(10, 4);
            this.QualityHintIcon.Margin = new System.Windows.Forms.Padding(10, 4, 3, 0);
            this.QualityHintIcon.Name = "QualityHintIcon";
            this.QualityHintIcon.Size = new System.Drawing.Size(20, 20);
            this.QualityHintIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.QualityHintIcon.TabIndex = 0;
            this.QualityHintIcon.TabStop = false;
            this.QualityHintIcon.Click += new System.EventHandler(this.QualityHintIcon_Click);
            // 
            // QaulityHintLabel
            // 
            this.QaulityHintLabel.AutoSize = true;
            this.QaulityHintLabel.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.QaulityHintLabel.ForeColor = System.Drawing.Color.White;
            this.QaulityHintLabel.Location = new System.Drawing.Point(33, 6);
            this.QaulityHintLabel.Margin = new System.Windows.Forms.Padding(0, 6, 8, 0);
            this.QaulityHintLabel.Name = "QaulityHintLabel";
            this.QaulityHintLabel.Size = new System.Drawing.Size(146, 17);
            this.QaulityHintLabel.TabIndex = 1;
            this.QaulityHintLabel.Text = "Tối ưu hóa chất lượng";
            this.QaulityHintLabel.Click += new System.EventHandler(this.QaulityHintLabel_Click);
            // 
            // CoverTutorialImageBox
            // 
            this.CoverTutorialImageBox.BackColor = System.Drawing.Color.Transparent;
            this.CoverTutorialImageBox.Location = new System.Drawing.Point(0, 0);
            this.CoverTutorialImageBox.Margin = new System.Windows.Forms.Padding(0);
            this.CoverTutorialImageBox.Name = "CoverTutorialImageBox";
            this.CoverTutorialImageBox.Size = new System.Drawing.Size(727, 528);
            this.CoverTutorialImageBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.CoverTutorialImageBox.TabIndex = 1;
            this.CoverTutorialImageBox.TabStop = false;
            // 
            // StatusInfoFlowLayout
            // 
            this.StatusInfoFlowLayout.AutoSize = true;
            this.StatusInfoFlowLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.StatusInfoFlowLayout.BackColor = System.Drawing.Color.Transparent;
            this.StatusInfoFlowLayout.Controls.Add(this.flowLayoutPanel1);
            this.StatusInfoFlowLayout.Controls.Add(this.DebugLabel);
            this.StatusInfoFlowLayout.Controls.Add(this.WarnLabel);
            this.StatusInfoFlowLayout.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.StatusInfoFlowLayout.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.StatusInfoFlowLayout.Location = new System.Drawing.Point(502, 5);
            this.StatusInfoFlowLayout.Margin = new System.Windows.Forms.Padding(0);
            this.StatusInfoFlowLayout.MaximumSize = new System.Drawing.Size(220, 0);
            this.StatusInfoFlowLayout.MinimumSize = new System.Drawing.Size(220, 0);
            this.StatusInfoFlowLayout.Name = "StatusInfoFlowLayout";
            this.StatusInfoFlowLayout.Size = new System.Drawing.Size(220, 48);
            this.StatusInfoFlowLayout.TabIndex = 37;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            this.flowLayoutPanel1.Controls.Add(this.FPSLabel);
            this.flowLayoutPanel1.Controls.Add(this.MemInfoLabel);
            this.flowLayoutPanel1.Controls.Add(this.CPUInfoLabel);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(20, 0);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.MinimumSize = new System.Drawing.Size(200, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(200, 16);
            this.flowLayoutPanel1.TabIndex = 36;
            // 
            // FPSLabel
            // 
            this.FPSLabel.BackColor = System.Drawing.Color.Transparent;
            this.FPSLabel.Font = new System.Drawing.Font("微软雅黑", 6.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.FPSLabel.ForeColor = System.Drawing.Color.DarkSeaGreen;
            this.FPSLabel.Location = new System.Drawing.Point(155, 0);
            this.FPSLabel.Margin = new System.Windows.Forms.Padding(0);
            this.FPSLabel.Name = "FPSLabel";
            this.FPSLabel.Size = new System.Drawing.Size(45, 16);
            this.FPSLabel.TabIndex = 2;
            this.FPSLabel.Text = "FPS: 30";
            this.FPSLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // MemInfoLabel
            // 
            this.MemInfoLabel.BackColor = System.Drawing.Color.Transparent;
            this.MemInfoLabel.Font = new System.Drawing.Font("微软雅黑", 6.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.MemInfoLabel.ForeColor = System.Drawing.Color.DarkSeaGreen;
            this.MemInfoLabel.Location = new System.Drawing.Point(80, 0);
            this.MemInfoLabel.Margin = new System.Windows.Forms.Padding(0);
            this.MemInfoLabel.Name = "MemInfoLabel";
            this.MemInfoLabel.Size = new System.Drawing.Size(75, 16);
            this.MemInfoLabel.TabIndex = 1;
            this.MemInfoLabel.Text = "Mem: 10.11%";
            this.MemInfoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // CPUInfoLabel
            // 
            this.CPUInfoLabel.BackColor = System.Drawing.Color.Transparent;
            this.CPUInfoLabel.Font = new System.Drawing.Font("微软雅黑", 6.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.CPUInfoLabel.ForeColor = System.Drawing.Color.DarkSeaGreen;
            this.CPUInfoLabel.Location = new System.Drawing.Point(5, 0);
            this.CPUInfoLabel.Margin = new System.Windows.Forms.Padding(0);
            this.CPUInfoLabel.Name = "CPUInfoLabel";
            this.CPUInfoLabel.Size = new System.Drawing.Size(75, 16);
            this.CPUInfoLabel.TabIndex = 0;
            this.CPUInfoLabel.Text = "CPU: 0.31%";
            this.CPUInfoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // DebugLabel
            // 
            this.DebugLabel.BackColor = System.Drawing.Color.Transparent;
            this.DebugLabel.Font = new System.Drawing.Font("微软雅黑", 6.75F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.DebugLabel.ForeColor = System.Drawing.Color.DarkSeaGreen;
            this.DebugLabel.Location = new System.Drawing.Point(0, 16);
            this.DebugLabel.Margin = new System.Windows.Forms.Padding(0);
            this.DebugLabel.MinimumSize = new System.Drawing.Size(200, 0);
            this.DebugLabel.Name = "DebugLabel";
            this.DebugLabel.Size = new System.Drawing.Size(220, 16);
            this.DebugLabel.TabIndex = 32;
            this.DebugLabel.Text = "30fps / 1500kpbs / 400000ms (20 / 10 / 10)";
            this.DebugLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // WarnLabel
            // 
            this.WarnLabel.BackColor = System.Drawing.Color.Transparent;
            this.WarnLabel.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold);
            this.WarnLabel.ForeColor = System.Drawing.Color.Red;
            this.WarnLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.WarnLabel.Location = new System.Drawing.Point(0, 32);
            this.WarnLabel.Margin = new System.Windows.Forms.Padding(0);
            this.WarnLabel.Name = "WarnLabel";
            this.WarnLabel.Size = new System.Drawing.Size(220, 16);
            this.WarnLabel.TabIndex = 3;
            this.WarnLabel.Text = "卡顿/延迟警告";
            this.WarnLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // OverlayLayout
            // 
            this.OverlayLayout.BackColor = System.Drawing.Color.Transparent;
            this.OverlayLayout.Controls.Add(this.StatusHintFlowLayout);
            this.OverlayLayout.Controls.Add(this.ADCloseBtn);
            this.OverlayLayout.Controls.Add(this.ADPosImageView);
            this.OverlayLayout.Location = new System.Drawing.Point(376, 137);
            this.OverlayLayout.Name = "OverlayLayout";
            this.OverlayLayout.Size = new System.Drawing.Size(346, 381);
            this.OverlayLayout.TabIndex = 42;
            // 
            // StatusHintFlowLayout
            // 
            this.StatusHintFlowLayout.AutoSize = true;
            this.StatusHintFlowLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.StatusHintFlowLayout.BackgroundImage = global::welviza.Properties.Resources.bg_freeze_hint;
            this.StatusHintFlowLayout.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.StatusHintFlowLayout.Controls.Add(this.StatusTipFloatLabel);
            this.StatusHintFlowLayout.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.StatusHintFlowLayout.Location = new System.Drawing.Point(75, 141);
            this.StatusHintFlowLayout.Name = "StatusHintFlowLayout";
            this.StatusHintFlowLayout.Size = new System.Drawing.Size(200, 44);
            this.StatusHintFlowLayout.TabIndex = 41;
            // 
            // StatusTipFloatLabel
            // 
            this.StatusTipFloatLabel.AutoSize = true;
            this.StatusTipFloatLabel.BackColor = System.Drawing.Color.Transparent;
            this.StatusTipFloatLabel.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.StatusTipFloatLabel.ForeColor = System.Drawing.Color.White;
            this.StatusTipFloatLabel.Location = new System.Drawing.Point(0, 0);
            this.StatusTipFloatLabel.Margin = new System.Windows.Forms.Padding(0);
            this.StatusTipFloatLabel.MaximumSize = new System.Drawing.Size(200, 0);
            this.StatusTipFloatLabel.MinimumSize = new System.Drawing.Size(200, 0);
            this.StatusTipFloatLabel.Name = "StatusTipFloatLabel";
            this.StatusTipFloatLabel.Padding = new System.Windows.Forms.Padding(5);
            this.StatusTipFloatLabel.Size = new System.Drawing.Size(200, 44);
            this.StatusTipFloatLabel.TabIndex = 38;
            this.StatusTipFloatLabel.Text = "建议关闭非必要的软件，如杀毒软件、游戏、浏览器。";
            this.StatusTipFloatLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ADCloseBtn
            // 
            this.ADCloseBtn.BackColor = System.Drawing.Color.Transparent;
            this.ADCloseBtn.BackgroundImage = global::welviza.Properties.Resources.close;
            this.ADCloseBtn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ADCloseBtn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ADCloseBtn.FlatAppearance.BorderSize = 0;
            this.ADCloseBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ADCloseBtn.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ADCloseBtn.Location = new System.Drawing.Point(317, 259);
            this.ADCloseBtn.Margin = new System.Windows.Forms.Padding(0);
            this.ADCloseBtn.Name = "ADCloseBtn";
            this.ADCloseBtn.Size = new System.Drawing.Size(25, 20);
            this.ADCloseBtn.TabIndex = 40;
            this.ADCloseBtn.UseVisualStyleBackColor = false;
            // 
            // ADPosImageView
            // 
            this.ADPosImageView.BackColor = System.Drawing.Color.Transparent;
            this.ADPosImageView.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ADPosImageView.Location = new System.Drawing.Point(232, 271);
            this.ADPosImageView.Margin = new System.Windows.Forms.Padding(0);
            this.ADPosImageView.Name = "ADPosImageView";
            this.ADPosImageView.Size = new System.Drawing.Size(100, 100);
            this.ADPosImageView.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.ADPosImageView.TabIndex = 39;
            this.ADPosImageView.TabStop = false;
            // 
            // GLDisplayView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.OverlayLayout);
            this.Controls.Add(this.StatusInfoFlowLayout);
            this.Controls.Add(this.QualityHintLayout);
            this.Controls.Add(this.CoverTutorialImageBox);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "GLDisplayView";
            this.Size = new System.Drawing.Size(732, 534);
            this.QualityHintLayout.ResumeLayout(false);
            this.QualityHintLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.QualityHintIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.CoverTutorialImageBox)).EndInit();
            this.StatusInfoFlowLayout.ResumeLayout(false);
            this.StatusInfoFlowLayout.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.OverlayLayout.ResumeLayout(false);
            this.OverlayLayout.PerformLayout();
            this.StatusHintFlowLayout.ResumeLayout(false);
            this.StatusHintFlowLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ADPosImageView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
