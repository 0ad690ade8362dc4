namespace TaldaVo.ConnectLink.Common.Services.Galberix {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public partial class FileClient : System.ServiceModel.ClientBase<TaldaVo.ConnectLink.Common.Services.Galberix.IFile>, TaldaVo.ConnectLink.Common.Services.Galberix.IFile {
        
        public FileClient() {
        }
        
        public FileClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public FileClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FileClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FileClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public long GetMaxRequestLength(TaldaVo.ConnectLink.Common.Services.Galberix.AuthorizationToken token) {
            return base.Channel.GetMaxRequestLength(token);
        }
        
        public void AppendChunk(TaldaVo.ConnectLink.Common.Services.Galberix.RTCFile file, byte[] buffer, long Offset, TaldaVo.ConnectLink.Common.Services.Galberix.AuthorizationToken token) {
            base.Channel.AppendChunk(file, buffer, Offset, token);
        }
        
        public void CompleteUpload(TaldaVo.ConnectLink.Common.Services.Galberix.RTCFile uploadedFile, string originalFileName, System.DateTime originalCreateDate, System.Nullable<int> jobID, string title, string description, TaldaVo.ConnectLink.Common.Services.Galberix.AuthorizationToken token) {
            base.Channel.CompleteUpload(uploadedFile, originalFileName, originalCreateDate, jobID, title, description, token);
        }
        
        public TaldaVo.ConnectLink.Common.Services.Galberix.RTCFile SetupUpload(string fileName, TaldaVo.ConnectLink.Common.Services.Galberix.AuthorizationToken token) {
            return base.Channel.SetupUpload(fileName, token);
        }
        
        public void RemoveFile(TaldaVo.ConnectLink.Common.Services.Galberix.RTCFile fileToRemove, TaldaVo.ConnectLink.Common.Services.Galberix.AuthorizationToken token) {
            base.Channel.RemoveFile(fileToRemove, token);
        }
    }
}
