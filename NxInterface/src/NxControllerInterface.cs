/*
 * Drives an emulated controller from a 64-bit state word plus static button, direction and stick
 * overrides, sending it either through native calls into btkeyLib.dll or over a serial port.
 * Callers either pass a full state to KeyDataSend or change one part with SendButton,
 * ReleaseButton or the stick setters, which merge into the last stored state through
 * KeyDataUpdate. When StartedBluetooth is set the merged state goes straight to the native
 * library; otherwise, once the port is open, it is handed to a background task that polls the
 * shared statics and writes an 11-byte frame whenever anything changes. In the word, the low 24
 * bits hold buttons around a direction code at bits 16-19, and bits 32-47 and 48-63 hold the left
 * and right sticks with the horizontal value in the upper byte. Keyboard events travel only on the
 * serial path.
 */
using System;
using System.Threading.Tasks;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using RJCP.IO.Ports;

namespace NxInterface
{
    internal static class NxControllerInterface
    {
        /// <summary>
        /// Entry points of the native Bluetooth library; button codes go in as 24-bit masks and
        /// stick axes as 0-4095 values, as _btKeyDataUpdate builds them.
        /// </summary>
        [DllImport("btkeyLib.dll", EntryPoint = "send_button")]
        private static extern void _sendButton(uint key);
        [DllImport("btkeyLib.dll", EntryPoint = "release_button")]
        private static extern void _releaseButton(uint key);
        [DllImport("btkeyLib.dll", EntryPoint = "send_button")]
        private static extern void PressButton(uint key, uint waittime);
        [DllImport("btkeyLib.dll", EntryPoint = "send_stick_r")]
        private static extern void _sendStickR(uint h, uint v);
        [DllImport("btkeyLib.dll", EntryPoint = "send_stick_l")]
        private static extern void _sendStickL(uint h, uint v);
        [DllImport("btkeyLib.dll", EntryPoint = "shutdown_gamepad")]
        static internal extern void ShutdownGamepad();
        [DllImport("btkeyLib.dll", EntryPoint = "start_gamepad")]
        static internal extern void StartGamepad();
        [DllImport("btkeyLib.dll", EntryPoint = "send_padcolor")]
        private static extern void _sendPadcolor(uint pad_color, uint button_color, uint leftgrip_color, uint rightgrip_color);
        [DllImport("btkeyLib.dll", EntryPoint = "send_amiibo")]
        private static extern void _sendAmiibo(string filename);
        [DllImport("btkeyLib.dll", EntryPoint = "get_rumble")]
        private static extern bool _getRumble();

        /// <summary>
        /// Must be given a stream before OpenSerial; KeyDataUpdate and the serial task treat null
        /// or closed as no serial output.
        /// </summary>
        internal static SerialPortStream SerialPort;
        /// <summary>
        /// Selects the output path: when true, every update goes to the native library and the
        /// serial port is not written.
        /// </summary>
        internal static bool StartedBluetooth = false;

        /// <summary>
        /// Held buttons as a mask of key codes with bits 16-19 always cleared, since SendButton and
        /// ReleaseButton mask them out; it is ORed into every outgoing state.
        /// </summary>
        internal static UInt32 ButtonFlag = 0;
        /// <summary>
        /// Held direction as 0-7, or 8 for none; when not 8 it replaces the direction code of the
        /// outgoing state, e.g. 0 becomes code 0x2 and 4 becomes 0x1.
        /// </summary>
        internal static UInt32 Hat = 8;
        /// <summary>
        /// Stick overrides, one byte per axis. 128 counts as not set, so a centred override lets
        /// the matching byte of the state word through instead.
        /// </summary>
        internal static UInt32 LX = 128;
        internal static UInt32 LY = 128;
        internal static UInt32 RX = 128;
        internal static UInt32 RY = 128;

        /// <summary>
        /// Both sticks centred, no button or direction.
        /// </summary>
        internal const UInt64 NeutralState = 0x8080808000000000;

        /// <summary>
        /// Last state given to KeyDataSend; all ones means none has been given yet.
        /// </summary>
        private static UInt64 keyFlagBuf = 0xFFFFFFFFFFFFFFFF;

