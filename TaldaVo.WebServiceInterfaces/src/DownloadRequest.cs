using System.ServiceModel;

namespace TaldaVo.WebServiceInterfaces
{
    /// <summary>
    /// A download request class.
    /// </summary>
    [MessageContract]
    public class DownloadRequest
    {
        /// <summary>
        /// Filename request, only the FILENAME, not the full path
        /// </summary>
        [MessageBodyMember]
        public string FileName;
    }
}
