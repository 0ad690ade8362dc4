/*
 * Result of a Dropbox upload: an error text and a URL, held in this class's own fields rather than
 * the base fields of the same names.
 */
namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class DropBoxUploadTaskOutputData : TaskOutputData
    {
        public string Error;
        public string Url;
    }
}
