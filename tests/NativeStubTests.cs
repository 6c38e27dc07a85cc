/*
 * Checks painting, the keyboard hook and Bluetooth output through the native libraries the tests
 * load: it reads screen pixels of shown controls, feeds keys to the user32 library and reads the
 * btkeyLib call log. The Bluetooth test checks that stick bytes from 0 to 255 are scaled to the
 * driver's 0 to 4095 and that buttons go as six hex digits. StartedBluetooth is reset in finally
 * because it is static.
 */
using System.Drawing;
using System.Windows.Forms;
using BZComponent;
using CalmeDor.Utilities;
using NxInterface;
using Xunit;

namespace Tests
{
    public class NativeStubTests
    {
        /// <summary>
        /// Copies one screen pixel at a point in the control's client coordinates, so it sees what
        /// was actually painted rather than a property value.
        /// </summary>
        private static Color ScreenPixel(Control control, int x, int y)
        {
            using (Bitmap shot = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(shot))
                    g.CopyFromScreen(control.PointToScreen(new Point(x, y)), Point.Empty, new Size(1, 1));
                return shot.GetPixel(0, 0);
            }
        }

        [Fact]
        public void ComboBoxAndDatePickerPaintThroughTheStandIn()
        {
            BZStyle.SetStyle(Style.Dark);
            // The form is placed at the screen origin so that its controls lie on screen, where
            // CopyFromScreen can read them.
            using (Form form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = new Size(300, 80) })
            {
                ComboBoxEx combo = new ComboBoxEx { Bounds = new Rectangle(10, 10, 200, 21), DropDownStyle = ComboBoxStyle.DropDownList };
                combo.Items.AddRange(new object[] { "one", "two" });
                DateTimePickerEx picker = new DateTimePickerEx { Bounds = new Rectangle(10, 45, 200, 21) };
                form.Controls.AddRange(new Control[] { combo, picker });
                form.Show();
                // Pumping before and after Refresh lets the first paints and the repaint reach the
                // screen before any pixel is read.
                UI.Pump(500);
                combo.Refresh();
                picker.Refresh();
                UI.Pump(300);
                // With the Dark style set, the pixels at the left edge of both controls and near
                // the picker's top right must be BZStyle.NormalColor.
                Assert.Equal(BZStyle.NormalColor.ToArgb(), ScreenPixel(combo, 0, 10).ToArgb());
                Assert.Equal(BZStyle.NormalColor.ToArgb(), ScreenPixel(picker, 0, 10).ToArgb());
                Assert.Equal(BZStyle.NormalColor.ToArgb(), ScreenPixel(picker, picker.Width - 3, 2).ToArgb());
                // The test chose no item, yet the drop-down list shows the first item.
                Assert.Equal("one", combo.Text);
                form.Close();
            }
        }

        [Fact]
        public void FedKeyReachesTheHookHandlerUntilDisposed()
        {
            KeyboardHookedEventArgs seen = null;
            using (KeyboardHook hook = new KeyboardHook())
            {
                hook.KeyboardHooked += (sender, e) => seen = e;
                // Native.KeyDown feeds a key-down message to the hook, and the handler receives
                // the key and its direction.
                Native.KeyDown(Keys.Q);
                Assert.Equal(Keys.Q, seen.KeyCode);
                Assert.Equal(KeyboardUpDown.Down, seen.UpDown);
                Native.KeyUp(Keys.F5);
                Assert.Equal(Keys.F5, seen.KeyCode);
                Assert.Equal(KeyboardUpDown.Up, seen.UpDown);
            }
            // After Dispose, a fed key no longer reaches the handler.
            seen = null;
            Native.KeyDown(Keys.Q);
            Assert.Null(seen);
        }

        [Fact]
        public void BluetoothButtonsAndSticksAreScaledForTheDriver()
        {
            NxControllerInterface.StartedBluetooth = true;
            try
            {
                // A press before any state was sent merges the neutral state.
                typeof(NxControllerInterface).GetField("keyFlagBuf", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, ulong.MaxValue);
                Native.TakeBluetoothLog();
                NxCommand.Hold(NxCommand.Button.A, 0);
                // Button A goes to the driver as 000008. Both sticks go as centred 128, scaled to
                // 2055 and, for the flipped vertical, to 4095 − 2055 = 2040.
                Assert.Equal(new[] { "send_button 000008", "send_stick_l 2055 2040", "send_stick_r 2055 2040" }, Native.TakeBluetoothLog());
                NxCommand.HoldEnd(NxCommand.Button.A);
                // A packet value is sent directly before the press. The press and the release then
                // each send the button word and both centred sticks, six calls in all.
                NxControllerInterface.KeyDataSend(0x8080808000000000);
                Native.TakeBluetoothLog();
                NxCommand.Press(NxCommand.Button.A, 0, 0);
                Assert.Equal(new[] { "send_button 000008", "send_stick_l 2055 2040", "send_stick_r 2055 2040", "send_button 000000", "send_stick_l 2055 2040", "send_stick_r 2055 2040" }, Native.TakeBluetoothLog());
                // 255 scales to 4095; the vertical is flipped, so 0 becomes 4095 and 255 becomes 0.
                NxCommand.Hold(NxCommand.Stick.LEFT, 255, 0, 0);
                // The second line is the left stick: X 255 becomes 4095, and Y 0, flipped, becomes
                // 4095.
                Assert.Equal("send_stick_l 4095 4095", Native.TakeBluetoothLog()[1]);
                NxCommand.Hold(NxCommand.Stick.RIGHT, 0, 255, 0);
                // The third line is the right stick: X 0 stays 0, and Y 255, flipped, becomes 0.
                Assert.Equal("send_stick_r 0 0", Native.TakeBluetoothLog()[2]);
                NxCommand.HoldEnd(NxCommand.Stick.LEFT);
                NxCommand.HoldEnd(NxCommand.Stick.RIGHT);
                Native.TakeBluetoothLog();
                // A held direction sets only its nibble; the sticks stay centred.
                NxCommand.Hold(NxCommand.HAT.LEFT, 0);
                // HAT.LEFT appears as 080000, with the rest of the button word zero.
                Assert.Equal(new[] { "send_button 080000", "send_stick_l 2055 2040", "send_stick_r 2055 2040" }, Native.TakeBluetoothLog());
                NxCommand.HoldEnd(NxCommand.HAT.LEFT);
            }
            finally
            {
                NxControllerInterface.StartedBluetooth = false;
            }
        }
    }
}
