/*
 * Converts a planar YUV frame in I420 layout to RGB on the GPU. Each call uploads the Y plane and
 * the two quarter-size chroma planes into three textures with one byte per texel. It then binds
 * them to units 0, 1 and 2 and draws a full-screen quad with a shader that applies a fixed
 * conversion matrix. Output goes to the current target, or to a framebuffer whose viewport is
 * sized like the frame.
 */
using OpenTK.Graphics.OpenGL;
using System.Drawing;

namespace welviza.opengl
{
    public class YuvFilter
    {
        private const string VERTEX_SHADER = @"
attribute vec4 position;
attribute vec2 inputTextureCoordinate;
varying vec2 textureCoordinate;
void main() {
    gl_Position = position;
    textureCoordinate = inputTextureCoordinate;
}
";

        //BT601
        private const string FRAGMENT_SHADER = @"
uniform sampler2D yTexture;
uniform sampler2D uTexture;
uniform sampler2D vTexture;
varying vec2 textureCoordinate;
const mat3 yuv2rgb = mat3(    
    1.0, 0.0, 1.4057,    
    1.0, -0.3455, -0.7169,    
    1.0, 1.779, 0.0
);
void main() {
    vec3 yuv = vec3( 
        texture2D(yTexture, textureCoordinate).r,        
        texture2D(uTexture, textureCoordinate).r - 0.5,       
        texture2D(vTexture, textureCoordinate).r - 0.5
    );
    vec3 rgb = yuv * yuv2rgb;
    gl_FragColor = vec4(rgb, 1.0);
}
";

        private readonly GLProgram program;
        //Y为亮度分量，Cb为蓝色色度分量，而Cr为红色色度 I420 一个平面 y 一个 u 一个 v
        //      Y		U		V
        private readonly Texture2D yTexture = new Texture2D(new TexParams(PixelInternalFormat.Luminance, PixelFormat.Luminance));
        private readonly Texture2D uTexture = new Texture2D(new TexParams(PixelInternalFormat.Luminance, PixelFormat.Luminance));
        private readonly Texture2D vTexture = new Texture2D(new TexParams(PixelInternalFormat.Luminance, PixelFormat.Luminance));

        public YuvFilter()
        {
            program = new GLProgram(VERTEX_SHADER, FRAGMENT_SHADER);
        }

        public void Draw(byte[] yuvData, int yuvWidth, int yuvHeight, Framebuffer outFb = null)
        {
            // Create reallocates only when the frame size changes, so a steady video stream reuses
            // the same textures.
            yTexture.Create(yuvWidth, yuvHeight);
            yTexture.UpdateTexture(yuvData, 0);
            uTexture.Create(yuvWidth / 2, yuvHeight / 2);
            // The planes sit back to back. For 640x480, Y takes 307200 bytes, U starts at 307200
            // and V at 384000 (307200 * 5 / 4), and each chroma plane is 76800 bytes.
            uTexture.UpdateTexture(yuvData, yuvWidth * yuvHeight);
            vTexture.Create(yuvWidth / 2, yuvHeight / 2);
            vTexture.UpdateTexture(yuvData, yuvWidth * yuvHeight * 5 / 4);

            if (outFb != null)
            {
                outFb.Bind();
                // The viewport uses the frame size, not outFb's size.
                GLUtils.Viewport(yuvWidth, yuvHeight, Color.Black);
            }

            program.Use();
            // Each sampler reads only the red channel, which holds the plane's byte for a
            // Luminance texture. The shader subtracts 0.5 from both chroma values before applying
            // the matrix.
            program.BindTexture("yTexture", yTexture.Id(), 0);
            program.BindTexture("uTexture", uTexture.Id(), 1);
            program.BindTexture("vTexture", vTexture.Id(), 2);
            program.SetAttribute("position", GLUtils.VERTEX_COORDS);
            program.SetAttribute("inputTextureCoordinate", GLUtils.TEXTURE_COORDS);
            program.DrawTriangleStrip(4);

            if (outFb != null)
            {
                outFb.Unbind();
            }
        }

        public void Release()
        {
            program.Release();
            yTexture.Release();
            uTexture.Release();
            vTexture.Release();
        }
    }
}
