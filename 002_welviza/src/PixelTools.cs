/*
 * Wraps raw pixel bytes in a new bitmap, optionally flipping it vertically.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Runtime.InteropServices;
namespace welviza
{
    class PixelTools
    {
        public static Bitmap CreateBitmapFromBytes(byte[] pixels, int bufferSize,
    PixelFormat pixelFormat, int width, int height, bool upsideDown)
        {

            Bitmap bitmap = new Bitmap(width, height, pixelFormat);
            Rectangle BoundsRect = new Rectangle(0, 0, width, height);
            BitmapData bmpData = bitmap.LockBits(BoundsRect,
                                                 ImageLockMode.ReadWrite,
                                                 bitmap.PixelFormat);
            IntPtr ptr = bmpData.Scan0;
            // Copies bufferSize bytes contiguously from Scan0, so the source must already match
            // the bitmap's row stride.
            Marshal.Copy(pixels, 0, ptr, bufferSize);
            bitmap.UnlockBits(bmpData);
            if (upsideDown) { 
                // Rotating 180° then flipping horizontally amounts to a vertical flip only.
                bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
            }

            return bitmap;
        }
    }
}
