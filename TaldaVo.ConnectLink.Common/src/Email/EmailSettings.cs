using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Mail;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Locale;

namespace TaldaVo.ConnectLink.Common.Email
{
    /// <summary>
    /// How the program sends mail: through the user's mail program (Default), or through a mail
    /// server (Smtp, or Gmail's server). Kept in the settings database as group "Email"; the
    /// settings page binds to it and checks the required fields through IDataErrorInfo.
    /// </summary>
    public class EmailSettings : PropertyChangedBase, IDatabaseSerializable, IDataErrorInfo
    {
        public const string GmailServer = "smtp.gmail.com";
        public const int SubmissionPort = 587;
        public const int SmtpPort = 25;

        private EmailType mType;
        private string mEmailAddress;
        private string mServer;
        private int mPort;
        private bool mSsl;
        private string mUserName;
        private string mPassword;

        public EmailSettings()
        {
            SetDefaults();
        }

        /// <summary>
        /// Mail through the user's mail program, or through Gmail, from the given address.
        /// </summary>
        public EmailSettings(string emailAddress, bool gmail)
        {
            SetDefaults();
            if (gmail)
            {
                Type = EmailType.Gmail;
                Server = GmailServer;
                Port = SubmissionPort;
                Ssl = true;
                UserName = emailAddress;
            }
            EmailAddress = emailAddress;
        }

        /// <summary>
        /// Mail through the given SMTP server.
        /// </summary>
        public EmailSettings(int port, string server, bool ssl, string userName, string password, string emailAddress)
        {
            Type = EmailType.Smtp;
            Port = port;
            Server = server;
            Ssl = ssl;
            UserName = userName;
            Password = password;
            EmailAddress = emailAddress;
        }

        public EmailType Type
        {
            get { return mType; }
            set { mType = value; OnPropertyChanged("Type"); }
        }

        /// <summary>
        /// The sender's address; test mails go to it too.
        /// </summary>
        public string EmailAddress
        {
            get { return mEmailAddress; }
            set { mEmailAddress = value ?? string.Empty; OnPropertyChanged("EmailAddress"); }
        }

        public string Server
        {
            get { return mServer; }
            set { mServer = value ?? string.Empty; OnPropertyChanged("Server"); }
        }

        public int Port
        {
            get { return mPort; }
            set { mPort = value; OnPropertyChanged("Port"); }
        }

        /// <summary>
        /// Whether the connection to the server is encrypted (STARTTLS).
        /// </summary>
        public bool Ssl
        {
            get { return mSsl; }
            set { mSsl = value; OnPropertyChanged("Ssl"); }
        }

        /// <summary>
        /// The server login; none is sent when it is empty.
        /// </summary>
        public string UserName
        {
            get { return mUserName; }
            set { mUserName = value ?? string.Empty; OnPropertyChanged("UserName"); }
        }

        public string Password
        {
            get { return mPassword; }
            set { mPassword = value ?? string.Empty; OnPropertyChanged("Password"); }
        }

        /// <summary>
        /// True when mail can be sent: a sender address, and a server for the server types.
        /// </summary>
        public bool IsConfigured
        {
            get { return this["EmailAddress"] == null && (Type == EmailType.Default || (this["Server"] == null && this["Port"] == null)); }
        }

        /// <summary>
        /// The user's mail program, no address.
        /// </summary>
        public void SetDefaults()
        {
            Type = EmailType.Default;
            EmailAddress = string.Empty;
            Server = string.Empty;
            Port = SmtpPort;
            Ssl = false;
            UserName = string.Empty;
            Password = string.Empty;
        }

        #region IDataErrorInfo
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// The address must be a mail address, the server given and the port between 1 and 65535.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "EmailAddress":
                        try
                        {
                            return new MailAddress(EmailAddress).Address == EmailAddress.Trim() ? null : LocaleSelector.GetValue("Invalid_Email");
                        }
                        catch (FormatException)
                        {
                            return LocaleSelector.GetValue("Invalid_Email");
                        }
                        catch (ArgumentException)
                        {
                            return LocaleSelector.GetValue("Required_Field");
                        }
                    case "Server":
                        return string.IsNullOrWhiteSpace(Server) ? LocaleSelector.GetValue("Required_Field") : null;
                    case "Port":
                        return Port > 0 && Port <= 65535 ? null : LocaleSelector.GetValue("Invalid_Field");
                }
                return null;
            }
        }
        #endregion

        #region IDatabaseSerializable
        public string GroupName
        {
            get { return "Email"; }
        }

        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            Utilities.PropertyBag.Set(this, propertyName, propertyValue);
        }

        public List<KeyValuePair<string, string>> GetPropertyValues()
        {
            return Utilities.PropertyBag.Get(this);
        }
        #endregion
    }
}
