/*
 * Shows a 640x360 24-bit frame from a shared byte array inside a 640x480 black canvas on a panel.
 * Each update wraps the current bytes in a bitmap, rotates it for portrait mode and mirrors it
 * when flipping is on, draws it off-screen, then copies the finished frame to the panel.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace welviza
{
	class NormalPreviewBox : Panel
	{
		/// <summary>
		/// Kept by reference; each update draws the array's current contents.
		/// </summary>
		byte[] pixels;

		Bitmap frame;

		Graphics frameGraphics;

		Settings settings;

		Graphics previewGraphics;

		public NormalPreviewBox(byte[] pixels)
		{
			this.BackColor = Color.Black;
			this.pixels = pixels;
			frame = new Bitmap(640, 480, PixelFormat.Format24bppRgb);
			frameGraphics = Graphics.FromImage(frame);
			frameGraphics.SmoothingMode = SmoothingMode.AntiAlias;
			frameGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
			frameGraphics.CompositingQuality = CompositingQuality.HighQuality;
			settings = Settings.Load();
		}

		public void update()
		{
			try
			{
				// The panel's graphics are created on the first update and reused afterwards.
				if (previewGraphics == null)
				{
					previewGraphics = this.CreateGraphics();
					previewGraphics.SmoothingMode = SmoothingMode.AntiAlias;
					previewGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
					previewGraphics.CompositingQuality = CompositingQuality.HighQuality;
				}
				frameGraphics.FillRectangle(Brushes.Black, new Rectangle(0, 0, 640, 480));
				if (settings.vertical_screen_switch)
				{
					// 691200 is 640 × 360 × 3 bytes, one full 24-bit frame.
					Bitmap t = PixelTools.CreateBitmapFromBytes(pixels, 691200, System.Drawing.Imaging.PixelFormat.Format24bppRgb, 640, 360, false);
					if (settings.flip_switch)
					{
						t.RotateFlip(RotateFlipType.Rotate270FlipX);
					}
					else
					{
						t.RotateFlip(RotateFlipType.Rotate270FlipNone);
					}
					// The rotated 360x640 image is scaled to 270x480 and centred horizontally:
					// (640 − 270) / 2 = 185.
					frameGraphics.DrawImage(t, new Rectangle(185, 0, 270, 480), new Rectangle(0, 0, 360, 640), GraphicsUnit.Pixel);
					previewGraphics.DrawImage(frame, new System.Drawing.Point(0, 0));
					t?.Dispose();
				}
				else
				{
					Bitmap t = PixelTools.CreateBitmapFromBytes(pixels, 691200, System.Drawing.Imaging.PixelFormat.Format24bppRgb, 640, 360, false);
					if (settings.flip_switch)
					{
						t.RotateFlip(RotateFlipType.RotateNoneFlipX);
					}
					// Unscaled and centred vertically: (480 − 360) / 2 = 60.
					frameGraphics.DrawImage(t, new System.Drawing.Point(0, 60));
					previewGraphics.DrawImage(frame, new System.Drawing.Point(0, 0));
					t?.Dispose();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message + "\n" + e.StackTrace);
			}
		}
	}
}
