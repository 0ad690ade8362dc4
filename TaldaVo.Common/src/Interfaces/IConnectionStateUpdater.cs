namespace TaldaVo.Common.Interfaces
{
    /// <summary>
    /// Reads the present state of one named connection.
    /// </summary>
    public interface IConnectionStateUpdater
    {
        string Name { get; }

        ConnectionState UpdateCurrentConnectionState();
    }
}
