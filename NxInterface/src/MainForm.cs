/*
 * Builds the borderless main window and wires its buttons to the controller link in
 * NxControllerInterface and to the macro globals in NxCommand. Connecting opens a SerialPortStream
 * or starts the Bluetooth gamepad, and either link sends the neutral state first. A macro .cs file
 * is compiled in memory and its entry point is run on a background thread, with a second thread
 * that aborts it once NxCommand.ExitFlag is set. A capture thread keeps NxCommand.CurrentFrame
 * filled for macros, and a keyboard hook forwards keys while it is switched on. Closing the form
 * unhooks the keyboard, stops the macro and shuts the gamepad down.
 */
using System;
using System.CodeDom.Compiler;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BZComponent;
using CalmeDor.Utilities;
using Microsoft.CSharp;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using RJCP.IO.Ports;

namespace NxInterface
{
    /// <summary>
    /// The main window: title-bar buttons, the serial and Bluetooth links, macros, capture and
    /// keyboard forwarding. Settings come from the program's config file (App.config).
    /// </summary>
    internal class MainForm : FormEx
    {
        /// <summary>
        /// Modifier and Windows keys: their codes go to the Special press and release calls rather
        /// than the ordinary keyboard ones.
        /// </summary>
        private static readonly Keys[] SpecialKeys = { Keys.ShiftKey, Keys.LShiftKey, Keys.RShiftKey, Keys.ControlKey, Keys.LControlKey, Keys.RControlKey, Keys.Menu, Keys.LMenu, Keys.RMenu, Keys.LWin, Keys.RWin };

        internal readonly CloseButton closeButton = new CloseButton();
        internal readonly MaxButton maxButton = new MaxButton();
        internal readonly MinButton minButton = new MinButton();
        internal readonly ComboBoxEx portBox = new ComboBoxEx { ContentsCheck = false };
        internal readonly ComboBoxEx macroBox = new ComboBoxEx { ContentsCheck = false };
        internal readonly ButtonEx keyboardButton = new ButtonEx();
        internal readonly Label statusLabel = new Label();
        /// <summary>
        /// At most one macro runs at a time; RunMacro refuses to start while this thread is alive.
        /// </summary>
        private Thread macroThread;
        /// <summary>
        /// Non-null exactly while forwarding is on; the keyboard button's toggle reads this to
        /// decide the new state.
        /// </summary>
        private KeyboardHook keyboardHook;

        public MainForm()
        {
            Text = "NxInterface";
            ClientSize = new System.Drawing.Size(420, 170);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new GhostLabel { Text = Text, Location = new System.Drawing.Point(8, 8), AutoSize = true });
            // Buttons are laid out right to left from the client width: with 420, close sits at x
            // = 390, max at 360 and min at 330, each 30 by 30.
            int right = ClientSize.Width;
            foreach (Label button in new Label[] { closeButton, maxButton, minButton })
            {
                right -= 30;
                button.SetBounds(right, 0, 30, 30);
                button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                Controls.Add(button);
            }
            closeButton.PForm = maxButton.PForm = minButton.PForm = this;
            closeButton.DrawButton();
            maxButton.DrawButton();
            minButton.DrawButton();
            closeButton.Click += (sender, e) => Close();
            maxButton.Click += (sender, e) =>
            {
                // This reads FormEx.WindowState, which on Mono returns the state last set, so the
                // toggle still flips back after a maximize there.
                WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
                maxButton.DrawButton();
            };
            minButton.Click += (sender, e) => WindowState = FormWindowState.Minimized;

            portBox.SetBounds(8, 40, 240, 21);
            // Port names are read once, at construction; the connect button uses portBox.Text, not
            // the selected item.
            portBox.Items.AddRange(System.IO.Ports.SerialPort.GetPortNames());
            macroBox.SetBounds(8, 72, 240, 21);
            Controls.AddRange(new Control[] { portBox, macroBox,
                NewButton("接続", 256, 40, 75, () => ConnectSerial(portBox.Text)),
                NewButton("Bluetooth", 337, 40, 75, StartBluetooth),
                NewButton("...", 256, 72, 30, BrowseMacro),
                NewButton("実行", 292, 72, 58, () => RunMacro(macroBox.Text)),
                NewButton("停止", 354, 72, 58, StopMacro) });
            keyboardButton.SetBounds(8, 104, 150, 23);
            keyboardButton.Text = "キーボード OFF";
            keyboardButton.Click += (sender, e) => SetKeyboardForwarding(keyboardHook == null);
            statusLabel.SetBounds(8, 134, 404, 32);
            Controls.AddRange(new Control[] { keyboardButton, statusLabel });

            NxCommand.LineNotifyToken = Setting("LineNotifyToken");
            // A missing URL key keeps NxCommand's existing value, whereas a missing token becomes
            // an empty string through Setting.
            NxCommand.LineNotifyUrl = ConfigurationManager.AppSettings["LineNotifyUrl"] ?? NxCommand.LineNotifyUrl;
            // SaveCapture writes under ./Captures and IsContainTemplate reads under ./Template.
            Directory.CreateDirectory("Captures");
            Directory.CreateDirectory("Template");
            StartCapture(Setting("CaptureSource"));
        }

