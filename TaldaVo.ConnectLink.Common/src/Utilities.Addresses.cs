using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// The addresses of the servers that the registration, update, support and rapid-report clients
    /// talk to, and the helpers those clients share. Each address is a setting: the appSettings entry
    /// of the same name in the program's config replaces the default given here.
    /// </summary>
    public static partial class Utilities
    {
        private const string DefaultServer = "http://hq.support.example/";

        #region Addresses
        /// <summary>
        /// The registration server: users, products and product groups (form POST, XML reply).
        /// </summary>
        public static string RegistrationAddress
        {
            get { return Setting("RegistrationAddress", DefaultServer + "registration/register"); }
        }

        /// <summary>
        /// The page that mails a password reset link (GET ac=send_reset&amp;em=..&amp;hs=..).
        /// </summary>
        public static string RegistrationResetPasswordAddress
        {
            get { return Setting("RegistrationResetPasswordAddress", DefaultServer + "registration/reset"); }
        }

        public static string RegistrationTermsAddress
        {
            get { return Setting("RegistrationTermsAddress", DefaultServer + "registration/terms"); }
        }

        public static string RegistrationBenefitsAddress
        {
            get { return Setting("RegistrationBenefitsAddress", DefaultServer + "registration/benefits"); }
        }

        /// <summary>
        /// The update check without a password (form POST, XML reply).
        /// </summary>
        public static string SoftwareUpdaterDefaultAddress
        {
            get { return Setting("SoftwareUpdaterDefaultAddress", DefaultServer + "update/check"); }
        }

        /// <summary>
        /// The update check that is sent with the user's password.
        /// </summary>
        public static string SoftwareUpdaterSecureAddress
        {
            get { return Setting("SoftwareUpdaterSecureAddress", "https://hq.support.example/update/check"); }
        }

        public static string VersionHistoryUrl
        {
            get { return Setting("VersionHistoryUrl", DefaultServer + "update/history"); }
        }

        public static string GetApplicationSupportUrl()
        {
            return Setting("ApplicationSupportUrl", DefaultServer + "support");
        }

        /// <summary>
        /// The OTRS bug report and customer service.
        /// </summary>
        public static string OtrsServiceAddress
        {
            get { return Setting("OtrsServiceAddress", DefaultServer + "otrs/Service/OtrsService.pl"); }
        }

        /// <summary>
        /// The OTRS feature request service.
        /// </summary>
        public static string OtrsFeatureServiceAddress
        {
            get { return Setting("OtrsFeatureServiceAddress", DefaultServer + "otrs/Service/OtrsFeatureService.pl"); }
        }

        /// <summary>
        /// The FTP server that the upload service sends error reports and job files to: its host name,
        /// which the service's FTP task makes into ftp:// addresses.
        /// </summary>
        public static string FtpAddress
        {
            get { return Setting("FtpAddress", "127.0.0.1"); }
        }

        /// <summary>
        /// A page of the program's web site (the site itself for an empty page name).
        /// </summary>
        public static string GetApplicationUrl(string page)
        {
            return Setting("ApplicationUrl", DefaultServer) + (page ?? string.Empty);
        }

        /// <summary>
        /// The help page for linking a Google (YouTube, Gmail) account.
        /// </summary>
        public static string GoogleHelpAddress
        {
            get { return Setting("GoogleHelpAddress", DefaultServer + "help/google"); }
        }

        /// <summary>
        /// The mail domain of the report accounts that the registration server names (rusr).
        /// </summary>
        public static string ReportEmailSuffix
        {
            get { return Setting("ReportEmailSuffix", "hq.support.example"); }
        }

        private static string Setting(string name, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[name];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
        #endregion

        #region Connect
        private static readonly Dictionary<string, string> msRegionCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            {"Alabama", "AL"}, {"Alaska", "AK"}, {"Arizona", "AZ"}, {"Arkansas", "AR"}, {"California", "CA"},
            {"Colorado", "CO"}, {"Connecticut", "CT"}, {"Delaware", "DE"}, {"District of Columbia", "DC"},
            {"Florida", "FL"}, {"Georgia", "GA"}, {"Hawaii", "HI"}, {"Idaho", "ID"}, {"Illinois", "IL"},
            {"Indiana", "IN"}, {"Iowa", "IA"}, {"Kansas", "KS"}, {"Kentucky", "KY"}, {"Louisiana", "LA"},
            {"Maine", "ME"}, {"Maryland", "MD"}, {"Massachusetts", "MA"}, {"Michigan", "MI"}, {"Minnesota", "MN"},
            {"Mississippi", "MS"}, {"Missouri", "MO"}, {"Montana", "MT"}, {"Nebraska", "NE"}, {"Nevada", "NV"},
            {"New Hampshire", "NH"}, {"New Jersey", "NJ"}, {"New Mexico", "NM"}, {"New York", "NY"},
            {"North Carolina", "NC"}, {"North Dakota", "ND"}, {"Ohio", "OH"}, {"Oklahoma", "OK"}, {"Oregon", "OR"},
            {"Pennsylvania", "PA"}, {"Rhode Island", "RI"}, {"South Carolina", "SC"}, {"South Dakota", "SD"},
            {"Tennessee", "TN"}, {"Texas", "TX"}, {"Utah", "UT"}, {"Vermont", "VT"}, {"Virginia", "VA"},
            {"Washington", "WA"}, {"West Virginia", "WV"}, {"Wisconsin", "WI"}, {"Wyoming", "WY"},
            {"Alberta", "AB"}, {"British Columbia", "BC"}, {"Manitoba", "MB"}, {"New Brunswick", "NB"},
            {"Newfoundland and Labrador", "NL"}, {"Nova Scotia", "NS"}, {"Ontario", "ON"},
            {"Prince Edward Island", "PE"}, {"Quebec", "QC"}, {"Saskatchewan", "SK"}
        };

        /// <summary>
        /// The two-letter code of a US state or Canadian province name; a name that is not known
        /// (a code already, or another country's region) comes back trimmed.
        /// </summary>
        public static string ConvertRegionNameToRegionCode(string regionName)
        {
            if (string.IsNullOrEmpty(regionName))
                return string.Empty;
            string name = Regex.Replace(regionName.Trim(), @"\s+", " ");
            string code;
            return msRegionCodes.TryGetValue(name, out code) ? code : name;
        }

        /// <summary>
        /// The digits of a phone number, without its extension.
        /// </summary>
        public static string CleanupPhoneNumberForConnect(string phoneNumber)
        {
            return FindPhoneExtensionForConnect(phoneNumber)[0];
        }

        /// <summary>
        /// Splits a phone number into its digits and the digits of its extension (written after
        /// "x", "ext" or "#"): "(555) 123-4567 ext. 89" gives {"5551234567", "89"}. Both are empty
        /// for an empty number.
        /// </summary>
        public static string[] FindPhoneExtensionForConnect(string phoneNumber)
        {
            if (string.IsNullOrEmpty(phoneNumber))
                return new[] { string.Empty, string.Empty };
            Match match = Regex.Match(phoneNumber, @"^(.*?)(?:x|ext\.?|extension|#)\s*([\d\s-]*)$", RegexOptions.IgnoreCase);
            string number = match.Success ? match.Groups[1].Value : phoneNumber;
            string extension = match.Success ? match.Groups[2].Value : string.Empty;
            return new[] { new string(number.Where(char.IsDigit).ToArray()), new string(extension.Where(char.IsDigit).ToArray()) };
        }
        #endregion
    }
}
