// Stand-in for RJCP.IO.Ports.SerialPortStream (NuGet does not serve RJCP.SerialPortStream), with
// the members that NxInterface calls. Open sets the line with stty and writes the port's device
// file, which works for a real port and for a pseudo-terminal (Mono's own SerialPort cannot open
// a pty).
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace RJCP.IO.Ports
{
    public enum Parity { None, Odd, Even, Mark, Space }

    public enum StopBits { One, One5, Two }

    public enum Handshake { None, XOn, Rts, RtsXOn }

    public class SerialPortStream : IDisposable
    {
        private FileStream stream;

        public string PortName { get; set; }
        public int BaudRate { get; set; } = 9600;
        public int DataBits { get; set; } = 8;
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }
        public Handshake Handshake { get; set; }

        public bool IsOpen => stream != null;

        public void Open()
        {
            // Mark and Space parity fall through to even parity in this stub, whereas the library
            // sets those parities on the port.
            string parity = Parity == Parity.None ? "-parenb" : Parity == Parity.Odd ? "parenb parodd" : "parenb -parodd";
            // StopBits.One5 is sent here as two stop bits (cstopb), unlike the library, which
            // supports 1.5.
            string args = $"-F {PortName} {BaudRate} cs{DataBits} {parity} {(StopBits == StopBits.One ? "-" : "")}cstopb {(Handshake == Handshake.Rts || Handshake == Handshake.RtsXOn ? "" : "-")}crtscts {(Handshake == Handshake.XOn || Handshake == Handshake.RtsXOn ? "" : "-")}ixon raw";
            using (Process stty = Process.Start(new ProcessStartInfo("stty", args) { UseShellExecute = false, RedirectStandardError = true }))
            {
                string error = stty.StandardError.ReadToEnd();
                stty.WaitForExit();
                if (stty.ExitCode != 0)
                {
                    throw new IOException("stty " + args + ": " + error.Trim());
                }
            }
            stream = new FileStream(PortName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            FileStream s = stream ?? throw new InvalidOperationException("Port is closed");
            s.Write(buffer, offset, count);
            s.Flush();
        }

        public void Write(string text) => Write(Encoding.ASCII.GetBytes(text), 0, text.Length);

        public void Close()
        {
            stream?.Dispose();
            stream = null;
        }

        public void Dispose() => Close();
    }
}
