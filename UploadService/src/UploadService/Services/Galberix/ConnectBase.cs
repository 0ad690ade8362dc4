/*
 * Keeps a user name, password and cached authorization token for the Connect service, and decides
 * whether they can be used. TryVerifyCredentials first reuses a cached token that stays valid for
 * at least five more minutes. Otherwise it reports which credentials are missing, or logs in
 * through AccountClient to fetch a new token. Changing UserName or Password drops the cached
 * token, so the next verification has to log in again. Derived upload and job classes read the
 * token through BaseToken after verifying.
 */
using System;
using System.Reflection;

using UploadServiceCommon;
using TaldaVo.Common;

namespace UploadService.Services.Galberix
{
    public class ConnectBase : IServiceAccount
    {
        /// <summary>
        /// Passed as the application argument to both AccountClient calls in TryVerifyCredentials.
        /// </summary>
        const string ApplicationName = "SyviVex";
        
        /// <summary>
        /// Null until a login succeeds. ClearCredentials, an exception during login and any change
        /// of a credential all clear it.
        /// </summary>
        AuthorizationToken mAuthToken;
        string mUserName = "";
        string mPassword = "";

        public ConnectBase() { }

        #region IServiceAccount Members

        public string ServiceName { get { return "Connect"; } }
        public string ServiceSignUpUrl
        {
            get { return "http://web.uploadportal.example/"; }
        }

        public void ClearCredentials()
        {
            mUserName = "";
            mPassword = "";
            mAuthToken = null;
        }

        // credentials are stored in the class, they will be used as needed
        public bool TryVerifyCredentials(out bool needsUserName,
                                         out bool needsPassword,
                                         out bool expired)  
        {
            needsUserName = false;
            needsPassword = false;
            expired = false;

            // check if we have an existing stored token with a valid date
            if (CredentialsValid) return true;

            // verify all the credentials are set
            if (string.IsNullOrEmpty(mUserName)) needsUserName = true;
            if (string.IsNullOrEmpty(mPassword)) needsPassword = true;
            // Both flags can be set together. No call goes to the server until both values are
            // present.
            if (needsUserName | needsPassword) return false;

            AccountClient ac = new AccountClient();
            try
            {
                // A status other than Successful returns false with all three flags false, so
                // callers treat it as wrong credentials rather than missing or expired ones.
                string authorizationKey;
                // using "bool Authenticate" doesn't tell you extra error stuff
                // return a generic fail if string != successful
                if (ac.GetAuthorizationKey(out authorizationKey, mUserName, mPassword, ApplicationName) !=
                    CurrentUserImplUserStatuses.Successful)
                {
                    return false;
                }
                mAuthToken = ac.GetAuthorizationToken(authorizationKey, ApplicationName);
                // A token that ends within five minutes counts as expired. For example, one ending
                // four minutes from now sets expired and returns false, yet stays cached in
                // mAuthToken.
                if (mAuthToken.ExpirationDate <= DateTime.Now.AddMinutes(5))
                {
                    expired = true;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                new ClassLogger (LoggingLibrary.ActionOriented, "UploadService.Services.Galberix").CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "TryVerifyCredentials caught exception", "");

                // Clearing the token keeps CredentialsValid false until a later login succeeds.
                mAuthToken = null;
                return false;
            }
            finally
            {
                // Closing has its own catch, so a failure to close is only logged and never
                // replaces the result already returned above.
                try
                {
                    ac.Close();
                }
                catch (Exception ex)
                {
                    new ClassLogger (LoggingLibrary.ActionOriented, "UploadService.Services.Galberix").CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "TryVerifyCredentials caught exception", "");
                }
            }
        }

        public bool CredentialsValid
        {
            get
            {
                // check if we have an existing stored token with a valid date
                if (mAuthToken != null)
                {
                    // Uses the same five-minute margin as the login path, so a token about to run
                    // out forces a new login instead of being sent.
                    if (mAuthToken.ExpirationDate >= DateTime.Now.AddMinutes(5)) 
                        return true;
                }
                return false;
            }
        }

        protected AuthorizationToken BaseToken
        {
            get { return mAuthToken; }
        }

        public string UserName
        {
            get { return mUserName; }
            set
            {
                // Setting the same value keeps the token, while any change discards it. Null is
                // stored as an empty string.
                if (mUserName == value) return;
                if (value != null) 
                    mUserName = value;
                else mUserName = "";
                mAuthToken = null;
            }
        }

        public string Password
        {
            get { return mPassword; }
            set
            {
                if (mPassword == value) return;
                mPassword = value;
                mAuthToken = null;
            }
        }
        #endregion

    } // end class
} // end namespace 
