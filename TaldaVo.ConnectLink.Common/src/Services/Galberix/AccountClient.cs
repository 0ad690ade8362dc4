namespace TaldaVo.ConnectLink.Common.Services.Galberix {
    
    
    /// <summary>
    /// WCF proxy for the Connect account service (IAccount); the endpoint comes from the
    /// TaldaVo.ConnectLink.Common.Services.Galberix.IAccount client entry of the program's config.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class AccountClient : System.ServiceModel.ClientBase<IAccount>, IAccount {
        
        public AccountClient() {
        }
        
        public AccountClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public TaldaVo.ConnectLink.Common.Services.Galberix.CurrentUserImplUserStatuses GetAuthorizationKey(out string authorizationKey, string username, string password, string application) {
            return base.Channel.GetAuthorizationKey(out authorizationKey, username, password, application);
        }
        
        public TaldaVo.ConnectLink.Common.Services.Galberix.AuthorizationToken GetAuthorizationToken(string authorizationKey, string application) {
            return base.Channel.GetAuthorizationToken(authorizationKey, application);
        }
        
        public bool IsStorageLimitFull(TaldaVo.ConnectLink.Common.Services.Galberix.AuthorizationToken token) {
            return base.Channel.IsStorageLimitFull(token);
        }
    }
}
