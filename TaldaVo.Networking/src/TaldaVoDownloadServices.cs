/*
 * A WCF client proxy for the download service contract that also exposes Ping and ReloadLogins.
 * Every constructor passes its endpoint settings to ClientBase and then calls Configure, which
 * puts user name credentials on the channel factory before any call opens a channel. The
 * parameterless constructor uses the named configuration endpoint with production credentials.
 * Each contract method forwards straight to the channel.
 */
using System.ServiceModel;
using TaldaVo.WebServiceInterfaces;

namespace TaldaVo.Networking
{
    public class TaldaVoDownloadServices : ClientBase<ITaldaVoDownloadServices>, ITaldaVoDownloadServices, ITaldaVoWebService
    {
        public TaldaVoDownloadServices()
            : base("BasicHttpBinding_ITaldaVoDownloadServices")
        {
            // Credentials are set in every constructor, because ChannelFactory credentials become
            // read-only once the factory has been opened by a first call.
            Configure(true);
        }

        public TaldaVoDownloadServices(string endpointConfigurationName, bool production)
            : base(endpointConfigurationName)
        {
            Configure(production);
        }

        public TaldaVoDownloadServices(string endpointConfigurationName, string remoteAddress, bool production)
            : base(endpointConfigurationName, remoteAddress)
        {
            Configure(production);
        }

        public TaldaVoDownloadServices(string endpointConfigurationName, EndpointAddress remoteAddress, bool production)
            : base(endpointConfigurationName, remoteAddress)
        {
            Configure(production);
        }

        #region ITaldaVoWebService Members

        public int Ping()
        {
            // Ping and ReloadLogins go through the channel cast to ITaldaVoWebService, so the
            // channel must implement that contract too.
            return ((ITaldaVoWebService) Channel).Ping();
        }

        public void ReloadLogins()
        {
            ((ITaldaVoWebService) Channel).ReloadLogins();
        }

        #endregion

        #region ITaldaVoDownloadServices Members

        public string ComputeFileHash(string fileName)
        {
            // Like the other contract methods, this passes its arguments to the channel unchanged
            // and returns its result.
            return Channel.ComputeFileHash(fileName);
        }

        public long GetFileSizeInBytes(string fileName)
        {
            return Channel.GetFileSizeInBytes(fileName);
        }

        public byte[] DownloadFileChunk(string fileName, long startingOffset, int chunkSizeInBytes)
        {
            // The offset and chunk size reach the service as given; splitting a file into chunks
            // is left to the caller.
            return Channel.DownloadFileChunk(fileName, startingOffset, chunkSizeInBytes);
        }

        public byte[] GetFileWithCompression(string filename)
        {
            return Channel.GetFileWithCompression(filename);
        }
        
        public RemoteFileInfo DownloadFile(DownloadRequest request)
        {
            return Channel.DownloadFile(request);
        }

        #endregion

        private void Configure(bool production)
        {
            // Selects one of two fixed user name and password pairs: the production pair when
            // production is true, and the test account pair otherwise.
            if (production)
            {
                ChannelFactory.Credentials.UserName.UserName = "DOWNLOAD_SERVICE_USER";
                ChannelFactory.Credentials.UserName.Password = "DOWNLOAD_SERVICE_PASSWORD";
            }
            else
            {
                ChannelFactory.Credentials.UserName.UserName = "WebServiceTest";
                ChannelFactory.Credentials.UserName.Password = "TEST_SERVICE_PASSWORD";
            }
        }
    }
}
