/*
 * A double-buffered control that displays video frames. SetYuvImage converts an I420 frame into a
 * fixed 960x540 32-bit bitmap, box-downscaling first when the frame is larger. OnPaint draws that
 * bitmap letterboxed on black, with mirror and rotation transforms taken from Settings. SetImage
 * keeps a separate 24-bit copy of a given bitmap. Frame writers and the paint handler share the
 * bitmaps under lock(this), so frames can be set from another thread.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using welviza.utils;

namespace welviza.comps
{
    public class MyImageView : Control
    {
        private Bitmap _bitmap = null;
        private Bitmap _displayBmp = null;
        /// <summary>
        /// I420 layout: 960×540 luma bytes plus two quarter-size chroma planes, 777,600 bytes in
        /// all.
        /// </summary>
        private readonly byte[] resizeYuv = new byte[RESIZE_WIDTH * RESIZE_HEIGHT * 3 / 2];
        private Graphics _cpyGraphics = null;
        private BufferedGraphics graphicsBuffer;

        private const int RESIZE_WIDTH = 960;
        private const int RESIZE_HEIGHT = 540; 
        private System.ComponentModel.IContainer components;

        public MyImageView()
        {
            InitializeComponent();
            DoubleBuffered=true;
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer,true);
        }

        public MyImageView(System.ComponentModel.IContainer container)
        {
            container.Add(this);

            InitializeComponent();
            DoubleBuffered=true;
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer,true);
        }


        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams para = base.CreateParams;
                para.ExStyle |= 0x02000000;//增加双缓冲 
                return para;
            }
        }

        /// <summary>
        /// !!!!! MEMORY COPY
        /// </summary>
        public void SetYuvImage(byte[] yuv, int width, int height)
        {
            // The bitmap is created once, at 960x540, and reused; its size does not follow the
            // incoming frame.
            if (_bitmap == null)
            {
                _bitmap = new Bitmap(RESIZE_WIDTH, RESIZE_HEIGHT, System.Drawing.Imaging.PixelFormat.Format32bppRgb);;  
            }

            // Only a frame wider or taller than 960x540 is resized, and always to exactly 960x540;
            // e.g. 1920x1080 becomes 960x540.
            if (width > RESIZE_WIDTH
                || height > RESIZE_HEIGHT
            )
            {
                welviza.utils.YuvUtils.I420Resize(yuv, width, height, resizeYuv, RESIZE_WIDTH, RESIZE_HEIGHT, welviza.utils.FilterMode.Box);
 
                // The resize happens outside the lock. Only the bitmap write is guarded, since
                // that is what OnPaint reads.
                lock (this)
                {
                    YuvUtils.I420ToBitmap(resizeYuv, RESIZE_WIDTH, RESIZE_HEIGHT, _bitmap);
                }
            }
            else
            {
                lock (this)
                {
                    YuvUtils.I420ToBitmap(yuv, width, height, _bitmap);
                }
            }
        }

        public void SetImage(Bitmap bmp)
        {
            lock (this)
            {
                // A size change reallocates the copy bitmap, and the old Graphics is disposed
                // because it draws into the old bitmap.
                if (_displayBmp == null || _displayBmp.Width != bmp.Width || _displayBmp.Height != bmp.Height)
                {
                    _displayBmp?.Dispose();
                    _displayBmp =
                        new Bitmap(bmp.Width, bmp.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    _cpyGraphics?.Dispose();
                    _cpyGraphics = Graphics.FromImage(_displayBmp); //Graphics显存CopyFrom
                    // SourceCopy with nearest-neighbour copies pixels as they are, without
                    // blending or smoothing.
                    _cpyGraphics.CompositingMode = CompositingMode.SourceCopy;
                    _cpyGraphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                }

                if (_cpyGraphics == null)
                {
                    _cpyGraphics = Graphics.FromImage(_displayBmp); //Graphics显存CopyFrom
                }

                _cpyGraphics.DrawImage(bmp, 0, 0, bmp.Width, bmp.Height);
            }


        }
        
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Clearing to black supplies the letterbox bars, since background erasing is turned
            // off.
            g.CompositingMode = CompositingMode.SourceCopy;
            g.Clear(Color.Black);

            lock (this)
            {
                if (_bitmap != null)
                {
                    int dw = this.Width;
                    int dh = this.Height;
                    // Aspect fit: a 960x540 bitmap in an 800x600 control gives 576000 > 432000, so
                    // dh = 540×800/960 = 450, dw = 800, and the image is drawn at y = 75.
                    if (_bitmap.Width * this.Height > _bitmap.Height * this.Width)
                    {
                        dh = _bitmap.Height * this.Width / _bitmap.Width;
                    }
                    else
                    {
                        dw = _bitmap.Width * this.Height / _bitmap.Height;
                    }

                    // Vertical mode scales by Height/Width and rotates 270 degrees. Here the
                    // vertical mirror is applied only when FlipSwitch is off.
                    if (Settings.VerticalScreenSwitch)
                    {
                        if (!Settings.FlipSwitch)
                        {
                            g.ScaleTransform(1, -1, MatrixOrder.Append);
                            g.TranslateTransform(0, Height, MatrixOrder.Append); //配置控件的Transform矩阵
                        }

                        float ex = ((float) Height / Width);
                        g.ScaleTransform(ex, ex, MatrixOrder.Append);
                        g.RotateTransform(270, MatrixOrder.Append);
                        g.TranslateTransform((Width - Height*ex)/2, Height - 1, MatrixOrder.Append); //配置控件的Transform矩阵
                        g.DrawImage(_bitmap, (this.Width - dw) / 2, (Height - dh) / 2, dw, dh);
                    }
                    else
                    {
                        // Appended in order: mirror vertically, then shift down by Height so the
                        // mirrored image lands back inside the control.
                        g.ScaleTransform(1, -1, MatrixOrder.Append);
                        g.TranslateTransform(0, Height, MatrixOrder.Append); //配置控件的Transform矩阵

                        if (Settings.FlipSwitch)
                        {
                            // This scale uses the default Prepend order, so the horizontal mirror
                            // acts before the vertical flip, and the appended shift by Width
                            // brings it back into view.
                            g.ScaleTransform(-1f, 1f);
                            g.TranslateTransform(Width, 0, MatrixOrder.Append); //配置控件的Transform矩阵
                        }
                        g.DrawImage(_bitmap, (this.Width - dw) / 2, (Height - dh) / 2, dw, dh);
                    }
                }
            }

        }

        /// <summary>
        /// Left empty so no background erase happens before OnPaint, which clears to black itself;
        /// this avoids flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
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
            if (disposing)
            {
                // The Graphics is disposed before the bitmap it draws into.
                _cpyGraphics?.Dispose();
                _displayBmp?.Dispose();
                _bitmap?.Dispose();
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