        /// <summary>
        /// Latest merged state handed to the serial task, which compares it with its own snapshot
        /// to detect changes.
        /// </summary>
        private static UInt64 keyFlagBuffer = 0;
        /// <summary>
        /// Pending keyboard event for the serial task: key code in the low byte, kind flags at
        /// 0x10000 (release), 0x20000 (special) and 0x40000 (release all). The task clears it after
        /// reading, so each event goes out once, and a second call before that replaces the first.
        /// </summary>
        private static UInt32 keyValue = 0;
        /// <summary>
        /// Set once the serial task exists, so later updates only refresh keyFlagBuffer.
        /// </summary>
        private static bool StartedTask = false;

        /// <summary>
        /// Sets 9600 baud, 8 data bits, no parity, one stop bit and no handshake before opening;
        /// the stream itself must already be in SerialPort.
        /// </summary>
        internal static void OpenSerial(string portName)
        {
            SerialPort.BaudRate = 9600;
            SerialPort.Parity = Parity.None;
            SerialPort.DataBits = 8;
            SerialPort.StopBits = StopBits.One;
            SerialPort.Handshake = Handshake.None;
            SerialPort.PortName = portName;

            SerialPort.Open();
        }

        internal static void SendButton(uint key)
        {
            // The mask drops bits 16-19, so the direction lives only in Hat. Example: key 0x60004
            // adds 0x4 to ButtonFlag and sets Hat to 1.
            ButtonFlag |= (key & 0xF0FFFF);
            // A key that has no direction nibble leaves Hat alone, so a held direction stays held.
            if ((key & 0xF0000) == 0x20000) Hat = 0;
            if ((key & 0xF0000) == 0x60000) Hat = 1;
            if ((key & 0xF0000) == 0x40000) Hat = 2;
            if ((key & 0xF0000) == 0x50000) Hat = 3;
            if ((key & 0xF0000) == 0x10000) Hat = 4;
            if ((key & 0xF0000) == 0x90000) Hat = 5;
            if ((key & 0xF0000) == 0x80000) Hat = 6;
            if ((key & 0xF0000) == 0xA0000) Hat = 7;
            KeyDataUpdate();
        }
        internal static void PressKeyboard(uint keyValue)
        {
            // Keyboard calls only stage keyValue; nothing is sent until the serial task polls it,
            // and the Bluetooth path never reads it.
            NxControllerInterface.keyValue = keyValue;
        }
        internal static void ReleaseKeyboard(uint keyValue)
        {
            // The serial task turns the 0x10000 flag into kind 2.
            NxControllerInterface.keyValue = keyValue | 0x10000;
        }
        internal static void PressSpecialKeyboard(uint keyValue)
        {
            // With a non-zero code the task reports kind 3 (1 for the code plus 2 for the special
            // flag).
            NxControllerInterface.keyValue = keyValue | 0x20000;
        }
        internal static void ReleaseSpecialKeyboard(uint keyValue)
        {
            // Both flags set, so the task reports kind 4 (2 for release plus 2 for special).
            NxControllerInterface.keyValue = keyValue | 0x30000;
        }
        internal static void AllReleaseKeyboard()
        {
            // No code, only the release-all flag; the task reports kind 5 and a zero code.
            keyValue = 0x40000;
        }
        internal static void ReleaseButton(uint key)
        {
            // Any key carrying a direction code resets Hat to 8 whatever direction was held, so
            // releasing one direction clears the held one.
            ButtonFlag &= ~(key & 0xF0FFFF);
            if ((key & 0xF0000) != 0) Hat = 8;
            KeyDataUpdate();
        }

        /// <summary>
        /// Stick setters store the override and resend at once; a value of 128 clears the override
        /// for that axis.
        /// </summary>
        internal static void SendStickR(uint h, uint v)
        {
            RX = h;
            RY = v;
            KeyDataUpdate();
        }
        internal static void SendStickL(uint h, uint v)
        {
            LX = h;
            LY = v;
            KeyDataUpdate();
        }

        /// <summary>
        /// Passes the file name straight to the native library without checking StartedBluetooth.
        /// </summary>
        internal static void SendAmiibo(String filename)
        {
            _sendAmiibo(filename);
        }

