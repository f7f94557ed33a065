// Stand-in for OpenPop.NET (not served by any package registry here): only the members that
// ReceiveCommandsJob calls. The POP3 protocol and the MIME parsing are handed on to MailKit.
using System;
using System.IO;
using System.Linq;
using System.Text;
using MailKit.Security;
using MimeKit;

namespace OpenPop.Pop3
{
    /// <summary>
    /// POP3 client whose messages are numbered from 1. Deletions are carried out when the client
    /// disconnects on Dispose.
    /// </summary>
    public class Pop3Client : IDisposable
    {
        readonly MailKit.Net.Pop3.Pop3Client client = new MailKit.Net.Pop3.Pop3Client();

        public void Connect(string hostname, int port, bool useSsl)
        {
            client.Connect(hostname, port, useSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
        }

        public void Authenticate(string username, string password)
        {
            client.Authenticate(username, password);
        }

        public int GetMessageCount()
        {
            return client.Count;
        }

        public Mime.Message GetMessage(int messageNumber)
        {
            return new Mime.Message(client.GetMessage(messageNumber - 1));
        }

        public void DeleteMessage(int messageNumber)
        {
            client.DeleteMessage(messageNumber - 1);
        }

        public void Dispose()
        {
            if (client.IsConnected)
            {
                client.Disconnect(true);
            }
            client.Dispose();
        }
    }
}

namespace OpenPop.Mime
{
    public class RfcMailAddress
    {
        public string Address { get; private set; }

        internal RfcMailAddress(string address)
        {
            Address = address ?? string.Empty;
        }
    }

    public class MessageHeader
    {
        public RfcMailAddress From { get; private set; }
        public string Subject { get; private set; }

        internal MessageHeader(MimeMessage message)
        {
            MailboxAddress from = message.From.Mailboxes.FirstOrDefault();
            From = new RfcMailAddress(from == null ? null : from.Address);
            Subject = message.Subject ?? string.Empty;
        }
    }

    public class MessagePart
    {
        readonly MimePart part;

        internal MessagePart(MimePart part)
        {
            this.part = part;
        }

        public bool IsText
        {
            get { return part is TextPart; }
        }

        /// <summary>
        /// The decoded body in its charset, with its line endings as sent; empty for a part with no
        /// body.
        /// </summary>
        public string GetBodyAsText()
        {
            if (part.Content == null)
                return string.Empty;
            using (MemoryStream content = new MemoryStream())
            {
                part.Content.DecodeTo(content);
                return (part.ContentType.CharsetEncoding ?? Encoding.UTF8).GetString(content.ToArray());
            }
        }
    }

    public class Message
    {
        readonly MimeMessage message;

        public MessageHeader Headers { get; private set; }

        internal Message(MimeMessage message)
        {
            this.message = message;
            Headers = new MessageHeader(message);
        }

        /// <summary>
        /// The first part, depth first, whose media type (such as "text/plain") matches, or null.
        /// </summary>
        public MessagePart FindFirstMessagePartWithMediaType(string mediaType)
        {
            MimePart found = message.BodyParts.OfType<MimePart>()
                .FirstOrDefault(p => string.Equals(p.ContentType.MimeType, mediaType, StringComparison.OrdinalIgnoreCase));
            return found == null ? null : new MessagePart(found);
        }
    }
}
