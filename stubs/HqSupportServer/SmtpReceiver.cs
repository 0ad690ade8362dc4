// Stand-in for a mail server: an SMTP receiver on 127.0.0.1. It takes messages by SMTP (HELO or
// EHLO, optional AUTH PLAIN or LOGIN against the one account it was given, MAIL, RCPT, DATA),
// keeps each with its envelope, and reads the subject and the base64 attachments out of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace HqSupportServer
{
    public class SmtpReceiver : IDisposable
    {
        public class Message
        {
            public string From;
            public List<string> To = new List<string>();
            public string Data;

            public string Subject
            {
                get { Match m = Regex.Match(Data, @"^Subject: (.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase); return m.Success ? m.Groups[1].Value.TrimEnd('\r') : null; }
            }

            /// <summary>
            /// The base64 parts that name a file, by file name.
            /// </summary>
            public Dictionary<string, byte[]> Attachments
            {
                get
                {
                    var files = new Dictionary<string, byte[]>();
                    foreach (string part in Regex.Split(Data, @"\r?\n--"))
                    {
                        Match name = Regex.Match(part, "filename=\"?([^\"\r\n;]+)", RegexOptions.IgnoreCase);
                        Match body = Regex.Match(part, @"\r?\n\r?\n([A-Za-z0-9+/=\r\n]+)$");
                        if (name.Success && body.Success && Regex.IsMatch(part, "transfer-encoding: *base64", RegexOptions.IgnoreCase))
                            files[name.Groups[1].Value] = Convert.FromBase64String(Regex.Replace(body.Groups[1].Value, @"\s", ""));
                    }
                    return files;
                }
            }
        }

        private readonly TcpListener mListener;
        private readonly string mUserName;
        private readonly string mPassword;
        private readonly List<Message> mMessages = new List<Message>();

        /// <param name="userName">The account that may log in, or null to take mail without one.</param>
        public SmtpReceiver(int port, string userName, string password)
        {
            mListener = new TcpListener(IPAddress.Loopback, port);
            mUserName = userName;
            mPassword = password;
        }

        public IList<Message> Messages
        {
            get { lock (mMessages) return mMessages.ToList(); }
        }

        public void Start()
        {
            mListener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = mListener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            mListener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                try
                {
                    Converse(reader, writer);
                }
                catch (IOException)
                {
                }
            }
        }

        private void Converse(StreamReader reader, StreamWriter writer)
        {
            writer.WriteLine("220 127.0.0.1 stand-in SMTP");
            bool loggedIn = mUserName == null;
            Message message = null;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string verb = line.Split(' ')[0].ToUpperInvariant();
                string argument = line.Length > verb.Length ? line.Substring(verb.Length + 1) : string.Empty;
                switch (verb)
                {
                    case "HELO":
                        writer.WriteLine("250 127.0.0.1");
                        break;
                    case "EHLO":
                        writer.WriteLine(mUserName != null ? "250-127.0.0.1" : "250 127.0.0.1");
                        if (mUserName != null) writer.WriteLine("250 AUTH PLAIN LOGIN");
                        break;
                    case "AUTH":
                        loggedIn = Authenticate(argument, reader, writer);
                        writer.WriteLine(loggedIn ? "235 Authenticated" : "535 Authentication failed");
                        break;
                    case "MAIL":
                        if (!loggedIn) { writer.WriteLine("530 Authentication required"); break; }
                        message = new Message { From = Address(argument) };
                        writer.WriteLine("250 OK");
                        break;
                    case "RCPT":
                        if (message == null) { writer.WriteLine("503 MAIL first"); break; }
                        message.To.Add(Address(argument));
                        writer.WriteLine("250 OK");
                        break;
                    case "DATA":
                        if (message == null || message.To.Count == 0) { writer.WriteLine("503 RCPT first"); break; }
                        writer.WriteLine("354 End with <CRLF>.<CRLF>");
                        var data = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                        message.Data = data.ToString();
                        lock (mMessages) mMessages.Add(message);
                        message = null;
                        writer.WriteLine("250 Queued");
                        break;
                    case "RSET":
                        message = null;
                        writer.WriteLine("250 OK");
                        break;
                    case "NOOP":
                        writer.WriteLine("250 OK");
                        break;
                    case "QUIT":
                        writer.WriteLine("221 Bye");
                        return;
                    default:
                        writer.WriteLine("502 Command not implemented");
                        break;
                }
            }
        }

        private bool Authenticate(string argument, StreamReader reader, StreamWriter writer)
        {
            string[] parts = argument.Split(' ');
            string user, password;
            if (parts[0].Equals("PLAIN", StringComparison.OrdinalIgnoreCase))
            {
                if (parts.Length < 2) { writer.WriteLine("334 "); parts = new[] { "PLAIN", reader.ReadLine() }; }
                string[] fields = Decode(parts[1]).Split('\0');
                if (fields.Length != 3) return false;
                user = fields[1];
                password = fields[2];
            }
            else if (parts[0].Equals("LOGIN", StringComparison.OrdinalIgnoreCase))
            {
                if (parts.Length < 2) { writer.WriteLine("334 VXNlcm5hbWU6"); user = Decode(reader.ReadLine()); }
                else user = Decode(parts[1]);
                writer.WriteLine("334 UGFzc3dvcmQ6");
                password = Decode(reader.ReadLine());
            }
            else
                return false;
            return user == mUserName && password == mPassword;
        }

        private static string Decode(string base64)
        {
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(base64 ?? string.Empty)); }
            catch (FormatException) { return string.Empty; }
        }

        private static string Address(string argument)
        {
            Match m = Regex.Match(argument, "<([^>]*)>");
            return m.Success ? m.Groups[1].Value : argument.Substring(argument.IndexOf(':') + 1).Trim();
        }
    }
}
