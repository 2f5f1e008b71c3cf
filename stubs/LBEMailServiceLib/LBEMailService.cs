// Stands in for the legacy-store e-mail COM service (LBEMailServiceLib). The real service opened
// the user's mail client with the items' files attached; this plain stand-in composes the message
// as an .eml file in the Outbox folder under the connection's temp path, and no client keeps running.
using System;
using System.IO;
using System.Text;
using Nokia.MPlatform.MItems;
using NPCOMUtilityObjectsLib;

namespace LBEMailServiceLib
{
    public interface ILBEMailService
    {
        void Init(INPConnectionInfo connectionInfo);
        void Send(IMEnum items, string subject);
        bool IsRunning();
    }

    public interface LBEMailService : ILBEMailService
    {
    }

    public class LBEMailServiceClass : LBEMailService
    {
        private const string MdeNs = "http://sw.nokia.com/MdE";
        private string _outbox;

        public void Init(INPConnectionInfo connectionInfo)
        {
            string temp = connectionInfo != null && !string.IsNullOrEmpty(connectionInfo.TempPath) ? connectionInfo.TempPath : Path.GetTempPath();
            _outbox = Path.Combine(temp, "Outbox");
        }

        /// <summary>
        /// Writes one message with the files of the items (their URI property) attached.
        /// </summary>
        public void Send(IMEnum items, string subject)
        {
            if (_outbox == null)
                throw new InvalidOperationException("The e-mail service is not initialized.");
            Directory.CreateDirectory(_outbox);
            string boundary = "----=_Part_" + Guid.NewGuid().ToString("N");
            StringBuilder sb = new StringBuilder();
            sb.Append("Subject: ").Append(subject).Append("\r\n");
            sb.Append("MIME-Version: 1.0\r\n");
            sb.Append("Content-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n");
            foreach (IMItem item in items)
            {
                string uri = item.Properties.KeyExists("URI", MdeNs) ? Convert.ToString(item.Properties["URI", MdeNs]) : null;
                if (string.IsNullOrEmpty(uri) || !File.Exists(uri))
                    continue;
                string type = item.Properties.KeyExists("ItemType", MdeNs) ? Convert.ToString(item.Properties["ItemType", MdeNs]) : "application/octet-stream";
                sb.Append("--").Append(boundary).Append("\r\n");
                sb.Append("Content-Type: ").Append(type).Append("; name=\"").Append(Path.GetFileName(uri)).Append("\"\r\n");
                sb.Append("Content-Transfer-Encoding: base64\r\n");
                sb.Append("Content-Disposition: attachment; filename=\"").Append(Path.GetFileName(uri)).Append("\"\r\n\r\n");
                sb.Append(Convert.ToBase64String(File.ReadAllBytes(uri), Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
            }
            sb.Append("--").Append(boundary).Append("--\r\n");
            File.WriteAllText(Path.Combine(_outbox, Guid.NewGuid().ToString("N") + ".eml"), sb.ToString());
        }

        public bool IsRunning()
        {
            return false;
        }
    }
}
