/*
 * Tests the two notification paths of NxCommand. The LINE test starts a Python server on a free
 * loopback port, points LineNotifyUrl at it, and reads from the server's redirected output what it
 * prints for each part it receives. The toast test captures Console output.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using NxInterface;
using Xunit;

namespace Tests
{
    public class NotifyTests
    {
        [Fact]
        public void LineNotifyPostsTheTimedMessageAndImageWithTheToken()
        {
            // Binding to port 0 gets a free port from the system, and the listener stops so that
            // the server can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string script = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(script, "stubs/line_notify_server.py"))) script = Path.GetDirectoryName(script);
            Process server = Process.Start(new ProcessStartInfo("python3", $"{script}/stubs/line_notify_server.py --port {port} --token T0KEN --dir {dir}") { UseShellExecute = false, RedirectStandardOutput = true });
            BlockingCollection<string> lines = new BlockingCollection<string>();
            server.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
            server.BeginOutputReadLine();
            try
            {
                // The server's first line must start with "listening" within 5 s, before anything
                // is posted.
                Assert.True(lines.TryTake(out string ready, 5000) && ready.StartsWith("listening"));
                NxCommand.LineNotifyUrl = $"http://127.0.0.1:{port}/api/notify";
                NxCommand.LineNotifyToken = "";
                // With an empty token nothing is posted, so no line arrives within 500 ms.
                NxCommand.SendLineNotify("nothing");
                Assert.False(lines.TryTake(out _, 500));

                NxCommand.LineNotifyToken = "T0KEN";
                NxCommand.SendLineNotify("hello", new Bitmap(20, 10));
                Assert.True(lines.TryTake(out string image, 5000));
                Assert.True(lines.TryTake(out string message, 5000));
                // The message line is "message: ", then a time, then a literal backslash-n, then
                // the text.
                Assert.Matches(@"^message: \S.*\d\\nhello$", message);
                // The 9 skips "message: ", and 16 is those 9 plus the 7 characters of \nhello,
                // which leaves just the time to parse.
                Assert.True(DateTime.TryParse(message.Substring(9, message.Length - 16), out _));
                // The image line has a 7-character prefix before the path of the saved file.
                using (Bitmap posted = new Bitmap(image.Substring(7)))
                    Assert.Equal(new Size(20, 10), posted.Size);

                // An endpoint that refuses the connection fails the post, not the program.
                probe.Start();
                // A port taken and released again has no listener, so the connection is refused,
                // and the post must fail without an exception reaching the test.
                NxCommand.LineNotifyUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/api/notify";
                probe.Stop();
                NxCommand.SendLineNotify("unreachable");
            }
            finally
            {
                NxCommand.LineNotifyToken = "";
                server.Kill();
            }
        }

        [Fact]
        public void ToastShowsTextWithMarkupCharactersUnchanged()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The ampersand, angle bracket and quotes check that the text reaches the output
                // neither escaped nor cut.
                NxCommand.SendWindowsNotify("Tom & Jerry <3 \"quoted\" 'single'");
            }
            finally
            {
                Console.SetOut(console);
            }
            // The toast text appears after the program title and a bar.
            Assert.Contains("Nx Macro Controller | Tom & Jerry <3 \"quoted\" 'single'", output.ToString());
        }
    }
}
