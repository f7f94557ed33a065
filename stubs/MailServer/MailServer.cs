// Stand-in for the SMTP relay and the POP3 mailbox that SendPhotosJob, StaticUtil.EmailToUser and
// ReceiveCommandsJob talk to, which can't be had here. SMTP (EHLO, STARTTLS with the self-signed
// mailserver.pfx, AUTH LOGIN, MAIL FROM, RCPT TO, DATA, QUIT) stores each message it receives as an
// .eml file in the folder of each recipient under the root folder; POP3 over TLS from the first
// byte, with the same certificate (USER, PASS, STAT, RETR, DELE, QUIT), serves the .eml files of
// the folder named by USER. Any login is accepted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace MailServer
{
    public class MailServer : IDisposable
    {
        readonly string rootFolder;
        readonly X509Certificate2 certificate;
        readonly TcpListener smtpListener;
        readonly TcpListener popListener;

        public MailServer(string rootFolder, int smtpPort = 587, int popPort = 995)
        {
            this.rootFolder = rootFolder;
            string pfx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mailserver.pfx");
            certificate = new X509Certificate2(pfx, "mailserver");
            smtpListener = new TcpListener(IPAddress.Loopback, smtpPort);
            popListener = new TcpListener(IPAddress.Loopback, popPort);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: MailServer.exe <root folder>");
                return;
            }
            using (MailServer server = new MailServer(args[0]))
            {
                server.Start();
                Console.WriteLine("SMTP on 127.0.0.1:587, POP3 over TLS on 127.0.0.1:995, mailboxes under {0}. Press Enter to stop.", args[0]);
                Console.ReadLine();
            }
        }

        public void Start()
        {
            smtpListener.Start();
            popListener.Start();
            Listen(smtpListener, ServeSmtp);
            Listen(popListener, ServePop);
        }

        public void Dispose()
        {
            smtpListener.Stop();
            popListener.Stop();
        }

        /// <summary>
        /// The folder that holds the mailbox's .eml files, one per message, oldest name first.
        /// </summary>
        public string MailboxFolder(string mailbox)
        {
            return Path.Combine(rootFolder, mailbox.Trim().ToLowerInvariant());
        }

        static void Listen(TcpListener listener, Action<Stream> serve)
        {
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() =>
                        {
                            using (client)
                            {
                                try
                                {
                                    serve(client.GetStream());
                                }
                                catch (IOException)
                                {
                                    // The client went away.
                                }
                            }
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                    // The listener was stopped.
                }
                catch (ObjectDisposedException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        class Session
        {
            public StreamReader Reader;
            public StreamWriter Writer;

            public Session(Stream stream)
            {
                Reader = new StreamReader(stream, Encoding.ASCII);
                Writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            }
        }

        void ServeSmtp(Stream stream)
        {
            Session session = new Session(stream);
            session.Writer.WriteLine("220 localhost stand-in SMTP ready");
            bool secured = false;
            string from = null;
            List<string> recipients = new List<string>();
            string line;
            while ((line = session.Reader.ReadLine()) != null)
            {
                string verb = line.Split(' ')[0].ToUpperInvariant();
                string argument = line.Length > verb.Length ? line.Substring(verb.Length + 1).Trim() : string.Empty;
                switch (verb)
                {
                    case "EHLO":
                    case "HELO":
                        session.Writer.WriteLine("250-localhost");
                        if (!secured)
                            session.Writer.WriteLine("250-STARTTLS");
                        session.Writer.WriteLine("250 AUTH LOGIN");
                        break;
                    case "STARTTLS":
                        session.Writer.WriteLine("220 Ready to start TLS");
                        SslStream ssl = new SslStream(stream, false);
                        ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                        session = new Session(ssl);
                        secured = true;
                        break;
                    case "AUTH":
                        string[] parts = argument.Split(' ');
                        if (parts.Length < 2)
                        {
                            session.Writer.WriteLine("334 VXNlcm5hbWU6");
                            session.Reader.ReadLine();
                        }
                        session.Writer.WriteLine("334 UGFzc3dvcmQ6");
                        session.Reader.ReadLine();
                        session.Writer.WriteLine("235 Authentication successful");
                        break;
                    case "MAIL":
                        from = Address(argument);
                        recipients.Clear();
                        session.Writer.WriteLine("250 OK");
                        break;
                    case "RCPT":
                        recipients.Add(Address(argument));
                        session.Writer.WriteLine("250 OK");
                        break;
                    case "DATA":
                        session.Writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        StringBuilder message = new StringBuilder();
                        while ((line = session.Reader.ReadLine()) != null && line != ".")
                        {
                            message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        }
                        foreach (string recipient in recipients)
                        {
                            string folder = MailboxFolder(recipient);
                            Directory.CreateDirectory(folder);
                            string name = DateTime.UtcNow.ToString("yyyyMMddHHmmssfffffff") + "-" + Guid.NewGuid().ToString("N") + ".eml";
                            File.WriteAllText(Path.Combine(folder, name), message.ToString(), Encoding.ASCII);
                        }
                        session.Writer.WriteLine("250 OK: queued from " + from);
                        break;
                    case "RSET":
                        from = null;
                        recipients.Clear();
                        session.Writer.WriteLine("250 OK");
                        break;
                    case "NOOP":
                        session.Writer.WriteLine("250 OK");
                        break;
                    case "QUIT":
                        session.Writer.WriteLine("221 Bye");
                        return;
                    default:
                        session.Writer.WriteLine("502 Command not implemented");
                        break;
                }
            }
        }

        static string Address(string argument)
        {
            int start = argument.IndexOf('<');
            int end = argument.IndexOf('>');
            return start >= 0 && end > start ? argument.Substring(start + 1, end - start - 1) : argument.Substring(argument.IndexOf(':') + 1).Trim();
        }

        void ServePop(Stream stream)
        {
            SslStream ssl = new SslStream(stream, false);
            ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
            Session session = new Session(ssl);
            session.Writer.WriteLine("+OK stand-in POP3 ready");
            string user = null;
            List<string> messages = null;
            HashSet<int> deleted = new HashSet<int>();
            string line;
            while ((line = session.Reader.ReadLine()) != null)
            {
                string[] parts = line.Split(' ');
                string verb = parts[0].ToUpperInvariant();
                int number = 0;
                bool valid = messages != null && parts.Length > 1 && int.TryParse(parts[1], out number) && number >= 1 && number <= messages.Count && !deleted.Contains(number);
                switch (verb)
                {
                    case "USER":
                        user = parts.Length > 1 ? parts[1] : string.Empty;
                        session.Writer.WriteLine("+OK");
                        break;
                    case "PASS":
                        if (user == null)
                        {
                            session.Writer.WriteLine("-ERR USER first");
                            break;
                        }
                        string folder = MailboxFolder(user);
                        messages = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.eml").OrderBy(file => file, StringComparer.Ordinal).ToList() : new List<string>();
                        session.Writer.WriteLine("+OK mailbox locked and ready");
                        break;
                    case "STAT":
                        if (messages == null)
                        {
                            session.Writer.WriteLine("-ERR not logged in");
                            break;
                        }
                        List<string> kept = messages.Where((file, index) => !deleted.Contains(index + 1)).ToList();
                        session.Writer.WriteLine("+OK {0} {1}", kept.Count, kept.Sum(file => new FileInfo(file).Length));
                        break;
                    case "RETR":
                        if (!valid)
                        {
                            session.Writer.WriteLine("-ERR no such message");
                            break;
                        }
                        string[] lines = File.ReadAllText(messages[number - 1]).Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
                        session.Writer.WriteLine("+OK {0} octets", new FileInfo(messages[number - 1]).Length);
                        foreach (string text in lines)
                        {
                            session.Writer.WriteLine(text.StartsWith(".") ? "." + text : text);
                        }
                        session.Writer.WriteLine(".");
                        break;
                    case "DELE":
                        if (!valid)
                        {
                            session.Writer.WriteLine("-ERR no such message");
                            break;
                        }
                        deleted.Add(number);
                        session.Writer.WriteLine("+OK message {0} deleted", number);
                        break;
                    case "QUIT":
                        foreach (int index in deleted)
                        {
                            File.Delete(messages[index - 1]);
                        }
                        session.Writer.WriteLine("+OK bye");
                        return;
                    default:
                        session.Writer.WriteLine("-ERR command not implemented");
                        break;
                }
            }
        }
    }
}