        internal static bool GetRumble()
        {
            // Without Bluetooth there is no native gamepad to ask, so no rumble is reported.
            if (!StartedBluetooth) return false;
            return _getRumble();
        }

        internal static void SendPadcolor(System.Drawing.Color pad_color, System.Drawing.Color button_color, System.Drawing.Color leftgrip_color, System.Drawing.Color rightgrip_color)
        {
            // Packs each colour as 0xBBGGRR with red in the low byte and alpha dropped; e.g.
            // R=0x12, G=0x34, B=0x56 gives 0x563412.
            uint new_pad_color = (uint)((pad_color.R) | (pad_color.G << 8) | (pad_color.B << 16));
            uint new_button_color = (uint)((button_color.R) | (button_color.G << 8) | (button_color.B << 16));
            uint new_leftgrip_color = (uint)((leftgrip_color.R) | (leftgrip_color.G << 8) | (leftgrip_color.B << 16));
            uint new_rightgrip_color = (uint)((rightgrip_color.R) | (rightgrip_color.G << 8) | (rightgrip_color.B << 16));
            _sendPadcolor(new_pad_color, new_button_color, new_leftgrip_color, new_rightgrip_color);
        }

        /// <summary>
        /// Sends an explicit state without storing it in keyFlagBuf. Bluetooth wins over serial;
        /// with neither running the update is dropped.
        /// </summary>
        internal static void KeyDataUpdate(UInt64 keyFlag)
        {
            if (StartedBluetooth)
            {
                _btKeyDataUpdate(keyFlag);
                return;
            }
            if (SerialPort == null || !SerialPort.IsOpen) return;
            _serKeyDataUpdate(keyFlag);
        }

        /// <summary>
        /// Resends the last state passed to KeyDataSend merged with the current statics. Button and
        /// stick calls use this to update without a full keyFlag. Before the first KeyDataSend,
        /// keyFlagBuf still holds its all-ones marker, which is no state, so the neutral one is
        /// merged instead.
        /// </summary>
        internal static void KeyDataUpdate()
        {
            UInt64 keyFlag = keyFlagBuf == 0xFFFFFFFFFFFFFFFF ? NeutralState : keyFlagBuf;
            if (StartedBluetooth)
            {
               _btKeyDataUpdate(keyFlag);
                return;
            }
            if (SerialPort == null || !SerialPort.IsOpen) return;
            _serKeyDataUpdate(keyFlag);
        }

        /// <summary>
        /// Merges Hat, ButtonFlag and the stick overrides into the state and drives the native
        /// gamepad with one button call and two stick calls.
        /// </summary>
        private static void _btKeyDataUpdate(UInt64 keyFlag)
        {
            if (Hat != 8)
            {
                // Clears the word's own direction so the Hat code replaces it rather than being
                // ORed into it.
                keyFlag &= 0xFFFFFFFFFFF0FFFF;
                if (Hat == 0) keyFlag |= 0x020000;
                if (Hat == 1) keyFlag |= 0x060000;
                if (Hat == 2) keyFlag |= 0x040000;
                if (Hat == 3) keyFlag |= 0x050000;
                if (Hat == 4) keyFlag |= 0x010000;
                if (Hat == 5) keyFlag |= 0x090000;
                if (Hat == 6) keyFlag |= 0x080000;
                if (Hat == 7) keyFlag |= 0x0A0000;
            }

            // Only the low 24 bits carry buttons and direction; the cast and mask also drop the
            // stick bytes.
            _sendButton((UInt32)(keyFlag | ButtonFlag) & 0xFFFFFF);
            // High byte is horizontal, low byte vertical; an override replaces only its own byte.
            UInt64 l = ((keyFlag >> 32) & 0xFFFF);
            if (LX != 128)
            {
                l &= 0xFF;
                l |= (LX << 8);
            }
            if (LY != 128)
            {
                l &= 0xFF00ul;
                l |= (LY);
            }
            // Scales 0-255 to 0-4095 (the factor is 4095/255) and inverts vertical. Example: 128
            // gives 2055, so lh is 2055 and lv is 4095-2055 = 2040.
            UInt32 lv = (UInt32)((l & 0xFFul) * 16.058823529411764);
            lv = 4095 - lv;
            UInt32 lh = (UInt32)(((l >> 8) & 0xFFul) * 16.058823529411764);

            UInt64 r = ((keyFlag >> 48) & 0xFFFF);
            if (RX != 128)
            {
                r &= 0xFF;
                r |= (RX << 8);
            }
            if (RY != 128)
            {
                r &= 0xFF00ul;
                r |= (RY);
            }
            UInt32 rv = (UInt32)((r & 0xFFul) * 16.058823529411764);
            rv = 4095 - rv;
            UInt32 rh = (UInt32)(((r >> 8) & 0xFFul) * 16.058823529411764);

            _sendStickL(lh, lv);
            _sendStickR(rh, rv);
        }

