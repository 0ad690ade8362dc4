/*
 * Pairs a TaldaVoDownloadServices client with the Ping-based state check of
 * WebServiceConnectionStateMonitor and reports under a fixed name.
 */
using System.ServiceModel;
using TaldaVo.Common;
using TaldaVo.Common.EventArgs;
using TaldaVo.Common.Interfaces;
using TaldaVo.WebServiceInterfaces;

namespace TaldaVo.Networking
{
    /// <summary>
    /// Monitors the download services endpoint through its own TaldaVoDownloadServices client,
    /// which it closes on Dispose.
    /// </summary>
    public class TaldaVoDownloadServicesConnection : WebServiceConnectionStateMonitor
    {
        private readonly TaldaVoDownloadServices downloadClient;
        
        public TaldaVoDownloadServicesConnection()
		{
			downloadClient = new TaldaVoDownloadServices();

            // Registers the client as the service that UpdateCurrentConnectionState pings.
            SetService(downloadClient);
		}

        public override string Name
        { 
            get
            {
                // PollingConnectionStateMonitor stores this item under this name, so it must
                // differ from the names of the other items in the same monitor.
                return "TaldaVo Download Services";
            }
        }

        public override void Dispose()
        {
            if (downloadClient != null)
            {
                // A faulted WCF client throws if it is closed, so it is aborted instead; otherwise
                // Close shuts it down normally.
                if (downloadClient.State == CommunicationState.Faulted)
                {
                    downloadClient.Abort();
                }
                else
                {
                    downloadClient.Close();
                }
            }
        }
    }
}
