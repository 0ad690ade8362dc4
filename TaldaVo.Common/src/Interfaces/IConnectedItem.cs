using TaldaVo.Common.EventArgs;

namespace TaldaVo.Common.Interfaces
{
    /// <summary>
    /// A named connection that remembers its last state and reports changes.
    /// </summary>
    public interface IConnectedItem
    {
        string Name { get; }

        ConnectionState LastConnectionState { get; }

        event GenericEventHandler<object, ConnectionStateChangedEventArgs> ConnectionStateChanged;

        ConnectionState GetCurrentConnectionState();
    }
}
