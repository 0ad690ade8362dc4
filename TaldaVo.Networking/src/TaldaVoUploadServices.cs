/*
 * A WCF client proxy for the upload service contract, used to send error reports and upload files,
 * that also exposes Ping and ReloadLogins. Every constructor hands its endpoint or binding to
 * ClientBase and then calls Configure to set user name credentials before any channel is opened.
 * The parameterless constructor uses the named configuration endpoint with production credentials.
 * Each contract method forwards straight to the channel.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using TaldaVo.WebServiceInterfaces;

namespace TaldaVo.Networking
{
    public class TaldaVoUploadServices : ClientBase<ITaldaVoUploadServices>, ITaldaVoUploadServices, ITaldaVoWebService
    {
        public TaldaVoUploadServices()
            : base("BasicHttpBinding_ITaldaVoUploadServices")
        {
            // Credentials are set in every constructor, because ChannelFactory credentials become
            // read-only once the factory has been opened by a first call.
            Configure(true);
        }

        public TaldaVoUploadServices(string endpointConfigurationName, bool production)
            : base(endpointConfigurationName)
        {
            Configure(production);
        }

        public TaldaVoUploadServices(string endpointConfigurationName, string remoteAddress, bool production)
            : base(endpointConfigurationName, remoteAddress)
        {
            Configure(production);
        }

        public TaldaVoUploadServices(string endpointConfigurationName, EndpointAddress remoteAddress, bool production)
            : base(endpointConfigurationName, remoteAddress)
        {
            Configure(production);
        }

        /// <summary>
        /// Takes a Binding object directly instead of a configuration name, so this constructor
        /// needs no entry in the configuration file.
        /// </summary>
        public TaldaVoUploadServices(Binding binding, EndpointAddress remoteAddress, bool production)
            :
                base(binding, remoteAddress)
        {
            Configure(production);
        }

        #region ITaldaVoUploadServices Members

        public void SendErrorReport(byte[] errorReportMessage, string senderMacAddress, long utcTimeBinary)
        {
            // All three arguments are passed through as given; ErrorReportManager supplies the
            // message's UtcTimeStamp as utcTimeBinary.
            Channel.SendErrorReport(errorReportMessage, senderMacAddress, utcTimeBinary);
        }

        public void UploadFile(RemoteFileInfo request)
        {
            Channel.UploadFile(request);
        }

        #endregion

        #region ITaldaVoWebService Members

        public int Ping()
        {
            // Ping and ReloadLogins go through the channel cast to ITaldaVoWebService, so the
            // channel must implement that contract too.
            return ((ITaldaVoWebService) Channel).Ping();
        }

        public void ReloadLogins()
        {
            ((ITaldaVoWebService)Channel).ReloadLogins();
        }

        #endregion

        private void Configure(bool production)
        {
            // Selects one of two fixed user name and password pairs: the production pair when
            // production is true, and the test account pair otherwise.
            if (production)
            {
                ChannelFactory.Credentials.UserName.UserName = "UPLOAD_SERVICE_USER";
                ChannelFactory.Credentials.UserName.Password = "UPLOAD_SERVICE_PASSWORD";
            }
            else
            {
                ChannelFactory.Credentials.UserName.UserName = "WebServiceTest";
                ChannelFactory.Credentials.UserName.Password = "TEST_SERVICE_PASSWORD";
            }
        }
    }
}
