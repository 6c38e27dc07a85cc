/*
 * Drives the static NxCommand macro API, partly over the shared serial link, and checks the
 * 11-byte packets it writes, read back as nine hex bytes after the 0xAB header. In those packets
 * bytes 1 and 2 carry button bits, byte 3 the direction pad, and bytes 4 to 7 the two sticks,
 * centred at 80. Other tests check waiting, frame capture to PNG, template matching against
 * CurrentFrame, and the Bluetooth driver calls for amiibo and rumble. The frame tests run in a
 * fresh temporary directory and clear CurrentFrame afterwards, since both are process-wide.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using NxInterface;
using Xunit;
using static NxInterface.NxCommand;

namespace Tests
{
    public class MacroApiTests
    {
        [Fact]
        public void ButtonsGiveTheirBitsInBytesOneAndTwoAndRelease()
        {
            // Ready clears packets left by earlier tests, so the next packet read is the first one
            // this test causes.
            SerialLink link = SerialLink.Ready();
            Press(Button.A, Button.HOME, 0.05, 0.05);
            // A is 04 in byte 1 and HOME is 10 in byte 2. The second packet is the release, with
            // both cleared, the hat at 08 and the sticks at 80.
            Assert.Equal("04 10 08 80 80 80 80 00 00", link.NextHex());
            Assert.Equal("00 00 08 80 80 80 80 00 00", link.NextHex());
            Hold(Button.B, Button.X, 0.05);
            // B and X together give 0A. Ending B leaves 08, so X is 08 and B is 02, and ending X
            // clears byte 1.
            Assert.StartsWith("0A 00", link.NextHex());
            HoldEnd(Button.B);
            Assert.StartsWith("08 00", link.NextHex());
            HoldEnd(Button.X);
            Assert.StartsWith("00 00", link.NextHex());
            PressRepeat(Button.Y, Button.ZR, 2, 0.05, 0.05, 0.05);
            // PressRepeat with a count of 2 gives two press-and-release pairs, with Y and ZR
            // together giving 81. NextHex is called four times, in array order.
            Assert.Equal(new[] { "81 00", "00 00", "81 00", "00 00" }, new[] { link.NextHex().Substring(0, 5), link.NextHex().Substring(0, 5), link.NextHex().Substring(0, 5), link.NextHex().Substring(0, 5) });
            // No fifth packet arrives within 150 ms, so the repeat sends nothing after its last
            // release.
            Assert.True(link.Quiet(150));
        }

        [Fact]
        public void DirectionPadHoldsItsDirectionThroughAButtonPress()
        {
            SerialLink link = SerialLink.Ready();
            // Byte 3 holds the pad: RIGHT is 02, and the release returns it to 08.
            Press(HAT.RIGHT, 0.05, 0.05);
            Assert.Equal("00 00 02", link.NextHex().Substring(0, 8));
            Assert.Equal("00 00 08", link.NextHex().Substring(0, 8));
            Hold(HAT.TOP, 0.05);
            Assert.Equal("00 00 00", link.NextHex().Substring(0, 8));
            // A press while TOP is held keeps byte 3 at 00 in both the press and the release
            // packet, so releasing the button does not reset the pad.
            Press(Button.A, 0.05, 0.05);
            Assert.Equal("04 00 00", link.NextHex().Substring(0, 8));
            Assert.Equal("00 00 00", link.NextHex().Substring(0, 8));
            Hold(HAT.TOP_LEFT, 0.05);
            Assert.Equal("00 00 07", link.NextHex().Substring(0, 8));
            // Holding CENTER sends 08, the same value a release sends.
            Hold(HAT.CENTER, 0.05);
            Assert.Equal("00 00 08", link.NextHex().Substring(0, 8));
            Hold(HAT.BTM, 0.05);
            Assert.Equal("00 00 04", link.NextHex().Substring(0, 8));
            HoldEnd(HAT.BTM);
            Assert.Equal("00 00 08", link.NextHex().Substring(0, 8));
        }

        [Fact]
        public void SticksGiveBytesFourToSevenAndHoldEndReturnsThem()
        {
            SerialLink link = SerialLink.Ready();
            Press(Direction.UP, 0.05, 0.05);
            // Substring(9, 11) takes bytes 4 to 7: the left stick, then the right stick, two bytes
            // each. UP gives 80 FF on the left stick.
            Assert.Equal("80 FF 80 80", link.NextHex().Substring(9, 11));
            Assert.Equal("80 80 80 80", link.NextHex().Substring(9, 11));
            Press(Direction.Create(Stick.RIGHT, 45), 0.05, 0.05);
            // A 45° direction on the right stick moves both of its bytes off centre, to DA and D9.
            Assert.Equal("80 80 DA D9", link.NextHex().Substring(9, 11));
            Assert.Equal("80 80 80 80", link.NextHex().Substring(9, 11));
            // This overload sets the right stick directly to X 10 (0A) and Y 128 (80).
            Press(Stick.RIGHT, 10, 128, 0.05, 0.05);
            Assert.Equal("80 80 0A 80", link.NextHex().Substring(9, 11));
            Assert.Equal("80 80 80 80", link.NextHex().Substring(9, 11));
            // A 0° direction leaves its Y of 127 in place when it ends.
            Press(Direction.RIGHT, 0.05, 0.05);
            Assert.Equal("FF 7F 80 80", link.NextHex().Substring(9, 11));
            Assert.Equal("80 7F 80 80", link.NextHex().Substring(9, 11));
            // HoldEnd on the left stick returns the 7F left by the 0° release to 80.
            HoldEnd(Stick.LEFT);
            Assert.Equal("80 80 80 80", link.NextHex().Substring(9, 11));
        }

        [Fact]
        public void WaitWaitsAtLeastTheTimeAsked()
        {
            // Two lengths check both a short and a longer wait. The test bounds the time only from
            // below.
            foreach (double seconds in new[] { 0.02, 0.12 })
            {
                Stopwatch sw = Stopwatch.StartNew();
                Wait(seconds);
                Assert.True(sw.Elapsed.TotalSeconds >= seconds);
            }
        }

        /// <summary>
        /// Seeded noise means the same seed always gives the same bitmap, so a patch cut from it
        /// has a distinct place in the frame, while seed 2 gives an unrelated image.
        /// </summary>
        private static Bitmap Noise(int width, int height, int seed)
        {
            Random random = new Random(seed);
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    bitmap.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
            return bitmap;
        }

        /// <summary>
        /// Runs in a new working directory, as the program's ./Captures and ./Template are relative.
        /// </summary>
        private static void InNewDirectory(Action test)
        {
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                test();
            }
            finally
            {
                // CurrentFrame is static, so it is cleared before the directory is restored, which
                // keeps a frame from reaching later tests.
                CurrentFrame = null;
                Environment.CurrentDirectory = previous;
            }
        }

        [Fact]
        public void CaptureIsCopiedAndSavedAsPngOfTheRectangle() => InNewDirectory(() =>
            {
                Directory.CreateDirectory("Captures");
                // With no frame set, SaveCapture writes no file.
                CurrentFrame = null;
                SaveCapture("none", 0, 0, 4, 4);
                Assert.Empty(Directory.GetFiles("Captures"));
                Bitmap frame = Noise(40, 30, 1);
                CurrentFrame = frame;
                // GetCapture returns a new bitmap with the frame's pixels, not the frame itself.
                Bitmap copy = GetCapture();
                Assert.NotSame(frame, copy);
                Assert.Equal(frame.GetPixel(7, 9), copy.GetPixel(7, 9));
                // Saving the 10×8 rectangle at (5,6) gives a 10×8 PNG whose pixel (0,0) is frame
                // pixel (5,6).
                SaveCapture("shot", 5, 6, 10, 8);
                using (Bitmap saved = new Bitmap("Captures/shot.png"))
                {
                    Assert.Equal(new Size(10, 8), saved.Size);
                    Assert.Equal(frame.GetPixel(5, 6).ToArgb(), saved.GetPixel(0, 0).ToArgb());
                }
                // Without a name, the file gets a 16-character name and becomes the second file in
                // Captures.
                SaveCapture(0, 0, 4, 4);
                Assert.Equal(2, Directory.GetFiles("Captures").Length);
                Assert.Contains(Directory.GetFiles("Captures"), f => Path.GetFileNameWithoutExtension(f).Length == 16);
            });

        /// <summary>
        /// The OpenCv trait lets a run include or skip these tests by category.
        /// </summary>
        [Fact, Trait("Category", "OpenCv")]
        public void TemplatesAreFoundInTheFrameAndUnrelatedOnesRefused() => InNewDirectory(() =>
            {
                Directory.CreateDirectory("Template");
                Bitmap frame = Noise(120, 90, 1);
                Color before = frame.GetPixel(3, 3);
                // The 24×18 patch is cut from (30,20) and saved under Template, so it can be found
                // by file name.
                Bitmap patch = frame.Clone(new Rectangle(30, 20, 24, 18), PixelFormat.Format24bppRgb);
                patch.Save("Template/patch.png", ImageFormat.Png);
                Bitmap unrelated = Noise(24, 18, 2);
                CurrentFrame = frame;
                // The patch is found both by name and by image, with threshold 0.8 and the last
                // flag false, while the unrelated noise is refused both ways.
                Assert.True(IsContainTemplate("patch.png"));
                Assert.True(IsContainTemplate(patch, 0.8, false));
                Assert.False(IsContainTemplate(unrelated));
                Assert.False(IsContainTemplate(unrelated, 0.8, false));
                // Of the two images, the best match is the patch at index 1, and an empty array
                // gives -1.
                Assert.Equal(1, IsContainTemplateMax(new Image[] { unrelated, patch }));
                Assert.Equal(-1, IsContainTemplateMax(new Image[0]));
                // ToGrayScale gives equal channels and leaves the frame's own pixels as they were.
                Bitmap gray = (Bitmap)frame.ToGrayScale();
                Color g = gray.GetPixel(3, 3);
                Assert.True(g.R == g.G && g.G == g.B);
                Assert.Equal(before, frame.GetPixel(3, 3));
            });

        [Fact]
        public void AmiiboGoesToTheDriverAndRumbleNeedsBluetooth()
        {
            string amiibo = Path.GetTempFileName();
            // Writes a 540-byte file of zeros, whose path and size the driver log must record.
            File.WriteAllBytes(amiibo, new byte[540]);
            // Taking the log first empties it of earlier calls.
            Native.TakeBluetoothLog();
            SendAmiibo(amiibo);
            Assert.Equal(new[] { "send_amiibo " + amiibo + " 540" }, Native.TakeBluetoothLog());
            Native.btkey_set_rumble(1);
            // Rumble set on the driver side reads as false until StartedBluetooth is set, and
            // after that it follows the driver's value.
            Assert.False(GetRumble());
            NxControllerInterface.StartedBluetooth = true;
            try
            {
                Assert.True(GetRumble());
                Native.btkey_set_rumble(0);
                Assert.False(GetRumble());
            }
            finally
            {
                // StartedBluetooth is static, so it is reset even when an assert fails.
                NxControllerInterface.StartedBluetooth = false;
            }
        }
    }
}
