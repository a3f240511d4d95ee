/*
 * Static geometry helpers for drawing one full-screen quad as a four-vertex triangle strip. The
 * vertex and texture corner tables share one order: bottom-left, bottom-right, top-left,
 * top-right. Other helpers rotate or mirror the texture mapping, build letterbox vertex
 * coordinates that keep a content aspect ratio, and set the viewport and clear it. Callers pass
 * the returned arrays straight to GLProgram.SetAttribute.
 */
using OpenTK.Graphics.OpenGL;
using System.Drawing;

namespace welviza.opengl
{
    public class GLUtils
    {

        /// <summary>
        /// Normalized device coordinates that cover the whole viewport, two floats per corner.
        /// </summary>
        public static readonly float[] VERTEX_COORDS = new float[]{
            -1.0f, -1.0f,
             1.0f, -1.0f,
            -1.0f,  1.0f,
             1.0f,  1.0f,
        };

        public static readonly float[] TEXTURE_COORDS = new float[]{
            0f, 0f,
            1f, 0f,
            0f, 1f,
            1f, 1f
        };

        /// <summary>
        /// The rotated tables keep the vertex order and cycle which texture corner each vertex
        /// samples, so the image turns by the named angle.
        /// </summary>
        public static readonly float[] TEXTURE_COORDS_90 = new float[] {
            1f, 0f,
            1f, 1f,
            0f, 0f,
            0f, 1f
        };

        public static readonly float[] TEXTURE_COORDS_180 = new float[] {
            1f, 1f,
            0f, 1f,
            1f, 0f,
            0f, 0f
        };

        public static readonly float[] TEXTURE_COORDS_270 = new float[] {
            0f, 1f,
            0f, 0f,
            1f, 1f,
            1f, 0f
        };

        /// <summary>
        /// Works on the corner order, not the values: flipV swaps the bottom and top corners,
        /// flipH the left and right ones, after flipV when both are set.
        /// </summary>
        public static float[] FlipCoords(float[] coords, bool flipV, bool flipH)
        {
            float[] newCoords = coords;
            if (flipV)
            {
                newCoords = new float[]{
                    coords[4], coords[5], //0
                    coords[6], coords[7], //1
                    coords[0], coords[1], //2
                    coords[2], coords[3]  //3
                };
            }
            if (flipH)
            {
                float[] src = newCoords;
                newCoords = new float[]{
                    src[2], src[3], //0
                    src[0], src[1], //1
                    src[6], src[7], //2
                    src[4], src[5]  //3
                };
            }
            return newCoords;
        }

        public static float[] GetTexCoords(int rotateDegrees, bool flipV, bool flipH)
        {
            // Any other angle, including negatives and 360, falls back to the unrotated table.
            float[] res = TEXTURE_COORDS;
            if (rotateDegrees == 90)
            {
                res = TEXTURE_COORDS_90;
            }
            else if (rotateDegrees == 180)
            {
                res = TEXTURE_COORDS_180;
            }
            else if (rotateDegrees == 270)
            {
                res = TEXTURE_COORDS_270;
            }
            // The clone stops the in-place flips below from changing the shared static tables.
            float[] newRes = (float[])res.Clone();
            // Unlike FlipCoords, this mirrors values rather than corner order: each x entry (even
            // index) or y entry (odd index) becomes the opposite edge.
            if (flipH)
            {
                newRes[0] = flip(newRes[0]);
                newRes[2] = flip(newRes[2]);
                newRes[4] = flip(newRes[4]);
                newRes[6] = flip(newRes[6]);
            }
            if (flipV)
            {
                newRes[1] = flip(newRes[1]);
                newRes[3] = flip(newRes[3]);
                newRes[5] = flip(newRes[5]);
                newRes[7] = flip(newRes[7]);
            }
            return newRes;
        }

        private static float flip(float i)
        {
            // Entries here are only ever 0 or 1, so mapping 0 to 1 and anything else to 0 mirrors
            // them.
            if (i == 0.0f)
            {
                return 1.0f;
            }
            return 0.0f;
        }

        public static float[] GetFitCenterVertexCoords(int width, int height, float rw, float rh)
        {
            // r is the content aspect ratio. The quad is narrowed when the viewport is wider than
            // r and shortened otherwise.
            float r = rw / rh;
            float w = width;
            float h = height;
            float[] coords;
            if (w / h > r)
            {
                // For a 1920x1080 viewport with rw 4 and rh 3, newW is 1440 and b is 240. So x
                // runs from -0.75 to 0.75, leaving a 240-pixel bar on each side.
                float newW = h * r;
                float b = (w - newW) / 2f;
                coords = new float[]{
                    (-1f + (b / w * 2f)), -1.0f,
                    ( 1f - (b / w * 2f)), -1.0f,
                    (-1f + (b / w * 2f)), 1.0f,
                    ( 1f - (b / w * 2f)), 1.0f
                };
            }
            else
            {
                // Equal ratios land here with b equal to 0, which gives the full quad.
                float newH = w / r;
                float b = (h - newH) / 2f;
                coords = new float[]{
                    -1.0f, (-1f + (b / h * 2f)),
                     1.0f, (-1f + (b / h * 2f)),
                    -1.0f, (1f - (b / h * 2f)),
                     1.0f, (1f - (b / h * 2f))
                };
            }
            return coords;
        }

        public static void Viewport(int w, int h, Color clearColor)
        {
            // GL.Clear acts on the framebuffer currently bound, so the target must be bound before
            // this call.
            GL.Viewport(0, 0, w, h);
            GL.ClearColor(clearColor);
            GL.Clear(ClearBufferMask.ColorBufferBit);
        }

        public static void ClearColor(Color col)
        {
            GL.ClearColor(col);
            GL.Clear(ClearBufferMask.ColorBufferBit);
        }
    }
}
