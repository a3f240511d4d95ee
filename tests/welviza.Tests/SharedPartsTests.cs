using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using welviza.connect;
using welviza.utils;
using Xunit;

namespace welviza.Tests
{
    public class SharedPartsTests
    {
        public SharedPartsTests()
        {
            TestEnv.Init();
        }

        /// <summary>
        /// H.264 bytes, then the trailer: send time, frame time, key flag (17 bytes), its length
        /// and the end marker, big-endian as the phone writes them.
        /// </summary>
        private static byte[] Packet(int payload, long sendMs, long frameMs, bool key, int extraLen = 17, bool marker = true)
        {
            var ms = new MemoryStream();
            ms.Write(new byte[payload], 0, payload);
            void Put(long v, int size) { for (int i = size - 1; i >= 0; i--) ms.WriteByte((byte)(v >> (8 * i))); }
            Put(sendMs, 8);
            Put(frameMs, 8);
            ms.WriteByte(key ? (byte)1 : (byte)0);
            Put(extraLen, 4);
            Put(marker ? 1 : 2, 4);
            return ms.ToArray();
        }

        [Fact]
        public void PacketTrailerIsReadThroughByteArray()
        {
            var info = new PacketInfo();
            // decoding starts on a key frame
            Assert.False(info.Parse(new ByteArray(Packet(100, 5000, 4990, false)), 2));
            Assert.True(info.Parse(new ByteArray(Packet(100, 1700000000123, 1700000000100, true)), 2));
            Assert.Equal(1700000000123, info.sendPtMs);
            Assert.Equal(1700000000100, info.framePtMs);
            Assert.True(info.isKeyFrame);
            Assert.Equal(100, info.dataLength);
            Assert.Equal(23, info.CamDelayMs());
            Assert.Equal(1, info.index);

            // a window into a larger buffer reads the same
            var inner = Packet(50, 7000, 6000, false);
            var outer = new byte[inner.Length + 10];
            Array.Copy(inner, 0, outer, 5, inner.Length);
            Assert.True(info.Parse(new ByteArray(outer, 5, inner.Length), 2));
            Assert.Equal(7000, info.sendPtMs);
            Assert.False(info.isKeyFrame);
            Assert.Equal(50, info.dataLength);
        }

        [Theory]
        [InlineData(2, 1000, true)]   // extra length past the packet
        [InlineData(2, 17, false)]    // no 00 00 00 01 marker
        [InlineData(1, 17, true)]     // an old phone sends no trailer
        public void PacketWithoutUsableTrailerIsUntimedKeyFrame(int version, int extraLen, bool marker)
        {
            var info = new PacketInfo();
            var data = Packet(100, 5000, 4000, false, extraLen, marker);
            Assert.True(info.Parse(new ByteArray(data), version));
            Assert.True(info.isKeyFrame);
            Assert.False(info.supportDropFrame);
            Assert.Equal(data.Length, info.dataLength);
            Assert.Equal(info.receivePtMs, info.sendPtMs);
        }

        [Fact]
        public void SettingsRoundTripThroughTheirFile()
        {
            Settings.FlipSwitch = true;
            Settings.SetNoMoreHint("show_1080p_switch_tips", true);
            Settings.SetRenderType(RenderType.CPU);

            var saved = WTUtils.FromJson<SettingObject>(File.ReadAllText(WTUtils.AppDataFile("settings.json")));
            Assert.True(saved.flip_switch);
            Assert.Equal(RenderType.CPU, saved.rendertype);
            Assert.True(saved.no_more_hints_dict["show_1080p_switch_tips"]);

            // read anew from the file
            typeof(Settings).GetField("settingObject", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Assert.True(Settings.FlipSwitch);
            Assert.True(Settings.NoMoreHint("show_1080p_switch_tips"));
            Assert.False(Settings.NoMoreHint("other"));
            Assert.Equal(RenderType.CPU, Settings.GetRenderType());
        }

        [Fact]
        public void I420FrameConvertsAndScales()
        {
            // 4x2 frame: left half red (Y 81, U 90, V 240), right half white (Y 235, U V 128)
            byte[] yuv = { 81, 81, 235, 235, 81, 81, 235, 235, 90, 128, 240, 128 };
            using (var bitmap = new Bitmap(4, 2))
            {
                YuvUtils.I420ToBitmap(yuv, 4, 2, bitmap);
                var red = bitmap.GetPixel(0, 1);
                var white = bitmap.GetPixel(3, 0);
                Assert.InRange(red.R, 250, 255);
                Assert.InRange(red.G, 0, 5);
                Assert.InRange(red.B, 0, 5);
                Assert.Equal(Color.FromArgb(255, 255, 255), Color.FromArgb(white.R, white.G, white.B));
            }

            var small = new byte[2 * 2 + 2];
            byte[] big = { 10, 20, 30, 40, 50, 60, 70, 80, 1, 2, 3, 4, 5, 6, 7, 8, 100, 102, 104, 106, 200, 202, 204, 206 };
            YuvUtils.I420Resize(big, 4, 4, small, 2, 2, FilterMode.Box);
            // each target pixel is the mean of the block under it, in each plane
            Assert.Equal(new byte[] { 35, 55, 3, 5, 103, 203 }, small);
        }

        [Fact]
        public void CpuPreviewFitsTheFrameToTheControl()
        {
            // 1280x720 frame whose top quarter is white, shown in a wider 800x360 view
            var yuv = new byte[1280 * 720 * 3 / 2];
            for (int i = 0; i < yuv.Length; i++) yuv[i] = (byte)(i < 1280 * 180 ? 235 : i < 1280 * 720 ? 16 : 128);
            using (var view = new welviza.comps.MyImageView { Size = new Size(800, 360) })
            using (var bitmap = new Bitmap(800, 360))
            {
                view.SetImage(new Bitmap(4, 4));   // before any frame
                view.SetYuvImage(yuv, 1280, 720);
                view.DrawToBitmap(bitmap, new Rectangle(0, 0, 800, 360));
                // the frame keeps its aspect at the control's height: a quarter of 360 rows is white
                Assert.InRange(Enumerable.Range(0, 360).Count(y => bitmap.GetPixel(400, y).G > 200), 88, 92);
            }
        }
    }
}
