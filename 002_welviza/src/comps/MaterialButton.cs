/*
 * A flat WinForms button that hides the built-in border and draws its own rectangle border with a
 * configurable width and colour. Setting either property invalidates the control, so the border is
 * repainted.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace welviza.comps
{
    #region NMaterialButton——自定义扩展方法

    public class MaterialButton : Button
    {
        private int borderSize;
        private Color borderColor;


        /// <summary>
        /// 边框大小
        /// </summary>
        [Browsable(true)]
        [Description("边框颜色")]
        [Category("自定义分组")]
        public int BorderSize
        {
            get { return borderSize; }
            set
            {
                borderSize = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// 边框颜色
        /// </summary>
        [Browsable(true)]
        [Description("边框颜色")]
        [Category("自定义分组")]
        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                this.Invalidate();
            }
        }

        public MaterialButton()
        {
            this.FlatStyle = FlatStyle.Flat; //平面的风格
            this.FlatAppearance.BorderSize = 0;
            // A fully transparent built-in border, so only the border drawn in OnPaint shows.
            this.FlatAppearance.BorderColor = Color.FromArgb(0, 255, 255, 255);
            BorderSize = 1;
            BorderColor = Color.Silver;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // A size of zero or less draws no border at all.
            if (BorderSize <= 0)
            {
                return;
            }

            using (var pen = new Pen(BorderColor, BorderSize))
            {
                // A pen's stroke is centred on the rectangle's edge; a 1-pixel rectangle at (0, 0,
                // W-1, H-1) covers columns 0 to W-1.
                if (BorderSize == 1)
                {
                    e.Graphics.DrawRectangle(
                        pen, 0, 0,
                        this.Width - BorderSize,
                        this.Height - BorderSize);
                    return;
                }

                // Wider pens are inset by half their width so the stroke stays inside: size 4 on a
                // 100-pixel-wide button gives a rectangle from x=2 spanning 96, with the stroke
                // covering 0 to 100.
                e.Graphics.DrawRectangle(
                    pen,
                    BorderSize / 2, BorderSize / 2,
                    this.Width - BorderSize,
                    this.Height - BorderSize);
            }
        }

        /// <summary>
        /// Suppresses the dotted focus rectangle.
        /// </summary>
        protected override bool ShowFocusCues => false;
    }

    #endregion
}
