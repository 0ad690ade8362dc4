/*
 * Bundles a WebRequest with its body bytes, a type string and an untyped info object; the
 * constructor starts every field at null.
 */
using System.Net;

namespace TaldaVo.ConnectLink.Common.Registration
{
    internal class RegistrationRequest
    {
        public WebRequest request;
        public byte[] data;
        public string type;
        public object info;

        public RegistrationRequest()
        {
            request = null;
            data = null;
            type = null;
            info = null;
        }
    }
}
