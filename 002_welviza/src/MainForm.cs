/*
 * The main window joins the device, scan and connection services to its controls. On load it
 * starts the native layer and the managers, registers itself as a listener with DeviceConnector,
 * DeviceManager and NetworkScanner, and asks for a first device list. Their callbacks may arrive
 * off the UI thread, so each one that touches controls goes through RunOnUI. Picking a device
 * starts the connect on a background task, and received frames go straight to the GL preview view.
 * The check boxes write to Settings or the camera driver, and updatingChecks keeps their handlers
 * quiet while code sets them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using welviza.analysis;
using welviza.driver;
using welviza.pc;
using welviza.utils;

namespace welviza
{
    /// <summary>
    /// The main window: the device lists on the left, the preview on the right.
    /// </summary>
    public partial class MainForm : BaseForm, DeviceListener, IDeviceScanListener, CommListener
    {
        /// <summary>
        /// Fills PreviewPanel. It is made after InitializeComponent so that the panel exists to
        /// hold it.
        /// </summary>
        private readonly GLDisplayView displayView;
        /// <summary>
        /// Makes the sync-OK form appear at most once per window, even across reconnects, and only
        /// when Settings.ShowSyncOk is set.
        /// </summary>
        private bool syncOkShown;
        /// <summary>
        /// True while UpdateChecks sets the boxes. It stops the CheckedChanged handlers from
        /// writing the same values back or switching the driver.
        /// </summary>
        private bool updatingChecks;

        public MainForm()
        {
            InitializeComponent();
            displayView = new GLDisplayView(this);
            displayView.Dock = DockStyle.Fill;
            PreviewPanel.Controls.Add(displayView);
            Text = WTLocale.ProductName();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Runs before UpdateChecks, which reads WTNative.Is1080p.
            WTNative.Initialize();
            PCManager.Initialize();
            // The config callback may come on another thread, so it goes through RunOnUI.
            VCamServerConfigMgr.Obtain(config => RunOnUI(() => displayView.OnServerConfigLoaded(config)));
            CheckUpdate.AutoCheck(this);
            Statistic.Send();

            UpdateChecks();
            DeviceConnector.Instance().Register(this);
            DeviceManager.Register(this);
            NetworkScanner.Register(this);
            // The type comes from the radio buttons, with Android checked in the designer, and is
            // set before the first Refresh.
            DeviceManager.UserPerfDeviceType = IOSRadio.Checked ? DeviceManager.DEVICE_TYPE_IOS : DeviceManager.DEVICE_TYPE_ANDROID;
            // The first list is asked for only after this window is registered with DeviceManager.
            DeviceManager.Refresh(null);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Closes any running connection before WTUtils.Kill.
            DeviceConnector.Instance().Close();
            WTUtils.Kill();
        }

        private void RunOnUI(Action action)
        {
            // BeginInvoke queues the action and returns without waiting, so a callback thread is
            // not held up by the UI.
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        private void UpdateChecks()
        {
            updatingChecks = true;
            FlipCheckBox.Checked = Settings.FlipSwitch;
            VerticalCheckBox.Checked = Settings.VerticalScreenSwitch;
            Use1080PCheckBox.Checked = WTNative.Is1080p();
            SmoothCheckBox.Checked = Settings.SmoothWirelessDisplay;
            AutoUpdateCheckBox.Checked = Settings.AutoCheckUpdate;
            updatingChecks = false;
        }

        #region devices

        public void OnGetDeviceList(List<WTDevice> devices)
        {
            RunOnUI(() =>
            {
                // Rebuilds the whole list on each call and gives every item the select and delete
                // handlers.
                DeviceListPanel.Controls.Clear();
                foreach (var device in devices)
                {
                    var item = new NetworkDeviceItemView(device);
                    item.OnSelected = OnDeviceSelected;
                    item.OnDelete = OnDeviceDelete;
                    DeviceListPanel.Controls.Add(item);
                }
                // The found list is rebuilt after each device list as well.
                OnScannedDeviceUpdate(null);
            });
        }

        public void OnScannedDeviceUpdate(List<NetworkDevice> devices)
        {
            RunOnUI(() =>
            {
                FoundListPanel.Controls.Clear();
                // The devices argument is not read. The list is always taken anew from
                // NetworkScanner, so passing null, as this class does, works.
                foreach (var device in NetworkScanner.GetAllScanned(true))
                {
                    var item = new NetworkDeviceBroadcastItemView(device);
                    item.OnAddClick = OnFoundDeviceAdd;
                    FoundListPanel.Controls.Add(item);
                }
            });
        }

        private void OnDeviceSelected(NetworkDeviceItemView view)
        {
            // The preview enters its connecting state on the UI thread before the connect runs in
            // the background.
            displayView.OnConnectStart();
            var device = view.device;
            WTUtils.RunAsync(() => DeviceConnector.Instance().Connect(device));
        }

        private void OnDeviceDelete(NetworkDeviceItemView view)
        {
            var list = NetworkDevice.GetDevicesList();
            // The view holds a different instance from the list just loaded, so List.Remove
            // matches by Equals; if nothing matches, nothing is removed.
            list.Remove((NetworkDevice)view.device);
            NetworkDevice.SaveNetworkDevices(list);
            DeviceManager.OnSavedNetworkDeviceNeedUpdate();
        }

        private void SaveNetworkDevice(NetworkDevice device)
        {
            var list = NetworkDevice.GetDevicesList();
            // Contains also matches by Equals, so a saved device is not added twice. The managers
            // and the found list are refreshed either way.
            if (!list.Contains(device))
            {
                list.Add(device);
                NetworkDevice.SaveNetworkDevices(list);
            }
            DeviceManager.OnSavedNetworkDeviceNeedUpdate();
            OnScannedDeviceUpdate(null);
        }

        private void OnFoundDeviceAdd(NetworkDeviceBroadcastItemView item)
        {
            SaveNetworkDevice(item.device);
        }

        private void AddIPBtn_Click(object sender, EventArgs e)
        {
            string ip = IPTextBox.Text.Trim();
            // On a bad address the text box keeps its text, so the user can correct it.
            if (!NetUtils.IsRightIPv4(ip))
            {
                FormUtils.ShowErrMsgBox(WTLocale.T("IP 地址不正确", "This is not a valid IP address") + ": " + ip);
                return;
            }
            // The address fills three of the DeviceInfo fields. The box is cleared only after the
            // device is saved.
            SaveNetworkDevice(new NetworkDevice(new DeviceInfo(ip, DeviceInfo.DeviceType.TYPE_NETWORK, ip, ip, DeviceInfo.DeviceStatus.STATUS_INIT)));
            IPTextBox.Text = "";
        }

        private void RefreshBtn_Click(object sender, EventArgs e)
        {
            DeviceManager.Refresh(null);
        }

        private void DisconnectBtn_Click(object sender, EventArgs e)
        {
            DeviceConnector.Instance().Close();
        }

        private void DeviceTypeRadio_CheckedChanged(object sender, EventArgs e)
        {
            bool isIos = IOSRadio.Checked;
            // Same mapping as in OnLoad. In WinForms this handler runs for both radios on a
            // switch, once for the one unchecked and once for the one checked.
            DeviceManager.UserPerfDeviceType = isIos ? DeviceManager.DEVICE_TYPE_IOS : DeviceManager.DEVICE_TYPE_ANDROID;
            displayView.SetCoverImage(isIos);
            // Redraws from the devices DeviceManager already holds, without a new refresh.
            OnGetDeviceList(DeviceManager.GetAllDevices());
        }

        #endregion

        #region connection

        public void OnConnectError(string error)
        {
            RunOnUI(() => FormUtils.ShowErrMsgBox(error));
        }

        public void OnConnectSuccess()
        {
            RunOnUI(() =>
            {
                displayView.OnConnectStatusChanged(true);
                StatusLabel.Text = WTLocale.Connected();
                if (!syncOkShown && Settings.ShowSyncOk)
                {
                    syncOkShown = true;
                    ShowFormInCenter(new SyncOKForm());
                }
            });
        }

        public void OnReceiveFrame(DecodeFrame frame)
        {
            // Not passed through RunOnUI, so the view gets each frame on the caller's thread.
            displayView.RenderFrame(frame);
        }

        public void OnDisconnected()
        {
            RunOnUI(() =>
            {
                displayView.OnConnectStatusChanged(false);
                StatusLabel.Text = WTLocale.Disconnected();
            });
        }

        internal void OnFrameRendered(int frameCount, int width, int height)
        {
            Statistic.OnConnectting();
        }

        #endregion

        #region settings

        /// <summary>
        /// Switches the virtual camera to type; while an app uses the camera it is refused unless
        /// forced.
        /// </summary>
        public void SwitchDriverTo(bool showResult, bool force, DriverType type)
        {
            // Nothing is switched when the driver is already of that type, but the setting, the
            // boxes and the view are still brought up to date.
            if (WTNative.CurDriverType() != type)
            {
                if (!force && WTNative.AnyDriverIsUsing())
                {
                    if (showResult)
                        FormUtils.ShowErrMsgBox(WTLocale.T("摄像头正在使用中，请先关闭使用它的软件。", "The camera is in use. Close the programs that use it first."));
                }
                else if (!WTNative.SwitchDriver(type) && showResult)
                {
                    FormUtils.ShowErrMsgBox(WTLocale.CheckDllFilesLostHintMsg());
                }
            }
            // Follows the driver actually in use, so after a refused or failed switch the setting
            // keeps its old value and UpdateChecks puts the 1080P box back.
            Settings.Use1080P = WTNative.Is1080p();
            UpdateChecks();
            displayView.UpdateDriverStatus();
        }

        private void Use1080PCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Without this guard, UpdateChecks setting the box would call SwitchDriverTo, which
            // calls UpdateChecks again.
            if (updatingChecks) return;
            SwitchDriverTo(true, false, Use1080PCheckBox.Checked ? DriverType.T_1080p : DriverType.T_720p);
        }

        private void FlipCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (updatingChecks) return;
            Settings.FlipSwitch = FlipCheckBox.Checked;
            // Flip goes to the native layer at once; the vertical, smooth and update boxes below
            // only store their setting.
            WTNative.SetFlipEnable(Settings.FlipSwitch);
        }

        private void VerticalCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (updatingChecks) return;
            Settings.VerticalScreenSwitch = VerticalCheckBox.Checked;
        }

        private void SmoothCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (updatingChecks) return;
            Settings.SmoothWirelessDisplay = SmoothCheckBox.Checked;
        }

        private void AutoUpdateCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (updatingChecks) return;
            Settings.AutoCheckUpdate = AutoUpdateCheckBox.Checked;
        }

        #endregion

        private void CheckUpdateBtn_Click(object sender, EventArgs e)
        {
            CheckUpdate.Check(this, false);
        }

        private void FeedbackBtn_Click(object sender, EventArgs e)
        {
            ShowDialogFormInCenter(new FeedbackForm());
        }

        private void IOSCheckBtn_Click(object sender, EventArgs e)
        {
            ShowDialogFormInCenter(new CheckIOSInitFailedForm());
        }

        private void HelpBtn_Click(object sender, EventArgs e)
        {
            WTUtils.OpenTutorialPage();
        }
    }
}
