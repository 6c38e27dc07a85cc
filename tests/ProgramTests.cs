/*
 * Runs the main window's features end to end. Macros are written to temporary C# files and
 * compiled by RunMacro, frames come from an image sequence, keys are forwarded over the serial
 * link, and the Bluetooth gamepad is started and shut down. Serial tests reuse the one MainForm
 * held by SerialLink, while the others create their own.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using NxInterface;
using Xunit;

namespace Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Wraps a statement in a Main method with NxCommand imported statically, so a macro body
        /// can call Press or Wait directly, and writes it to a .cs file with a unique name.
        /// </summary>
        private static string MacroFile(string body)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cs");
            File.WriteAllText(path, "using static NxInterface.NxCommand;\nclass Macro { static void Main() { " + body + " } }\n");
            return path;
        }

        [Fact]
        public void ConnectedLinkRunsAMacroFileOnTheWire()
        {
            SerialLink link = SerialLink.Ready();
            // RunMacro returns true for a file that compiles, and the Press it runs reaches the
            // wire as a press followed by a release.
            Assert.True(link.Form.RunMacro(MacroFile("Press(Button.A);")));
            // The neutral state sent on connecting keeps every other byte at rest.
            Assert.Equal("04 00 08 80 80 80 80 00 00", link.NextHex());
            Assert.Equal("00 00 08 80 80 80 80 00 00", link.NextHex());
        }

        [Fact]
        public void MacroExitOrStopEndsItAndACompileErrorIsRefused()
        {
            MainForm form = SerialLink.Ready().Form;
            Assert.True(form.RunMacro(MacroFile("Exit();")));
            // One second after Exit, ExitFlag must read false.
            Thread.Sleep(1000);
            Assert.False(NxCommand.ExitFlag);
            Assert.True(form.RunMacro(MacroFile("Wait(30);")));
            // StopMacro ends the 30 s wait, and RunMacro is then asked to start another macro.
            form.StopMacro();
            Assert.True(form.RunMacro(MacroFile("Wait(0.01);")));
            Thread.Sleep(500);
            // An unknown button fails to compile: RunMacro returns false, and the status label
            // names the missing member.
            Assert.False(form.RunMacro(MacroFile("Press(Button.NOPE);")));
            Assert.Contains("NOPE", form.statusLabel.Text);
        }

        [Fact, Trait("Category", "OpenCv")]
        public void FramesFromAnImageSequenceReachGetCapture()
        {
            string dir = Path.Combine(Path.GetTempPath(), "frames" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            for (int i = 0; i < 3; i++)
                using (System.Drawing.Bitmap frame = new System.Drawing.Bitmap(64, 48))
                {
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(frame))
                        g.Clear(System.Drawing.Color.FromArgb(200, 50, i * 100));
                    frame.Save(Path.Combine(dir, $"f{i:000}.png"));
                }
            NxCommand.CurrentFrame = null;
            using (MainForm form = new MainForm())
            {
                // The %03d pattern matches the files f000.png to f002.png written above.
                form.StartCapture(Path.Combine(dir, "f%03d.png"));
                // Polls up to 100 times at 30 ms intervals, about 3 s in all, for the first frame.
                for (int i = 0; i < 100 && NxCommand.GetCapture() == null; i++) Thread.Sleep(30);
                System.Drawing.Bitmap capture = NxCommand.GetCapture();
                Assert.NotNull(capture);
                Assert.Equal(new System.Drawing.Size(64, 48), capture.Size);
                // Every frame has red 200, so the check passes whichever frame arrives.
                Assert.Equal(200, capture.GetPixel(1, 1).R);
            }
        }

        [Fact]
        public void ForwardedKeysReachTheLinkAndSwitchingOffReleasesAll()
        {
            SerialLink link = SerialLink.Ready();
            link.Form.SetKeyboardForwarding(true);
            Native.KeyDown(Keys.A);
            // Substring(21) gives bytes 8 and 9: a first byte that goes 01, 02, 03, 04 across the
            // key events, then the key code, 41 for A and A0 for left Shift.
            Assert.Equal("01 41", link.NextHex().Substring(21));
            Native.KeyUp(Keys.A);
            Assert.Equal("02 41", link.NextHex().Substring(21));
            Native.KeyDown(Keys.LShiftKey);
            Assert.Equal("03 A0", link.NextHex().Substring(21));
            Native.KeyUp(Keys.LShiftKey);
            Assert.Equal("04 A0", link.NextHex().Substring(21));
            link.Form.SetKeyboardForwarding(false);
            // Switching off sends 05 00, and keys pressed afterwards send nothing.
            Assert.Equal("05 00", link.NextHex().Substring(21));
            Native.KeyDown(Keys.B);
            Assert.True(link.Quiet(200));
        }

        [Fact]
        public void BluetoothSendsPadColoursFromTheSettingsAndShutsDownOnClose()
        {
            Native.TakeBluetoothLog();
            MainForm form = new MainForm();
            form.Show();
            form.StartBluetooth();
            string[] log = Native.TakeBluetoothLog();
            Assert.Equal("start_gamepad", log[0]);
            // The pad colours come from the settings, sent as four hex colours in one call.
            Assert.Contains("send_padcolor 323232 FFFFFF E6B90A 283CFF", log);
            Assert.True(NxCommand.IsBluetooth());
            form.Close();
            // Closing the form shuts the gamepad down, after which IsBluetooth is false.
            Assert.Contains("shutdown_gamepad", Native.TakeBluetoothLog());
            Assert.False(NxCommand.IsBluetooth());
        }
    }
}