        /// <summary>
        /// Builds a text line instead of the binary frame: buttons as four hex digits, then hat and
        /// the four stick axes as two digits each, ending in a carriage return.
        /// </summary>
        private static void _serKeyDataUpdateLine(UInt64 keyFlag)
        {
            keyFlag |= ButtonFlag;
            if (Hat != 8)
            {
                keyFlag &= 0xFFF0FFFF;
                if (Hat == 0) keyFlag |= 0x020000;
                if (Hat == 1) keyFlag |= 0x060000;
                if (Hat == 2) keyFlag |= 0x040000;
                if (Hat == 3) keyFlag |= 0x050000;
                if (Hat == 4) keyFlag |= 0x010000;
                if (Hat == 5) keyFlag |= 0x090000;
                if (Hat == 6) keyFlag |= 0x080000;
                if (Hat == 7) keyFlag |= 0x0A0000;
            }
            string line = "";
            uint b1 = 0;
            uint b2 = 0;
            uint lv = 0x80;
            uint lh = 0x80;
            uint rh = 0x80;
            uint rv = 0x80;
            // Remaps state bits to the wire's button layout, e.g. 0x8 to 4, 0x2 to 8, 0x800000 to
            // 0x40, and 0x800 and 0x400 swapped.
            if ((keyFlag & 0x8) != 0) b1 |= 4;
            if ((keyFlag & 0x4) != 0) b1 |= 2;
            if ((keyFlag & 0x2) != 0) b1 |= 8;
            if ((keyFlag & 0x1) != 0) b1 |= 1;

            if ((keyFlag & 0x800000) != 0) b1 |= 0x40;
            if ((keyFlag & 0x80) != 0) b1 |= 0x80;
            if ((keyFlag & 0x400000) != 0) b1 |= 0x10;
            if ((keyFlag & 0x40) != 0) b1 |= 0x20;

            if ((keyFlag & 0x200) != 0) b1 |= 0x200;
            if ((keyFlag & 0x100) != 0) b1 |= 0x100;

            if ((keyFlag & 0x1000) != 0) b1 |= 0x1000;
            if ((keyFlag & 0x2000) != 0) b1 |= 0x2000;
            if ((keyFlag & 0x800) != 0) b1 |= 0x400;
            if ((keyFlag & 0x400) != 0) b1 |= 0x800;

            // Direction code to hat 0-7; an empty nibble gives 8, and a nibble not in the table
            // leaves 0.
            if ((keyFlag & 0xF0000) == 0x20000) b2 |= 0;
            if ((keyFlag & 0xF0000) == 0x60000) b2 |= 1;
            if ((keyFlag & 0xF0000) == 0x40000) b2 |= 2;
            if ((keyFlag & 0xF0000) == 0x50000) b2 |= 3;
            if ((keyFlag & 0xF0000) == 0x10000) b2 |= 4;
            if ((keyFlag & 0xF0000) == 0x90000) b2 |= 5;
            if ((keyFlag & 0xF0000) == 0x80000) b2 |= 6;
            if ((keyFlag & 0xF0000) == 0xA0000) b2 |= 7;
            if ((keyFlag & 0xF0000) == 0x00) b2 |= 8;

            // Shifts the buttons up two bits and sets the low two, so a lone 0x8 (wire 4) is
            // written as 0013.
            b1 <<= 2;
            b1 += 3;

            // Bits 24-31 are digital stick directions forcing 0 or 0xFF on an axis; otherwise the
            // static override is used as is, and the word's stick bytes are not read.
            if ((keyFlag & 0x01000000) != 0) lv = 0;
            else if ((keyFlag & 0x02000000) != 0) lv = 0xFF;
            else lv = LY;
            if ((keyFlag & 0x04000000) != 0) lh = 0xFF;
            else if ((keyFlag & 0x08000000) != 0) lh = 0;
            else lh = LX;
            if ((keyFlag & 0x10000000) != 0) rv = 0;
            else if ((keyFlag & 0x20000000) != 0) rv = 0xFF;
            else rv = RY;
            if ((keyFlag & 0x40000000) != 0) rh = 0xFF;
            else if ((keyFlag & 0x80000000) != 0) rh = 0;
            else rh = RX;

            line = String.Format("{0:X4} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2}\r", b1, b2, lh, lv, rh, rv);
            SerialPort.Write(line);
        }

