/*
 * Base window that logs its creation, first show and close under its runtime type name, and passes
 * this form to FormUtils when showing other forms. When a subclass overrides NeedBorder to return
 * true, it draws a gray one-pixel frame and lets the user drag the window with the left mouse
 * button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using welviza.utils;

namespace welviza
{
    /// <summary>
    /// 基类窗口
    /// </summary>
    public class BaseForm: Form
    {
        public BaseForm()
        {
            WTLog.FileLine(this.GetType().Name + " init");
        }

        // 是否需要边框
        protected virtual bool NeedBorder()
        {
            return false;
        }

        // 根据当前窗口，设置其他窗口的位置并显示
        public void ShowFormInCenter(Form form)
        {
            FormUtils.ShowForm(form, this);
        }

        public DialogResult ShowDialogFormInCenter(Form form)
        {
            return FormUtils.ShowDialogForm(form, this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Handlers are attached only once, here, so the NeedBorder result at load time decides
            // whether framing and dragging are active.
            if (NeedBorder())
            {
                this.MouseDown += BaseForm_MouseDown;
                this.MouseMove += BaseForm_MouseMove;

                this.Paint += BaseForm_Paint;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            WTLog.FileLine(this.GetType().Name + " show");
        }

        private void BaseForm_Paint(object sender, PaintEventArgs e)
        {
            if (NeedBorder())
            {
                // Width - 1 and Height - 1 keep the right and bottom edges inside the drawable
                // area.
                e.Graphics.DrawRectangle(Pens.Gray, 0, 0, this.Width - 1, this.Height - 1);
            }
        }

        private Point mouseOff;
        private void BaseForm_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Stores the negated press point, e.g. a press at (30,10) gives (-30,-10).
                mouseOff = new Point(-e.X, -e.Y);
            }
        }
        private void BaseForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Point mouseSet = Control.MousePosition;
                // Adding that offset keeps the grabbed point under the cursor, e.g. cursor
                // (500,300) gives location (470,290).
                mouseSet.Offset(mouseOff.X, mouseOff.Y);
                Location = mouseSet;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            WTLog.FileLine(this.GetType().Name + " close");
        }
    }
}
