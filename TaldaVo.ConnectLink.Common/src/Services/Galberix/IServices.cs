using System;
using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using System.ServiceModel;
using TaldaVo.ConnectLink.Common.Services.Rest;
using TaldaVo.ConnectLink.Common.Services.Galberix;

namespace TaldaVo.ConnectLink.Common.Services.Galberix
{
	[GeneratedCode("System.ServiceModel", "3.0.0.0")]
	[ServiceContract(ConfigurationName = "TaldaVo.ConnectLink.Common.Services.Galberix.IAccount")]
	public interface IAccount
	{
		[OperationContract(Action = "http://tempuri.org/IAccount/GetAuthorizationKey", ReplyAction = "http://tempuri.org/IAccount/GetAuthorizationKeyResponse")]
		CurrentUserImplUserStatuses GetAuthorizationKey(out string authorizationKey, string username, string password, string application);

		[OperationContract(Action = "http://tempuri.org/IAccount/GetAuthorizationToken", ReplyAction = "http://tempuri.org/IAccount/GetAuthorizationTokenResponse")]
		AuthorizationToken GetAuthorizationToken(string authorizationKey, string application);

		[OperationContract(Action = "http://tempuri.org/IAccount/IsStorageLimitFull", ReplyAction = "http://tempuri.org/IAccount/IsStorageLimitFullResponse")]
		bool IsStorageLimitFull(AuthorizationToken token);
	}

	[GeneratedCode("System.ServiceModel", "3.0.0.0")]
	[ServiceContract(ConfigurationName = "TaldaVo.ConnectLink.Common.Services.Galberix.IContact")]
	public interface IContact
	{
        [OperationContract(Action = "http://tempuri.org/IContact/SaveContact", ReplyAction = "http://tempuri.org/IContact/SaveContactResponse")]
		SimpleContact SaveContact(SimpleContact contact, AuthorizationToken token);
        
        [OperationContract(Action = "http://tempuri.org/IContact/GetContactList", ReplyAction = "http://tempuri.org/IContact/GetContactListResponse")]
		SimpleContact[] GetContactList(out int totalRecords, SimpleContactFilter filter, int pageIndex, int pageSize, ContactsImplSortableProperties sortBy, bool isAscending, AuthorizationToken token);
	}

	[GeneratedCode("System.ServiceModel", "3.0.0.0")]
	[ServiceContract(ConfigurationName = "TaldaVo.ConnectLink.Common.Services.Galberix.IFile")]
	public interface IFile
	{
        [OperationContract(Action = "http://tempuri.org/IFile/GetMaxRequestLength", ReplyAction = "http://tempuri.org/IFile/GetMaxRequestLengthResponse")]
		long GetMaxRequestLength(AuthorizationToken token);
        
        [OperationContract(Action = "http://tempuri.org/IFile/AppendChunk", ReplyAction = "http://tempuri.org/IFile/AppendChunkResponse")]
		void AppendChunk(RTCFile file, byte[] buffer, long Offset, AuthorizationToken token);
        
        [OperationContract(Action = "http://tempuri.org/IFile/CompleteUpload", ReplyAction = "http://tempuri.org/IFile/CompleteUploadResponse")]
		void CompleteUpload(RTCFile uploadedFile, string originalFileName, DateTime originalCreateDate, int? jobID, string title, string description, AuthorizationToken token);
        
        [OperationContract(Action = "http://tempuri.org/IFile/SetupUpload", ReplyAction = "http://tempuri.org/IFile/SetupUploadResponse")]
		RTCFile SetupUpload(string fileName, AuthorizationToken token);
        
        [OperationContract(Action = "http://tempuri.org/IFile/RemoveFile", ReplyAction = "http://tempuri.org/IFile/RemoveFileResponse")]
		void RemoveFile(RTCFile fileToRemove, AuthorizationToken token);
	}

	[GeneratedCode("System.ServiceModel", "3.0.0.0")]
	[ServiceContract(ConfigurationName = "TaldaVo.ConnectLink.Common.Services.Galberix.IJob")]
	public interface IJob
	{
        [OperationContract(Action = "http://tempuri.org/IJob/Save", ReplyAction = "http://tempuri.org/IJob/SaveResponse")]
		[FaultContract(typeof(ReportOverLimitFault), Action = "http://tempuri.org/IJob/SaveReportOverLimitFaultFault", Name = "TaldaVo.ConnectLink.Common.Services.Galberix.ReportOverLimitFault", Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces")]
		SimpleJob Save(SimpleJob job, AuthorizationToken token);
        
        [OperationContract(Action = "http://tempuri.org/IJob/GetList", ReplyAction = "http://tempuri.org/IJob/GetListResponse")]
		SimpleJob[] GetList(out int totalRecords, SimpleJobFilter filter, int pageIndex, int pageSize, JobImplSortableProperties sortBy, bool isAscending, AuthorizationToken token);
        
        [OperationContract(Action = "http://tempuri.org/IJob/SendJobCode", ReplyAction = "http://tempuri.org/IJob/SendJobCodeResponse")]
		void SendJobCode(int jobID, int[] jobSharingContactList, string editableMessage, AuthorizationToken token);
        
        [OperationContract(Action = "http://tempuri.org/IJob/SendJobInvite", ReplyAction = "http://tempuri.org/IJob/SendJobInviteResponse")]
		void SendJobInvite(int jobID, int[] jobSharingContactList, string editableMessage, AuthorizationToken token);
	}

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DataContract(Name = "TaldaVo.ConnectLink.Common.Services.Galberix.CurrentUserImpl.UserStatuses", Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces")]
    public enum CurrentUserImplUserStatuses
    {
        [EnumMember]
        Failed,
        [EnumMember]
        Successful,
        [EnumMember]
        LockedOut,
        [EnumMember]
        Deactivated,
        [EnumMember]
        JobCodeExpired,
        [EnumMember]
        AccountIssue,
        [EnumMember]
        CompanyAccessCancelled
    }

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DataContract(Name = "TaldaVo.ConnectLink.Common.Services.Galberix.ContactsImpl.SortableProperties", Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces")]
    public enum ContactsImplSortableProperties
    {
        [EnumMember]
        NoSort,

        [EnumMember]
        LastName,

        [EnumMember]
        City,

        [EnumMember]
        State,

        [EnumMember]
        ZipCode,

        [EnumMember]
        CompanyName,

        [EnumMember]
        FileAs,

        [EnumMember]
        DateModified,
    }

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DataContract(Name = "TaldaVo.ConnectLink.Common.Services.Galberix.JobImpl.SortableProperties", Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces")]
    public enum JobImplSortableProperties
    {
        [EnumMember]
        NoSort,

        [EnumMember]
        JobName,

        [EnumMember]
        CustomerName,

        [EnumMember]
        City,

        [EnumMember]
        State,

        [EnumMember]
        ZipCode,

        [EnumMember]
        JobDate,

        [EnumMember]
        Address1,

        [EnumMember]
        NumberOfViews,

        [EnumMember]
        Priority,

        [EnumMember]
        LastAnonymousViewDate,

        [EnumMember]
        DateModified,

        [EnumMember]
        DateCreated,
    }

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
    [DataContract(Name = "TaldaVo.ConnectLink.Common.Services.Galberix.CustomerClasses", Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces.Enums")]
    public enum CustomerClasses
    {
        [EnumMember]
        Residential = 1,

        [EnumMember]
        Commercial = 2
    }
}
