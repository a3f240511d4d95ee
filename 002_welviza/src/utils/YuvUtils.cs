/*
 * Converts I420 frames to 32-bit bitmaps and scales I420 frames. Both methods rely on the same
 * layout: the Y plane of width*height bytes, then U and V planes of (width/2)*(height/2) bytes
 * each. Conversion uses fixed-point BT.601 video-range formulas. Scaling applies the same plane
 * resize to the three planes one after another.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace welviza.utils
{
    /// <summary>
    /// I420 (planar Y, then U and V at half width and height) to RGB, and I420 scaling.
    /// </summary>
    public static class YuvUtils
    {
        /// <summary>
        /// Writes the picture into bitmap, which must be width x height, 32 bpp (BT.601, video
        /// range).
        /// </summary>
        public static void I420ToBitmap(byte[] yuv, int width, int height, Bitmap bitmap)
        {
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                // For width 4 and height 2: U starts at 8 and V at 8 + 2*1 = 10, so the buffer
                // holds 12 bytes.
                int uOffset = width * height;
                int vOffset = uOffset + (width / 2) * (height / 2);
                // One row is built in a managed buffer and copied to the bitmap at y * Stride,
                // because Stride can be larger than width * 4.
                var row = new byte[width * 4];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int c = yuv[y * width + x] - 16;
                        // Each 2x2 block of pixels shares one U and one V sample: pixels (0,0),
                        // (1,0), (0,1) and (1,1) all read chroma index 0.
                        int uv = (y / 2) * (width / 2) + x / 2;
                        int d = yuv[uOffset + uv] - 128;
                        int e = yuv[vOffset + uv] - 128;
                        // Coefficients are scaled by 256, with +128 to round before >>8.
                        // Format32bppArgb stores bytes in memory as blue, green, red, alpha, so
                        // index 0 is blue, which uses U. Example: Y=235 with U=V=128 gives c=219,
                        // and (298*219+128)>>8 = 255, white. Y=16 gives 0, black.
                        row[x * 4] = Clamp((298 * c + 516 * d + 128) >> 8);
                        row[x * 4 + 1] = Clamp((298 * c - 100 * d - 208 * e + 128) >> 8);
                        row[x * 4 + 2] = Clamp((298 * c + 409 * e + 128) >> 8);
                        row[x * 4 + 3] = 255;
                    }
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>
        /// Keeps results from going outside 0..255, so saturated colours don't wrap around when
        /// cast to byte.
        /// </summary>
        private static byte Clamp(int v)
        {
            return (byte)(v < 0 ? 0 : v > 255 ? 255 : v);
        }

        /// <summary>
        /// Scales each plane of src into dst. Box averages the source pixels under each target
        /// pixel; the other modes take the nearest one.
        /// </summary>
        public static void I420Resize(byte[] src, int srcWidth, int srcHeight, byte[] dst, int dstWidth, int dstHeight, FilterMode mode)
        {
            ResizePlane(src, 0, srcWidth, srcHeight, dst, 0, dstWidth, dstHeight, mode);
            // The chroma planes start right after the Y plane in both buffers. dst must hold dw*dh
            // + 2*(dw/2)*(dh/2) bytes.
            int srcY = srcWidth * srcHeight, dstY = dstWidth * dstHeight;
            int srcC = (srcWidth / 2) * (srcHeight / 2), dstC = (dstWidth / 2) * (dstHeight / 2);
            ResizePlane(src, srcY, srcWidth / 2, srcHeight / 2, dst, dstY, dstWidth / 2, dstHeight / 2, mode);
            ResizePlane(src, srcY + srcC, srcWidth / 2, srcHeight / 2, dst, dstY + dstC, dstWidth / 2, dstHeight / 2, mode);
        }

        private static void ResizePlane(byte[] src, int srcOff, int sw, int sh, byte[] dst, int dstOff, int dw, int dh, FilterMode mode)
        {
            for (int y = 0; y < dh; y++)
            {
                // [y0, y1) is the span of source rows under target row y. The Max keeps it at
                // least one row wide when enlarging.
                int y0 = y * sh / dh, y1 = Math.Max(y0 + 1, (y + 1) * sh / dh);
                for (int x = 0; x < dw; x++)
                {
                    // Shrinking 4 to 2: x=0 covers 0..1 and x=1 covers 2..3. Enlarging 2 to 4: x=1
                    // gives x0=0 and (2*2)/4=1, so one pixel.
                    int x0 = x * sw / dw, x1 = Math.Max(x0 + 1, (x + 1) * sw / dw);
                    if (mode != FilterMode.Box)
                    {
                        dst[dstOff + y * dw + x] = src[srcOff + y0 * sw + x0];
                        continue;
                    }
                    int sum = 0;
                    for (int yy = y0; yy < y1; yy++)
                        for (int xx = x0; xx < x1; xx++)
                            sum += src[srcOff + yy * sw + xx];
                    // Integer division truncates the average: samples 10, 11, 11 and 11 sum to 43,
                    // and 43/4 gives 10.
                    dst[dstOff + y * dw + x] = (byte)(sum / ((y1 - y0) * (x1 - x0)));
                }
            }
        }
    }
}
