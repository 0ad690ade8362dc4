// Stand-in for the HQ OTRS support services (OtrsService.pl, OtrsFeatureService.pl). It reads the
// multipart form that the support clients post, decoding each field by the charset its part
// declares as a real multipart server does, checks it, keeps each bug report or feature request
// with its attached files as a ticket, and answers with the XML Result they look for.
// A customer exists once a ticket came from its login.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace HqSupportServer
{
    public class OtrsServer : HttpServer
    {
        public class Ticket
        {
            public int Id;
            public Dictionary<string, string> Fields = new Dictionary<string, string>();
            /// <summary>Attached files by name, in the order they came.</summary>
            public List<KeyValuePair<string, byte[]>> Files = new List<KeyValuePair<string, byte[]>>();
        }

        private readonly List<Ticket> mTickets = new List<Ticket>();
        private readonly HashSet<string> mCustomers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <param name="prefix">Base address, e.g. "http://127.0.0.1:12932/otrs/Service/"; the
        /// services OtrsService.pl and OtrsFeatureService.pl lie below it.</param>
        public OtrsServer(string prefix) : base(prefix)
        {
        }

        public IList<Ticket> Tickets
        {
            get { lock (mTickets) return mTickets.ToList(); }
        }

        protected override void Handle(string path, HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.HttpMethod != "POST" || (path != "OtrsService.pl" && path != "OtrsFeatureService.pl"))
            {
                Reply(response, 404, "text/plain", "Not found");
                return;
            }
            var ticket = new Ticket();
            Match boundary = Regex.Match(request.ContentType ?? string.Empty, "boundary=(.+)$");
            if (!boundary.Success)
            {
                Reply(response, 400, "text/plain", "Multipart form expected");
                return;
            }
            byte[] body;
            using (var buffer = new System.IO.MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            ReadParts(body, boundary.Groups[1].Value.Trim('"'), ticket);

            string error = Check(path, ticket);
            string resultText = error == null ? "Success" : "Error";
            var reply = new XElement("OtrsResponse", new XElement("Result", resultText));
            if (error != null)
                reply.Add(new XElement("Message", error));
            else if (ticket.Fields["resource"] == "customer")
                lock (mTickets)
                    reply.Element("Result").Value = mCustomers.Contains(ticket.Fields["login"]) ? "Success" : "NotFound";
            else
                lock (mTickets)
                {
                    ticket.Id = mTickets.Count + 1;
                    mTickets.Add(ticket);
                    mCustomers.Add(ticket.Fields["login"]);
                    reply.Add(new XElement("TicketID", ticket.Id));
                }
            Reply(response, 200, "text/xml", reply.ToString());
        }

        private static string Check(string path, Ticket ticket)
        {
            Func<string, string> field = name => ticket.Fields.ContainsKey(name) ? ticket.Fields[name] : null;
            string resource = field("resource"), operation = field("operation");
            bool known = path == "OtrsService.pl"
                ? (resource == "ticket" && operation == "bugreport") || (resource == "customer" && operation == "isexists")
                : resource == "feature" && operation == "hq";
            if (field("version") != "1.0" || !known)
                return "Unknown resource or operation";
            if (string.IsNullOrEmpty(field("login")))
                return "No login";
            if (resource == "customer")
                return null;
            int count;
            if (!int.TryParse(field("fileCount"), out count) || count != ticket.Files.Count)
                return "fileCount does not match the attached files";
            if (string.IsNullOrEmpty(field("title")) && string.IsNullOrEmpty(field("desc")) && count == 0)
                return "Nothing to report";
            return null;
        }

        /// <summary>
        /// Splits the body at the boundary lines; a part with a filename is a file, else a field,
        /// whose text is decoded by the charset of its part's Content-Type (UTF-8 if none).
        /// Lines may end with CR LF or LF alone.
        /// </summary>
        private static void ReadParts(byte[] body, string boundary, Ticket ticket)
        {
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var starts = new List<int>();
            for (int i = 0; i <= body.Length - delimiter.Length; i++)
                if (body[i] == delimiter[0] && Enumerable.Range(0, delimiter.Length).All(k => body[i + k] == delimiter[k]))
                    starts.Add(i);
            for (int n = 0; n + 1 < starts.Count; n++)
            {
                int start = SkipLineEnd(body, starts[n] + delimiter.Length);
                int end = starts[n + 1];
                if (end > start && body[end - 1] == '\n') end--;
                if (end > start && body[end - 1] == '\r') end--;
                string text = Encoding.UTF8.GetString(body, start, end - start);
                Match headerEnd = Regex.Match(text, @"\r?\n\r?\n");
                if (!headerEnd.Success)
                    continue;
                string headers = text.Substring(0, headerEnd.Index);
                int headerBytes = Encoding.UTF8.GetByteCount(text.Substring(0, headerEnd.Index + headerEnd.Length));
                Match name = Regex.Match(headers, "name=\"([^\"]*)\"");
                Match file = Regex.Match(headers, "filename=\"([^\"]*)\"");
                Match charset = Regex.Match(headers, @"charset=([^;\s]+)", RegexOptions.IgnoreCase);
                byte[] content = body.Skip(start + headerBytes).Take(end - start - headerBytes).ToArray();
                if (file.Success)
                    ticket.Files.Add(new KeyValuePair<string, byte[]>(file.Groups[1].Value, content));
                else if (name.Success)
                    ticket.Fields[name.Groups[1].Value] = (charset.Success ? Encoding.GetEncoding(charset.Groups[1].Value) : Encoding.UTF8).GetString(content);
            }
        }

        private static int SkipLineEnd(byte[] body, int index)
        {
            if (index < body.Length && body[index] == '\r') index++;
            if (index < body.Length && body[index] == '\n') index++;
            return index;
        }
    }
}
