/*
 * Static helpers for macro scripts that drive a game controller through NxControllerInterface,
 * look for template images in the latest captured video frame, and send notifications. Input
 * follows a hold-then-release pattern: Hold writes button masks, hat or stick values; Press wraps
 * Hold, a timed Wait, HoldEnd and a trailing Wait; and PressRepeat loops Press with an interval
 * between presses. Image checks take a clone of the shared CurrentFrame under lockObject, can
 * convert both images to grayscale, and score them with OpenCV normalized-correlation template
 * matching. Notifications go out as a Windows toast, or as a multipart POST to LineNotifyUrl,
 * which is sent only when LineNotifyToken is non-empty.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using System.Threading;
using System.Diagnostics;

using System.Net.Http;
using System.Net.Http.Headers;
using Windows.UI.Notifications;
using Windows.Data.Xml.Dom;

namespace NxInterface
{
    public static class NxCommand
    {

        /// <summary>
        /// Frame shared between whatever stores frames and the readers here; reach it through
        /// CurrentFrame or GetCapture so that access happens under lockObject.
        /// </summary>
        internal static Bitmap _currentFrame = null;
        /// <summary>
        /// Monitor used by CurrentFrame and GetCapture. GetCapture reads CurrentFrame while already
        /// holding it, which works because a C# lock is reentrant on the same thread.
        /// </summary>
        internal static Object lockObject = new Object();
        /// <summary>
        /// Set to true by Exit; nothing in this class reads it.
        /// </summary>
        internal static bool ExitFlag = false;
        /// <summary>
        /// Bearer token for LINE Notify; while it is empty, SendLineNotify returns without sending
        /// anything.
        /// </summary>
        internal static string LineNotifyToken = "";
        internal static string LineNotifyUrl = "https://notify-api.line.me/api/notify";

        /// <summary>
        /// Getter and setter both lock lockObject. The setter stores the reference as given and
        /// does not dispose the previous bitmap, and the getter returns that same shared object.
        /// Readers that keep, draw on or dispose a frame should use GetCapture, which clones it.
        /// </summary>
        internal static Bitmap CurrentFrame
        {
            get
            {
                lock (lockObject)
                {
                    return _currentFrame;
                }
            }
            set
            {
                lock (lockObject)
                {
                    _currentFrame = value;
                }
            }
        }

        public static bool IsBluetooth()
        {
            return NxControllerInterface.StartedBluetooth;
        }

        public static string GetLineNotifyToken()
        {
            return LineNotifyToken;
        }


        /// <summary>
        /// Builds a toast XML payload with a fixed title line and the given text as the body, loads
        /// it into a WinRT XmlDocument, and shows it through a notifier created for a fixed
        /// application id. The text passes through SecurityElement.Escape so that characters such
        /// as &lt; or &amp; in it cannot break the XML that LoadXml parses.
        /// </summary>
        public static void SendWindowsNotify(string text)
        {
            var toastContent = $@"<toast activationType='foreground' launch='args'>
    <visual>
        <binding template='ToastGeneric'>
            <text>Nx Macro Controller</text>
            <text>{System.Security.SecurityElement.Escape(text)}</text>
        </binding>
    </visual>
<audio src='ms-winsoundevent:Notification.SMS' />
</toast>";
            var toastXml = new XmlDocument();
            toastXml.LoadXml(toastContent);
            ToastNotification toast = new ToastNotification(toastXml);
            var notifier = ToastNotificationManager.CreateToastNotifier("Microsoft.Windows.Computer");
            notifier.Show(toast);
        }

        /// <summary>
        /// Posts a message, and optionally an image, as multipart form data with a Bearer token.
        /// Being async void, it hands control back to the caller at the first await, so the caller
        /// can neither await completion nor observe errors.
        /// </summary>
        public static async void SendLineNotify(string message, System.Drawing.Image image = null)
        {

            if (LineNotifyToken == "")
            {
                return;
            }

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("multipart/form-data"));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", LineNotifyToken);

                using (var data = new MultipartFormDataContent())
                {

                    // The current local time is always prepended: an empty message becomes just
                    // the timestamp, and any other message becomes timestamp, newline, message.
                    if (message == "")
                    {
                        message = System.DateTime.Now.ToString();
                    }
                    else
                    {
                        message = System.DateTime.Now.ToString() + System.Environment.NewLine + message;
                    }
                    data.Add(new StringContent(message), "message");

                    if (image != null)
                    {
                        // The image is encoded as PNG into memory. Position is reset to 0 after
                        // Save because StreamContent reads from the stream's current position, and
                        // Save leaves that position at the end.
                        var imgMs = new MemoryStream();
                        image.Save(imgMs, System.Drawing.Imaging.ImageFormat.Png);
                        imgMs.Position = 0;
                        var imgSc = new StreamContent(imgMs);
                        // Passing a file name puts it into the part's Content-Disposition header,
                        // so the image goes as a file in the imageFile field.
                        data.Add(imgSc, "imageFile", "*");
                    }
                    // Nothing waits for this method, so a failed post is reported here rather than
                    // thrown where nothing catches it.
                    try
                    {
                        await client.PostAsync(LineNotifyUrl, data);
                    }
                    catch (Exception ex) when (ex is HttpRequestException || ex is System.Threading.Tasks.TaskCanceledException)
                    {
                        Console.WriteLine("LINE Notify: " + ex.Message);
                    }
                }
            }
        }

        public static void SendAmiibo(string filename)
        {
            NxControllerInterface.SendAmiibo(filename);
        }

        public static bool GetRumble()
        {
            return NxControllerInterface.GetRumble();
        }

        /// <summary>
        /// Extension that returns a new single-channel grayscale copy of src, leaving src
        /// unchanged; the caller owns the result and must dispose it. The image is copied into a
        /// Bitmap, turned into an OpenCV Mat, converted from BGR to gray and turned back into a
        /// bitmap. The intermediate Bitmap and Mats are disposed on exit.
        /// </summary>
        public static System.Drawing.Image ToGrayScale(this System.Drawing.Image src)
        {
            using (Bitmap bitmap = new Bitmap(src))
            using (Mat mat = bitmap.ToMat())
            using (Mat gray = mat.CvtColor(ColorConversionCodes.BGR2GRAY))
            {
                return gray.ToBitmap();
            }
        }

        /// <summary>
        /// Crops a region of a copy of the current frame and saves it as
        /// ./Captures/&lt;filename&gt;.png, relative to the working directory. The Captures folder
        /// must already exist, because Bitmap.Save does not create folders. Does nothing when no
        /// frame is stored yet. The rectangle is in frame pixels and must lie inside the frame for
        /// Clone to succeed. The crop is converted to 24-bit RGB, which drops any alpha, before
        /// saving.
        /// </summary>
        public static void SaveCapture(string filename, int x, int y, int width, int height)
        {
            var image = GetCapture();
            if (image == null)
            {
                return;
            }
            Rectangle rect = new Rectangle(x, y, width, height);
            // using disposes both the cloned frame and the crop, even if Save throws.
            using (image)
            using (var saveImage = image.Clone(rect, PixelFormat.Format24bppRgb))
            {
                saveImage.Save("./Captures/" + filename + ".png", ImageFormat.Png);
            }
        }

        /// <summary>
        /// Names the file from the local time as yyyyMMddHHmmssff, 16 digits down to hundredths of
        /// a second, so two saves within the same hundredth write to the same file.
        /// </summary>
        public static void SaveCapture(int x, int y, int width, int height)
        {
            SaveCapture(System.DateTime.Now.ToString("yyyyMMddHHmmssff"), x, y, width, height);
        }

        /// <summary>
        /// Returns a private copy of the latest frame, or null when none is stored yet. The copy
        /// lets callers use and dispose their image while new frames replace the shared one, and
        /// each caller must dispose what it gets.
        /// </summary>
        public static Bitmap GetCapture()
        {
            lock (lockObject)
            {
                if (CurrentFrame == null)
                {
                    return null;
                }
                return (Bitmap)CurrentFrame.Clone();
            }
        }

        /// <summary>
        /// Loads a template from disk and checks whether it appears in a fresh copy of the current
        /// frame with a best score of at least threshold. A relative path that does not start with
        /// '.' is looked up under ./Template/, so "icon.png" becomes "./Template/icon.png", while
        /// "./other/icon.png" and rooted paths are used as given. Returns false when no frame
        /// exists yet.
        /// </summary>
        public static bool IsContainTemplate(string templatePath, double threshold = 0.8, bool useGray = true)
        {
            if (!System.IO.Path.IsPathRooted(templatePath))
            {
                if (templatePath.Length > 0)//絶対パスではなく、.から始まっていないならTemplateをいれてあげる
                {
                    if (templatePath[0] != '.')
                    {
                        templatePath = "./Template/" + templatePath;
                    }
                }
            }

            Bitmap bitmap;
            // GetCapture locks lockObject itself, so this outer lock only nests the same reentrant
            // monitor.
            lock (lockObject)
            {
                bitmap = GetCapture();
            }

            // using accepts a null bitmap and then disposes nothing; a null capture is turned into
            // false by the overload that compares two images.
            using (bitmap)
            using (Image template = Image.FromFile(templatePath))
            {
                return IsContainTemplate(bitmap, template, threshold, useGray);
            }
        }

        /// <summary>
        /// Same check with a template image that the caller supplies and keeps ownership of; only
        /// the frame copy is disposed here.
        /// </summary>
        public static bool IsContainTemplate(System.Drawing.Image template, double threshold = 0.8, bool useGray = true)
        {

            Bitmap bitmap;
            lock (lockObject)
            {
                bitmap = GetCapture();
            }

            using (bitmap)
            {
                return IsContainTemplate(bitmap, template, threshold, useGray);
            }
        }

        /// <summary>
        /// Matches a file template against a capture that the caller supplies, using the same
        /// ./Template/ path rule as the path-only overload. The loaded template is disposed
        /// afterwards; the capture is not.
        /// </summary>
        public static bool IsContainTemplate(System.Drawing.Image capture, string templatePath, double threshold = 0.8, bool useGray = true)
        {
            if (!System.IO.Path.IsPathRooted(templatePath))
            {
                if (templatePath.Length > 0)//絶対パスではなく、.から始まっていないならTemplateをいれてあげる
                {
                    if (templatePath[0] != '.')
                    {
                        templatePath = "./Template/" + templatePath;
                    }
                }
            }

            using (Image template = Image.FromFile(templatePath))
            {
                return IsContainTemplate(capture, template, threshold, useGray);
            }
        }

        /// <summary>
        /// Returns the index of the template path that best matches a copy of the current frame, or
        /// -1; the image-array overload decides the winner.
        /// </summary>
        public static int IsContainTemplateMax(string[] templatePaths, bool useGray = true)
        {
            Bitmap bitmap;
            lock (lockObject)
            {
                bitmap = GetCapture();
            }

            using (bitmap)
            {
                return IsContainTemplateMax(bitmap, templatePaths, useGray);
            }
        }

        public static int IsContainTemplateMax(System.Drawing.Image[] templates, bool useGray = true)
        {
            Bitmap bitmap;
            lock (lockObject)
            {
                bitmap = GetCapture();
            }

            using (bitmap)
            {
                return IsContainTemplateMax(bitmap, templates, useGray);
            }
        }

        /// <summary>
        /// Loads every template, resolving relative paths the same way as IsContainTemplate, then
        /// picks the best match and disposes all loaded images. The resolved paths are written back
        /// into the caller's templatePaths array. A caller that reuses the array sees the
        /// ./Template/ prefix on later calls, where it is not added again because those entries now
        /// start with '.'.
        /// </summary>
        public static int IsContainTemplateMax(System.Drawing.Image capture, string[] templatePaths, bool useGray = true)
        {
            Image[] images = new Image[templatePaths.Length];
            for (int i = 0; i < images.Length; i++)
            {
                if (!System.IO.Path.IsPathRooted(templatePaths[i]))
                {
                    if (templatePaths[i].Length > 0)//絶対パスではなく、.から始まっていないならTemplateをいれてあげる
                    {
                        if (templatePaths[i][0] != '.')
                        {
                            templatePaths[i] = "./Template/" + templatePaths[i];
                        }
                    }
                }

                images[i] = Image.FromFile(templatePaths[i]);
            }

            int index = IsContainTemplateMax(capture, images, useGray);
            foreach (Image image in images)
            {
                image.Dispose();
            }
            return index;
        }

        /// <summary>
        /// Core matcher; a null capture or template gives false. With useGray, both images are
        /// first reduced to grayscale so colour differences do not count; otherwise the originals
        /// are used. Each image is copied into a Bitmap and converted to an OpenCV Mat. Both go
        /// through the same conversion, so the Mats share a type, as MatchTemplate needs. OpenCV
        /// also needs the template to be no larger than the capture.
        /// </summary>
        public static bool IsContainTemplate(System.Drawing.Image capture, System.Drawing.Image template, double threshold = 0.8, bool useGray = true)
        {
            if (capture == null)
            {
                return false;
            }

            if (template == null)
            {
                return false;
            }


            // When useGray is false these are null, which using accepts, and the ?? below falls
            // back to the original images.
            using (Image captureGray = useGray ? capture.ToGrayScale() : null)
            using (Image templateGray = useGray ? template.ToGrayScale() : null)
            using (Bitmap captureBitmap = new Bitmap(captureGray ?? capture))
            using (Bitmap templateBitmap = new Bitmap(templateGray ?? template))
            using (Mat captureMat = captureBitmap.ToMat())
            using (Mat templateMat = templateBitmap.ToMat())
            using (Mat outputMat = new Mat())
            {
                // CCoeffNormed slides the template over every position and writes a score from -1
                // to 1 for each. Only the best score matters here, so MinMaxLoc's minimum and
                // location outputs are discarded. Example: with threshold 0.8, a best score of
                // 0.83 returns true and 0.79 returns false.
                Cv2.MatchTemplate(captureMat, templateMat, outputMat, TemplateMatchModes.CCoeffNormed);
                Cv2.MinMaxLoc(outputMat, out _, out double maxVal, out _, out _);
                if (maxVal >= threshold)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scores every template against the capture and returns the index of the highest
        /// best-match score, with no threshold. The capture is converted once, outside the loop,
        /// and each template is converted and disposed in turn. Any exception, such as from a null
        /// capture or a template larger than the capture, makes the whole call return -1.
        /// </summary>
        public static int IsContainTemplateMax(System.Drawing.Image capture, System.Drawing.Image[] templates, bool useGray = true)
        {

            try
            {

                int index = -1;
                // Starting at 0 means a template is chosen only if its score is 0 or higher; if
                // every score is negative, or the array is empty, the result stays -1.
                double maxValAll = 0;

                using (Image captureGray = useGray ? capture.ToGrayScale() : null)
                using (Bitmap captureBitmap = new Bitmap(captureGray ?? capture))
                using (Mat captureMat = captureBitmap.ToMat())
                {
                    for (int i = 0; i < templates.Length; i++)
                    {
                        using (Image templateGray = useGray ? templates[i].ToGrayScale() : null)
                        using (Bitmap templateBitmap = new Bitmap(templateGray ?? templates[i]))
                        using (Mat templateMat = templateBitmap.ToMat())
                        using (Mat outputMat = new Mat())
                        {

                            Cv2.MatchTemplate(captureMat, templateMat, outputMat, TemplateMatchModes.CCoeffNormed);
                            Cv2.MinMaxLoc(outputMat, out _, out double maxVal, out _, out _);
                            // Using <= lets a later template win a tie. Example: scores 0.4, 0.9,
                            // 0.9 give index 2, not 1.
                            if (maxValAll <= maxVal)
                            {
                                maxValAll = maxVal;
                                index = i;
                            }

                        }
                    }
                }

                return index;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Sets ExitFlag, then spins in an empty loop forever. This call never returns and keeps
        /// the calling thread busy until something outside this method stops it.
        /// </summary>
        public static void Exit()
        {
            ExitFlag = true;

            while (true)
            {
            }
        }



        /// <summary>
        /// ORs all given buttons into one bit mask and sends it in a single call, so they go down
        /// together. Example: Button.A (8) with Button.B (4) gives mask 12. With a wait of 0 it
        /// returns right after sending, which is how _press sends without pausing.
        /// </summary>
        private static void _hold(double wait, params Button[] button)
        {
            uint btn = 0;

            foreach (var item in button)
            {
                btn |= (uint)item;
            }

            NxControllerInterface.SendButton(btn);

            if (wait != 0)//待ち時間が0ならここでストップ
            {
                Wait(wait);
            }

        }

        public static void Hold(HAT hat, double wait = 0.1)
        {
            // Hat holds 0 to 7 for a direction and 8 for centred; SendButton maps the HAT flag to
            // it and presses no button, so HAT.CENTER centres.
            NxControllerInterface.Hat = 8;
            // The mask 0xF0000 keeps only bits 16 to 19, where the HAT directions live. HAT.CENTER
            // is bit 0, the same value as Button.Y, so masking it down to 0 stops a centre request
            // from pressing Y. Example: TOP_RIGHT is 0x20000 | 0x40000 = 0x60000 and passes the
            // mask unchanged.
            NxControllerInterface.SendButton((uint)hat & 0xF0000);
            if (wait != 0)//待ち時間が0ならここでストップ
            {
                Wait(wait);
            }
        }


        /// <summary>
        /// Sends the direction's precomputed X and Y to whichever stick it names, replacing both
        /// axes of that stick at once; a wait of 0 skips the pause.
        /// </summary>
        public static void Hold(Direction direction, double wait = 0.1)
        {
            uint x = (uint)direction.X;
            uint y = (uint)direction.Y;
            if (direction.Stick == Stick.LEFT)
            {
                NxControllerInterface.SendStickL(x, y);
            }
            else
            {
                NxControllerInterface.SendStickR(x, y);
            }
            if (wait != 0)//待ち時間が0ならここでストップ
            {
                Wait(wait);
            }
        }

        /// <summary>
        /// Raw stick values on each axis; HoldEnd treats 128 as the rest value, and Direction
        /// produces values from 0 to 255.
        /// </summary>
        public static void Hold(Stick stick, int x, int y, double wait = 0.1)
        {
            if (stick == Stick.LEFT)
            {
                NxControllerInterface.SendStickL((uint)x, (uint)y);
            }
            else
            {
                NxControllerInterface.SendStickR((uint)x, (uint)y);
            }
            if (wait != 0)//待ち時間が0ならここでストップ
            {
                Wait(wait);
            }
        }

        /// <summary>
        /// Each Hold overload, for one to fourteen buttons, only forwards to _hold, so every one of
        /// them sends one combined mask and then waits.
        /// </summary>
        public static void Hold(Button button, double wait = 0.1)
        {
            _hold(wait, button);
        }

        public static void Hold(Button button1, Button button2, double wait = 0.1)
        {
            _hold(wait, button1, button2);
        }

        public static void Hold(Button button1, Button button2, Button button3, double wait = 0.1)
        {
            _hold(wait, button1, button2, button3);
        }

        public static void Hold(Button button1, Button button2, Button button3, Button button4, double wait = 0.1)
        {
            _hold(wait, button1, button2, button3, button4);
        }

        public static void Hold(Button button1, Button button2, Button button3, Button button4, Button button5, double wait = 0.1)
        {
            _hold(wait, button1, button2, button3, button4, button5);
        }

        public static void Hold(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, double wait = 0.1)
        {
            _hold(wait, button1, button2, button3, button4, button5, button6);
        }

        public static void Hold(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, double wait = 0.1)
        {
            _hold(wait, button1, button2, button3, button4, button5, button6, button7);
        }

        public static void Hold(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, double wait = 0.1)
        {
            _hold(wait, button1, button2, button3, button4, button5, button6, button7, button8);
        }

        public static void Hold(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, double wait = 0.1)
        {
            _hold(wait, button1, button2, button3, button4, button5, button6, button7, button8, button9);
        }

        public static void Hold(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, Button button10, double wait = 0.1)
        {
            _hold(wait, button1, button2, button3, button4, button5, button6, button7, button8, button9, button10);
        }

        public static void Hold(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, Button button10, Button button11, double wait = 0.1)
        {
            _hold(wait, button1, button2, button3, button4, button5, button6, button7, button8, button9, button10, button11);
        }

        public static void Hold(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, Button button10, Button button11, Button button12, double wait = 0.1)
        {
            _hold(wait, button1, button2, button3, button4, button5, button6, button7, button8, button9, button10, button11, button12);
        }

        public static void Hold(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, Button button10, Button button11, Button button12, Button button13, double wait = 0.1)
        {
            _hold(wait, button1, button2, button3, button4, button5, button6, button7, button8, button9, button10, button11, button12, button13);
        }

        public static void Hold(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, Button button10, Button button11, Button button12, Button button13, Button button14, double wait = 0.1)
        {
            _hold(wait, button1, button2, button3, button4, button5, button6, button7, button8, button9, button10, button11, button12, button13, button14);
        }

        /// <summary>
        /// Releases every given button in one call, ORing them into a mask the same way _hold
        /// builds one; with no arguments the mask is 0.
        /// </summary>
        public static void HoldEnd(params Button[] button)
        {
            uint btn = 0;

            foreach (var item in button)
            {
                btn |= (uint)item;
            }

            NxControllerInterface.ReleaseButton(btn);
        }

        /// <summary>
        /// Always centres, whatever hat is passed, so any held direction is released.
        /// </summary>
        public static void HoldEnd(HAT hat)
        {
            NxControllerInterface.Hat = 8;

            NxControllerInterface.KeyDataUpdate();
        }

        /// <summary>
        /// Releases the axis that a direction moved and leaves the other axis deflected. The stored
        /// angle is rounded and made positive, so -90 counts as 90 and -180 as 180. Angles 0 and
        /// 180 (RIGHT and LEFT) set isUpDown: X is centred at 128, and Y, if outside 127 to 128, is
        /// pushed to the full 0 or 255. Angle 90 (UP and DOWN) centres Y and treats X that way. Any
        /// other angle, such as 45, centres both axes.
        /// </summary>
        public static void HoldEnd(Direction direction)
        {
            int angle = (int)Math.Abs(Math.Round(direction.Angle));

            bool isUpDown = angle == 0 || angle == 180;//角度が0か180の時だけは上下と左右のどちらも押さないとダメ。まあ別に他の角度でも問題は起きないような気もする。
            bool isLeftRight = angle == 90;

            if (direction.Stick == Stick.LEFT)
            {
                if (isUpDown)//角度は0度か180度だった時、デフォルトの値じゃない側をデフォルト値に持っていく
                {
                    // Example: when RIGHT (X 255, Y 127) is released, LX becomes 128 and LY stays
                    // 127, since 127 is neither below 127 nor above 128.
                    if (NxControllerInterface.LY < 127)
                    {
                        NxControllerInterface.LY = 0;
                    }
                    if (NxControllerInterface.LY > 128)
                    {
                        NxControllerInterface.LY = 255;
                    }
                    NxControllerInterface.LX = 128;
                }
                else if (isLeftRight)//角度が90度だった場合
                {
                    if (NxControllerInterface.LX < 127)
                    {
                        NxControllerInterface.LX = 0;
                    }
                    if (NxControllerInterface.LX > 128)
                    {
                        NxControllerInterface.LX = 255;
                    }
                    NxControllerInterface.LY = 128;
                }
                else
                {
                    // A diagonal or other angle moves both axes, so both are recentred.
                    NxControllerInterface.LX = NxControllerInterface.LY = 128;
                }

            }
            else
            {
                if (isUpDown)//角度は0度か180度だった時、デフォルトの値じゃない側をデフォルト値に持っていく
                {
                    if (NxControllerInterface.RY < 127)
                    {
                        NxControllerInterface.RY = 0;
                    }
                    if (NxControllerInterface.RY > 128)
                    {
                        NxControllerInterface.RY = 255;
                    }
                    NxControllerInterface.RX = 128;
                }
                else if (isLeftRight)//角度が90度だった場合
                {
                    if (NxControllerInterface.RX < 127)
                    {
                        NxControllerInterface.RX = 0;
                    }
                    if (NxControllerInterface.RX > 128)
                    {
                        NxControllerInterface.RX = 255;
                    }
                    NxControllerInterface.RY = 128;
                }
                else
                {
                    NxControllerInterface.RX = NxControllerInterface.RY = 128;
                }
            }

            // Called once, after both axes have been assigned, so it sees the finished pair.
            NxControllerInterface.KeyDataUpdate();
        }

        /// <summary>
        /// Releases what Hold(stick, x, y) did when given the same x and y: any axis moved off 128
        /// is centred. When only one axis was moved, the other, if outside 127 to 128, is pushed to
        /// its full 0 or 255. Example: HoldEnd(LEFT, 255, 128) sets LX to 128 and snaps LY;
        /// HoldEnd(LEFT, 255, 0) centres both; HoldEnd(LEFT, 128, 128) changes nothing but still
        /// calls KeyDataUpdate.
        /// </summary>
        public static void HoldEnd(Stick stick, int x, int y)
        {
            if (stick == Stick.LEFT)
            {
                if (x != 128)
                {
                    NxControllerInterface.LX = 128;

                    if (y == 128)//角度は0度か180度だった時、デフォルトの値じゃない側をデフォルト値に持っていく
                    {
                        if (NxControllerInterface.LY < 127)
                        {
                            NxControllerInterface.LY = 0;
                        }
                        if (NxControllerInterface.LY > 128)
                        {
                            NxControllerInterface.LY = 255;
                        }

                    }
                }

                if (y != 128)
                {
                    NxControllerInterface.LY = 128;
                    if (x == 128)//角度が90度だった場合
                    {
                        if (NxControllerInterface.LX < 127)
                        {
                            NxControllerInterface.LX = 0;
                        }
                        if (NxControllerInterface.LX > 128)
                        {
                            NxControllerInterface.LX = 255;
                        }
                    }
                }
            }
            else
            {
                if (x != 128)
                {
                    NxControllerInterface.RX = 128;

                    if (y == 128)//角度は0度か180度だった時、デフォルトの値じゃない側をデフォルト値に持っていく
                    {
                        if (NxControllerInterface.RY < 127)
                        {
                            NxControllerInterface.RY = 0;
                        }
                        if (NxControllerInterface.RY > 128)
                        {
                            NxControllerInterface.RY = 255;
                        }

                    }
                }

                if (y != 128)
                {
                    NxControllerInterface.RY = 128;
                    if (x == 128)//角度が90度だった場合
                    {
                        if (NxControllerInterface.RX < 127)
                        {
                            NxControllerInterface.RX = 0;
                        }
                        if (NxControllerInterface.RX > 128)
                        {
                            NxControllerInterface.RX = 255;
                        }
                    }
                }
            }

            NxControllerInterface.KeyDataUpdate();
        }

        /// <summary>
        /// Centres both axes of the chosen stick at 128, whatever was held.
        /// </summary>
        public static void HoldEnd(Stick stick)
        {
            if (stick == Stick.LEFT)
            {
                NxControllerInterface.LX = NxControllerInterface.LY = 128;
            }
            else
            {
                NxControllerInterface.RX = NxControllerInterface.RY = 128;
            }

            NxControllerInterface.KeyDataUpdate();
        }

        /// <summary>
        /// Shared body of the button Press overloads. It sends the combined mask with no pause,
        /// keeps it down for duration seconds, releases the same buttons, then pauses wait seconds
        /// before the next action. A duration of 0 releases right after sending, and a wait of 0
        /// returns at once.
        /// </summary>
        private static void _press(double duration, double wait, params Button[] btns)
        {
            _hold(0, btns);
            if (duration != 0)//-----押している時間
            {
                Wait(duration);
            }
            HoldEnd(btns);
            if (wait != 0)//-----次の行動まで
            {
                Wait(wait);
            }
        }

        /// <summary>
        /// Same hold, duration, release and wait sequence for a stick direction. The release goes
        /// through HoldEnd(Direction) with the same object, so the axis it moved is recentred.
        /// </summary>
        public static void Press(Direction direction, double duration = 0.1, double wait = 0.1)
        {
            Hold(direction, 0);

            if (duration != 0)//-----押している時間
            {
                Wait(duration);
            }

            HoldEnd(direction);

            if (wait != 0)//-----次の行動まで
            {
                Wait(wait);
            }
        }

        /// <summary>
        /// Raw-value variant: the release uses HoldEnd(stick, x, y) with the same numbers, so only
        /// the axes moved off 128 are centred.
        /// </summary>
        public static void Press(Stick stick, int x, int y, double duration = 0.1, double wait = 0.1)
        {
            Hold(stick, x, y, 0);

            if (duration != 0)//-----押している時間
            {
                Wait(duration);
            }

            HoldEnd(stick, x, y);

            if (wait != 0)//-----次の行動まで
            {
                Wait(wait);
            }
        }

        /// <summary>
        /// Hat variant; HoldEnd(HAT) always centres, so the hat argument matters only for the hold.
        /// </summary>
        public static void Press(HAT hat, double duration = 0.1, double wait = 0.1)
        {
            Hold(hat, 0);

            if (duration != 0)//-----押している時間
            {
                Wait(duration);
            }

            HoldEnd(hat);

            if (wait != 0)//-----次の行動まで
            {
                Wait(wait);
            }
        }

        /// <summary>
        /// Each Press overload, for one to fourteen buttons, forwards to _press, which presses all
        /// of them together for the same duration.
        /// </summary>
        public static void Press(Button button, double duration = 0.1, double wait = 0.1)
        {
            _press(duration, wait, button);
        }

        public static void Press(Button button1, Button button2, double duration = 0.1, double wait = 0.1)
        {
            _press(duration, wait, button1, button2);
        }

        public static void Press(Button button1, Button button2, Button button3, double duration = 0.1, double wait = 0.1)
        {
            _press(duration, wait, button1, button2, button3);
        }

        public static void Press(Button button1, Button button2, Button button3, Button button4, double duration = 0.1, double wait = 0.1)
        {
            _press(duration, wait, button1, button2, button3, button4);
        }

        public static void Press(Button button1, Button button2, Button button3, Button button4, Button button5, double duration = 0.1, double wait = 0.1)
        {
            _press(duration, wait, button1, button2, button3, button4, button5);
        }

        public static void Press(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, double duration = 0.1, double wait = 0.1)
        {
            _press(duration, wait, button1, button2, button3, button4, button5, button6);
        }

        public static void Press(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, double duration = 0.1, double wait = 0.1)
        {
            _press(duration, wait, button1, button2, button3, button4, button5, button6, button7);
        }

        public static void Press(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, double duration = 0.1, double wait = 0.1)
        {
            _press(duration, wait, button1, button2, button3, button4, button5, button6, button7, button8);
        }

        public static void Press(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, double duration = 0.1, double wait = 0.1)
        {
            _press(duration, wait, button1, button2, button3, button4, button5, button6, button7, button8, button9);
        }

        public static void Press(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, Button button10, double duration = 0.1, double wait = 0.1)
        {
            _press(duration, wait, button1, button2, button3, button4, button5, button6, button7, button8, button9, button10);
        }

        public static void Press(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, Button button10, Button button11, double duration = 0.1, double wait = 0.1)
        {
            _press(duration, wait, button1, button2, button3, button4, button5, button6, button7, button8, button9, button10, button11);
        }

        public static void Press(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, Button button10, Button button11, Button button12, double duration = 0.1, double wait = 0.1)
        {
            _press(duration, wait, button1, button2, button3, button4, button5, button6, button7, button8, button9, button10, button11, button12);
        }

        public static void Press(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, Button button10, Button button11, Button button12, Button button13, double duration = 0.1, double wait = 0.1)
        {
            _press(duration, wait, button1, button2, button3, button4, button5, button6, button7, button8, button9, button10, button11, button12, button13);
        }

        public static void Press(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, Button button10, Button button11, Button button12, Button button13, Button button14, double duration = 0.1, double wait = 0.1)
        {
            _press(duration, wait, button1, button2, button3, button4, button5, button6, button7, button8, button9, button10, button11, button12, button13, button14);
        }

        /// <summary>
        /// Presses repeat times. Every press but the last is followed by interval, and the last by
        /// wait. Example: repeat 3 waits interval, interval, then wait. A repeat of 0 or less sends
        /// nothing and does not wait. The multi-button overloads below run the same loop with their
        /// buttons pressed together.
        /// </summary>
        public static void PressRepeat(Button button, int repeat, double duration = 0.1, double interval = 0.1, double wait = 0.1)
        {
            for (int i = 0; i < repeat; i++)
            {
                _press(duration, (i == repeat - 1 ? wait : interval), button);
            }
        }

        public static void PressRepeat(Button button1, Button button2, int repeat, double duration = 0.1, double interval = 0.1, double wait = 0.1)
        {
            for (int i = 0; i < repeat; i++)
            {
                _press(duration, (i == repeat - 1 ? wait : interval), button1, button2);
            }
        }

        public static void PressRepeat(Button button1, Button button2, Button button3, int repeat, double duration = 0.1, double interval = 0.1, double wait = 0.1)
        {
            for (int i = 0; i < repeat; i++)
            {
                _press(duration, (i == repeat - 1 ? wait : interval), button1, button2, button3);
            }
        }

        public static void PressRepeat(Button button1, Button button2, Button button3, Button button4, int repeat, double duration = 0.1, double interval = 0.1, double wait = 0.1)
        {
            for (int i = 0; i < repeat; i++)
            {
                _press(duration, (i == repeat - 1 ? wait : interval), button1, button2, button3, button4);
            }
        }

        public static void PressRepeat(Button button1, Button button2, Button button3, Button button4, Button button5, int repeat, double duration = 0.1, double interval = 0.1, double wait = 0.1)
        {
            for (int i = 0; i < repeat; i++)
            {
                _press(duration, (i == repeat - 1 ? wait : interval), button1, button2, button3, button4, button5);
            }
        }

        public static void PressRepeat(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, int repeat, double duration = 0.1, double interval = 0.1, double wait = 0.1)
        {
            for (int i = 0; i < repeat; i++)
            {
                _press(duration, (i == repeat - 1 ? wait : interval), button1, button2, button3, button4, button5, button6);
            }
        }

        public static void PressRepeat(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, int repeat, double duration = 0.1, double interval = 0.1, double wait = 0.1)
        {
            for (int i = 0; i < repeat; i++)
            {
                _press(duration, (i == repeat - 1 ? wait : interval), button1, button2, button3, button4, button5, button6, button7);
            }
        }

        public static void PressRepeat(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, int repeat, double duration = 0.1, double interval = 0.1, double wait = 0.1)
        {
            for (int i = 0; i < repeat; i++)
            {
                _press(duration, (i == repeat - 1 ? wait : interval), button1, button2, button3, button4, button5, button6, button7, button8);
            }
        }

        public static void PressRepeat(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, int repeat, double duration = 0.1, double interval = 0.1, double wait = 0.1)
        {
            for (int i = 0; i < repeat; i++)
            {
                _press(duration, (i == repeat - 1 ? wait : interval), button1, button2, button3, button4, button5, button6, button7, button8, button9);
            }
        }

        public static void PressRepeat(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, Button button10, int repeat, double duration = 0.1, double interval = 0.1, double wait = 0.1)
        {
            for (int i = 0; i < repeat; i++)
            {
                _press(duration, (i == repeat - 1 ? wait : interval), button1, button2, button3, button4, button5, button6, button7, button8, button9, button10);
            }
        }

        public static void PressRepeat(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, Button button10, Button button11, int repeat, double duration = 0.1, double interval = 0.1, double wait = 0.1)
        {
            for (int i = 0; i < repeat; i++)
            {
                _press(duration, (i == repeat - 1 ? wait : interval), button1, button2, button3, button4, button5, button6, button7, button8, button9, button10, button11);
            }
        }

        public static void PressRepeat(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, Button button10, Button button11, Button button12, int repeat, double duration = 0.1, double interval = 0.1, double wait = 0.1)
        {
            for (int i = 0; i < repeat; i++)
            {
                _press(duration, (i == repeat - 1 ? wait : interval), button1, button2, button3, button4, button5, button6, button7, button8, button9, button10, button11, button12);
            }
        }

        public static void PressRepeat(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, Button button10, Button button11, Button button12, Button button13, int repeat, double duration = 0.1, double interval = 0.1, double wait = 0.1)
        {
            for (int i = 0; i < repeat; i++)
            {
                _press(duration, (i == repeat - 1 ? wait : interval), button1, button2, button3, button4, button5, button6, button7, button8, button9, button10, button11, button12, button13);
            }
        }

        public static void PressRepeat(Button button1, Button button2, Button button3, Button button4, Button button5, Button button6, Button button7, Button button8, Button button9, Button button10, Button button11, Button button12, Button button13, Button button14, int repeat, double duration = 0.1, double interval = 0.1, double wait = 0.1)
        {
            for (int i = 0; i < repeat; i++)
            {
                _press(duration, (i == repeat - 1 ? wait : interval), button1, button2, button3, button4, button5, button6, button7, button8, button9, button10, button11, button12, button13, button14);
            }
        }

        /// <summary>
        /// Blocks the calling thread for wait seconds. Below 0.05 s it busy-waits on a Stopwatch
        /// the whole time, since Thread.Sleep can overshoot by a timer tick. Longer waits sleep for
        /// all but 0.02 s and spin through the rest, so the Stopwatch rather than the sleep sets
        /// the end. Example: 0.1 sleeps 80 ms, then spins until 100 ms have passed. A zero or
        /// negative wait returns at once.
        /// </summary>
        public static void Wait(double wait)
        {

            if (wait < 0.05)
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                do { } while (sw.ElapsedMilliseconds < (wait * 1000));
                sw.Stop();
            }
            else
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // (wait - 0.02) * 1000 is truncated to whole milliseconds; for example, a wait of
                // 0.05 sleeps 30 ms and spins the last 20.
                Thread.Sleep((int)((wait - 0.02) * 1000));
                do { } while (sw.ElapsedMilliseconds < (wait * 1000));
                sw.Stop();
            }

        }

        /// <summary>
        /// A stick tilt: which stick, an angle in degrees counterclockwise from right (0 right, 90
        /// up), a strength from 0 to 1, and the X and Y values from 0 to 255 derived from them. X
        /// and Y are computed once in the constructor; assigning Angle or Magnification later does
        /// not change them.
        /// </summary>
        public class Direction//スティックの傾きを持つクラス
        {

            public Stick Stick;
            public double Angle;

            private void _direction(Stick stick, double angle, double magnification = 1, bool isDegree = true, string showName = "None")
            {
                Stick = stick;
                ShowName = showName;
                // Magnification is clamped to 0 to 1, so 1.5 gives full tilt and -0.2 gives none.
                if (magnification > 1)
                {
                    magnification = 1;
                }
                if (magnification < 0)
                {
                    magnification = 0;
                }
                Magnification = magnification;

                // With isDegree false the angle is taken as radians and converted, so Angle and
                // AngleForShow always hold degrees; for example, Math.PI / 2 becomes 90.
                if (!isDegree)
                {
                    angle = angle * 180.0 / Math.PI;
                }
                Angle = angle;
                AngleForShow = angle.ToString();

                // Maps the unit circle onto 0 to 255 around 127.5, rounding X up and Y down.
                // Worked: angle 0 gives X = ceil(255) = 255 and Y = floor(127.5) = 127; angle 90
                // gives X 128, Y 255; angle -90 gives X 128, Y 0; magnification 0 gives X 128, Y
                // 127 at any angle.
                X = (int)Math.Ceiling(127.5 * Math.Cos(angle * Math.PI / 180) * magnification + 127.5);
                Y = (int)Math.Floor(127.5 * Math.Sin(angle * Math.PI / 180) * magnification + 127.5);

            }

            public static Direction Create(Stick stick, double angle, double magnification = 1, bool isDegree = true, string showName = "None")
            {
                return new Direction(stick, angle, magnification, isDegree, showName);
            }

            /// <summary>
            /// X and Y start at 128, but the constructor overwrites them, along with ShowName and
            /// Magnification. Field initializers run before the constructor body, so the values set
            /// in _direction are the ones kept.
            /// </summary>
            public string AngleForShow = "";
            public string ShowName = "None";
            public double Magnification = 1;
            public int X = 128;
            public int Y = 128;

            public Direction(Stick stick, double angle, double magnification = 1, bool isDegree = true, string showName = "None")
            {
                _direction(stick, angle, magnification, isDegree, showName);
            }

            /// <summary>
            /// Full-strength preset directions for the left stick; downward angles are negative.
            /// The R_ presets below repeat the same angles for the right stick. For example, UP
            /// holds X 128, Y 255, and LEFT holds X 0, Y 127.
            /// </summary>
            public static readonly Direction UP = new Direction(Stick.LEFT, 90, 1, true, "UP");
            public static readonly Direction RIGHT = new Direction(Stick.LEFT, 0, 1, true, "RIGHT");
            public static readonly Direction DOWN = new Direction(Stick.LEFT, -90, 1, true, "DOWN");
            public static readonly Direction LEFT = new Direction(Stick.LEFT, -180, 1, true, "LEFT");
            public static readonly Direction UP_RIGHT = new Direction(Stick.LEFT, 45, 1, true, "UP_RIGHT");
            public static readonly Direction DOWN_RIGHT = new Direction(Stick.LEFT, -45, 1, true, "DOWN_RIGHT");
            public static readonly Direction DOWN_LEFT = new Direction(Stick.LEFT, -135, 1, true, "DOWN_LEFT");
            public static readonly Direction UP_LEFT = new Direction(Stick.LEFT, 135, 1, true, "UP_LEFT");

            public static readonly Direction R_UP = new Direction(Stick.RIGHT, 90, 1, true, "R_UP");
            public static readonly Direction R_RIGHT = new Direction(Stick.RIGHT, 0, 1, true, "R_RIGHT");
            public static readonly Direction R_DOWN = new Direction(Stick.RIGHT, -90, 1, true, "R_DOWN");
            public static readonly Direction R_LEFT = new Direction(Stick.RIGHT, -180, 1, true, "R_LEFT");
            public static readonly Direction R_UP_RIGHT = new Direction(Stick.RIGHT, 45, 1, true, "R_UP_RIGHT");
            public static readonly Direction R_DOWN_RIGHT = new Direction(Stick.RIGHT, -45, 1, true, "R_DOWN_RIGHT");
            public static readonly Direction R_DOWN_LEFT = new Direction(Stick.RIGHT, -135, 1, true, "R_DOWN_LEFT");
            public static readonly Direction R_UP_LEFT = new Direction(Stick.RIGHT, 135, 1, true, "R_UP_LEFT");
        }

        /// <summary>
        /// Bit flags for buttons, ORed into one uint mask by _hold and HoldEnd. A is written as 2
        /// &lt;&lt; 2, which is 8, the same as 1 &lt;&lt; 3, so it has its own bit next to B at 4.
        /// No button bit falls in bits 16 to 19, which the HAT directions use.
        /// </summary>
        public enum Button
        {
            A = 2 << 2,
            B = 1 << 2,
            X = 1 << 1,
            Y = 1 << 0,
            L = 1 << 22,
            R = 1 << 6,
            ZL = 1 << 23,
            ZR = 1 << 7,
            MINUS = 1 << 8,
            PLUS = 1 << 9,
            LCLICK = 1 << 11,
            RCLICK = 1 << 10,
            HOME = 1 << 12,
            CAPTURE = 1 << 13,
        }

        public enum Stick
        {

            LEFT,
            RIGHT,

        }
        /// <summary>
        /// Hat directions as bits 16 to 19, one per cardinal direction, with each diagonal the OR
        /// of two, such as bit 17 plus bit 18 for TOP_RIGHT. CENTER is bit 0, which Hold(HAT)
        /// strips with its 0xF0000 mask.
        /// </summary>
        public enum HAT
        {
            TOP = 1 << 17,
            TOP_RIGHT = 1 << 17 | 1 << 18,
            RIGHT = 1 << 18,
            BTM_RIGHT = 1 << 18 | 1 << 16,
            BTM = 1 << 16,
            BTM_LEFT = 1 << 16 | 1 << 19,
            LEFT = 1 << 19,
            TOP_LEFT = 1 << 17 | 1 << 19,
            CENTER = 1 << 0,

        }

    }
}
