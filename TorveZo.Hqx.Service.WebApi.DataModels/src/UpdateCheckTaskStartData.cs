/*
 * Inputs for an update check, all kept as strings: language, locale, current version, dev mode and
 * role, serial, product, login name and password, and the source URL.
 */
using System;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class UpdateCheckTaskStartData
    {
        public string Language;
        public string Locale;
        public string Version;
        public string Devmode;
        public string Devrole;
        public string Sn;
        public string Product;
        public string User;
        public string Password;
        public string SourceUrl;

    }
}
