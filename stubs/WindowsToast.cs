// Stand-in for the Windows toast service (Windows.UI.Notifications, Windows.Data.Xml.Dom), which
// is Windows-only: LoadXml really parses the toast XML, and Show prints the toast's texts on
// standard output.
using System;
using System.Linq;

namespace Windows.Data.Xml.Dom
{
    public class XmlDocument
    {
        internal readonly System.Xml.XmlDocument Document = new System.Xml.XmlDocument();

        public void LoadXml(string xml) => Document.LoadXml(xml);
    }
}

namespace Windows.UI.Notifications
{
    public class ToastNotification
    {
        public ToastNotification(Windows.Data.Xml.Dom.XmlDocument content)
        {
            Content = content;
        }

        public Windows.Data.Xml.Dom.XmlDocument Content { get; }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier(string applicationId) => new ToastNotifier(applicationId);
    }

    public class ToastNotifier
    {
        private readonly string applicationId;

        internal ToastNotifier(string applicationId)
        {
            this.applicationId = applicationId;
        }

        public void Show(ToastNotification notification)
        {
            // Image, action and audio elements of the toast XML are ignored here, whereas Windows
            // would show or play them.
            var texts = notification.Content.Document.GetElementsByTagName("text").Cast<System.Xml.XmlNode>().Select(node => node.InnerText);
            Console.WriteLine("[toast " + applicationId + "] " + string.Join(" | ", texts));
        }
    }
}
