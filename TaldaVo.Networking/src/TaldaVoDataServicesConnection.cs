/*
 * Pairs a TaldaVoDataServices client with the Ping-based state check of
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
    /// Monitors the data services endpoint through its own TaldaVoDataServices client, which it
    /// closes on Dispose.
    /// </summary>
    public class TaldaVoDataServicesConnection : WebServiceConnectionStateMonitor
    {
        private readonly TaldaVoDataServices dataClient;
        
        public TaldaVoDataServicesConnection()
		{
            dataClient = new TaldaVoDataServices();

            // Registers the client as the service that UpdateCurrentConnectionState pings.
            SetService(dataClient);
		}

        public override string Name
        { 
            get
            {
                // PollingConnectionStateMonitor stores this item under this name, so it must
                // differ from the names of the other items in the same monitor.
                return "TaldaVo Data Services";
            }
        }

        public override void Dispose()
        {
            if (dataClient != null)
            {
                // A faulted WCF client throws if it is closed, so it is aborted instead; otherwise
                // Close shuts it down normally.
                if (dataClient.State == CommunicationState.Faulted)
                {
                    dataClient.Abort();
                }
                else
                {
                    dataClient.Close();
                }
            }
        }
    }
}
