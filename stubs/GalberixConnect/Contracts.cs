// Stand-in for the GALBERIX Connect web service: the service side of the IAccount, IFile and IJob
// operations that UploadService calls, with the same SOAP actions and data contract names.
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace GalberixConnect
{
    [ServiceContract]
    public interface IAccount
    {
        [OperationContract]
        CurrentUserImplUserStatuses GetAuthorizationKey(out string authorizationKey, string username, string password, string application);

        [OperationContract]
        AuthorizationToken GetAuthorizationToken(string authorizationKey, string application);
    }

    [ServiceContract]
    public interface IFile
    {
        [OperationContract]
        void AppendChunk(RTCFile file, byte[] buffer, long Offset, AuthorizationToken token);

        [OperationContract]
        void CompleteUpload(RTCFile uploadedFile, string originalFileName, DateTime originalCreateDate, int? jobID, string title, string description, AuthorizationToken token);

        [OperationContract]
        RTCFile SetupUpload(string fileName, AuthorizationToken token);

        [OperationContract]
        void RemoveFile(RTCFile fileToRemove, AuthorizationToken token);
    }

    [ServiceContract]
    public interface IJob
    {
        [OperationContract]
        SimpleJob Save(SimpleJob job, AuthorizationToken token);
    }

    [DataContract(Name = "CurrentUserImpl.UserStatuses", Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces")]
    public enum CurrentUserImplUserStatuses
    {
        [EnumMember] Failed = 0,
        [EnumMember] Successful = 1,
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces.Public")]
    public class AuthorizationToken
    {
        [DataMember] public DateTime ExpirationDate;
        [DataMember] public string Token;
    }

    /// <summary>
    /// Handle of one upload: the name of its part file in the upload folder.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.FileServices")]
    public class RTCFile
    {
        [DataMember] public string Name;
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces.Public")]
    public class SimpleJob : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember] public string Address1;
        [DataMember] public string City;
        [DataMember] public int ContactID;
        [DataMember] public string Description;
        [DataMember] public DateTime JobDate;
        [DataMember] public int JobID;
        [DataMember] public string Note;
        [DataMember] public string PostalCode;
        [DataMember] public string ReasonForCall;
        [DataMember] public string State;
    }
}
