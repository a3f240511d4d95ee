/*
 * Shows planar 4:2:0 YUV frames in an OpenGL control by uploading the three planes as
 * single-channel textures and converting them to RGB in a fragment shader. SetPixels copies a
 * frame into a buffer under a lock, and the draw handler takes the same lock while uploading, so
 * the buffer is not replaced while an upload reads it. GL setup runs from the control's
 * initialized event, or from the first draw that has pixels if that event has not run. Each draw
 * checks the orientation settings and, when they changed, rebuilds the quad and texture
 * coordinates before drawing a four-vertex triangle strip.
 */
using System;
using System.Runtime.InteropServices;
using SharpGL;

namespace welviza
{ 
    class GLPreviewBox : OpenGLControl
    {
        public GLPreviewBox()
        {
            OpenGLInitialized += OnGLCtxInitialized;
            Resized += OnResized;
            OpenGLDraw += OnOpenGLDraw;
            // Settings are loaded once here; UpdateCoords reads the flags from this object on
            // every draw.
            settings = Settings.Load();
        }

        /// <summary>
        /// Holds one frame: a w*h Y plane followed by U and V planes of (w/2)*(h/2) bytes each.
        /// </summary>
        private byte[] pixels;
        private int pixelsWidth;
        private int pixelsHeight;

        /// <summary>
        /// p must hold at least w*h*3/2 bytes. The buffer is reallocated only when the size
        /// changes; e.g. 1280x720 needs 1280*720*3/2 = 1382400 bytes, the first 921600 of them Y.
        /// </summary>
        public void SetPixels(byte[] p, int w, int h)
        {
            lock (this)
            {
                if (pixels == null || pixelsWidth != w || pixelsHeight != h)
                {
                    pixels = new byte[w * h * 3 / 2];
                    pixelsWidth = w;
                    pixelsHeight = h;
                }
                Array.Copy(p, pixels, w*h*3/2);
            }
        }



        /// <summary>
        /// Program, attribute, uniform and texture handles filled in by Initialize and used by
        /// every draw.
        /// </summary>
        private uint gl_program;
        private int attr_position;
        private int attr_inputTextureCoordinate;
        private int uniform_yTexture;
        private int uniform_uTexture;
        private int uniform_vTexture;
        private uint yTextureId;
        private uint uTextureId;
        private uint vTextureId;

        /// <summary>
        /// Passes the quad position through and hands the texture coordinate on to the fragment
        /// stage.
        /// </summary>
        private String VERTEX_SHADER_SOURCE = "\r\n"
            + "attribute vec4 position;\r\n"
            + "attribute vec2 inputTextureCoordinate;\r\n"
            + "varying vec2 textureCoordinate;\r\n"
            + "void main() {\r\n"
            + "    gl_Position = position;\r\n"
            + "    textureCoordinate = inputTextureCoordinate;\r\n"
            + "}\r\n";
        /// <summary>
        /// Each plane is read from its red channel, and U and V are centred by subtracting 0.5.
        /// GLSL fills a mat3 by columns and a row vector times a matrix takes dot products with
        /// those columns, so R = Y + 1.4057 V, G = Y - 0.3455 U - 0.7169 V, B = Y + 1.779 U.
        /// </summary>
        private String FRAGMENT_SHADER_SOURCE = "\r\n"
            + "uniform sampler2D yTexture;\r\n"
            + "uniform sampler2D uTexture;\r\n"
            + "uniform sampler2D vTexture;\r\n"
            + "varying vec2 textureCoordinate;\r\n"
            + "const mat3 yuv2rgb = mat3(    \r\n"
            + "    1, 0, 1.4057,    \r\n"
            + "    1, -0.3455, -0.7169,    \r\n"
            + "    1, 1.779, 0\r\n"
            + ");\r\n"
            + "void main() {\r\n"
            + "    vec3 yuv = vec3( \r\n"
            + "        texture2D(yTexture, textureCoordinate).r,        \r\n"
            + "        texture2D(uTexture, textureCoordinate).r - 0.5,       \r\n"
            + "        texture2D(vTexture, textureCoordinate).r - 0.5\r\n"
            + "    );\r\n"
            + "    vec3 rgb = yuv * yuv2rgb;\r\n"
            + "    gl_FragColor = vec4(rgb, 1);\r\n"
            + "    //gl_FragColor = vec4(texture2D(yTexture, textureCoordinate).r, texture2D(yTexture, textureCoordinate).r, texture2D(yTexture, textureCoordinate).r, 1);\r\n"
            + "    //gl_FragColor = vec4(0, 1, 0, 1);\r\n"
            + "}\r\n";

