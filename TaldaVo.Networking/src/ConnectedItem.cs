/*
 * Caches the last connection state reported by an IConnectionStateUpdater and raises
 * ConnectionStateChanged when a fresh query differs from it. Each call to
 * GetCurrentConnectionState asks the updater for a new state. If the state changed, the call logs
 * a warning, raises the event with the old and new states, and then stores the new one.
 * LastConnectionState returns the cached value without querying, so it stays Unknown until the
 * first query.
 */
using TaldaVo.Common;
using TaldaVo.Common.EventArgs;
using TaldaVo.Common.Interfaces;

namespace TaldaVo.Networking
{
    public class ConnectedItem : LoggingClassBase, IConnectedItem
    {
        private readonly IConnectionStateUpdater connectionStateUpdater;
        private GenericEventHandler<object, ConnectionStateChangedEventArgs> connectionStateChanged;
        /// <summary>
        /// Starts as Unknown, so the first query that returns any other state raises
        /// ConnectionStateChanged; for example, Unknown then Connected raises the event with
        /// (Unknown, Connected).
        /// </summary>
        private ConnectionState currentConnectionState;
        
        public ConnectedItem(IConnectionStateUpdater updater) : base(LoggingLibrary.TaldaVoDotNetUtilities, "ConnectedItem")
        {
            // Rejects a null updater at construction, because Name and GetCurrentConnectionState
            // both use it without further checks.
            GeneralUtilities.VerifyNotNull(updater, "updater", LoggingLibrary.TaldaVoDotNetUtilities);

            connectionStateUpdater = updater;
            currentConnectionState = ConnectionState.Unknown;
        }

        #region IConnectedItem Members

        public ConnectionState LastConnectionState
        {
            get
            {
                return currentConnectionState;
            }
        }

        public string Name
        {
            get
            {
                // PollingConnectionStateMonitor stores this item under this name as its dictionary
                // key, so the updater's name must not change while the item is monitored.
                return connectionStateUpdater.Name;
            }
        }

        public event GenericEventHandler<object, ConnectionStateChangedEventArgs> ConnectionStateChanged
        {
            add
            {
                connectionStateChanged += value;
            }
            remove
            {
                connectionStateChanged -= value;
            } 
        }

        public ConnectionState GetCurrentConnectionState()
        {
            // Every call goes to the updater; nothing here limits how often that happens.
            var newConnectionState = connectionStateUpdater.UpdateCurrentConnectionState();

            if (newConnectionState != currentConnectionState)
            {
                var message = string.Format("{0} connection stated changed from {1} to {2}",
                                            Name,
                                            currentConnectionState,
                                            newConnectionState);
                CreateLogEntry(ErrorSeverity.Warning, "GetCurrentConnectionState", message, message);

                // The event is raised before the field is updated, so a handler that reads
                // LastConnectionState during the event still sees the old state; the event
                // arguments carry both states.
                OnConnectionStateChanged(currentConnectionState, newConnectionState);
                currentConnectionState = newConnectionState;
            }

            return currentConnectionState;
        }
        
        #endregion

        private void OnConnectionStateChanged(ConnectionState oldConnectionState, ConnectionState newConnectionState)
        {
            EventsHelper.Fire(connectionStateChanged, this,
                              new ConnectionStateChangedEventArgs(Name, oldConnectionState, newConnectionState));

        }
    }
}
