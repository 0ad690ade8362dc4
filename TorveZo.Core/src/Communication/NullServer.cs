/*
 * Implements IServer as a no-op that never accepts clients, reports zero of them, drops every
 * event subscription and only writes a log entry when asked to send, start or stop. It can fill
 * any place that needs an IServer where no communication should happen.
 */
using TorveZo.Logging;

namespace TorveZo.Core.Communication
{
    public class NullServer<TReceive, TSend> : IServer<TReceive, TSend>
    {
        private readonly ITorveZoLogger _logger;

        /// <summary>
        /// Create a null server
        /// </summary>
        public NullServer()
        {
            // Without a logger argument, NullWrapper is used, so _logger is never null in this
            // case.
            _logger = new NullWrapper();
        }

        /// <summary>
        /// Create a null server with logger
        /// </summary>
        public NullServer(ITorveZoLogger logger)
        {
            _logger = logger;
        }
        /// <summary>
        /// Handlers are discarded on add, so subscribers are never invoked and removal has nothing
        /// to undo.
        /// </summary>
        public event MessageReceivedHandler<TReceive, TSend> MessageReceived
        {
            // ReSharper disable once ValueParameterNotUsed
            add
            {
            }
            // ReSharper disable once ValueParameterNotUsed
            remove
            {
            }
        }

        public event NewClientConnectedHandler<TReceive, TSend> NewClientConnected
        {
            // ReSharper disable once ValueParameterNotUsed
            add
            {
            }
            // ReSharper disable once ValueParameterNotUsed
            remove
            {
            }
        }

        public int NumberOfClients => 0;

        /// <summary>
        /// Log that we are attempting to send a message
        /// </summary>
        public void SendMessage(TSend message)
        {
            // The message is never serialized or delivered; only a Verbose entry is written.
            _logger.WriteToLog<NullServer<TReceive, TSend>>(LoggingLevel.Verbose, "Attempting to send message via NullServer");
        }

        /// <summary>
        /// Log that we are attempting to stop
        /// </summary>
        public void Stop()
        {
            _logger.WriteToLog<NullServer<TReceive, TSend>>(LoggingLevel.Detailed, "Attempting to stop NullServer");
        }

        /// <summary>
        /// Log that we are attempting to start
        /// </summary>
        public void Start()
        {
            _logger.WriteToLog<NullServer<TReceive, TSend>>(LoggingLevel.Detailed, "Attempting to start NullServer");
        }
    }
}
