using System;
using System.Drawing;
using System.Windows.Forms;

namespace welviza
{
    /// <summary>
    /// One row of the device list: the phone's name and state; a click selects it, a saved
    /// network phone also has a delete button.
    /// </summary>
    public class NetworkDeviceItemView : UserControl
    {
        public readonly WTDevice device;
        public SelectedCallback OnSelected;
        public DeleteDeviceCallback OnDelete;

        private Label NameLabel;
        private Label StatusLabel;
        private Button DeleteBtn;

        public NetworkDeviceItemView(WTDevice device)
        {
            this.device = device;
            InitializeComponent();
            // device must not be null; it is dereferenced here.
            NameLabel.Text = device.devInfo.device;
            StatusLabel.Text = DeviceInfo.StatusString(device.Status());
            // MainForm casts to NetworkDevice on delete and relies on this button showing only for
            // network devices.
            DeleteBtn.Visible = device.IsNetwork();
        }

        private void Item_Click(object sender, EventArgs e)
        {
            // An unset callback is ignored.
            OnSelected?.Invoke(this);
        }

        private void DeleteBtn_Click(object sender, EventArgs e)
        {
            OnDelete?.Invoke(this);
        }

        /// <summary>
        /// Clicks on child controls do not reach the parent's Click, so the labels are wired to
        /// Item_Click too.
        /// </summary>
        private void InitializeComponent()
        {
            this.NameLabel = new System.Windows.Forms.Label();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.DeleteBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // NameLabel
            // 
            this.NameLabel.AutoEllipsis = true;
            this.NameLabel.Location = new System.Drawing.Point(4, 4);
            this.NameLabel.Name = "NameLabel";
            this.NameLabel.Size = new System.Drawing.Size(170, 20);
            this.NameLabel.Click += new System.EventHandler(this.Item_Click);
            // 
            // StatusLabel
            // 
            this.StatusLabel.ForeColor = System.Drawing.Color.Gray;
            this.StatusLabel.Location = new System.Drawing.Point(4, 24);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(170, 16);
            this.StatusLabel.Click += new System.EventHandler(this.Item_Click);
            // 
            // DeleteBtn
            // 
            this.DeleteBtn.Location = new System.Drawing.Point(178, 8);
            this.DeleteBtn.Name = "DeleteBtn";
            this.DeleteBtn.Size = new System.Drawing.Size(40, 26);
            this.DeleteBtn.Text = "X";
            this.DeleteBtn.Click += new System.EventHandler(this.DeleteBtn_Click);
            // 
            // NetworkDeviceItemView
            // 
            this.Controls.Add(this.NameLabel);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.DeleteBtn);
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Name = "NetworkDeviceItemView";
            this.Size = new System.Drawing.Size(224, 44);
            this.Click += new System.EventHandler(this.Item_Click);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// One phone found on the network and not yet saved, with a button that saves it.
    /// </summary>
    public class NetworkDeviceBroadcastItemView : UserControl
    {
        public readonly NetworkDevice device;
        internal AddButtnClickCallback OnAddClick;

        private Label NameLabel;
        private Button AddBtn;

        public NetworkDeviceBroadcastItemView(NetworkDevice device)
        {
            this.device = device;
            InitializeComponent();
            // Name on the first line, host on the second.
            NameLabel.Text = device.devInfo.device + "\n" + device.Host();
        }

        private void AddBtn_Click(object sender, EventArgs e)
        {
            OnAddClick?.Invoke(this);
        }

        private void InitializeComponent()
        {
            this.NameLabel = new System.Windows.Forms.Label();
            this.AddBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // NameLabel
            // 
            this.NameLabel.AutoEllipsis = true;
            this.NameLabel.Location = new System.Drawing.Point(4, 4);
            this.NameLabel.Name = "NameLabel";
            this.NameLabel.Size = new System.Drawing.Size(170, 36);
            // 
            // AddBtn
            // 
            this.AddBtn.Location = new System.Drawing.Point(178, 8);
            this.AddBtn.Name = "AddBtn";
            this.AddBtn.Size = new System.Drawing.Size(40, 26);
            this.AddBtn.Text = "+";
            this.AddBtn.Click += new System.EventHandler(this.AddBtn_Click);
            // 
            // NetworkDeviceBroadcastItemView
            // 
            this.Controls.Add(this.NameLabel);
            this.Controls.Add(this.AddBtn);
            this.Name = "NetworkDeviceBroadcastItemView";
            this.Size = new System.Drawing.Size(224, 44);
            this.ResumeLayout(false);
        }
    }
}
