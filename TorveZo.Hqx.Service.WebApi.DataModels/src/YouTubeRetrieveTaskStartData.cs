/*
 * Search inputs: a search string and a credential token of any type.
 */
using System.CodeDom;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class YouTubeRetrieveTaskStartData
    {
        public string SearchParam;
        public object CredentialToken;
    }
}
