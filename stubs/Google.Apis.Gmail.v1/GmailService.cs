// Stand-in for Google.Apis.Gmail.v1 (not served here): the project only names its scopes.
namespace Google.Apis.Gmail.v1
{
    public class GmailService
    {
        public class Scope
        {
            public static string GmailSend = "https://www.googleapis.com/auth/gmail.send";
            public static string GmailReadonly = "https://www.googleapis.com/auth/gmail.readonly";
        }
    }
}
