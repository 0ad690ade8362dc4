using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TaldaVo.Common.EventArgs;

namespace TaldaVo.Common.Interfaces
{
    /// <summary>
    /// Polls a set of connected items on a timer and relays their state changes.
    /// </summary>
    public interface IPollingConnectionStateMonitor : IDisposable
    {
        bool CurrentlyPolling { get; }

        int PollingInterval { get; }

        TimeUnits PollingIntervalUnits { get; }

        event GenericEventHandler<object, ConnectionStateChangedEventArgs> ItemConnectionStateChanged;

        event GenericEventHandler<object, PollingStateChangedEventArgs> PollingStateChanged;

        void AddItemToMonitor(IConnectedItem item);

        bool AreValidPollingSettings(int pollingIntervalSetting, TimeUnits pollingIntervalUnitsSetting);

        ConnectionState GetCurrentConnectionState(string monitoredItemName);

        Dictionary<string, ConnectionState> GetCurrentConnectionStates();

        ReadOnlyCollection<string> GetMonitoredItemNames();

        void RemoveItemToMonitor(string monitoredItemName);

        void StartPolling();

        void StopPolling();

        void UpdatePollingSettings(int newPollingInterval, TimeUnits newPollingIntervalUnits);
    }
}