        /// <summary>
        /// A key absent from the config gives an empty string rather than null.
        /// </summary>
        private static string Setting(string key) => ConfigurationManager.AppSettings[key] ?? "";

        private static ButtonEx NewButton(string text, int x, int y, int width, Action click)
        {
            ButtonEx button = new ButtonEx { Text = text };
            button.SetBounds(x, y, width, 23);
            button.Click += (sender, e) => click();
            return button;
        }

        /// <summary>
        /// Called from the capture, macro and watcher threads as well as the UI thread. Off the UI
        /// thread the label is set through BeginInvoke. Before the window handle exists the label
        /// is set directly. The text always goes to the console as well.
        /// </summary>
        private void ShowStatus(string text)
        {
            Console.WriteLine(text);
            if (InvokeRequired && IsHandleCreated)
            {
                BeginInvoke((Action)(() => statusLabel.Text = text));
            }
            else
            {
                statusLabel.Text = text;
            }
        }

        internal bool ConnectSerial(string port)
        {
            try
            {
                // The old port is closed before a new SerialPortStream replaces it; any exception
                // from closing or opening ends here with false, and no neutral state is sent.
                NxControllerInterface.SerialPort?.Close();
                NxControllerInterface.SerialPort = new SerialPortStream();
                NxControllerInterface.OpenSerial(port);
            }
            catch (Exception ex)
            {
                ShowStatus("接続できません: " + ex.Message);
                return false;
            }
            // keyFlagBuf starts as all ones, so the neutral state goes out first and the first
            // press sends only its own bits.
            NxControllerInterface.KeyDataSend(NxControllerInterface.NeutralState);
            ShowStatus("接続しました: " + port);
            return true;
        }

        internal void StartBluetooth()
        {
            NxControllerInterface.StartGamepad();
            // This flag makes OnFormClosed call ShutdownGamepad.
            NxControllerInterface.StartedBluetooth = true;
            NxControllerInterface.KeyDataSend(NxControllerInterface.NeutralState);
            // Colours are HTML-style strings from the config; a missing key gives "", which
            // ColorTranslator.FromHtml turns into Color.Empty.
            NxControllerInterface.SendPadcolor(ColorTranslator.FromHtml(Setting("PadColor")), ColorTranslator.FromHtml(Setting("ButtonColor")),
                ColorTranslator.FromHtml(Setting("LeftGripColor")), ColorTranslator.FromHtml(Setting("RightGripColor")));
            ShowStatus("Bluetooth を開始しました");
        }

