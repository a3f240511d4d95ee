/*
 * Shows decoded YUV frames either through an OpenGL control or, when OpenGL cannot be set up,
 * through a CPU image view. Each frame enters via RenderFrame. The GL path copies the pixels under
 * a lock, and GLRender later uploads them on the paint thread. Repaints go to the UI thread
 * through BeginInvoke, with a cap on how many can be queued. GLRender chains framebuffers: first
 * YUV conversion, then a copy that is scaled for 1920-sized frames, then an optional sharpen pass,
 * then a draw to the screen. Last, it blends the overlay texture that OverlayLayoutMgr produces.
 * OverlayLayoutMgr draws its WinForms overlay controls into one bitmap and re-uploads it only
 * after something changes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using OpenTK;
using welviza.comps;
using welviza.opengl;
using Color = System.Drawing.Color;
using EnableCap = OpenTK.Graphics.OpenGL.EnableCap;
using Point = System.Drawing.Point;

namespace welviza
{
    public class RenderManager
    {
        /// <summary>
        /// Guards yuvData, yuvWidth and yuvHeight between the thread calling RenderByGL and the GL
        /// upload in GLRender.
        /// </summary>
        private readonly object renderLocker = new object();

        private GLControl glControl;
        /// <summary>
        /// After initialisation, either glControl or this view is in use; OnGLLoad can still switch
        /// from GL to this view.
        /// </summary>
        private MyImageView cpuDisplayview = null;

        private readonly GLDisplayView displayView;
        private readonly OverlayLayoutMgr overlayMgr;

        private YuvFilter yuvFilter;
        /// <summary>
        /// Latest frame copy, sized w*h*3/2, e.g. 1280x720 gives 1,382,400 bytes; it is reused
        /// while the dimensions stay the same.
        /// </summary>
        private byte[] yuvData;
        private int yuvWidth = -1, yuvHeight = -1;
        private readonly Framebuffer yuvFb = new Framebuffer();
        private readonly Framebuffer halfFb = new Framebuffer();
        private readonly float[] overlayTexCoords;
        private TexFilter texFilter;
        private SharpenFilter sharpenFilter;
        private readonly Framebuffer sharpenFb = new Framebuffer();
        private float sharpness = 0.3f;
        /// <summary>
        /// Number of BeginInvoke repaints queued but not yet run; InvalidateRender uses it to drop
        /// frames.
        /// </summary>
        private int pendingInvokeCount;

        public RenderManager(GLDisplayView displayView)
        {
            this.displayView = displayView;
            overlayMgr = displayView.overlayMgr;
            overlayTexCoords = GLUtils.GetTexCoords(0, true, false);
            // Closing the ad changes the overlay, so the GL path repaints at once instead of
            // waiting for the next frame.
            overlayMgr.OnADImgViewClosed = () =>
            {
                if (glControl != null) {
                    GLRender();
                }
            };
            this.InitGLView();
        }

        public void SetSharpeness(float sharpness)
        {
            this.sharpness = sharpness;
            WTLog.i("set sharpeness: " + sharpness);
        }

        /// <summary>
        /// On .NET Framework, the attribute lets the catch below also receive corrupted-state
        /// exceptions thrown while creating the GL control, so a failure falls back to the CPU view
        /// instead of ending the process.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void InitGLView()
        {
            if (Settings.GetRenderType() == RenderType.OpenGL) {
                try {
                    glControl = new OpenTKGLView();
                    glControl.Load += OnGLLoad;
                    glControl.Paint += OnGLPaint;
                }
                catch (Exception e) {
                    glControl = null;
                    WTLog.FileLine(e);
                }
            }
            
            if (glControl != null) {
                displayView.SetDisplayView(glControl, true);
            }
            else {
                cpuDisplayview = displayView.SetCPUDisplayView();
            }
        }

        internal void Resize(int w, int h)
        {
            if (glControl != null)
                glControl.Size = new Size(w, h);
            if (cpuDisplayview != null)
                cpuDisplayview.Size = new Size(w, h);
        }

        [HandleProcessCorruptedStateExceptions]
        void OnGLLoad(object sender, EventArgs e) {
            WTLog.FileLine("OnGLLoad");
            try {
                yuvFilter = new YuvFilter();
                texFilter = new TexFilter();
            }catch(Exception e1) {
                WTLog.FileLine(e1);
                yuvFilter = null;
                texFilter = null;
            }

            if (yuvFilter != null) {
                WTLog.FileLine("GLLoad init success");
                return;
            }

            WTLog.FileLine("system not support opengl use cpu display");
            glControl?.Dispose();
            glControl = null;
            cpuDisplayview = displayView.SetCPUDisplayView();
        }

        /// <summary>
        /// May be called from a decoder thread; the choice of path follows whichever display
        /// survived initialisation.
        /// </summary>
        public void RenderFrame(DecodeFrame frame)
        {
            if (glControl == null) {
                RenderByCPU(frame);
            } else {
                RenderByGL(frame);
            }
        }

        private void RenderByCPU(DecodeFrame frame)
        {
            cpuDisplayview?.SetYuvImage(frame.pixels, frame.width, frame.height);
            InvalidateRender(frame.index, frame.width, frame.height);
        }

        /// <summary>
        /// Repaints are throttled: while more than 10 invokes are pending, the frame is dropped. A
        /// frame whose index is below 2 also resets the counter to 0, though it is still dropped,
        /// so later frames can queue again. Example: with 11 pending, frame 500 is skipped, and
        /// frame 1 zeroes the count.
        /// </summary>
        private void InvalidateRender(int index, int width, int height)
        {
            if (displayView.InvokeRequired) {
                if (pendingInvokeCount > 10)
                {
                    if (index < 2) {
                        pendingInvokeCount = 0;
                    }
                    return;
                }
                Interlocked.Increment(ref pendingInvokeCount);
                displayView.BeginInvoke(new Action(delegate {
                    // Decrements first, so the count falls even if the repaint below throws.
                    Interlocked.Decrement(ref pendingInvokeCount);
                    glControl?.Invalidate();
                    cpuDisplayview?.Invalidate();
                    displayView.OnFrameRendered(index, width, height);
                }));
            }
            else {
                glControl?.Invalidate();
                cpuDisplayview?.Invalidate();
                displayView.OnFrameRendered(index, width, height);
            }
        }

        private void OnGLPaint(object sender, PaintEventArgs e) {
            GLRender();
        }

        /// <summary>
        /// Copies the frame under the lock, so GLRender later reads a buffer whose size matches
        /// yuvWidth and yuvHeight. The array is reallocated only when the size changes.
        /// </summary>
        private void RenderByGL(DecodeFrame frame)
        {
            lock (renderLocker)
            {
                var pixels = frame.pixels;
                var w = frame.width;
                var h = frame.height;
                if (yuvData == null || yuvWidth != w || yuvHeight != h) {
                    yuvData = new byte[w * h * 3 / 2];
                    yuvWidth = w; yuvHeight = h;
                }
                // The source array must hold at least w*h*3/2 bytes, or Array.Copy throws.
                Array.Copy(pixels, yuvData, w * h * 3 / 2);
            }
            InvalidateRender(frame.index, frame.width, frame.height);
        }

        /// <summary>
        /// Called from Paint and from the ad-close callback. It does nothing until both filters
        /// exist, which is after a successful OnGLLoad.
        /// </summary>
        public void GLRender() {
            if (glControl == null || yuvFilter == null || texFilter == null)
                return;
            
            // The context must be current on this thread before any of the GL calls below.
            glControl.MakeCurrent();
            
            Texture2D yuv_tex;
            if (yuvData != null)
            {
                // The lock covers only the upload, so the decoder thread is blocked just while
                // yuvData is read.
                lock (renderLocker) {
                    yuvFb.Create(yuvWidth, yuvHeight);
                    yuvFilter.Draw(yuvData, yuvWidth, yuvHeight, yuvFb);
                }
                var yuv_tex_ = yuvFb.Tex();

                // When either dimension is 1920, the image goes into a 960x540 framebuffer and
                // then through the sharpen pass. Any other size is copied at the same size without
                // sharpening.
                var need_resize = yuvWidth == 1920 || yuvHeight == 1920;
                if (need_resize)
                {
                    halfFb.Create(960, 540);
                }
                else
                {
                    halfFb.Create(yuvWidth, yuvHeight);
                }

                texFilter.SetInputTexture(yuv_tex_);
                texFilter.Draw(halfFb);
                yuv_tex = halfFb.Tex();

                if (need_resize) {
                    sharpenFb.Create(yuv_tex.Width(), yuv_tex.Height());
                    // Created lazily, so only streams that reach the sharpen branch allocate its
                    // GL resources.
                    if (sharpenFilter == null)
                    {
                        sharpenFilter = new SharpenFilter();
                    }

                    sharpenFilter.SetInputTexture(yuv_tex);
                    sharpenFilter.SetSharpness(sharpness);
                    sharpenFilter.Draw(sharpenFb);
                    yuv_tex = sharpenFb.Tex();
                }

                RenderToScreen(yuv_tex);
            }
            else
            {
                // With no frame yet, the screen is only cleared to black, but the overlay is still
                // drawn over it.
                GLUtils.Viewport(glControl.Width, glControl.Height, Color.Black);
            }

            var overlayTex = overlayMgr.GetTexture();
            if (overlayTex != null && texFilter != null)
            {
                // The overlay bitmap needs ABGR handling. The flag is reset after the draw so the
                // next frame's video draw through the same texFilter is not affected.
                texFilter.SetABGR(true);
                OpenTK.Graphics.OpenGL.GL.Enable(EnableCap.Blend);
                OpenTK.Graphics.OpenGL.GL.BlendFunc(OpenTK.Graphics.OpenGL.BlendingFactorSrc.SrcAlpha,
                    OpenTK.Graphics.OpenGL.BlendingFactorDest.OneMinusSrcAlpha);
                texFilter.SetInputTexture(overlayTex);
                // Uses full-control vertex coordinates instead of the fitted screen ones, so the
                // overlay covers the whole control regardless of the video's aspect ratio.
                texFilter.Draw(GLUtils.VERTEX_COORDS, overlayTexCoords);
                OpenTK.Graphics.OpenGL.GL.Disable(EnableCap.Blend);
                texFilter.SetABGR(false);
            }

            glControl.SwapBuffers();
        }

        private void RenderToScreen(Texture2D tex)
        {
            UpdateScreenTexCoords();
            GLUtils.Viewport(glControl.Width, glControl.Height, Color.Black);
            if (texFilter == null)
                texFilter = new TexFilter();
            texFilter.SetInputTexture(tex);
            // Draws with the cached coordinates from UpdateScreenTexCoords, so rotation, flip and
            // fitting are all applied here.
            texFilter.Draw(screenVertexCoords, screenTexCoords);
        }

        /// <summary>
        /// Cache keys for UpdateScreenTexCoords: the orientation, flip and size the coordinates
        /// were last built for.
        /// </summary>
        private float[] screenTexCoords;
        private bool flipFlag;
        private float[] screenVertexCoords;
        private bool verticalFlag;
        private Size screenSize;

        /// <summary>
        /// Coordinates are cached and rebuilt only when a coordinate array is missing or the
        /// orientation, flip setting or control size has changed.
        /// </summary>
        private void UpdateScreenTexCoords()
        {
            if (screenTexCoords == null || screenVertexCoords == null
                || verticalFlag != Settings.VerticalScreenSwitch
                || flipFlag != Settings.FlipSwitch
                || screenSize != glControl.Size)
            {
                screenSize = glControl.Size;
                verticalFlag = Settings.VerticalScreenSwitch;
                flipFlag = Settings.FlipSwitch;

                // In vertical mode the texture is rotated 270 with flip on the first flag and
                // fitted at 9:16. Otherwise it is rotation 0 with flip on the second flag, fitted
                // at 16:9.
                if (verticalFlag)
                {
                    screenTexCoords = GLUtils.GetTexCoords(270, flipFlag, false);
                    screenVertexCoords =
                        GLUtils.GetFitCenterVertexCoords(glControl.Width, glControl.Height, 9, 16);
                }
                else
                {
                    screenTexCoords = GLUtils.GetTexCoords(0, false, flipFlag);
                    screenVertexCoords =
                        GLUtils.GetFitCenterVertexCoords(glControl.Width, glControl.Height, 16, 9);
                }
            }
        }

        /// <summary>
        /// Releases the GL filters and framebuffers owned here. The overlay texture and glControl
        /// are not released by this method.
        /// </summary>
        public void Release()
        {
            yuvFilter?.Release();
            texFilter?.Release();
            yuvFb.Release();
            halfFb.Release();
            sharpenFilter?.Release();
            sharpenFb.Release();
        }
    }

    /// <summary>
    /// Mirrors the overlay controls (ad image, close button, status tip) into a single bitmap for
    /// GL. The controls act as the layout model for positions, sizes, text and visibility.
    /// </summary>
    class OverlayLayoutMgr
    {
        private readonly Panel OverlayLayout;
        private readonly PictureBox ADPosImageView;
        private readonly Button ADCloseBtn;
        private readonly Label StatusTipFloatLabel;
        private readonly FlowLayoutPanel StatusTipFloatLayout;

        /// <summary>
        /// The bitmap size follows the panel, so OnResize drives how large it becomes.
        /// </summary>
        private int Width => OverlayLayout.Width;
        private int Height => OverlayLayout.Height;

        private Bitmap dstBitmap;
        private Graphics canvas;
        public System.Action OnADImgViewClosed;

        public OverlayLayoutMgr(Panel overlayLayout, PictureBox adPosImageView, 
            Button adCloseBtn, FlowLayoutPanel statusFloatLayout, Label statusTipFloatLabel)
        {
            this.OverlayLayout = overlayLayout;
            this.ADPosImageView = adPosImageView;
            this.ADCloseBtn = adCloseBtn;
            this.StatusTipFloatLabel = statusTipFloatLabel;
            this.StatusTipFloatLayout = statusFloatLayout;

            StatusTipFloatLayout.Visible = false;
            ADCloseBtn.Click += ADCloseBtn_Click;
            ADPosImageView.Click += ADPosImageView_Click;
            ADPosImageView.Visible = false;
        }
        
        /// <summary>
        /// Anchors the ad 10 px from the right and 5 px from the bottom, and the close button 5 px
        /// from the right and 10 px above the ad's top. Example: an 800x600 panel with a 100x50 ad
        /// gives (690,545), and a 20-wide button gives (775,535).
        /// </summary>
        public void OnResize(int w, int h)
        {
            OverlayLayout.Size = new Size(w, h);
            ADPosImageView.Location = new Point(Width - ADPosImageView.Width - 10,
                Height - ADPosImageView.Height - 5);
            ADCloseBtn.Location = new Point(Width - ADCloseBtn.Width - 5, 
                ADPosImageView.Location.Y - 10);
        }


        public void ShowStatusTipFloatLabel(string text, Color color, int x, int y)
        {
            StatusTipFloatLayout.Visible = true;
            StatusTipFloatLayout.Location = new Point(x, y);
            StatusTipFloatLabel.Text = text;
            StatusTipFloatLabel.ForeColor = color;
            // Every visible change sets hasAnyUpdate, so the next GetTexture redraws and
            // re-uploads the bitmap.
            hasAnyUpdate = true;
        }

        public void HideStatusTipFloatLabel()
        {
            StatusTipFloatLayout.Visible = false;
            hasAnyUpdate = true;
        }

        /// <summary>
        /// A null image hides the ad and its close button together.
        /// </summary>
        private void SetupADImageView(Image image)
        {
            if (image == null)
            {
                ADPosImageView.Visible = false;
                ADCloseBtn.Visible = false;
            }
            else
            {
                ADPosImageView.Image = image;
                ADPosImageView.Visible = true;
                ADCloseBtn.Visible = true;
            }
            hasAnyUpdate = true;
        }

        /// <summary>
        /// A missing config or empty icon URL hides the ad. Otherwise the image is fetched
        /// asynchronously, and the callback is marshalled to the UI thread because SetupADImageView
        /// changes controls.
        /// </summary>
        public void UpdateADPos(ServerConfig config)
        {
            var url = config?.adpos?.icon;
            if (config == null || string.IsNullOrEmpty(url))
            {
                SetupADImageView(null);
                return;
            }

            HttpUtils.ObtainImage(url, img =>
            {
                OverlayLayout.Invoke(new Action(() =>
                {
                    SetupADImageView(img);
                }));
            });
        }

        private void ADCloseBtn_Click(object sender, EventArgs e)
        {
            SetupADImageView(null);
            OnADImgViewClosed?.Invoke();
        }

        /// <summary>
        /// Reads the current config at click time. Only the open_web action is handled, and it
        /// opens the first argument.
        /// </summary>
        private void ADPosImageView_Click(object sender, EventArgs e)
        {
            var config = VCamServerConfigMgr.Config();
            if (config == null)
                return;

            var action = config.adpos?.action;
            if (action == null) {
                WTLog.FileLine("adpos action is null!");
                return;
            }
            var args = config.adpos?.args;
            if (action == "open_web") {
                if (args == null || args.Length == 0)
                    return;
                WTUtils.OpenWeb(args[0], true);
            }
            else
            {
                WTLog.FileLine("unknown action: "+action);
            }
        }

        /// <summary>
        /// Keeps one bitmap and one Graphics until the panel size changes. Clearing canvas forces a
        /// new Graphics bound to the new bitmap.
        /// </summary>
        private Bitmap DrawToBitmap()
        {
            if (dstBitmap == null) {
                dstBitmap = new Bitmap(Width, Height);
                canvas = null;
            }
            else if (dstBitmap.Width != Width || dstBitmap.Height != Height) {
                dstBitmap.Dispose();
                dstBitmap = new Bitmap(Width, Height);
                canvas = null;
            }
            
            if(canvas == null) {
                canvas = Graphics.FromImage(dstBitmap);
                canvas.SmoothingMode = SmoothingMode.AntiAlias;
                canvas.InterpolationMode = InterpolationMode.HighQualityBicubic;
                canvas.CompositingQuality = CompositingQuality.HighQuality;
            }
            canvas.Clear(Color.Transparent);
            if (ADPosImageView.Visible && ADPosImageView.Image != null) {
                var bg = ADPosImageView.Image;
                var x = ADPosImageView.Location.X;
                var y = ADPosImageView.Location.Y;
                var w = ADPosImageView.Width;
                var h = ADPosImageView.Height;
                // Fits the image inside the box, preserving aspect, by comparing cross products.
                // Example: a 200x100 image in a 100x100 box gives 20000 > 10000, so f =
                // 100*100/200 = 50, y moves down 25 and h becomes 50. Integer division truncates.
                if ((bg.Width * h) > (bg.Height * w))
                {
                    var f = bg.Height * w / bg.Width;
                    y += (h - f)/2;
                    h = f;
                }
                else
                {
                    var f = bg.Width * h / bg.Height;
                    x += (w - f) / 2;
                    w = f;
                }

                canvas.DrawImage(bg, 
                    new Rectangle(x, y, w, h),
                    new Rectangle(0, 0, bg.Width, bg.Height),
                    GraphicsUnit.Pixel);
                // The close icon is drawn whenever the ad image is drawn, at the button's bounds.
                var cx = ADCloseBtn.Location.X;
                var cy = ADCloseBtn.Location.Y;
                var cw = ADCloseBtn.Width;
                var ch = ADCloseBtn.Height;
                canvas.DrawImage(Properties.Resources.close, cx, cy, cw, ch);
            }

            // The background fills the layout bounds. The text rectangle starts 5 px in, and its
            // width and height shrink by 5.
            if (StatusTipFloatLayout.Visible) {
                var prop = StatusTipFloatLayout;
                var rect = new RectangleF(prop.Location.X, prop.Location.Y, prop.Width, prop.Height);
                canvas.DrawImage(Properties.Resources.bg_freeze_hint, rect);
                rect.X += 5; rect.Y += 5;
                rect.Width -= 5; rect.Height -= 5;
                using (var brush = new SolidBrush(StatusTipFloatLabel.ForeColor))
                {
                    canvas.DrawString(StatusTipFloatLabel.Text, StatusTipFloatLabel.Font, brush, rect);
                }
            }

            return dstBitmap;
        }

        private Texture2D texture;
        private bool hasAnyUpdate = true;
        /// <summary>
        /// Returns null while the panel is hidden. Otherwise it reuses the last texture until a
        /// change is flagged, then redraws, resizes and re-uploads it from the bitmap.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (!OverlayLayout.Visible)
                return null;
            if (!hasAnyUpdate)
                return texture;

            hasAnyUpdate = false;
            var bmp = DrawToBitmap();
            if (texture == null) {
                texture = new Texture2D();
            }
            texture.Create(bmp.Width, bmp.Height);
            texture.UpdateTexture(bmp);
            return texture;
        }

    }
}
