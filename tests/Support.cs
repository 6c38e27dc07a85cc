using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NxInterface;
using Xunit;

// The program's link state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The far end of the serial link: a socat pty pair; the program writes A, the test reads
    /// 11-byte packets from B. One link for the whole run, connected through the main window.
    /// </summary>
    internal sealed class SerialLink
    {
        private static readonly Lazy<SerialLink> shared = new Lazy<SerialLink>(() => new SerialLink());
        private readonly BlockingCollection<byte[]> packets = new BlockingCollection<byte[]>();
        internal readonly MainForm Form;

        internal static SerialLink Shared => shared.Value;

        private SerialLink()
        {
            string dir = Path.Combine(Path.GetTempPath(), "nxlink" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(dir);
            Process socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={dir}/A pty,raw,echo=0,link={dir}/B") { UseShellExecute = false });
            EventHandler stop = (s, e) => socat.Kill();
            AppDomain.CurrentDomain.ProcessExit += stop;
            AppDomain.CurrentDomain.DomainUnload += stop;
            for (int i = 0; i < 100 && !File.Exists(dir + "/B"); i++) Thread.Sleep(50);
            FileStream far = new FileStream(dir + "/B", FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            new Thread(() =>
            {
                while (true)
                {
                    byte[] packet = new byte[11];
                    for (int n = 0; n < 11;) n += far.Read(packet, n, 11 - n);
                    packets.Add(packet);
                }
            }) { IsBackground = true }.Start();
            Form = new MainForm();
            Assert.True(Form.ConnectSerial(dir + "/A"));
        }

        /// <summary>
        /// Serial mode, with no packets left over from earlier tests.
        /// </summary>
        internal static SerialLink Ready()
        {
            SerialLink link = Shared;
            NxControllerInterface.StartedBluetooth = false;
            Thread.Sleep(60);
            while (link.packets.TryTake(out _)) { }
            return link;
        }

        internal byte[] Next()
        {
            Assert.True(packets.TryTake(out byte[] packet, 3000), "no packet");
            Assert.Equal(0xAB, packet[0]);
            return packet;
        }

        /// <summary>
        /// Bytes 1 to 9 of the next packet as hex, e.g. "04 00 08 80 80 80 80 00 00".
        /// </summary>
        internal string NextHex() => BitConverter.ToString(Next(), 1, 9).Replace('-', ' ');

        internal bool Quiet(int ms) => !packets.TryTake(out _, ms);
    }

    internal static class Native
    {
        [DllImport("libbtkeyLib.so")]
        private static extern int btkey_take_log(StringBuilder buf, int size);

        [DllImport("libbtkeyLib.so")]
        internal static extern void btkey_set_rumble(int on);

        [DllImport("libuser32stub.so")]
        internal static extern IntPtr user32stub_feed_key(int msg, int vk);

        /// <summary>
        /// The btkeyLib calls recorded since the last take, one a line.
        /// </summary>
        internal static string[] TakeBluetoothLog()
        {
            StringBuilder buf = new StringBuilder(65536);
            btkey_take_log(buf, buf.Capacity);
            return buf.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static void KeyDown(Keys key) => user32stub_feed_key(0x100, (int)key);

        internal static void KeyUp(Keys key) => user32stub_feed_key(0x101, (int)key);
    }

    internal static class UI
    {
        // As the program's start does, before any window shows.
        static UI() => MonoSupport.MonoPaintFilter.Register();

        internal static void Pump(int ms = 300)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Calls a protected handler, e.g. OnClick, as the control's own message handling does.
        /// </summary>
        internal static void Raise(Control control, string handler, EventArgs e)
        {
            MethodInfo method = null;
            for (Type type = control.GetType(); method == null; type = type.BaseType)
                method = type.GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            method.Invoke(control, new object[] { e });
        }

        internal static void Click(Control control) => Raise(control, "OnClick", EventArgs.Empty);

        /// <summary>
        /// Sends a message through the control's WndProc and returns its result.
        /// </summary>
        internal static IntPtr Send(Control control, int msg, IntPtr wParam, IntPtr lParam)
        {
            Message m = Message.Create(control.Handle, msg, wParam, lParam);
            MethodInfo wndProc = control.GetType().GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            object[] args = { m };
            wndProc.Invoke(control, args);
            return ((Message)args[0]).Result;
        }
    }
}
