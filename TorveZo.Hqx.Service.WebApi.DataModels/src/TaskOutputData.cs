namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    /// <summary>
    /// Base for the per-task result types, which may hide these fields.
    /// </summary>
    public class TaskOutputData
    {
        public string Error;
        public string Url;            
    }
}
