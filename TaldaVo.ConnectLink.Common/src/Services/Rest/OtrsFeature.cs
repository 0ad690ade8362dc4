using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Reflection;

namespace TaldaVo.ConnectLink.Common.Services.Rest {
    /// This class will upload files to the HQ Otrs server API.
    public class OtrsFeature : RestServiceBase {
        /// <summary>Specifies the Seek version to use when uploading.</summary>
        private const string ServiceVersion = "1.0";

        /// <summary>
        /// Constructor
        /// </summary>
        public OtrsFeature() : base(Utilities.OtrsFeatureServiceAddress) { }

        /// <summary>
        /// This sends a feature to Otrs 
        /// </summary>
        /// <param name="feature">The Feature to send.</param>
        /// <param name="locale">The language to use.</param>
        /// <returns>The task that tracks the request.</returns>
        public ITask SendAsync(Feature feature, string locale ) {
            if( feature == null ) {
                throw new Exception( "No Feature to send." );
            }

            // The feature is rejected only when title, description and attachment are all empty;
            // user name and names alone do not count as data, since UserName falls back to
            // "anonymous" and the name setters turn null into an empty string.
            if( string.IsNullOrEmpty( feature.Title ) && string.IsNullOrEmpty( feature.Description ) && string.IsNullOrEmpty( feature.Attachment ) ) {
                throw new Exception( "Feature has no data to send." );
            }

            GeneralTask task = null;
            try {
                task = new GeneralTask();

                // Setup the file to be uploaded
                if( !string.IsNullOrEmpty( feature.Attachment ) ) {
                    string fileName = System.IO.Path.GetFileName( feature.Attachment );
                    // The file is opened with FileShare.ReadWrite so an attachment another process
                    // still has open for writing can be read; a missing or locked path throws
                    // here, and the catch below disposes the task before rethrowing.
                    task.Attachments.Add( new Attachment( fileName,  new FileStream( feature.Attachment, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ), BinaryContentType ) );
                }

                // Specify content for the FORM
                task.FormData.Add( new FormData( "version", ServiceVersion ) );
                task.FormData.Add( new FormData( "locale", locale ) );
                task.FormData.Add( new FormData( "resource", "feature" ) );
                task.FormData.Add( new FormData( "operation", "hq" ) );
                // GetEntryAssembly returns null when called from unmanaged code, which would throw
                // here instead of sending a version.
                task.FormData.Add( new FormData( "applicationVersion", Assembly.GetEntryAssembly().GetName().Version.ToString() ) );
                task.FormData.Add( new FormData( "login", feature.UserName  ) );
                task.FormData.Add( new FormData( "first", feature.FirstName  ) );
                task.FormData.Add( new FormData( "last", feature.LastName  ) );
                task.FormData.Add( new FormData( "title", feature.Title ) );
                task.FormData.Add( new FormData( "desc", feature.Description ) );
                // fileCount is taken from the attachment list after it is filled, so it is "1"
                // with an attachment and "0" without.
                task.FormData.Add( new FormData( "fileCount", task.Attachments.Count.ToString() ) );

                // Do the request
                StartQueryRequest( task );
                return task;
            }
            catch {
                // The task is null only if the GeneralTask constructor itself failed; any later
                // failure, including in StartQueryRequest, disposes the task so an opened
                // attachment stream is not left behind.
                if( task != null ) {
                    task.Dispose();
                }
                throw;
            }
        }

        #region RestServiceBase Members
        /// <summary>This is "true" if the service is enabled, "false" otherwise.</summary>
        public override bool IsServiceEnabled {
            // The setter ignores its value, so this service always reports itself enabled whatever
            // a setting tries to store.
            get { return true; }
            set { }
        }

        /// <summary>This is the name of the service as it would be stored in a UserSetting.</summary>
        public override string ServiceName {
            get {
                return "OTRS_Feature_Service";
            }
        }
        #endregion
    }

    /// <summary>
    /// An Otrs Feature
    /// </summary>
    public class Feature {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public Feature() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="userName">The login name for the feature.</param>
        /// <param name="title">The Title for the feature.</param>
        /// <param name="description">The description for the feature.</param>
        /// <param name="attachment">Path to the attachment for the feature.</param>
        public Feature( string userName, string title, string description, string attachment ) {
            UserName = userName;
            Title = title;
            Description = description;
            // The attachment is stored straight to the field, bypassing the setter, so a null path
            // stays null here rather than becoming an empty string; SendAsync's IsNullOrEmpty
            // checks handle both.
            mAttachment = attachment;
        }

        #region Properties

        /// <summary>
        /// The email address used to identify the user.
        /// </summary>
        public string UserName {
            get { return mUserName; }
            set {
                if( !String.IsNullOrEmpty( value ) ) {
                    MailAddress address = new MailAddress( value );
                    mUserName = address.Address;
                } else {
                    // Null or empty user names are sent as the login "anonymous".
                    mUserName = "anonymous";
                }
            }
        }
        private string mUserName;

        /// <summary>
        /// The user's first name.
        /// </summary>
        public string FirstName {
            get { return mFirstName; }
            set {
                if( value == null ) {
                    mFirstName = string.Empty;
                } else {
                    mFirstName = value;
                }
            }
        }
        private string mFirstName;

        /// <summary>
        /// The user's last name.
        /// </summary>
        public string LastName {
            get { return mLastName; }
            set {
                if( value == null ) {
                    mLastName = string.Empty;
                } else {
                    mLastName = value;
                }
            }
        }
        private string mLastName;

        /// <summary>
        /// The title of the feature.
        /// </summary>
        public string Title {
            get { return mTitle; }
            set { 
                if( value == null ) {
                    mTitle = string.Empty;
                } else {
                    mTitle = value;
                }
            }
        }
        private string mTitle;

        /// <summary>
        /// The description of the feature.
        /// </summary>
        public string Description {
            get { return mDescription; }
            set {
                if( value == null ) {
                    mDescription = string.Empty;
                } else {
                    mDescription = value;
                }
            }
        }
        private string mDescription;

        /// <summary>
        /// The path to the attachment.
        /// </summary>
        public string Attachment {
            get { return mAttachment; }
            set {
                if( value == null ) {
                    mAttachment = string.Empty;
                } else {
                    mAttachment = value;
                }
            }
        }
        private string mAttachment;
        #endregion Properties

        public HttpWebRequest mRequest;
    }
}
