namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    /// <summary>
    /// AutoStart defaults to true, matching Task.
    /// </summary>
    public class TaskStartData
    {
        public bool AutoStart = true;
    }
}
