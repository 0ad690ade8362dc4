namespace TaldaVo.ConnectLink.Common.Services.Galberix {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public partial class JobClient : System.ServiceModel.ClientBase<TaldaVo.ConnectLink.Common.Services.Galberix.IJob>, TaldaVo.ConnectLink.Common.Services.Galberix.IJob {
        
        public JobClient() {
        }
        
        public JobClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public JobClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public JobClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public JobClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public TaldaVo.ConnectLink.Common.Services.Galberix.SimpleJob Save(TaldaVo.ConnectLink.Common.Services.Galberix.SimpleJob job, TaldaVo.ConnectLink.Common.Services.Galberix.AuthorizationToken token) {
            return base.Channel.Save(job, token);
        }
        
        public TaldaVo.ConnectLink.Common.Services.Galberix.SimpleJob[] GetList(out int totalRecords, TaldaVo.ConnectLink.Common.Services.Galberix.SimpleJobFilter filter, int pageIndex, int pageSize, TaldaVo.ConnectLink.Common.Services.Galberix.JobImplSortableProperties sortBy, bool isAscending, TaldaVo.ConnectLink.Common.Services.Galberix.AuthorizationToken token) {
            return base.Channel.GetList(out totalRecords, filter, pageIndex, pageSize, sortBy, isAscending, token);
        }
        
        public void SendJobCode(int jobID, int[] jobSharingContactList, string editableMessage, TaldaVo.ConnectLink.Common.Services.Galberix.AuthorizationToken token) {
            base.Channel.SendJobCode(jobID, jobSharingContactList, editableMessage, token);
        }
        
        public void SendJobInvite(int jobID, int[] jobSharingContactList, string editableMessage, TaldaVo.ConnectLink.Common.Services.Galberix.AuthorizationToken token) {
            base.Channel.SendJobInvite(jobID, jobSharingContactList, editableMessage, token);
        }
    }
}