        /// <summary>
        /// Corners in strip order bottom-left, bottom-right, top-left, top-right, which makes two
        /// triangles covering the viewport; replaced by UpdateCoords on the first draw.
        /// </summary>
        private float[] vertexCoords = { -1f, -1f,
            1f, -1f,
            -1f, 1f,
            1f, 1f 
        };
        /// <summary>
        /// Texture coordinates paired one to one with the vertexCoords corners.
        /// </summary>
        private float[] fragmentCoords = { 0f, 0f,
            1f, 0f,
            0f, 1f,
            1f, 1f 
        };

        /// <summary>
        /// Last applied settings; FirstFlag forces the first build even when the flags match their
        /// defaults.
        /// </summary>
        private Boolean VerticalFlag;
        private Boolean FlipFlag;
        private Boolean FirstFlag = true;
        private Settings settings;
        private void UpdateCoords()
        {
            if (!FirstFlag && VerticalFlag == settings.vertical_screen_switch && FlipFlag == settings.flip_switch)
            {
                return;
            }

            FirstFlag = false;
            VerticalFlag = settings.vertical_screen_switch;
            FlipFlag = settings.flip_switch;

            if (settings.vertical_screen_switch)
            {
                // s and t are swapped against the landscape table, so the image is transposed onto
                // the quad.
                fragmentCoords = new float[] {0f, 0f,
                    0f, 1f,
                    1f, 0f,
                    1f, 1f};

                // The portrait quad spans x from -0.421875 to 0.421875 at full height; flip_switch
                // decides which side each x value goes to, mirroring the image horizontally.
                if (settings.flip_switch) {
                    vertexCoords = new float[] {-0.421875f, -1f,
                        0.421875f, -1f,
                        -0.421875f, 1f,
                        0.421875f, 1f
                    };
                } else
                {
                    vertexCoords = new float[] {0.421875f, -1f,
                        -0.421875f, -1f,
                        0.421875f, 1f,
                        -0.421875f, 1f
                    };
                }

                // Returning here keeps the landscape tables below from overwriting the portrait
                // ones.
                return;
            }

            fragmentCoords = new float[] {0f, 0f,
                1f, 0f,
                0f, 1f,
                1f, 1f
            };

            if (settings.flip_switch) {
                // The landscape quad spans full width and y from -0.75 to 0.75; with flip_switch
                // set the left and right x values swap, mirroring the image.
                vertexCoords = new float[] {1f, -0.75f,
                    -1f, -0.75f,
                    1f, 0.75f,
                    -1f, 0.75f
                };
            } else
            {
                vertexCoords = new float[] {-1f, -0.75f,
                    1f, -0.75f,
                    -1f, 0.75f,
                    1f, 0.75f
                };
            }
        }

        /// <summary>
        /// Set before Initialize in the event handler, so the draw fallback does not run setup a
        /// second time.
        /// </summary>
        private bool initFlag;

        private void OnGLCtxInitialized(object o, EventArgs e)
        {
            initFlag = true;
            Initialize();
        }

