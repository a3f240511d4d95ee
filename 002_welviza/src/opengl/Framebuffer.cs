/*
 * Wraps an OpenGL framebuffer object whose color attachment 0 is a 2D texture: either its own
 * texture, made at a requested size by Create(w, h), or one the caller passes to Attach. The GL
 * framebuffer name is generated lazily by Create or Attach, and fbId equal to -1 means no name has
 * been generated yet. Width, Height, TexId and Tex read from the most recently attached texture,
 * so an Attach, direct or through Create(w, h), must come first. Release deletes the framebuffer
 * and the owned texture but leaves a caller-supplied texture alone.
 */
using OpenTK.Graphics.OpenGL;

namespace welviza.opengl
{
    public class Framebuffer
    {
        /// <summary>
        /// -1 is the marker that Create, Attach, Dettach and Release check before generating or
        /// deleting the GL name.
        /// </summary>
        private int fbId = -1;
        /// <summary>
        /// Owned texture: it is sized only by Create(w, h) and released by Release.
        /// </summary>
        private readonly Texture2D ownTex;
        /// <summary>
        /// The texture currently on color attachment 0, either ownTex or a caller's texture; it
        /// stays null until Attach.
        /// </summary>
        private Texture2D attachedTex = null;

        public Framebuffer()
        {
            ownTex = new Texture2D();
        }

        public Framebuffer(TexParams texParams)
        {
            ownTex = new Texture2D(texParams);
        }

        /// <summary>
        /// Only generates the name, so Width, Height and TexId still fail until a texture is
        /// attached.
        /// </summary>
        public Framebuffer Create()
        {
            if (fbId == -1)
            {
                fbId = GL.GenFramebuffer();
            }
            return this;
        }

        public Framebuffer Create(int w, int h)
        {
            if (fbId == -1)
            {
                fbId = GL.GenFramebuffer();
            }
            // Attaches only when ownTex.Create returns true; otherwise the framebuffer is left
            // without a texture.
            if (ownTex.Create(w, h))
            {
                Attach(ownTex);
            }
            return this;
        }

        public Framebuffer Attach(Texture2D tex)
        {
            if (fbId == -1)
            {
                fbId = GL.GenFramebuffer();
            }

            AttachInternal(tex.Id());
            attachedTex = tex;
            return this;
        }

        private void AttachInternal(int id)
        {
            // Attaches mip level 0, then binds framebuffer 0 and texture 0 so neither binding is
            // left changed.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbId);
            GL.BindTexture(TextureTarget.Texture2D, id);
            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, TextureTarget.Texture2D, id, 0);
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            GL.BindTexture(TextureTarget.Texture2D, 0);
        }

        /// <summary>
        /// Only clears the GL attachment; attachedTex is kept, so Width, Height and Tex still
        /// report the old texture.
        /// </summary>
        public void Dettach()
        {
            if (fbId != -1)
            {
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbId);
                GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, TextureTarget.Texture2D, 0, 0);
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            }
        }

        public int TexId()
        {
            return attachedTex.Id();
        }

        public int Width()
        {
            return attachedTex.Width();
        }
        public int Height()
        {
            return attachedTex.Height();
        }
        public Texture2D Tex()
        {
            return attachedTex;
        }

        /// <summary>
        /// Does not set the viewport; SharpenFilter.Draw sets it from Width and Height after
        /// binding.
        /// </summary>
        public void Bind()
        {
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbId);
        }
        public void Unbind()
        {
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
        }

        public void Release()
        {
            if (fbId != -1)
            {
                GL.DeleteFramebuffer(fbId);
                // Resetting lets a later Create or Attach generate a fresh name.
                fbId = -1;
            }
            ownTex.Release();
            attachedTex = null;
        }
    }
}
