using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Windows.Threading;
using TaldaVo.ConnectLink.Common.Services.Rest;
using TaldaVo.ConnectLink.Common.Services.Galberix;

namespace TaldaVo.ConnectLink.Common.Services
{
    /// <summary>
    /// Raised when a service operation finishes. The details are carried in CompletedEventArgs.
    /// </summary>
    public delegate void CompletedEventHandler(object sender, CompletedEventArgs args);

    /// <summary>
    /// Common contract for online service accounts. TryVerifyCredentials reports through its out
    /// flags whether a missing user name or password caused the failure, so the UI can point at the
    /// empty field. CredentialsValid reflects the result of verification.
    /// </summary>
    public interface IServiceAccount
    {
        /// <summary>
        /// Gets or sets whether or not this service is enabled as an option in the user interface.
        /// </summary>
        bool IsServiceEnabled { get; set; }

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        string ServiceName { get; }

        /// <summary>
        /// Gets the url for signing up for the service.
        /// </summary>
        string ServiceSignUpUrl { get; }

        /// <summary>
        /// Tests whether or not the credentials set are valid, and if not sets the flags needed to give feedback to the user.
        /// </summary>
        /// <param name="needsUserName">Indicates whether or not the test failed due to a missing user name.</param>
        /// <param name="needsPassword">Indicates whether or not the test failed due to a missing password.</param>
        /// <returns>True if the credentials are valid, otherwise false.</returns>
        bool TryVerifyCredentials(out bool needsUserName, out bool needsPassword);

        /// <summary>
        /// Clears the user's credentials to the default state.
        /// </summary>
        void ClearCredentials();

        /// <summary>
        /// Indicates whether the user's credentials are valid to successfully call service methods or not.
        /// </summary>
        bool CredentialsValid { get; }

        /// <summary>
        /// Gets or sets the user's username.
        /// </summary>
        string UserName { get; set; }
        /// <summary>
        /// Gets or sets the user's password.
        /// </summary>
        string Password { get; set; }
    }

    /// <summary>
    /// Raised as an upload or download progresses. Handlers may be invoked off the UI thread.
    /// </summary>
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs args);
}
