using System.ServiceModel;

namespace TaldaVo.WebServiceInterfaces
{
    /// <summary>
    /// Controls base web services, including standard utility methods such
    /// as ping support
    /// </summary>
    [ServiceContract]
    public interface ITaldaVoWebService
    {
        /// <summary>
        /// Pings the server
        /// </summary>
        [OperationContract]
        int Ping();

        /// <summary>
        /// Reloads Logins
        /// </summary>
        [OperationContract]
        void ReloadLogins();
    }
}
