/*
 * Declares the completion event delegate and the contract for an account with a named service:
 * stored credentials, a sign-up address, and a check of those credentials.
 */
using System;using System.ServiceModel;using TaldaVo.Common;using UploadServiceCommon;namespace UploadService.Services{public delegate void CompletedEventHandler(object sender,CompletedEventArgs args);
#region Interfaces
public interface IServiceAccount{
#region Properties
string ServiceName{get;}string ServiceSignUpUrl{get;}bool CredentialsValid{get;}string UserName { get; set; }string Password { get; set; }
#endregion
#region Methods
bool TryVerifyCredentials(out bool needsUserName,out bool needsPassword,out bool expired);void ClearCredentials();
#endregion
}
#endregion
}
