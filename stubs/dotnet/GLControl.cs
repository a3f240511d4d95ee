// Stand-in for OpenTK.GLControl, which is not served as a package: a UserControl with a real
// OpenGL context made by OpenTK 2.0 on a hidden native window of the control's size. SwapBuffers
// reads the finished back buffer and the control paints that picture.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace OpenTK
{
    public class GLControl : UserControl
    {
        private NativeWindow window;
        private GraphicsContext context;
        private Bitmap shown;
        private bool loaded;
        private bool painting;

        public GLControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            window = new NativeWindow(Math.Max(Width, 1), Math.Max(Height, 1), "GLControl", GameWindowFlags.Default, GraphicsMode.Default, DisplayDevice.Default);
            context = new GraphicsContext(GraphicsMode.Default, window.WindowInfo);
            context.MakeCurrent(window.WindowInfo);
            context.LoadAll();
        }

        protected override void OnLoad(EventArgs e)
        {
            // Load comes once the context exists, as with the real control.
            if (context == null) CreateControl();
            MakeCurrent();
            base.OnLoad(e);
            loaded = true;
        }

        protected override void OnResize(EventArgs e)
        {
            if (window != null) window.ClientSize = new Size(Math.Max(Width, 1), Math.Max(Height, 1));
            base.OnResize(e);
        }

        public void MakeCurrent()
        {
            context?.MakeCurrent(window.WindowInfo);
        }

        /// <summary>
        /// Takes the picture drawn into the back buffer and shows it: inside the control's own Paint
        /// in that same paint, else with a repaint.
        /// </summary>
        public void SwapBuffers()
        {
            if (context == null) return;
            int w = Math.Max(Width, 1), h = Math.Max(Height, 1);
            var bitmap = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            GL.ReadBuffer(ReadBufferMode.Back);
            GL.ReadPixels(0, 0, w, h, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
            bitmap.UnlockBits(data);
            bitmap.RotateFlip(RotateFlipType.RotateNoneFlipY);
            context.SwapBuffers();
            var old = shown;
            shown = bitmap;
            old?.Dispose();
            if (!painting) base.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!loaded) return;
            // The owner draws with GL in its Paint handler and calls SwapBuffers.
            painting = true;
            try { base.OnPaint(e); } finally { painting = false; }
            if (shown != null) e.Graphics.DrawImageUnscaled(shown, 0, 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                context?.Dispose();
                window?.Dispose();
                shown?.Dispose();
                context = null;
            }
            base.Dispose(disposing);
        }
    }
}
