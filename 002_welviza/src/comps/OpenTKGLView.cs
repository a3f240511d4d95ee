using System.Windows.Forms;
using OpenTK;

namespace welviza.comps
{
    /// <summary>
    /// GL surface that lets mouse input fall through to whatever lies beneath it.
    /// </summary>
    public class OpenTKGLView : GLControl
    {
        private System.ComponentModel.IContainer components;

        public OpenTKGLView()
        {
            
        }

        protected override void WndProc(ref Message m)
        {
            // Answers the hit-test message with HT_TRANSPARENT, so clicks and hover reach the
            // window underneath. All other messages go to GLControl unchanged.
            if (m.Msg == 0x84)
            {
                // HT_TRANSPARENT
                m.Result = new System.IntPtr(-1);
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