        private void Initialize()
        {
            WTLog.FileLine("Initialize gl program");
            // Matches the viewport to the control's size; OnResized keeps it in step afterwards.
            OpenGL.Viewport(0, 0, Bounds.Width, Bounds.Height);
            OpenGL.Clear(OpenGL.GL_COLOR_BUFFER_BIT | OpenGL.GL_DEPTH_BUFFER_BIT);
            OpenGL.ClearColor(0, 0,0, 1);

            // The program must be current before the Uniform1 calls below, which set uniforms on
            // the program in use.
            gl_program = CreateProgram();
            OpenGL.UseProgram(gl_program);

            attr_position = OpenGL.GetAttribLocation(gl_program, "position");
            attr_inputTextureCoordinate = OpenGL.GetAttribLocation(gl_program, "inputTextureCoordinate");
            uniform_yTexture = OpenGL.GetUniformLocation(gl_program, "yTexture");
            uniform_uTexture = OpenGL.GetUniformLocation(gl_program, "uTexture");
            uniform_vTexture = OpenGL.GetUniformLocation(gl_program, "vTexture");

            uint[] t = new uint[3];
            OpenGL.GenTextures(3, t);
            yTextureId = t[0];
            uTextureId = t[1];
            vTextureId = t[2];

            // Y goes on unit 0, U on 1 and V on 2, each with linear filtering and edge clamping,
            // and each sampler uniform gets its unit number; after this block the active unit is
            // left at 2.
            OpenGL.ActiveTexture(OpenGL.GL_TEXTURE0);
            OpenGL.BindTexture(OpenGL.GL_TEXTURE_2D, yTextureId);
            OpenGL.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_MIN_FILTER, OpenGL.GL_LINEAR);
            OpenGL.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_MAG_FILTER, OpenGL.GL_LINEAR);
            OpenGL.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_WRAP_S, OpenGL.GL_CLAMP_TO_EDGE);
            OpenGL.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_WRAP_T, OpenGL.GL_CLAMP_TO_EDGE);
            OpenGL.Uniform1(uniform_yTexture, 0);

            OpenGL.ActiveTexture(OpenGL.GL_TEXTURE1);
            OpenGL.BindTexture(OpenGL.GL_TEXTURE_2D, uTextureId);
            OpenGL.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_MIN_FILTER, OpenGL.GL_LINEAR);
            OpenGL.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_MAG_FILTER, OpenGL.GL_LINEAR);
            OpenGL.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_WRAP_S, OpenGL.GL_CLAMP_TO_EDGE);
            OpenGL.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_WRAP_T, OpenGL.GL_CLAMP_TO_EDGE);
            OpenGL.Uniform1(uniform_uTexture, 1);

            OpenGL.ActiveTexture(OpenGL.GL_TEXTURE2);
            OpenGL.BindTexture(OpenGL.GL_TEXTURE_2D, vTextureId);
            OpenGL.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_MIN_FILTER, OpenGL.GL_LINEAR);
            OpenGL.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_MAG_FILTER, OpenGL.GL_LINEAR);
            OpenGL.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_WRAP_S, OpenGL.GL_CLAMP_TO_EDGE);
            OpenGL.TexParameter(OpenGL.GL_TEXTURE_2D, OpenGL.GL_TEXTURE_WRAP_T, OpenGL.GL_CLAMP_TO_EDGE);
            OpenGL.Uniform1(uniform_vTexture, 2);

            WTLog.FileLine(String.Format("GL Initialized, program: {0}, yTextureId: {1}, uTextureId: {2}, vTextureId: {3}, uniform_yTexture: {4}, uniform_uTexture: {5}, uniform_vTexture: {6}, attr_position: {7}, attr_inputCoords: {8}",
                gl_program, yTextureId, uTextureId, vTextureId, uniform_yTexture, uniform_uTexture, uniform_vTexture, attr_position, attr_inputTextureCoordinate));
        }

        /// <summary>
        /// Returns 0 when compilation fails, which CreateProgram takes as failure.
        /// </summary>
        private uint LoadShader(uint type, string shaderSource)
        {
            uint shader = OpenGL.CreateShader(type);
            OpenGL.ShaderSource(shader, shaderSource);
            OpenGL.CompileShader(shader);
            int[] compiled = new int[1];
            OpenGL.GetShader(shader, OpenGL.GL_COMPILE_STATUS, compiled);
            if (compiled[0] == 0)
            {
                WTLog.FileLine(String.Format("Compile shader failed, type: {0}", type));
                return 0;
            }
            WTLog.FileLine(String.Format("Compile shader suc, type: {0}", type));
            return shader;
        }

        /// <summary>
        /// Returns 0 if either shader fails. Deleting the shaders after linking only flags them,
        /// since they stay attached to the program.
        /// </summary>
        private uint CreateProgram()
        {
            uint vertexShader = LoadShader(OpenGL.GL_VERTEX_SHADER, VERTEX_SHADER_SOURCE);
            if (vertexShader == 0)
            {
                return 0;
            }
            uint fragShader = LoadShader(OpenGL.GL_FRAGMENT_SHADER, FRAGMENT_SHADER_SOURCE);
            if (fragShader == 0)
            {
                return 0;
            }

            uint program = OpenGL.CreateProgram();
            OpenGL.AttachShader(program, vertexShader);
            OpenGL.AttachShader(program, fragShader);
            OpenGL.LinkProgram(program);

            OpenGL.DeleteShader(vertexShader);
            OpenGL.DeleteShader(fragShader);
            
            return program;
        }

        protected void OnResized(object sender, EventArgs e)
        {
            OpenGL.Viewport(0, 0, Bounds.Width, Bounds.Height);
        }


        /// <summary>
        /// Nothing is drawn before a frame arrives; if setup has not run yet, the first call with
        /// pixels only runs it and returns, leaving the cleared screen for that frame.
        /// </summary>
        protected void OnOpenGLDraw(object sender, RenderEventArgs e)
        {
            OpenGL.Clear(OpenGL.GL_COLOR_BUFFER_BIT | OpenGL.GL_DEPTH_BUFFER_BIT);
            OpenGL.ClearColor(0, 0, 0, 1);

            if (pixels == null || pixelsWidth < 1 || pixelsHeight < 1) return;

            if (!initFlag)
            {
                Initialize();
                initFlag = true;
                return;
            }

            OpenGL.UseProgram(gl_program);
            
            lock (this) {
                // The array is pinned while the textures take their copy. The lock keeps
                // SetPixels from swapping the buffer during upload.
                GCHandle pinnedPixels = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                IntPtr YP = Marshal.UnsafeAddrOfPinnedArrayElement(pixels, 0);
                // U starts right after the Y plane and V a quarter plane later: for 1280x720, U at
                // 921600 and V at 921600*5/4 = 1152000.
                IntPtr UP = Marshal.UnsafeAddrOfPinnedArrayElement(pixels, pixelsWidth * pixelsHeight);
                IntPtr VP = Marshal.UnsafeAddrOfPinnedArrayElement(pixels, pixelsWidth * pixelsHeight * 5 / 4);

                // These binds act on the active unit, which Initialize left at 2; units 0 and 1
                // keep the Y and U textures bound during setup, and the last bind leaves V on unit
                // 2, matching the sampler uniforms.
                OpenGL.BindTexture(OpenGL.GL_TEXTURE_2D, yTextureId);
                OpenGL.TexImage2D(OpenGL.GL_TEXTURE_2D, 0, OpenGL.GL_LUMINANCE, pixelsWidth, pixelsHeight, 0,
                    OpenGL.GL_LUMINANCE, OpenGL.GL_UNSIGNED_BYTE, YP);

                OpenGL.BindTexture(OpenGL.GL_TEXTURE_2D, uTextureId);
                // Chroma textures are half width and half height, e.g. 640x360 for a 1280x720
                // frame.
                OpenGL.TexImage2D(OpenGL.GL_TEXTURE_2D, 0, OpenGL.GL_LUMINANCE, pixelsWidth / 2, pixelsHeight / 2, 0,
                    OpenGL.GL_LUMINANCE, OpenGL.GL_UNSIGNED_BYTE, UP);

                OpenGL.BindTexture(OpenGL.GL_TEXTURE_2D, vTextureId);
                OpenGL.TexImage2D(OpenGL.GL_TEXTURE_2D, 0, OpenGL.GL_LUMINANCE, pixelsWidth / 2, pixelsHeight / 2, 0,
                    OpenGL.GL_LUMINANCE, OpenGL.GL_UNSIGNED_BYTE, VP);
                pinnedPixels.Free();
            }

            // Runs after the upload and outside the lock, since it only touches the coordinate
            // arrays.
            UpdateCoords();
            // GL reads the coordinate arrays at the draw, so they stay pinned until it is done.
            GCHandle pinnedVertexCoords = GCHandle.Alloc(vertexCoords, GCHandleType.Pinned);
            GCHandle pinnedFragmentCoords = GCHandle.Alloc(fragmentCoords, GCHandleType.Pinned);
            IntPtr vertexCoordsPtr = Marshal.UnsafeAddrOfPinnedArrayElement(vertexCoords, 0);
            OpenGL.VertexAttribPointer((uint)attr_position, 2, OpenGL.GL_FLOAT, false, 0, vertexCoordsPtr);
            OpenGL.EnableVertexAttribArray((uint)attr_position);

            IntPtr fragmentCoordsPtr = Marshal.UnsafeAddrOfPinnedArrayElement(fragmentCoords, 0);
            OpenGL.VertexAttribPointer((uint)attr_inputTextureCoordinate, 2, OpenGL.GL_FLOAT, false, 0, fragmentCoordsPtr);
            OpenGL.EnableVertexAttribArray((uint)attr_inputTextureCoordinate);

            // The four strip vertices draw the quad as two triangles.
            OpenGL.DrawArrays(OpenGL.GL_TRIANGLE_STRIP, 0, 4);
            pinnedVertexCoords.Free();
            pinnedFragmentCoords.Free();
        }
    }
}
