/*
 * Sharpens a 2D texture with a shader pair and draws the result into a given Framebuffer, or into
 * whatever framebuffer is bound when none is given. The vertex shader computes the coordinates of
 * the four direct neighbours, one texel away, plus the two weights. The fragment shader outputs
 * the centre colour times (1 + 4·sharpness) minus sharpness times the sum of the four neighbours.
 * Callers set the input texture and sharpness before Draw, and Draw returns false when no input
 * texture has been set.
 */
using OpenTK.Graphics.OpenGL;

namespace welviza.opengl
{
    class SharpenFilter
    {
        /// <summary>
        /// Draw sets imageWidthFactor and imageHeightFactor to 1/width and 1/height, so each step
        /// is one texel. The weights always sum to 1: with sharpness 0.5 the centre weight is 3 and
        /// each of the four edges takes 0.5, so 3 − 4·0.5 = 1 and flat areas keep their colour.
        /// Sharpness 0 passes the image through unchanged.
        /// </summary>
        public const string VERTEX_SHADER = "\r\nattribute vec4 position;\r\nattribute vec4 inputTextureCoordinate;\r\n\r\nuniform float imageWidthFactor;\r\nuniform float imageHeightFactor;\r\nuniform float sharpness;\r\n\r\nvarying vec2 textureCoordinate;\r\nvarying vec2 leftTextureCoordinate;\r\nvarying vec2 rightTextureCoordinate;\r\nvarying vec2 topTextureCoordinate;\r\nvarying vec2 bottomTextureCoordinate;\r\n\r\nvarying float centerMultiplier;\r\nvarying float edgeMultiplier;\r\n\r\nvoid main()\r\n{\r\ngl_Position = position;\r\n\r\n     vec2 widthStep = vec2(imageWidthFactor, 0.0);\r\n     vec2 heightStep = vec2(0.0, imageHeightFactor);\r\n\r\n     textureCoordinate = inputTextureCoordinate.xy;\r\n     leftTextureCoordinate = inputTextureCoordinate.xy - widthStep;\r\n     rightTextureCoordinate = inputTextureCoordinate.xy + widthStep;\r\n     topTextureCoordinate = inputTextureCoordinate.xy + heightStep;\r\n     bottomTextureCoordinate = inputTextureCoordinate.xy - heightStep;\r\n\r\n     centerMultiplier = 1.0 + 4.0 * sharpness;\r\n     edgeMultiplier = sharpness;\r\n\r\n}";
        /// <summary>
        /// The alpha channel is read from the bottom neighbour's sample, while the RGB channels
        /// come from the weighted sum.
        /// </summary>
        public const string FRAGMENT_SHADER = "\r\nvarying vec2 textureCoordinate;\r\nvarying vec2 leftTextureCoordinate;\r\nvarying vec2 rightTextureCoordinate;\r\nvarying vec2 topTextureCoordinate;\r\nvarying vec2 bottomTextureCoordinate;\r\n\r\nvarying float centerMultiplier;\r\nvarying float edgeMultiplier;\r\n\r\nuniform sampler2D inputImageTexture;\r\n\r\nvoid main()\r\n{\r\n    vec3 textureColor = texture2D(inputImageTexture, textureCoordinate).rgb;\r\n    vec3 leftTextureColor = texture2D(inputImageTexture, leftTextureCoordinate).rgb;\r\n    vec3 rightTextureColor = texture2D(inputImageTexture, rightTextureCoordinate).rgb;\r\n    vec3 topTextureColor = texture2D(inputImageTexture, topTextureCoordinate).rgb;\r\n    vec3 bottomTextureColor = texture2D(inputImageTexture, bottomTextureCoordinate).rgb;\r\n\r\n    gl_FragColor = vec4((textureColor * centerMultiplier - (leftTextureColor * edgeMultiplier + rightTextureColor * edgeMultiplier + topTextureColor * edgeMultiplier + bottomTextureColor * edgeMultiplier)), texture2D(inputImageTexture, bottomTextureCoordinate).w);\r\n\r\n}";

        private readonly GLProgram program;
        private Texture2D inputTexture = null;
        /// <summary>
        /// Defaults to 0, which gives an unchanged copy until SetSharpness is called.
        /// </summary>
        private float sharpness;
        public SharpenFilter()
        {
            // The program is built from both shader sources when the filter is constructed.
            program = new GLProgram(VERTEX_SHADER, FRAGMENT_SHADER);
        }

        public void SetInputTexture(Texture2D texture)
        {
            this.inputTexture = texture;
        }

        public void SetSharpness(float sharpness)
        {
            this.sharpness = sharpness;
        }

        /// <summary>
        /// Releases only the program; the input texture stays the caller's to release.
        /// </summary>
        public void Release()
        {
            program.Release();
        }

        public bool Draw(Framebuffer outFb = null)
        {
            // Uses GLUtils' default vertex and texture coordinate arrays.
            return Draw(GLUtils.VERTEX_COORDS, GLUtils.TEXTURE_COORDS, outFb);
        }

        public bool Draw(float[] vertexCoords, float[] textureCoords, Framebuffer outFb = null)
        {
            if (inputTexture == null)
            {
                return false;
            }
            // The viewport follows the output framebuffer's size, with black passed as the colour.
            // The texel step still uses the input texture's size, so the two sizes may differ.
            if (outFb != null)
            {
                outFb.Bind();
                GLUtils.Viewport(outFb.Width(), outFb.Height(), System.Drawing.Color.Black);
            }
            program.Use();
            program.SetAttribute("position", vertexCoords);
            program.SetAttribute("inputTextureCoordinate", textureCoords);
            program.SetUniform("imageWidthFactor", 1.0f / inputTexture.Width());
            program.SetUniform("imageHeightFactor", 1.0f / inputTexture.Height());
            program.SetUniform("sharpness", this.sharpness);
            // The input texture is bound to texture unit 0.
            program.BindTexture("inputImageTexture", inputTexture.Id(), 0);
            // Four vertices drawn as a triangle strip form one quad, so each coordinate array must
            // describe four vertices.
            program.DrawTriangleStrip(4);
            // With no outFb nothing was bound here, so nothing is unbound.
            if (outFb != null)
            {
                outFb.Unbind();
            }


            return true;
        }
    }
}
