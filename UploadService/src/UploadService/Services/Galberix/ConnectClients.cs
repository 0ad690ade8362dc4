namespace UploadService.Services.Galberix {
    
    
    /// <summary>
    /// WCF proxy for the Connect account service (IAccount); the endpoint comes from the
    /// UploadService.Services.Galberix.IAccount client entry in app.config.
    /// </summary>
    public class AccountClient : System.ServiceModel.ClientBase<IAccount> {
        public AccountClient() {
        }
        
        public UploadService.Services.Galberix.CurrentUserImplUserStatuses GetAuthorizationKey(out string authorizationKey, string username, string password, string application) {
            return base.Channel.GetAuthorizationKey(out authorizationKey, username, password, application);
        }
        
        public UploadService.Services.Galberix.AuthorizationToken GetAuthorizationToken(string authorizationKey, string application) {
            return base.Channel.GetAuthorizationToken(authorizationKey, application);
        }
    }
    
    /// <summary>
    /// WCF proxy for the Connect file service (IFile): chunked upload of one file.
    /// </summary>
    public class FileClient : System.ServiceModel.ClientBase<IFile> {
        public FileClient() {
        }
        
        public void AppendChunk(UploadService.Services.Galberix.RTCFile file, byte[] buffer, long Offset, UploadService.Services.Galberix.AuthorizationToken token) {
            base.Channel.AppendChunk(file, buffer, Offset, token);
        }
        
        public void CompleteUpload(UploadService.Services.Galberix.RTCFile uploadedFile, string originalFileName, System.DateTime originalCreateDate, System.Nullable<int> jobID, string title, string description, UploadService.Services.Galberix.AuthorizationToken token) {
            base.Channel.CompleteUpload(uploadedFile, originalFileName, originalCreateDate, jobID, title, description, token);
        }
        
        public UploadService.Services.Galberix.RTCFile SetupUpload(string fileName, UploadService.Services.Galberix.AuthorizationToken token) {
            return base.Channel.SetupUpload(fileName, token);
        }
        
        public void RemoveFile(UploadService.Services.Galberix.RTCFile fileToRemove, UploadService.Services.Galberix.AuthorizationToken token) {
            base.Channel.RemoveFile(fileToRemove, token);
        }
    }
    
    /// <summary>
    /// WCF proxy for the Connect job service (IJob).
    /// </summary>
    public class JobClient : System.ServiceModel.ClientBase<IJob> {
        public JobClient() {
        }
        
        public UploadService.Services.Galberix.SimpleJob Save(UploadService.Services.Galberix.SimpleJob job, UploadService.Services.Galberix.AuthorizationToken token) {
            return base.Channel.Save(job, token);
        }
    }
}
