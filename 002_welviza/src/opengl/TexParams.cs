/*
 * Holds the six settings Texture2D applies when it allocates storage: the internal and upload
 * pixel formats, the minify and magnify filters, and the wrap modes on the s and t axes. The
 * defaults are RGBA, linear filtering and clamp to edge. Each constructor overrides only its own
 * group of fields.
 */
using OpenTK.Graphics.OpenGL;

namespace welviza.opengl
{
    public class TexParams
    {
        /// <summary>
        /// inFormat is how GL stores the texels. outFormat describes the layout of the data handed
        /// over on upload.
        /// </summary>
        public PixelInternalFormat inFormat = PixelInternalFormat.Rgba;
        public PixelFormat outFormat = PixelFormat.Rgba;
        public TextureMinFilter minFilter = TextureMinFilter.Linear;
        public TextureMagFilter magFilter = TextureMagFilter.Linear;
        public TextureWrapMode wraps = TextureWrapMode.ClampToEdge;
        public TextureWrapMode wrapt = TextureWrapMode.ClampToEdge;

        public TexParams() { }

        public TexParams(
            PixelInternalFormat inFormat,
            PixelFormat oFormat)
        {
            this.inFormat = inFormat;
            this.outFormat = oFormat;
        }

        public TexParams(
            TextureMinFilter min,
            TextureMagFilter mag = TextureMagFilter.Linear,
            TextureWrapMode wraps = TextureWrapMode.ClampToEdge,
            TextureWrapMode wrapt = TextureWrapMode.ClampToEdge)
        {
            this.minFilter = min;
            this.magFilter = mag;
            this.wraps = wraps;
            this.wrapt = wrapt;
        }

        public TexParams(
            PixelInternalFormat inFormat,
            PixelFormat outFormat,
            TextureMinFilter minFilter,
            TextureMagFilter magFilter,
            TextureWrapMode wraps,
            TextureWrapMode wrapt)
        {
            this.inFormat = inFormat;
            this.outFormat = outFormat;
            this.minFilter = minFilter;
            this.magFilter = magFilter;
            this.wraps = wraps;
            this.wrapt = wrapt;
        }

        /// <summary>
        /// Copies all six fields, so the receiver keeps no reference to p.
        /// </summary>
        public void Set(TexParams p)
        {
            this.inFormat = p.inFormat;
            this.outFormat = p.outFormat;
            this.minFilter = p.minFilter;
            this.magFilter = p.magFilter;
            this.wraps = p.wraps;
            this.wrapt = p.wrapt;
        }
    }
}
