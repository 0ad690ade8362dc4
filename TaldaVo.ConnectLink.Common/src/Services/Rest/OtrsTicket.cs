using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using TaldaVo.ConnectLink.Common.Services.Rest;

namespace TaldaVo.ConnectLink.Common.Services.Rest
{
    /// <summary>
    /// Sends a ticket to the OTRS system.
    /// </summary>
    public class OtrsTicket : RestServiceBase
    {
        private const string ServiceVersion = "1.0";

        #region Service Interface

        public OtrsTicket()
            : base(Utilities.OtrsServiceAddress)
        {
        }

        public ITask SendAsync(Ticket ticket, string locale)
        {
            //check if we have enough to send the ticket.
            if (ticket == null)
                throw new Exception("No Report Ticket to send.");
            // The check passes if any one of title, description, error text or log path is set.
            // User fields are not required.
            if (String.IsNullOrEmpty(ticket.Title) && String.IsNullOrEmpty(ticket.Description) &&
                String.IsNullOrEmpty(ticket.ExceptionData) && String.IsNullOrEmpty(ticket.LogData))
                throw new Exception("Report Ticket has no data to send.");

            GeneralTask task = new GeneralTask();
            try
            {
                //build attachments
                if (!string.IsNullOrEmpty(ticket.ExceptionData))
                {
                    UTF8Encoding encoding = new UTF8Encoding();
                    task.Attachments.Add(new Attachment("Error.txt", new MemoryStream(encoding.GetBytes(ticket.ExceptionData), false), TextContentTypeUtf8));
                }

                if (!string.IsNullOrEmpty(ticket.LogData))
                {
                    // LogData is a file path: only its file name goes to the server, and the file
                    // is opened shared for write so a log still in use can be read.
                    string logFileName = Path.GetFileName(ticket.LogData);
                    task.Attachments.Add(new Attachment(logFileName, new FileStream(ticket.LogData, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), BinaryContentType));
                }

                if (!string.IsNullOrEmpty(ticket.Attachment))
                {
                    string attachmentFileName = Path.GetFileName(ticket.Attachment);
                    task.Attachments.Add(new Attachment(attachmentFileName, new FileStream(ticket.Attachment, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), BinaryContentType));
                }

                //build form data
                task.FormData.Add(new FormData("version", ServiceVersion));
                task.FormData.Add(new FormData("locale", locale));
                task.FormData.Add(new FormData("resource", "ticket"));
                task.FormData.Add(new FormData("operation", "bugreport"));
                task.FormData.Add(new FormData("login", ticket.UserName));
                task.FormData.Add(new FormData("first", ticket.FirstName));
                task.FormData.Add(new FormData("last", ticket.LastName));
                task.FormData.Add(new FormData("title", ticket.Title));
                task.FormData.Add(new FormData("desc", ticket.Description));
                // fileCount must match the attachments added above, which run fileAttach1 to
                // fileAttachN in the order error, log, attachment.
                task.FormData.Add(new FormData("fileCount", task.Attachments.Count.ToString()));

                if (ticket.AdditionalData != null)
                {
                    task.FormData.Add(new FormData("freeText", ticket.GetAdditionalDataAsXml()));
                }

                // Attachments and form data must all be added before this point, because the
                // worker thread reads the lists once it starts.
                StartQueryRequest(task);

                return task;
            }
            catch
            {
                //dispose of the task object, we did not quite start the task.
                if (task != null)
                    task.Dispose();
                throw;
            }
        }

        #endregion

        #region RestServiceBase Overrides.

        public override bool IsServiceEnabled
        {
            get { return true; }
            set { }
        }

        public override string ServiceName
        {
            get { return "OTRS_Rest_Service"; }
        }

        #endregion
    }

    /// <summary>
    /// Container for a ticket to send to OTRS.
    /// </summary>
    public class Ticket
    {
        private string mUserName;
        private string mDescription;
        private string mTitle;
        private string mFirstName;
        private string mLastName;
        private Dictionary<string, string> mAdditionalData;

        public HttpWebRequest mRequest;

        public Ticket()
        {
        }

        public Ticket(string userName, string description, string title, string exceptionData, string logData)
        {
            UserName = userName;
            Description = description;
            Title = title;
            ExceptionData = exceptionData;
            LogData = logData;
        }

        /// <summary>
        /// Who's sending this.
        /// </summary>
        public string UserName
        {
            get { return mUserName; }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    // MailAddress throws FormatException on a value that is not an e-mail address,
                    // and only the bare address is kept, without any display name.
                    System.Net.Mail.MailAddress mail = new System.Net.Mail.MailAddress(value);
                    mUserName = mail.Address;
                }
                else
                    mUserName = "anonymous"; // we need some type of user name so let's use anonymous, otherwise if OTRS never initially logs a user in, OTRS will treat the next ticket sent as the FIRST ticket sent and OTRS will not bother sending out the subsequent "ticket replies" to the user, when sent out.
            }
        }

        /// <summary>
        /// First name of the person sending the report.
        /// </summary>
        public string FirstName
        {
            get { return mFirstName; }
            set { mFirstName = value ?? String.Empty; }
        }

        /// <summary>
        /// Last name of the person sending the report.
        /// </summary>
        public string LastName
        {
            get { return mLastName; }
            set { mLastName = value ?? String.Empty; }
        }

        /// <summary>
        /// Why are you doing this.
        /// </summary>
        public string Description
        {
            get { return mDescription; }
            set { mDescription = value ?? String.Empty; }
        }

        /// <summary>
        /// Title of the report.
        /// </summary>
        public string Title
        {
            get { return mTitle; }
            set { mTitle = value ?? String.Empty; }
        }

        /// <summary>
        /// Any exceptions you have. (If you had enough sense to capture those).
        /// </summary>
        public string ExceptionData
        {
            get;
            set;
        }

        /// <summary>
        /// Path of the log file to send.
        /// </summary>
        public string LogData
        {
            get;
            set;
        }

        /// <summary>
        /// Bugreport email attachment
        /// </summary>
        public string Attachment
        {
            get;
            set;
        }

        public Dictionary<string, string> AdditionalData
        {
            get { return mAdditionalData; }
            set { mAdditionalData = value; }
        }

        /// <summary>
        /// Get additional xml data ready to push up in an xml out parm.
        /// </summary>
        /// <returns></returns>
        public string GetAdditionalDataAsXml()
        {
            // A null or empty dictionary gives an empty values element, so the freeText field is
            // never blank.
            if (mAdditionalData == null || mAdditionalData.Keys.Count == 0)
                return "<values/>";

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("values"));

            foreach (KeyValuePair<string, string> pair in mAdditionalData)
            {
                XmlElement element = doc.CreateElement("kvp");
                // Using attributes lets XmlDocument escape keys and values, so quotes or angle
                // brackets cannot break the markup.
                element.SetAttribute("key", pair.Key);
                element.SetAttribute("value", pair.Value);
                XmlElement vals = doc["values"];
                if (vals != null) vals.AppendChild(element);
            }

            return doc.InnerXml;
        }
    }
}
