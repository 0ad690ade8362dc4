using System.Collections.Generic;

namespace TorveZo.SuruDeviceAuthentication
{
    public class SuruSignupInfo
    {
        public string Email;
        public string Nickname;
        public string Password;
    }

    public class SuruLoginInfo
    {
        public string Identifier;
    }

    public class SuruProductInfo
    {
        /// <summary>
        /// One product with the ids of the account's registrations of it.
        /// </summary>
        public class SuruProductCategory
        {
            public string Name;
            public List<string> Products = new List<string>();
        }
    }

    public class RegisterProductInfo
    {
        public string Email;
        public string Nickname;
        public string Product;
        public string Serial;
        public string Version;
    }

    public class RegisterDeviceInfo
    {
        public string Email;
        public string Product;
        public string Identifier;
        public string Serial;
        public string Version;
        public string Nickname;
        public string Platform;
    }

    public class UpdateProductInfo
    {
        public string Id;
        public string Nickname;
        public string Version;
    }
}
