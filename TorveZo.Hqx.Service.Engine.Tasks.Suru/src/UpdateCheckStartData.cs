/*
 * Parameters for an update check: every field but SourceUrl is posted as a form field, and
 * SourceUrl is the address the form is posted to.
 */
namespace TorveZo.Hqx.Service.Engine.Tasks.Suru
{
    using System;

    public class UpdateCheckStartData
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
