/*
 * Keeps a set of IConnectedItem objects keyed by name and, while polling, refreshes every item's
 * state on a System.Threading.Timer. StartPolling and StopPolling flip the currentlyPolling flag
 * atomically and create or dispose the timer. On each tick the monitor copies the items under
 * lockObject and calls GetCurrentConnectionState on each one outside the lock. Items raise their
 * own change events, and the monitor forwards them as ItemConnectionStateChanged. The state
 * queries return cached item states while polling is on and query the items directly when it is
 * off.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using TaldaVo.Common;
using TaldaVo.Common.EventArgs;
using TaldaVo.Common.Interfaces;

namespace TaldaVo.Networking
{
    public class PollingConnectionStateMonitor : LoggingClassBase,
                                                 IPollingConnectionStateMonitor
    {
        /// <summary>
        /// Keyed by each item's Name. Every read and write happens under lockObject, and any
        /// iteration runs over a copy taken inside the lock.
        /// </summary>
        private readonly Dictionary<string, IConnectedItem> itemsToMonitor;
        private readonly object lockObject;
        /// <summary>
        /// A GlobalInt flag. After construction it changes only through Interlocked.CompareExchange
        /// in StartTimerPolling and StopTimerPolling; the query methods read it to choose between
        /// live and cached states.
        /// </summary>
        private int currentlyPolling;
        private GenericEventHandler<object, ConnectionStateChangedEventArgs> itemConnectionStateChanged;
        private int pollingInterval;
        private TimeUnits pollingIntervalUnits;
        /// <summary>
        /// A GlobalInt guard that stays set for the length of a timer tick. A tick that fires while
        /// it is set skips its work, so items are never polled by two ticks at once.
        /// </summary>
        private int pollingItems;
        private ManualResetEvent pollingItemsComplete;
        private GenericEventHandler<object, PollingStateChangedEventArgs> pollingStateChanged;
        /// <summary>
        /// Created by StartTimerPolling and disposed by StopTimerPolling; each restart replaces it
        /// with a new instance.
        /// </summary>
        private Timer timer;

        public PollingConnectionStateMonitor()
            : this(5, TimeUnits.Minutes)
        {
        }

        public PollingConnectionStateMonitor(int pollingInterval, TimeUnits pollingIntervalUnits)
            : base(LoggingLibrary.TaldaVoDotNetUtilities, "PollingConnectionStateMonitor")
        {
            // The interval is validated before any field is assigned. An invalid combination is
            // logged as a programming error and thrown as ArgumentOutOfRangeException, so no
            // monitor is returned.
            if (PollingSettingsAreValid(pollingInterval, pollingIntervalUnits))
            {
                this.pollingInterval = pollingInterval;
                this.pollingIntervalUnits = pollingIntervalUnits;
                currentlyPolling = GlobalInt.False;

                itemsToMonitor = new Dictionary<string, IConnectedItem>();
                lockObject = new object();

                pollingItemsComplete = new ManualResetEvent(false);
            }
            else
            {
                var logMessage = string.Format("Invalid polling interval {0}.", pollingInterval);
                CreateLogEntry(ErrorSeverity.ProgrammingError, "constructor", logMessage,
                               GeneralUtilities.GetLocalizedProgrammingError());
                var exception = new ArgumentOutOfRangeException("pollingInterval", pollingInterval, logMessage);

                throw exception;
            }
        }

        #region IPollingConnectionStateMonitor Members

        public bool CurrentlyPolling
        {
            get
            {
                return GeneralUtilities.GetBoolFromGlobalInt(currentlyPolling);
            }
        }

        public int PollingInterval
        {
            get
            {
                return pollingInterval;
            }
        }

        public TimeUnits PollingIntervalUnits
        {
            get
            {
                return pollingIntervalUnits;
            }
        }

        public event GenericEventHandler<object, ConnectionStateChangedEventArgs> ItemConnectionStateChanged
        {
            add
            {
                itemConnectionStateChanged += value;
            }
            remove
            {
                itemConnectionStateChanged -= value;
            }
        }

        public event GenericEventHandler<object, PollingStateChangedEventArgs> PollingStateChanged
        {
            add
            {
                pollingStateChanged += value;
            }
            remove
            {
                pollingStateChanged -= value;
            }
        }

        public void AddItemToMonitor(IConnectedItem item)
        {
            // Rejects a null item before its Name is read.
            GeneralUtilities.VerifyNotNull(item, "item", LoggingLibrary.TaldaVoDotNetUtilities);

            var itemAdded = false;
            var itemName = item.Name;

            // The name check and the insert happen atomically in AddItem. Only a successful insert
            // subscribes the monitor to the item's change event; a second item with the same Name
            // is left unsubscribed and causes an InvalidOperationException.
            itemAdded = AddItem(item);

            if (itemAdded)
            {
                CreateLogEntry(ErrorSeverity.Verbose, "AddItemToMonitor",
                               string.Format("The item '{0}' was added for connection state monitoring.", itemName),
                               String.Empty);

                item.ConnectionStateChanged += item_ConnectionStateChanged;
            }
            else
            {
                var error = string.Format("Attempted to add duplicate item '{0}' for connection state monitoring.",
                                          itemName);

                CreateLogEntry(ErrorSeverity.ProgrammingError, "AddItemToMonitor", error,
                               GeneralUtilities.GetLocalizedProgrammingError());
                var exception = new InvalidOperationException(error);

                throw exception;
            }
        }

        public bool AreValidPollingSettings(int pollingIntervalSetting, TimeUnits pollingIntervalUnitsSetting)
        {
            // Runs the same check that the constructor and UpdatePollingSettings use, so callers
            // can test settings before passing them.
            return PollingSettingsAreValid(pollingIntervalSetting, pollingIntervalUnitsSetting);
        }

        public virtual void Dispose()
        {
            // Stops polling and blocks until any running tick has finished; when polling is
            // already off, the call does nothing.
            StopPolling();
        }

        public ConnectionState GetCurrentConnectionState(string monitoredItemName)
        {
            GeneralUtilities.VerifyStringNotNullOrBlank(monitoredItemName, "monitoredItemName", LoggingLibrary.TaldaVoDotNetUtilities);
            IConnectedItem connectedItem = null;

            // The item is looked up under the lock but queried outside it, so a slow item does not
            // hold up other callers.
            lock (lockObject)
            {
                if (itemsToMonitor.ContainsKey(monitoredItemName))
                {
                    connectedItem = itemsToMonitor[monitoredItemName];
                }
            }

            if (connectedItem != null)
            {
                // When polling is off, the item is queried live, which can raise
                // ItemConnectionStateChanged. While polling, the value cached by the last tick is
                // returned. An unknown name falls through, is logged, and throws
                // ArgumentException.
                if (currentlyPolling == GlobalInt.False)
                {
                    return connectedItem.GetCurrentConnectionState();
                }
                return connectedItem.LastConnectionState;
            }

            var error = string.Format("ConnectionState requested for unknown item '{0}'.", monitoredItemName);
            CreateLogEntry(ErrorSeverity.ProgrammingError, "GetCurrentConnectionState", error,
                           GeneralUtilities.GetLocalizedProgrammingError());
            var exception = new ArgumentException(error, "monitoredItemName");

            throw exception;
        }

        public Dictionary<string, ConnectionState> GetCurrentConnectionStates()
        {
            List<IConnectedItem> connectedItems;
            int polling;

            lock (lockObject)
            {
                // Values are copied so enumerating them outside the lock is unaffected by items
                // added or removed concurrently.
                connectedItems = new List<IConnectedItem>(itemsToMonitor.Values);
                // The flag is read once inside the lock, so every item in one result is answered
                // the same way even if polling starts or stops during the loop.
                polling = currentlyPolling;
            }

            var currentConnectionStates = new Dictionary<string, ConnectionState>();

            foreach (var item in connectedItems)
            {
                if (polling == GlobalInt.False)
                {
                    // return the current state if we're not polling
                    currentConnectionStates.Add(item.Name, item.GetCurrentConnectionState());
                }
                else
                {
                    // return the last known state because polling should have 
                    // this data and calling GetCurrentConnectionState
                    // could throw off the logic for triggering state change
                    // notifications because it could be triggered async
                    // to the polling timer fired handler
                    currentConnectionStates.Add(item.Name, item.LastConnectionState);
                }
            }

            return currentConnectionStates;
        }

        public ReadOnlyCollection<string> GetMonitoredItemNames()
        {
            List<string> keys;

            lock (lockObject)
            {
                // Keys are copied so Count and CopyTo outside the lock see a stable snapshot.
                keys = new List<string>(itemsToMonitor.Keys);
            }

            var itemCount = keys.Count;
            var names = new string[itemCount];

            // With no items, names stays an empty array and the caller gets an empty read-only
            // collection. Either way the collection wraps a fresh array, so callers cannot change
            // the monitor's set.
            if (itemCount > 0)
            {
                keys.CopyTo(names, 0);
            }

            return new ReadOnlyCollection<string>(names);
        }

        public void RemoveItemToMonitor(string monitoredItemName)
        {
            IConnectedItem connectedItem = null;
            GeneralUtilities.VerifyStringNotNullOrBlank(monitoredItemName, "monitoredItemName", LoggingLibrary.TaldaVoDotNetUtilities);

            lock (lockObject)
            {
                // Unsubscribing and removing happen in one locked step. An unknown name is ignored
                // without logging and without an error.
                if (itemsToMonitor.ContainsKey(monitoredItemName))
                {
                    connectedItem = itemsToMonitor[monitoredItemName];

                    connectedItem.ConnectionStateChanged -= item_ConnectionStateChanged;
                    itemsToMonitor.Remove(monitoredItemName);
                }
            }

            if (connectedItem != null)
            {
                CreateLogEntry(ErrorSeverity.Verbose, "RemoveItemToMonitor",
                               string.Format("The item '{0}' was removed from connection state monitoring.",
                                             monitoredItemName),
                               string.Empty);
            }
        }

        public void StartPolling()
        {
            // Only the call that actually flips the flag logs and raises
            // PollingStateChanged(true); a call made while already polling does nothing. The first
            // tick runs at once because the timer's due time is zero.
            var weStartedPolling = StartTimerPolling();

            if (weStartedPolling)
            {
                CreateLogEntry(ErrorSeverity.Verbose, "StartPolling", "Started polling for connection state.", string.Empty);
                OnPollingStateChanged(true);
            }
        }

        public void StopPolling()
        {
            // Blocks until the timer is disposed and any running tick has finished, and only then
            // raises PollingStateChanged(false). When polling is already off, the call does
            // nothing.
            var weStoppedPolling = StopTimerPolling();

            if (weStoppedPolling)
            {
                CreateLogEntry(ErrorSeverity.Verbose, "StopPolling", "Stopped polling for connection state.", string.Empty);
                OnPollingStateChanged(false);
            }
        }

        public void UpdatePollingSettings(int newPollingInterval, TimeUnits newPollingIntervalUnits)
        {
            if (PollingSettingsAreValid(newPollingInterval, newPollingIntervalUnits))
            {
                // The private timer methods are used here so that the brief stop and restart raise
                // no PollingStateChanged events. The timer restarts only if it was running, and
                // because the due time is zero, a running monitor polls once right after the
                // change.
                var polling = StopTimerPolling();

                pollingInterval = newPollingInterval;
                pollingIntervalUnits = newPollingIntervalUnits;

                if (polling)
                {
                    StartTimerPolling();
                }
            }
            else
            {
                // Invalid settings leave the current interval, its units and the polling state
                // untouched.
                var logMessage = string.Format("The combination of pollingInterval {0} and pollingIntervalUnits {1} is invalid.", newPollingInterval, newPollingIntervalUnits);
                CreateLogEntry(ErrorSeverity.ProgrammingError, "UpdatePollingSettings", logMessage,
                               GeneralUtilities.GetLocalizedProgrammingError());
                var exception = new ArgumentOutOfRangeException(logMessage);

                throw exception;
            }
        }

        #endregion

        private bool AddItem(IConnectedItem item)
        {
            var itemAdded = false;
            var itemName = item.Name;

            lock (lockObject)
            {
                // Returns false for a name that is already present. The check and the insert share
                // one lock, so two concurrent adds with the same name cannot both succeed.
                if (!itemsToMonitor.ContainsKey(itemName))
                {
                    itemsToMonitor.Add(itemName, item);
                    itemAdded = true;
                }
            }

            return itemAdded;
        }

        private void item_ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // Passes the item's event arguments on unchanged, so subscribers receive the item name
            // and both states.
            OnItemConnectionStateChanged(e);
        }

        private void OnItemConnectionStateChanged(ConnectionStateChangedEventArgs e)
        {
            EventsHelper.Fire(itemConnectionStateChanged, this, e);
        }

        private void OnPollingStateChanged(bool polling)
        {
            // Polling changes are raised through EventsHelper.FireAsync, while item changes go
            // through EventsHelper.Fire.
            EventsHelper.FireAsync(pollingStateChanged, this, new PollingStateChangedEventArgs(polling));
        }

        private static bool PollingSettingsAreValid(int pollingInterval, TimeUnits pollingIntervalUnits)
        {
            bool intervalIsValid;

            // the Timer class only allows timer intervals to be between 0 and 0xFFFFFFFE milliseconds
            // just to limit it even further timer intervals must be between 1 millisecond and 
            // 604,800,000 milliseconds (7 days)

            try
            {
                var pollingIntervalMilliseconds = GeneralUtilities.ConvertTimeUnitsToMilliseconds(pollingInterval, pollingIntervalUnits);

                // For example, a converted value of 0 is rejected, 604800000 is accepted and
                // 604800001 is rejected.
                intervalIsValid = (pollingIntervalMilliseconds > 0 && pollingIntervalMilliseconds <= 604800000);
            }
            catch (OverflowException)
            {
                // A conversion that overflows counts as invalid instead of reaching the caller as
                // an exception.
                intervalIsValid = false;
            }

            return intervalIsValid;
        }

        private bool StartTimerPolling()
        {
            // Sets the flag to True only if it was False. The returned old value shows whether
            // this call started polling, so concurrent StartPolling calls create only one timer.
            var polling = Interlocked.CompareExchange(ref currentlyPolling, GlobalInt.True, GlobalInt.False);

            if (polling == GlobalInt.False)
            {
                var multiplier = GeneralUtilities.ConvertTimeUnitsToMilliseconds(pollingInterval, pollingIntervalUnits);
                // Due time 0 makes the first tick run immediately. The period is the validated
                // interval in milliseconds, which lies inside the range Timer accepts.
                timer = new Timer(timer_fired, null, 0L, multiplier);
            }

            return polling == GlobalInt.False;
        }

        private bool StopTimerPolling()
        {
            // Mirrors StartTimerPolling: only the caller that flips the flag from True to False
            // disposes the timer.
            var polling = Interlocked.CompareExchange(ref currentlyPolling, GlobalInt.False, GlobalInt.True);

            if (polling == GlobalInt.True)
            {
                var resetEvent = new AutoResetEvent(false);
                // Disposing with a wait handle signals once all queued callbacks have completed,
                // and WaitOne blocks until that signal. When this returns, no tick is still
                // working on the items.
                timer.Dispose(resetEvent);
                resetEvent.WaitOne();
            }

            return polling == GlobalInt.True;
        }
        
        /// <summary>
        /// Runs on a thread-pool thread once per period.
        /// </summary>
        private void timer_fired(object state)
        {
            // If the previous tick is still polling, this tick does nothing, so a slow item can
            // stretch the effective interval.
            var accessPollingItems = Interlocked.CompareExchange(ref pollingItems, GlobalInt.True, GlobalInt.False);

            if (accessPollingItems == GlobalInt.False)
            {
                List<IConnectedItem> connectedItems;

                lock (lockObject)
                {
                    // The items are copied under the lock and polled outside it, so adding or
                    // removing items does not wait on their queries.
                    connectedItems = new List<IConnectedItem>(itemsToMonitor.Values);
                }

                foreach (var connectedItem in connectedItems)
                {
                    // The return value is discarded; the call is made to refresh
                    // LastConnectionState and to raise a change event if the state changed.
                    connectedItem.GetCurrentConnectionState();
                }

                // Clears the guard so that the next tick can poll.
                Interlocked.Exchange(ref pollingItems, GlobalInt.False);
            }
        }
    }
}
