// Stand-in for the HQ registration and update server. It keeps users and their registered
// products in memory, reads the product catalogue from products.xml in its folder and the update
// packages from updates/<model>/<version>.zip (release notes in <version>.txt), and answers the
// form POSTs of the registration client and the update check with the XML replies they parse.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace HqSupportServer
{
    public class RegistrationServer : HttpServer
    {
        private class User
        {
            public string Password;
            public NameValueCollection Fields = new NameValueCollection();
            public DateTime Registered = DateTime.Now;
        }

        private class Registered
        {
            public string Owner, Model, Serial, Nickname, SoftwareVersion;
            public DateTime Date = DateTime.Now;
            public HashSet<string> Groups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        private static readonly string[] UserFields = { "fname:firstname", "lname:lastname", "email:email", "phone:phone", "address:address", "city:city", "state:state", "zip:zip", "company:company", "occupation:occupation", "country:country" };

        private readonly string mFolder;
        private readonly XElement mCatalogue;
        private readonly Dictionary<string, User> mUsers = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Registered> mSerials = new Dictionary<string, Registered>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> mResets = new List<string>();

        /// <param name="prefix">Base address, e.g. "http://127.0.0.1:12931/"; registration/register,
        /// registration/reset, update/check, update/secure and updates/ lie below it.</param>
        /// <param name="folder">Holds products.xml and the updates folder.</param>
        public RegistrationServer(string prefix, string folder) : base(prefix)
        {
            mFolder = folder;
            mCatalogue = XElement.Load(Path.Combine(folder, "products.xml"));
        }

        /// <summary>
        /// The addresses to which a password reset mail went.
        /// </summary>
        public IList<string> PasswordResets
        {
            get { lock (mResets) return mResets.ToList(); }
        }

        protected override void Handle(string path, HttpListenerRequest request, HttpListenerResponse response)
        {
            if (path == "registration/register" && request.HttpMethod == "POST")
            {
                XElement reply;
                lock (mUsers)
                    reply = Register(ReadForm(request));
                Reply(response, 200, "text/xml", reply.ToString());
            }
            else if (path == "registration/reset")
                ResetPassword(request.QueryString, response);
            else if ((path == "update/check" || path == "update/secure") && request.HttpMethod == "POST")
                Reply(response, 200, "text/xml", CheckUpdate(ReadForm(request), path == "update/secure").ToString(SaveOptions.DisableFormatting));
            else if (path.StartsWith("updates/"))
                Download(path.Substring("updates/".Length), request, response);
            else
                Reply(response, 404, "text/plain", "Not found");
        }

        #region Registration
        private XElement Register(NameValueCollection form)
        {
            string action = form["action"];
            if (action == "reg_user")
                return CreateUser(form);
            if (action == "get_products")
                return Result("SUCCESS", "PRODUCTS_SUCCESS", Catalogue(null));

            User user;
            string email = form["email"] ?? string.Empty;
            if (!mUsers.TryGetValue(email, out user) || user.Password != form["pass"])
                return Result("FAIL", "INVALID_USER_OR_PASSWORD");

            switch (action)
            {
                case "get_full_products_for_user":
                    var details = new XElement("User", UserFields.Select(f => f.Split(':')).Select(f => new XAttribute(f[1], Escape(user.Fields[f[0]]))),
                                               new XAttribute("registerdate", user.Registered.ToString("s")));
                    return Result("SUCCESS", "USER_SUCCESS", new[] { details }.Concat(Catalogue(email)));
                case "edit_user_info":
                    Fill(user, form);
                    return Result("SUCCESS", "USER_UPDATED");
                case "reg_serial":
                    return RegisterSerial(email, form);
            }

            Registered product;
            if (!mSerials.TryGetValue(form["serial"] ?? string.Empty, out product) || !product.Owner.Equals(email, StringComparison.OrdinalIgnoreCase))
                return Result("FAIL", "INVALID_SERIAL");
            switch (action)
            {
                case "unreg_serial":
                    mSerials.Remove(product.Serial);
                    return Result("SUCCESS", "SERIAL_UNREGISTERED", ProductReply(product));
                case "change_nickname":
                    product.Nickname = form["nickname"] ?? string.Empty;
                    return Result("SUCCESS", "SERIAL_NICKNAME_UPDATED", ProductReply(product));
                case "update_serial":
                    product.Nickname = form["nickname"] ?? product.Nickname;
                    product.SoftwareVersion = form["sw_ver"] ?? product.SoftwareVersion;
                    return Result("SUCCESS", "SERIAL_UPDATED", ProductReply(product));
                case "reg_beta":
                    string group = form["reg_group"] ?? string.Empty;
                    if (!Type(product.Model).Elements("ValidGroups").Elements().Any(g => string.Equals((string)g.Attribute("name"), group, StringComparison.OrdinalIgnoreCase)))
                        return Result("FAIL", "INVALID_GROUP");
                    if (form["reg_type"] == "1")
                        return product.Groups.Add(group) ? Result("SUCCESS", "GROUP_REGISTERED", ProductReply(product)) : Result("FAIL", "GROUP_ALREADY_REGISTERED");
                    return product.Groups.Remove(group) ? Result("SUCCESS", "GROUP_UNREGISTERED", ProductReply(product)) : Result("FAIL", "GROUP_ALREADY_UNREGISTERED");
            }
            return Result("FAIL", "INVALID_INPUT");
        }

        private XElement CreateUser(NameValueCollection form)
        {
            string email = form["email"] ?? string.Empty;
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$") || string.IsNullOrEmpty(form["pass"]))
                return Result("FAIL", "INVALID_INPUT");
            if (mUsers.ContainsKey(email))
                return Result("FAIL", "USER_ALREADY_REGISTERED");
            var user = new User { Password = form["pass"] };
            Fill(user, form);
            mUsers[email] = user;
            return Result("SUCCESS", "USER_REGISTERED");
        }

        private static void Fill(User user, NameValueCollection form)
        {
            foreach (string field in UserFields.Select(f => f.Split(':')[0]))
                user.Fields[field] = form[field] ?? string.Empty;
            if (!string.IsNullOrEmpty(form["pass"]))
                user.Password = form["pass"];
        }

        private XElement RegisterSerial(string email, NameValueCollection form)
        {
            XElement type = Type(form["product"]);
            string serial = form["serial"] ?? string.Empty;
            if (type == null)
                return Result("FAIL", "INVALID_PRODUCT");
            string format = (string)type.Attribute("serial_format");
            if (serial.Length == 0 || (format != null && !Regex.IsMatch(serial, format)))
                return Result("FAIL", "INVALID_SERIAL_FORMAT_FOR_PRODUCT");
            if (mSerials.ContainsKey(serial))
                return Result("FAIL", "SERIAL_ALREADY_REGISTERED");
            var product = new Registered
            {
                Owner = email, Model = (string)type.Attribute("model"), Serial = serial,
                Nickname = form["nickname"] ?? string.Empty, SoftwareVersion = form["sw_ver"] ?? string.Empty
            };
            mSerials[serial] = product;
            return Result("SUCCESS", "SERIAL_REGISTERED", ProductReply(product));
        }

        private XElement Type(string model)
        {
            return mCatalogue.Elements("ProductCategory").Elements("ProductType")
                .FirstOrDefault(t => string.Equals((string)t.Attribute("model"), model, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The catalogue as the client reads it, with the products of the user (if any) under
        /// their types.
        /// </summary>
        private IEnumerable<XElement> Catalogue(string owner)
        {
            foreach (XElement category in mCatalogue.Elements("ProductCategory"))
            {
                var copy = new XElement(category.Name, category.Attributes());
                foreach (XElement type in category.Elements("ProductType"))
                {
                    XElement typeCopy = TypeReply(type);
                    if (owner != null)
                        typeCopy.Add(mSerials.Values.Where(p => p.Owner.Equals(owner, StringComparison.OrdinalIgnoreCase) &&
                                                               p.Model.Equals((string)type.Attribute("model"), StringComparison.OrdinalIgnoreCase))
                                                    .Select(ProductElement));
                    copy.Add(typeCopy);
                }
                yield return copy;
            }
        }

        private XElement ProductReply(Registered product)
        {
            XElement type = Type(product.Model);
            XElement typeCopy = TypeReply(type);
            typeCopy.Add(ProductElement(product));
            return new XElement("ProductCategory", type.Parent.Attributes(), typeCopy);
        }

        private XElement TypeReply(XElement type)
        {
            var copy = new XElement(type);
            copy.SetAttributeValue("serial_format", null);
            string latest = LatestPackage((string)type.Attribute("model"), null);
            if (latest != null)
                copy.SetAttributeValue("sw_ver", Path.GetFileNameWithoutExtension(latest));
            return copy;
        }

        private XElement ProductElement(Registered product)
        {
            string latest = LatestPackage(product.Model, null);
            return new XElement("RegisteredProduct",
                new XAttribute("serial", Escape(product.Serial)),
                new XAttribute("nickname", Escape(product.Nickname)),
                new XAttribute("sw_ver", Escape(product.SoftwareVersion)),
                new XAttribute("latest_sw", latest == null ? string.Empty : Path.GetFileNameWithoutExtension(latest)),
                new XAttribute("reg_date", product.Date.ToString("s")),
                new XElement("Groups", product.Groups.Select(g => new XElement("Group", new XAttribute("name", g)))));
        }

        private static XElement Result(string code, string description, IEnumerable<XElement> content = null)
        {
            return new XElement("Registration", new XElement("ReturnCode", new XAttribute("value", code), new XAttribute("description", description)), content);
        }

        private static XElement Result(string code, string description, XElement content)
        {
            return Result(code, description, new[] { content });
        }

        /// <summary>
        /// The client reads every attribute through Regex.Unescape.
        /// </summary>
        private static string Escape(string value)
        {
            return Regex.Escape(value ?? string.Empty).Replace("\\ ", " ");
        }
        #endregion

        #region Password reset
        private void ResetPassword(NameValueCollection query, HttpListenerResponse response)
        {
            string email = query["em"] ?? string.Empty;
            bool known;
            lock (mUsers)
                known = mUsers.ContainsKey(email);
            if (query["ac"] != "send_reset" || !known || email.Length < 5 || query["hs"] != EmailHash(email))
            {
                Reply(response, 400, "text/html", "<html><body>The reset request is not valid.</body></html>");
                return;
            }
            lock (mResets)
                mResets.Add(email);
            Reply(response, 200, "text/html", "<html><body>A link to reset the password has been mailed to " + WebUtility.HtmlEncode(email) + ".</body></html>");
        }

        /// <summary>
        /// The signature the reset link carries: the address less two characters at each end,
        /// reversed, hashed (MD5 then SHA-1, as lower-case hex) once and then once per character
        /// of the address; every fourth character from the fourth turned into a space; hashed once
        /// more.
        /// </summary>
        private static string EmailHash(string email)
        {
            char[] chars = email.Substring(2, email.Length - 4).ToCharArray();
            Array.Reverse(chars);
            string hash = Sha1(Md5(new string(chars)));
            for (int i = 0; i < email.Length; i++)
                hash = Sha1(Md5(hash));
            var sb = new StringBuilder(hash);
            for (int i = 3; i < sb.Length; i += 4)
                sb[i] = ' ';
            return Sha1(Md5(sb.ToString()));
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return Hex(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        private static string Sha1(string text)
        {
            using (var sha1 = SHA1.Create())
                return Hex(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }
        #endregion

        #region Updates
        private XElement CheckUpdate(NameValueCollection form, bool secure)
        {
            if (secure)
            {
                User user;
                lock (mUsers)
                    if (!mUsers.TryGetValue(form["user"] ?? string.Empty, out user) || user.Password != form["pass"])
                        return new XElement("updates", new XElement("ReturnCode", new XAttribute("value", "FAIL"), new XAttribute("description", "INVALID_USER_OR_PASSWORD")));
            }
            string model = form["product"] ?? string.Empty;
            string package = LatestPackage(model, form["version"]);
            if (package == null)
                return new XElement("updates");
            string version = Path.GetFileNameWithoutExtension(package);
            string notes = Path.ChangeExtension(package, ".txt");
            return new XElement("updates", new XElement("service",
                new XAttribute("version", version),
                new XAttribute("name", (string)Type(model)?.Attribute("name") ?? model),
                new XAttribute("productcode", model),
                new XAttribute("date", File.GetLastWriteTime(package).ToString("yyyy-MM-dd")),
                new XAttribute("basesite", Prefix + "updates"),
                new XAttribute("update", model + "/" + Path.GetFileName(package)),
                new XAttribute("update_crc", Crc32(package)),
                Instructions(model),
                new XAttribute("update_renameto", model + "_" + version + Path.GetExtension(package)),
                new XAttribute("update_cmd", "install"),
                // One <change> a note; the line breaks between them are kept for readers that take the text of <changes>.
                new XElement("changes", new XAttribute(XNamespace.Xml + "space", "preserve"),
                    (File.Exists(notes) ? File.ReadAllLines(notes) : new string[0]).Select((note, i) => new object[] { i > 0 ? "\n" : null, new XElement("change", note) }))));
        }

        /// <summary>
        /// The package of the model with the highest version, if it is not older than the given one.
        /// </summary>
        private string LatestPackage(string model, string notOlderThan)
        {
            string folder = Path.Combine(mFolder, "updates", Path.GetFileName(model ?? string.Empty));
            if (string.IsNullOrEmpty(model) || !Directory.Exists(folder))
                return null;
            Version current, parsed;
            Version.TryParse(notOlderThan ?? string.Empty, out current);
            return Directory.GetFiles(folder, "*.zip")
                .Select(f => new { File = f, Version = Version.TryParse(Path.GetFileNameWithoutExtension(f), out parsed) ? parsed : null })
                .Where(p => p.Version != null && (current == null || p.Version >= current))
                .OrderByDescending(p => p.Version).Select(p => p.File).FirstOrDefault();
        }

        /// <summary>
        /// The model's update guide (&lt;Instructions&gt;&lt;Step .../&gt;...&lt;/Instructions&gt;) from
        /// updates/&lt;model&gt;/instructions.xml, if there is one; its step images are served as the packages are.
        /// </summary>
        private XElement Instructions(string model)
        {
            string file = Path.Combine(mFolder, "updates", Path.GetFileName(model), "instructions.xml");
            return File.Exists(file) ? XElement.Load(file) : null;
        }

        private void Download(string path, HttpListenerRequest request, HttpListenerResponse response)
        {
            string[] parts = path.Split('/');
            string file = parts.Length == 2 ? Path.Combine(mFolder, "updates", Path.GetFileName(parts[0]), Path.GetFileName(parts[1])) : null;
            if (file == null || !File.Exists(file))
            {
                Reply(response, 404, "text/plain", "No such package");
                return;
            }
            if (request.HttpMethod == "HEAD")
            {
                response.ContentLength64 = new FileInfo(file).Length;
                return;
            }
            Reply(response, 200, "application/octet-stream", File.ReadAllBytes(file));
        }

        private static string Crc32(string path)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in File.ReadAllBytes(path))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return (~crc).ToString("X8");
        }
        #endregion
    }
}