        private void BrowseMacro()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "C# (*.cs)|*.cs" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    macroBox.Text = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// Compiles the macro file against the program and runs its Main on its own thread. A
        /// compile error is shown and nothing runs.
        /// </summary>
        internal bool RunMacro(string path)
        {
            if (macroThread != null && macroThread.IsAlive)
            {
                ShowStatus("マクロは実行中です");
                return false;
            }
            CompilerResults results;
            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerParameters parameters = new CompilerParameters { GenerateInMemory = true, GenerateExecutable = true };
                // Besides four framework libraries, the macro is compiled against this program's
                // own assembly (the one holding NxCommand) and OpenCvSharp's, so it can call their
                // types.
                parameters.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Core.dll", "System.Drawing.dll", "System.Windows.Forms.dll", typeof(NxCommand).Assembly.Location, typeof(Mat).Assembly.Location });
                try
                {
                    results = provider.CompileAssemblyFromFile(parameters, path);
                }
                catch (Exception ex) when (ex is IOException || ex is ArgumentException)
                {
                    ShowStatus("マクロを読めません: " + ex.Message);
                    return false;
                }
            }
            if (results.Errors.HasErrors)
            {
                // Only errors are listed, not warnings, one per line as "file(line): text".
                ShowStatus(string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => $"{Path.GetFileName(e.FileName)}({e.Line}): {e.ErrorText}")));
                return false;
            }
            MethodInfo main = results.CompiledAssembly.EntryPoint;
            if (main == null)
            {
                ShowStatus("Main がありません: " + path);
                return false;
            }
            // Cleared before the thread starts, so a flag left set by an earlier run cannot end
            // this one at once.
            NxCommand.ExitFlag = false;
            macroThread = new Thread(() =>
            {
                try
                {
                    // Main is given an empty string array when it declares a parameter, and
                    // nothing otherwise.
                    main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { new string[0] });
                }
                catch (TargetInvocationException ex) when (!(ex.InnerException is ThreadAbortException))
                {
                    ShowStatus("マクロのエラー: " + ex.InnerException.Message);
                }
            }) { IsBackground = true };
            macroThread.Start();
            // The watcher is handed this thread object, so it follows this run even if macroThread
            // is reassigned later.
            new Thread(WatchMacro) { IsBackground = true }.Start(macroThread);
            ShowStatus("実行中: " + Path.GetFileName(path));
            return true;
        }

        /// <summary>
        /// The macro's Exit() sets ExitFlag and spins: the thread is ended here, and the flag
        /// cleared for the next run.
        /// </summary>
        private void WatchMacro(object thread)
        {
            Thread macro = (Thread)thread;
            // Polls every 10 ms; after an abort the loop finds the thread dead and leaves.
            while (macro.IsAlive)
            {
                if (NxCommand.ExitFlag)
                {
                    macro.Abort();
                    macro.Join();
                    // Cleared only after Join, so the flag stays set until the macro thread has
                    // really ended.
                    NxCommand.ExitFlag = false;
                }
                Thread.Sleep(10);
            }
            // Reported on every end of the macro: a normal return, an error, Exit or StopMacro.
            ShowStatus("マクロが終了しました");
        }

        internal void StopMacro()
        {
            if (macroThread != null && macroThread.IsAlive)
            {
                macroThread.Abort();
                // Join waits for the abort to finish, so that when this returns IsAlive is false
                // and a new macro may start.
                macroThread.Join();
            }
        }

        /// <summary>
        /// Puts every frame of the capture source (a device index, or a video file or image
        /// sequence, which starts again at its end) into NxCommand.CurrentFrame.
        /// </summary>
        internal void StartCapture(string captureSource)
        {
            new Thread(() => CaptureLoop(captureSource)) { IsBackground = true }.Start();
        }

        private void CaptureLoop(string captureSource)
        {
            try
            {
                // A whole number such as "0" opens that capture device; any other text is handed
                // to VideoCapture as a file name.
                bool device = int.TryParse(captureSource, out int index);
                using (VideoCapture capture = device ? new VideoCapture(index) : new VideoCapture(captureSource))
                using (Mat frame = new Mat())
                {
                    // If the source cannot be opened the loop never runs and CurrentFrame keeps
                    // its previous value.
                    if (!capture.IsOpened())
                    {
                        ShowStatus("キャプチャを開けません: " + captureSource);
                        return;
                    }
                    // Runs until the form is disposed; being a background thread, it also ends
                    // with the process.
                    while (!IsDisposed)
                    {
                        // A failed read or an empty frame rewinds to frame 0, which restarts a
                        // file at its end, then waits 30 ms before trying again.
                        if (!capture.Read(frame) || frame.Empty())
                        {
                            capture.Set(VideoCaptureProperties.PosFrames, 0);
                            Thread.Sleep(30);
                            continue;
                        }
                        // Each frame becomes a new Bitmap; the previous one is disposed only after
                        // the swap, so one frame bitmap is kept at a time.
                        Bitmap old = NxCommand.CurrentFrame;
                        NxCommand.CurrentFrame = frame.ToBitmap();
                        old?.Dispose();
                        // A file is paced at 33 ms a frame, about 30 frames a second, while a
                        // device is read as fast as it delivers.
                        Thread.Sleep(device ? 0 : 33);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowStatus("キャプチャ: " + ex.Message);
            }
        }

        /// <summary>
        /// While on, every key goes to the console; switching off releases them all.
        /// </summary>
        internal void SetKeyboardForwarding(bool on)
        {
            // Asking for the state already in force changes nothing but the button text.
            if (on && keyboardHook == null)
            {
                keyboardHook = new KeyboardHook();
                keyboardHook.KeyboardHooked += ForwardKey;
            }
            else if (!on && keyboardHook != null)
            {
                keyboardHook.Dispose();
                keyboardHook = null;
                // All keys are released after unhooking, so a key held down when forwarding stops
                // is not left pressed.
                NxControllerInterface.AllReleaseKeyboard();
            }
            keyboardButton.Text = on ? "キーボード ON" : "キーボード OFF";
        }

        private static void ForwardKey(object sender, KeyboardHookedEventArgs e)
        {
            // Only the low byte of the key code is sent: modifier flags above it, such as
            // Keys.Shift (0x10000), are masked off, while Keys.A (0x41) stays 0x41.
            uint key = (uint)e.KeyCode & 0xFF;
            // Matched on the full KeyCode, before masking.
            bool special = SpecialKeys.Contains(e.KeyCode);
            if (e.UpDown == KeyboardUpDown.Down)
            {
                if (special) NxControllerInterface.PressSpecialKeyboard(key); else NxControllerInterface.PressKeyboard(key);
            }
            else
            {
                if (special) NxControllerInterface.ReleaseSpecialKeyboard(key); else NxControllerInterface.ReleaseKeyboard(key);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Unhooks and releases the keyboard, stops the macro, then shuts the gamepad down only
            // if StartBluetooth ran.
            SetKeyboardForwarding(false);
            StopMacro();
            if (NxControllerInterface.StartedBluetooth)
            {
                NxControllerInterface.ShutdownGamepad();
                NxControllerInterface.StartedBluetooth = false;
            }
            base.OnFormClosed(e);
        }
    }
}
