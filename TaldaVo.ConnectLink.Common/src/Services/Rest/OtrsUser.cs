using System.Net.Mail;

namespace TaldaVo.ConnectLink.Common.Services.Rest {
    /// This class will query a userid in HQ.
    public class OtrsUser : RestServiceBase {
        /// <summary>Specifies the Seek version to use when uploading.</summary>
        private const string ServiceVersion = "1.0";

        /// <summary>
        /// Constructor
        /// </summary>
        public OtrsUser() : base ( Utilities.OtrsServiceAddress ) { }

        /// <summary>
        /// This queries the HQ to determine if the specified user id exsist.
        /// </summary>
        /// <param name="userId">The user id to lookup. Generally, this will be an email address.</param>
        /// <param name="locale">The language to use.</param>
        /// <returns>HQ's response is checked by TaskCompleted. A var can be optained by the result.</returns>
        public ITask QueryUserExistsAsync( string userId, string locale ) {
            // Parsing first makes a null, empty or badly formed user id throw before any task is
            // created, so nothing needs disposing on that path; only the bare address part is
            // posted as the login.
            MailAddress address = new MailAddress( userId );

            GeneralTask task = null;
            try {
                // Specify content for the FORM
                task = new GeneralTask();
                task.FormData.Add( new FormData( "version", ServiceVersion ) );
                task.FormData.Add( new FormData( "locale", locale ) );
                task.FormData.Add( new FormData( "resource", "customer" ) );
                task.FormData.Add( new FormData( "operation", "isexists" ) );
                task.FormData.Add( new FormData( "login", address.Address ) );

                // Do the request
                StartQueryRequest( task );
                return task;
            }
            catch {
                // A failure after construction, including in StartQueryRequest, disposes the task
                // before the exception is rethrown, so callers get either a running task or an
                // exception, never both.
                if( task != null ) {
                    task.Dispose();
                }
                throw;
            }
        }

        #region RestServiceBase Members
        /// <summary>This is "true" if the service is enabled, "false" otherwise.</summary>
        public override bool IsServiceEnabled {
            // The setter discards its value, so the lookup service is always reported as enabled.
            get { return true; }
            set { }
        }

        /// <summary>This is the name of the service as it would be stored in a UserSetting.</summary>
        public override string ServiceName {
            get {
                return "OTRS_Rest_Service";
            }
        }
        #endregion
    }

}