        /// <summary>
        /// Publishes the state and starts the background writer on first use; the writer then runs
        /// for the life of the process and reads the shared statics directly, so callers never
        /// write to the port themselves.
        /// </summary>
        private static void _serKeyDataUpdate(UInt64 keyFlag)
        {
            keyFlagBuffer = keyFlag;
            if (!StartedTask)
                {
                StartedTask = true;
                Task.Factory.StartNew(() =>
                {
                    // Frame: 0xAB, two button bytes, hat, left horizontal, left vertical, right
                    // horizontal, right vertical, keyboard kind, key code, and a final byte that
                    // stays 0.
                    byte[] buf = new byte[] { 0xAB, 0x00, 0x00, 0x0F, 0x80, 0x80, 0x0F, 0x80, 0x80, 0x08, 0x00 };
                    // Snapshot of what was last sent; the first pass compares against the neutral
                    // state.
                    UInt64 fbuf = NeutralState;
                    UInt32 button = 0;
                    UInt32 hat = 8;
                    UInt32 lx = 128;
                    UInt32 ly = 128;
                    UInt32 rx = 128;
                    UInt32 ry = 128;
                    uint kv = 0;

                    while (true)
                    {
                        try
                        {
                            while (SerialPort != null && SerialPort.IsOpen)
                            {
                                // Sends only when the state word, a stick, ButtonFlag, Hat or a
                                // pending key differs from the snapshot; otherwise polls again
                                // after 1 ms.
                                if (fbuf == keyFlagBuffer
                                    && keyValue == 0
                                    && lx == LX
                                    && ly == LY
                                    && rx == RX
                                    && ry == RY
                                    && button == ButtonFlag
                                    && hat == Hat)
                                {
                                    System.Threading.Thread.Sleep(1);
                                    continue;
                                }
                                fbuf = keyFlagBuffer;
                                lx = LX;
                                ly = LY;
                                rx = RX;
                                ry = RY;
                                kv = keyValue;
                                button = ButtonFlag;
                                hat = Hat;
                                // Clearing keyValue marks the key event consumed so it goes out in
                                // one frame only.
                                keyValue = 0;

                                ulong keyFlag = fbuf | ButtonFlag;

                                if (Hat != 8)
                                {
                                    keyFlag &= 0xFFFFFFFFFFF0FFFF;
                                    if (Hat == 0) keyFlag |= 0x020000;
                                    if (Hat == 1) keyFlag |= 0x060000;
                                    if (Hat == 2) keyFlag |= 0x040000;
                                    if (Hat == 3) keyFlag |= 0x050000;
                                    if (Hat == 4) keyFlag |= 0x010000;
                                    if (Hat == 5) keyFlag |= 0x090000;
                                    if (Hat == 6) keyFlag |= 0x080000;
                                    if (Hat == 7) keyFlag |= 0x0A0000;
                                }

                                uint _b1 = 0;
                                uint _b2 = 0;
                                if ((keyFlag & 0x8) != 0) _b1 |= 4;
                                if ((keyFlag & 0x4) != 0) _b1 |= 2;
                                if ((keyFlag & 0x2) != 0) _b1 |= 8;
                                if ((keyFlag & 0x1) != 0) _b1 |= 1;

                                if ((keyFlag & 0x800000) != 0) _b1 |= 0x40;
                                if ((keyFlag & 0x80) != 0) _b1 |= 0x80;
                                if ((keyFlag & 0x400000) != 0) _b1 |= 0x10;
                                if ((keyFlag & 0x40) != 0) _b1 |= 0x20;

                                if ((keyFlag & 0x200) != 0) _b1 |= 0x200;
                                if ((keyFlag & 0x100) != 0) _b1 |= 0x100;

                                if ((keyFlag & 0x1000) != 0) _b1 |= 0x1000;
                                if ((keyFlag & 0x2000) != 0) _b1 |= 0x2000;
                                if ((keyFlag & 0x800) != 0) _b1 |= 0x400;
                                if ((keyFlag & 0x400) != 0) _b1 |= 0x800;
                                // Starts from Hat, then a recognised direction code in the word
                                // overrides it; with Hat at 8 and no code, the frame carries 8.
                                _b2 = Hat;
                                if ((keyFlag & 0xF0000) == 0x20000) _b2 = 0;
                                if ((keyFlag & 0xF0000) == 0x60000) _b2 = 1;
                                if ((keyFlag & 0xF0000) == 0x40000) _b2 = 2;
                                if ((keyFlag & 0xF0000) == 0x50000) _b2 = 3;
                                if ((keyFlag & 0xF0000) == 0x10000) _b2 = 4;
                                if ((keyFlag & 0xF0000) == 0x90000) _b2 = 5;
                                if ((keyFlag & 0xF0000) == 0x80000) _b2 = 6;
                                if ((keyFlag & 0xF0000) == 0xA0000) _b2 = 7;

                                // The shift and +3 match the text line's layout, but buf[1] and
                                // buf[2] shift back, so the frame holds the remapped bits 0-7 and
                                // 8-15 unchanged.
                                _b1 <<= 2;
                                _b1 += 3;

                                // Unlike the Bluetooth path, axes stay 0-255 and vertical is not
                                // inverted; any override other than 128 replaces the word's byte.
                                UInt64 l = ((keyFlag >> 32) & 0xFFFF);
                                uint _lv = (uint)(l & 0xFFul);
                                uint _lh = (uint)(l >> 8);
                                UInt64 r = ((keyFlag >> 48) & 0xFFFF);
                                uint _rv = (uint)(r & 0xFFul);
                                uint _rh = (uint)(r >> 8);
                                if (LX != 128)
                                {
                                    _lh = LX;
                                }
                                if (LY != 128)
                                {
                                    _lv = LY;
                                }
                                if (RX != 128)
                                {
                                    _rh = RX;
                                }
                                if (RY != 128)
                                {
                                    _rv = RY;
                                }
                                // Keyboard kind: 0 no event, 1 press, 2 release, 3 special press,
                                // 4 special release, 5 release all. Example: 0x30041 gives 1, then
                                // 2, then 4.
                                int _kv = 0;
                                if ((kv & 0xFF) != 0) _kv = 1;
                                if ((kv & 0x10000) != 0) _kv = 2;
                                if ((kv & 0x20000) != 0) _kv += 2;
                                if ((kv & 0x40000) != 0) _kv = 5;
                                kv &= 0xFF;

                                buf[1] = (byte)((_b1 >> 2) & 0xFF);
                                buf[2] = (byte)((_b1 >> 10) & 0xFF);
                                buf[3] = (byte)_b2;
                                buf[4] = (byte)_lh;
                                buf[5] = (byte)_lv;
                                buf[6] = (byte)_rh;
                                buf[7] = (byte)_rv;
                                buf[8] = (byte)_kv;
                                buf[9] = (byte)kv;
                                kv = 0;

                                SerialPort.Write(buf, 0, 11);
                                // Limits output to about one frame per 10 ms.
                                System.Threading.Thread.Sleep(10);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // A closed or missing port, or any exception inside the loop, lands here;
                        // the task waits 50 ms and retries, so reopening the port resumes output.
                        System.Threading.Thread.Sleep(50);
                    }
                });
            }
        }

        /// <summary>
        /// Full-state entry point: stores the word for later partial updates by KeyDataUpdate() and
        /// sends it, skipping a word equal to the stored one, including the all-ones marker itself.
        /// </summary>
        internal static void KeyDataSend(UInt64 keyFlag)
        {
            if (keyFlagBuf == keyFlag) return;
            keyFlagBuf = keyFlag;
            KeyDataUpdate(keyFlag);
        }
    }
}
