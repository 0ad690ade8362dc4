namespace TaldaVo.ConnectLink.Common.Services.Galberix {
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class ContactClient : System.ServiceModel.ClientBase<IContact>, IContact {
        
        public ContactClient() {
        }
        
        public ContactClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ContactClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ContactClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ContactClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public TaldaVo.ConnectLink.Common.Services.Galberix.SimpleContact SaveContact(TaldaVo.ConnectLink.Common.Services.Galberix.SimpleContact contact, TaldaVo.ConnectLink.Common.Services.Galberix.AuthorizationToken token) {
            return base.Channel.SaveContact(contact, token);
        }
        
        public TaldaVo.ConnectLink.Common.Services.Galberix.SimpleContact[] GetContactList(out int totalRecords, TaldaVo.ConnectLink.Common.Services.Galberix.SimpleContactFilter filter, int pageIndex, int pageSize, TaldaVo.ConnectLink.Common.Services.Galberix.ContactsImplSortableProperties sortBy, bool isAscending, TaldaVo.ConnectLink.Common.Services.Galberix.AuthorizationToken token) {
            return base.Channel.GetContactList(out totalRecords, filter, pageIndex, pageSize, sortBy, isAscending, token);
        }
    }
}
