/*
 * Fetches a page from an external IP-echo service and returns the text between its "Address: "
 * label and the closing body tag.
 */
using System.Net;

namespace TorveZo.Hqx.Service.WebApi.Utilities
{
    public class Network
    {
        public static string GetPublicIP()
        {
            string externalIP;
            var request = WebRequest.Create("http://checkip.dyndns.org/");
            using (var response = request.GetResponse())
                using (var stream = new System.IO.StreamReader(response.GetResponseStream()))
                    externalIP = stream.ReadToEnd();

            // Adding 9 skips the "Address: " label itself, which is nine characters long.
            var first = externalIP.IndexOf("Address: ") + 9;
            var last = externalIP.LastIndexOf("</body>");
            externalIP = externalIP.Substring(first, last - first);

            return externalIP;
        }
    }
}
