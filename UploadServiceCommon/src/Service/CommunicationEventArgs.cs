/*
 * Event data pairing a Server with a Command, both set at construction and exposed read-only.
 */
namespace UploadServiceCommon.Service {
    public class CommunicationEventArgs : System.EventArgs {
        private Server mServer;
        private UploadServiceCommon.Parsers.Command mCommand;
        
        /// <summary>
        /// Neither argument is checked, so either may be null.
        /// </summary>
        public CommunicationEventArgs(Server server, UploadServiceCommon.Parsers.Command cmd) {
            mServer = server;
            mCommand = cmd;
        }
        
        public Server Server {
            get {
                return mServer;
            }
        }
        
        public UploadServiceCommon.Parsers.Command Command {
            get {
                return mCommand;
            }
        }
    }
}
