// Stand-in for the TaldaVo web services server, which is not part of this project: hosts the data,
// download and upload services over BasicHttpBinding on the given base address (127.0.0.1).
using System;
using System.ServiceModel;
using TaldaVo.WebServiceInterfaces;

namespace TaldaVo.WebServices
{
    public sealed class TaldaVoWebServicesHost : IDisposable
    {
        private readonly ServiceHost[] m_hosts;

        /// <summary>
        /// Serves firmware from firmwareFolder (laid out as firmwareId/versionNumber/files) and keeps
        /// error reports and uploaded files in storeFolder.
        /// </summary>
        public TaldaVoWebServicesHost(Uri baseAddress, string firmwareFolder, string storeFolder)
        {
            m_hosts = new[]
            {
                Open(new DataServices(firmwareFolder), typeof(ITaldaVoDataServices), new Uri(baseAddress, "DataServices"), TransferMode.Buffered),
                Open(new DownloadServices(firmwareFolder), typeof(ITaldaVoDownloadServices), new Uri(baseAddress, "DownloadServices"), TransferMode.Streamed),
                Open(new UploadServices(storeFolder), typeof(ITaldaVoUploadServices), new Uri(baseAddress, "UploadServices"), TransferMode.Streamed)
            };
        }

        private static ServiceHost Open(object service, Type contract, Uri address, TransferMode transferMode)
        {
            BasicHttpBinding binding = new BasicHttpBinding
            {
                TransferMode = transferMode,
                MaxReceivedMessageSize = int.MaxValue
            };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;

            ServiceHost host = new ServiceHost(service, address);
            host.AddServiceEndpoint(contract, binding, "");
            host.Open();
            return host;
        }

        public void Dispose()
        {
            foreach (ServiceHost host in m_hosts)
            {
                host.Close();
            }
        }

        /// <summary>
        /// TaldaVo.WebServices.exe [base address] [firmware folder] [store folder]
        /// </summary>
        public static void Main(string[] args)
        {
            Uri baseAddress = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:8733/TaldaVo/");
            string firmwareFolder = args.Length > 1 ? args[1] : "firmware";
            string storeFolder = args.Length > 2 ? args[2] : "store";

            using (new TaldaVoWebServicesHost(baseAddress, firmwareFolder, storeFolder))
            {
                Console.WriteLine("TaldaVo web services on {0}; Ctrl+C stops.", baseAddress);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
