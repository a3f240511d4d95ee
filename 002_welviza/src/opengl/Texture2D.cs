/*
 * Owns one GL 2D texture of a given size. Create allocates storage with the settings from
 * TexParams, UpdateTexture replaces the whole image from a byte array or a bitmap, and Release
 * deletes it. Drawing code such as TexFilter and YuvFilter reads Id, Width and Height. A -1 in the
 * id, width or height marks a texture without storage. Wrap adopts an existing GL texture name
 * instead of generating one.
 */
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using System.Runtime.InteropServices;

namespace welviza.opengl
{
    public class Texture2D
    {
        private int texId = -1;
        private int width = -1;
        private int height = -1;
        private readonly TexParams texParams = new TexParams();

        public Texture2D()
        {
        }

        public Texture2D(TexParams param)
        {
            texParams.Set(param);
        }

        /// <summary>
        /// After Wrap, Release deletes the adopted texture name as well.
        /// </summary>
        public void Wrap(int id, int w, int h, TexParams p)
        {
            texId = id;
            width = w;
            height = h;
            texParams.Set(p);
        }

        public bool Create(int w, int h)
        {
            // With an existing texture of the same size this does nothing and returns false.
            // Calling Create every frame therefore reallocates only when the size changes.
            if (texId != -1 && w == width && h == height)
            {
                return false;
            }
            Release();
            width = w;
            height = h;
            texId = GL.GenTexture();
            GL.BindTexture(TextureTarget.Texture2D, texId);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)texParams.minFilter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)texParams.magFilter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)texParams.wraps);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)texParams.wrapt);
            // A zero pointer makes GL allocate w by h texels without filling them.
            GL.TexImage2D(TextureTarget.Texture2D, 0, texParams.inFormat, w, h, 0, texParams.outFormat, PixelType.UnsignedByte, System.IntPtr.Zero);
            GL.BindTexture(TextureTarget.Texture2D, 0);
            return true;
        }

        public bool Valid()
        {
            return texId != -1 && width != -1 && height != -1;
        }

        public void UpdateTexture(byte[] data, int offset)
        {
            // Pinned while GL copies it.
            GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
            System.IntPtr dataPtr = Marshal.UnsafeAddrOfPinnedArrayElement(data, offset);
            GL.BindTexture(TextureTarget.Texture2D, texId);
            // Always uploads the full width by height area, so data must hold that many pixels in
            // outFormat's layout after offset. For example, a 640x480 Luminance texture needs
            // 307200 bytes.
            GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, width, height, texParams.outFormat, PixelType.UnsignedByte, dataPtr);
            pinned.Free();
            GL.BindTexture(TextureTarget.Texture2D, 0);
        }

        public void UpdateTexture(Bitmap bmp)
        {
            // LockBits hands back pixels in 32 bits per pixel, stored in memory as blue, green,
            // red, alpha bytes.
            System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            GL.BindTexture(TextureTarget.Texture2D, texId);
            GL.TexSubImage2D(TextureTarget.Texture2D, 0, 0, 0, width, height, texParams.outFormat, PixelType.UnsignedByte, bmpData.Scan0);
            GL.BindTexture(TextureTarget.Texture2D, 0);
            bmp.UnlockBits(bmpData);
        }

        public void GenMipmap()
        {
            // Only min filters that sample mipmaps get generated levels. The other filters read
            // only the base level.
            switch (texParams.minFilter)
            {
                case TextureMinFilter.NearestMipmapNearest:
                case TextureMinFilter.NearestMipmapLinear:
                case TextureMinFilter.LinearMipmapNearest:
                case TextureMinFilter.LinearMipmapLinear:
                    {
                        GL.BindTexture(TextureTarget.Texture2D, texId);
                        GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
                        GL.BindTexture(TextureTarget.Texture2D, 0);
                    }
                    break;
                default:
                    break;
            }
        }

        public int Id()
        {
            return texId;
        }

        public int Width()
        {
            return width;
        }

        public int Height()
        {
            return height;
        }

        public void Release()
        {
            // Width and height are reset even when no texture existed, so Valid returns false
            // afterwards.
            if (texId != -1)
            {
                GL.DeleteTexture(texId);
                texId = -1;
            }
            width = -1;
            height = -1;
        }
    }
}
