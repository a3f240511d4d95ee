/*
 * Draws one texture over a quad, either into the current target or into a given framebuffer, and
 * can swap the red and blue channels in the fragment shader. The setters store the input texture
 * and the swap flag, and each Draw reads them. Draw returns false without drawing when no texture
 * is set.
 */
using OpenTK.Graphics.OpenGL;
using System.Drawing;

namespace welviza.opengl
{
    public class TexFilter
    {
        public const string VERTEX_SHADER = @"
attribute vec4 position;
attribute vec2 inputTextureCoordinate;
varying vec2 textureCoordinate;
void main() {
    gl_Position = position;
    textureCoordinate = inputTextureCoordinate;
}
";

        public const string FRAGMENT_SHADER = @"
uniform sampler2D texture;
uniform float abgr;
varying vec2 textureCoordinate;
void main() {
    vec4 color = texture2D(texture, textureCoordinate);
    if (abgr > 0.0) {
        gl_FragColor = vec4(color.b, color.g, color.r, color.a);
    } else {
        gl_FragColor = color;
    }
}
";

        private readonly GLProgram program;
        private Texture2D inputTexture = null;
        private bool isABGR;

        public TexFilter()
        {
            program = new GLProgram(VERTEX_SHADER, FRAGMENT_SHADER);
        }

        public void SetABGR(bool abgr)
        {
            isABGR = abgr;
        }

        public void SetInputTexture(Texture2D texture)
        {
            inputTexture = texture;
        }

        public bool Draw(Framebuffer outFb = null)
        {
            return Draw(GLUtils.VERTEX_COORDS, GLUtils.TEXTURE_COORDS, outFb);
        }

        public bool Draw(float[] vertexCoords, float[] textureCoords, Framebuffer outFb = null)
        {
            if (inputTexture == null)
            {
                return false;
            }

            if (outFb != null)
            {
                outFb.Bind();
                // The viewport follows the framebuffer's own size, and the framebuffer is cleared
                // to black before the quad is drawn.
                GLUtils.Viewport(outFb.Width(), outFb.Height(), Color.Black);
            }

            program.Use();
            // The shader declares position as vec4 but receives two floats per vertex, so GL fills
            // z with 0 and w with 1.
            program.SetAttribute("position", vertexCoords);
            program.SetAttribute("inputTextureCoordinate", textureCoords);
            // A float uniform carries the flag because the shader compares abgr against 0.0.
            program.SetUniform("abgr", isABGR ? 1.0f : 0.0f);
            program.BindTexture("texture", inputTexture.Id(), 0);
            program.DrawTriangleStrip(4);

            if (outFb != null)
            {
                outFb.Unbind();
            }

            return true;
        }

        public void Release()
        {
            program.Release();
        }
    }
}
