using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Web;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.Services.Galberix {
  public class ConnectBase : IServiceAccount, IDatabaseSerializable {
    private const string ApplicationName = "SyviVex";

    public ConnectBase() {
      SqliteDatabaseConnection.Instance.SetApplicationSettings(this);
    }

    #region IServiceAccount Members

    public virtual bool IsServiceEnabled {
      get { return mIsServiceEnabled; }
      set {
        if (value == mIsServiceEnabled) return;
        mIsServiceEnabled = value;
        SqliteDatabaseConnection.Instance.SaveApplcationSettings(this);
      }
    }

    public string ServiceName {
      get { return "Connect"; }
    }

    public string ServiceSignUpUrl {
      get { return "http://web.ridgidconnect.com/"; }
    }

    public void ClearCredentials() {
      mUserName = "";
      mPassword = "";
      mAuthToken = null;
      SqliteDatabaseConnection.Instance.SaveApplcationSettings(this);
    }

    public bool TryVerifyCredentials(out bool needsUserName, out bool needsPassword) {
      needsUserName = false;
      needsPassword = false;
      if(mAuthToken != null && mAuthToken.ExpirationDate > DateTime.Now.AddMinutes(25)) return true;
      if(string.IsNullOrEmpty(mUserName)) needsUserName = true;
      if(string.IsNullOrEmpty(mPassword)) needsPassword = true;
      if(needsUserName || needsPassword) return false;
      var client = new Galberix.AccountClient();
      try {
        string authKey;
        var status = client.GetAuthorizationKey(out authKey, UserName, Password, ApplicationName);
        if(status != CurrentUserImplUserStatuses.Successful) return false;
        mAuthToken = client.GetAuthorizationToken(authKey, ApplicationName);
        SqliteDatabaseConnection.Instance.SaveApplcationSettings(this);
        return true;
      } catch(Exception e) {
        Trace.WriteLine(e.Message);
        mAuthToken = null;
        return false;
      }
      finally {
        try {
          client.Close();
        } catch {
        }
      }
    }

    public bool CredentialsValid {
      get {
        if(mAuthToken != null && mAuthToken.ExpirationDate > DateTime.Now.AddMinutes(5)) return true;
        return !string.IsNullOrEmpty(mUserName) && !String.IsNullOrEmpty(mPassword);
      }
    }

    #endregion

    internal AuthorizationToken AuthToken {
      get { return mAuthToken; }
    }


    #region Member variables

    private AuthorizationToken mAuthToken;
    private string mUserName = "";
    private string mPassword = "";
    private bool mIsServiceEnabled = true;

    #endregion

    #region Public accessors

    public string UserName {
      get { return mUserName; }
      set {
        if(mUserName == value) return;
        mUserName = value != null ? value : "";
        mAuthToken = null;
      }
    }

    public string Password {
      get { return mPassword; }
      set {
        if(mPassword == value) return;
        mPassword = value;
        mAuthToken = null;
      }
    }

    #endregion

    #region IDatabaseSerializable Members

    public string GroupName {
      get { return "Services.Galberix.Connect"; }
    }

    public virtual void SetPropertyValue(string propertyName, string propertyValue) {
      if(propertyName == "mUserName") {
        mUserName = propertyValue;
      } else if(propertyName == "mPhrase") {
        mPassword = propertyValue;
      } else if(propertyName == "mAuthToken.Token") {
        mAuthToken = new AuthorizationToken();
        mAuthToken.Token = propertyValue;
      } else if(propertyName == "mAuthToken.ExpirationDate") {
        mAuthToken.ExpirationDate = DateTime.FromBinary(long.Parse(propertyValue));
      } else if(propertyName == "base.mIsServiceEnabled") {
        mIsServiceEnabled = bool.Parse(propertyValue);
      }
    }

    public virtual List<KeyValuePair<string, string>> GetPropertyValues() {
      var ret = new List<KeyValuePair<string, string>>();
      ret.Add(new KeyValuePair<string, string>("mUserName", mUserName));
      ret.Add(new KeyValuePair<string, string>("mPhrase", mPassword));
      if(mAuthToken != null) {
        ret.Add(new KeyValuePair<string, string>("mAuthToken.Token", mAuthToken.Token));
        ret.Add(new KeyValuePair<string, string>("mAuthToken.ExpirationDate",
          mAuthToken.ExpirationDate.ToBinary().ToString()));
      }
      ret.Add(new KeyValuePair<string, string>("base.mIsServiceEnabled", mIsServiceEnabled.ToString()));
      return ret;
    }

    #endregion
  }


  public static class WcfCall<T> where T : System.ServiceModel.ICommunicationObject, new() {
    public static void Use(UseServiceDelegate<T> code) {
      T proxy = new T();
      proxy.Open();

      try {
        code(proxy);
      } finally {
        try {
          proxy.Close();
        } catch {
          proxy.Abort();
        }
      }
    }
  }

  public class ConnectBookmark {
    public ConnectBookmark(ConnectBase creator) {
      if(creator == null) throw new ArgumentNullException();
      mCreator = creator;
      if(!mCreator.CredentialsValid) throw new InvalidCredentialsException("Not logged on, or credentials expired.");
    }

    public object UploadBookmarkAsync(string path, string title, string note, int? connectJobId, ProgressEventHandler progress, CompletedEventHandler completed) {
      var fi = new FileInfo(path);
      if(!fi.Exists) throw new FileNotFoundException("Could not find bookmark", fi.FullName);
      if(!mCreator.CredentialsValid) throw new InvalidCredentialsException("Not logged on, or credentials expired.");
      var item = new UploadItem();
      item.Title = title;
      item.Note = note;
      item.FileInfo = fi;
      item.Progress = progress;
      item.Completed = completed;
      item.ConnectJobId = connectJobId;
      ThreadPool.QueueUserWorkItem(this.PerformUpload, item);
      return item;
    }

    public void CancelAsyncUpload(object taskId) {
      if(taskId == null || !(taskId is UploadItem)) throw new ArgumentException("Cannot cancel upload, invalid task");
      var upload = (UploadItem)taskId;
      upload.IsCanceled = true;
    }


    private AuthorizationToken Token {
      get {
        if(!mCreator.CredentialsValid) throw new InvalidCredentialsException("Not logged on, or credentials expired.");
        return mCreator.AuthToken;
      }
    }

    private void PerformUpload(object par) {
      var item = (UploadItem)par;
      FileClient fc = null;
      try {
        fc = new FileClient();
        fc.Open();
        const long chunkSize = 100 * 1024; // 100 KB chunks
        long totalUploadSize = item.FileInfo.Length;
        var file = SetupUpload(fc, item.FileInfo.Name);
        using(var s = item.FileInfo.OpenRead()) {
          var buffer = new byte[chunkSize];
          long offset = 0;
          while(true) {
            if(item.IsCanceled) {
              fc.RemoveFile(file, this.Token);
              item.Completed(item, new CompletedEventArgs(false, true, null));
              return;
            }
            int numRead = s.Read(buffer, 0, (int)chunkSize);
            if(numRead == 0) break; // no more data
            var chunk = new byte[numRead]; // the last chunk is shorter than the buffer
            Array.Copy(buffer, chunk, numRead);
            if(!AppendChunk(item, fc, file, chunk, offset)) {
              fc.RemoveFile(file, this.Token);
              if(item.IsCanceled)
                item.Completed(item, new CompletedEventArgs(false, true, null));
              else
                item.Completed(item, new CompletedEventArgs(false, false, new Exception("Upload failed")));
              return;
            }
            offset += numRead;
            item.Progress(item, new ProgressEventArgs(offset, totalUploadSize));
          }
          item.IsCompleted = true;
          CompleteUpload(item, fc, file);
          item.Completed(item, new CompletedEventArgs(true, false, null));
        }
      } catch(Exception ex) {
        item.Completed(item, new CompletedEventArgs(false, item.IsCanceled, ex));
      }
      finally {
        try {
          if(fc != null) fc.Close();
        } catch {
        }
      }
    }

    private RTCFile SetupUpload(FileClient fc, string name) {
      if(fc == null) throw new ArgumentNullException("FileClient");
      if(string.IsNullOrEmpty(name)) throw new ArgumentNullException("FileName");
      for(int i = 0; i < 3; ++i) {
        try {
          return fc.SetupUpload(name, this.Token);
        } catch {
          bool needsUserName, needsPassword;
          if(!mCreator.TryVerifyCredentials(out needsPassword, out needsUserName)) {
            if(needsUserName || needsPassword) {
              throw new Exception("Could not authenticate");
            } else Thread.Sleep(300);
          }
        }
      }
      throw new Exception("Upable to begin file upload");
    }

    private bool AppendChunk(UploadItem item, FileClient fc, RTCFile file, byte[] buffer, long offset) {
      if(item == null) throw new ArgumentNullException("UploadItem");
      if(fc == null) throw new ArgumentNullException("FileClient");
      if(file == null) throw new ArgumentNullException("RTCFile");
      if(buffer == null || buffer.Length == 0) throw new ArgumentNullException("UploadBuffer");
      for(int i = 0; i < 3; ++i) {
        try {
          if(item.IsCanceled) return false;
          fc.AppendChunk(file, buffer, offset, this.Token);
          return true;
        } catch {
          bool needsUserName, needsPassword;
          if(!mCreator.TryVerifyCredentials(out needsPassword, out needsUserName)) {
            if(needsUserName || needsPassword) {
              throw new Exception("Could not authenticate");
            } else Thread.Sleep(500);
          }
        }
      }
      return false;
    }

    private void CompleteUpload(UploadItem item, FileClient fc, RTCFile file) {
      if(item == null) throw new ArgumentNullException("UploadItem");
      if(fc == null) throw new ArgumentNullException("FileClient");
      if(file == null) throw new ArgumentNullException("RTCFile");
      for(int i = 0; i < 3; ++i) {
        try {
          fc.CompleteUpload(file, item.FileInfo.Name, item.FileInfo.CreationTime,
            item.ConnectJobId, item.Title, item.Note, this.Token);
          return;
        } catch {
          bool needsUserName, needsPassword;
          if(!mCreator.TryVerifyCredentials(out needsPassword, out needsUserName)) {
            if(needsUserName || needsPassword) {
              throw new Exception("Could not authenticate");
            } else Thread.Sleep(300);
          }
        }
      }
      throw new Exception("Unable to complete file upload");
    }

    private class UploadItem {
      public string Title;
      public string Note;
      public FileInfo FileInfo;
      public int? ConnectJobId;
      public Thread Thread;
      public ProgressEventHandler Progress;
      public CompletedEventHandler Completed;
      public bool IsCompleted;
      public bool IsCanceled;
    }

    private ConnectBase mCreator;
  }

  public class ConnectContact {
    public ConnectContact(ConnectBase creator) {
      if(creator == null) throw new ArgumentNullException();
      mCreator = creator;
      if(!mCreator.CredentialsValid) throw new InvalidCredentialsException("Not logged on, or credentials expired.");
    }

    public void UpdateContact(ref int? connectContactId, Common.Jobs.Contact contact) {
      if(contact == null) throw new Exception("Cannot update null contact");
      if(!mCreator.CredentialsValid) throw new InvalidCredentialsException("Not logged on, or credentials expired.");
      var updatedContactId = connectContactId; // need a second variable because ref parameters cannot be used inside lambda expressions
      WcfCall<ContactClient>.Use(cc => {
        var sc = new SimpleContact();
        // update existing contact
        if(updatedContactId != null) {
          sc.ContactID = (int)updatedContactId;
          throw new Exception("Not supported.. yet?? Constraint error on server");
        }
        // create new contact
        sc.FirstName = Utilities.TruncateString(contact.FirstName, 25);
        sc.LastName = Utilities.TruncateString(contact.LastName, 25);
        sc.Title = contact.Title;

        if(contact.ContactType == ContactType.Residential) {
          sc.CustomerClass = CustomerClasses.Residential;
        } else {
          sc.CustomerClass = CustomerClasses.Commercial;
        }

        sc.CompanyName = Utilities.TruncateString(contact.Company, 40);
        sc.Address1 = Utilities.TruncateString(contact.SelectedAddress.Street, 40);
        sc.City = Utilities.TruncateString(contact.SelectedAddress.City, 25);
        sc.State = Utilities.ConvertRegionNameToRegionCode(contact.SelectedAddress.State);
        sc.PostalCode = Utilities.TruncateString(contact.SelectedAddress.PostalCode, 12);
        sc.EmailAddress = Utilities.TruncateString(contact.EmailAddress, 256);
        sc.Fax = Utilities.CleanupPhoneNumberForConnect(contact.FaxNumber);
        sc.MobilePhone = Utilities.CleanupPhoneNumberForConnect(contact.MobileNumber);
        

        string[] tempNumber = Utilities.FindPhoneExtensionForConnect(contact.BusinessNumber);
        if (!tempNumber[0].Equals("")){
            //user the businesss number
            sc.Phone = tempNumber[0];
            sc.PhoneExtension = tempNumber[1];
        }else{
            //use the home number
            tempNumber = Utilities.FindPhoneExtensionForConnect(contact.HomeNumber);
            sc.Phone = tempNumber[0];
            sc.PhoneExtension = tempNumber[1];
        }
        SimpleContact cNew = cc.SaveContact(sc, this.Token);
        updatedContactId = cNew.ContactID;
      });
      connectContactId = (int)updatedContactId;
    }



    public List<Common.Jobs.Contact> GetContacts(int pageIndex, int pageSize, out int totalContacts) {
      bool needsUserName, needsPassword;
      this.mCreator.TryVerifyCredentials(out needsUserName, out needsPassword);
      if(!mCreator.CredentialsValid) throw new InvalidCredentialsException("Not logged on, or credentials expired.");
      totalContacts = 0;
      int totalRecords = 0;
      List<Common.Jobs.Contact> ret = new List<Common.Jobs.Contact>();
      WcfCall<ContactClient>.Use(cc => {
        var contactFilter = new SimpleContactFilter();
        var contacts = cc.GetContactList(out totalRecords, contactFilter, pageIndex, pageSize,
          ContactsImplSortableProperties.NoSort, true,
          Token);
        foreach(var contact in contacts) {
            if (!(String.IsNullOrEmpty(contact.FirstName) && String.IsNullOrEmpty(contact.LastName))){
            var address = new Address(DatabaseItem.InvalidId, DatabaseItem.InvalidGuid, (long)contact.ContactID,
                AddressType.Home, contact.Address1 + " " + contact.Address2, contact.City, contact.State, contact.PostalCode, string.Empty,
                0, 0, null);
            var altAddress = new Address();
            var websiteAddress = new Address();
            var unitAddress = new Address();
            ret.Add(new Common.Jobs.Contact((long)contact.ContactID, DatabaseItem.InvalidGuid, contact.Title,
              contact.FirstName, contact.LastName, contact.CompanyName, contact.EmailAddress,
              string.Empty /*notes*/, string.Empty /*status*/, contact.Phone, contact.MobilePhone,
              contact.Fax, address, altAddress, websiteAddress, unitAddress, null));
          }
        }
      });
      totalContacts = totalRecords;
      return ret;
    }

    #region properties

    private AuthorizationToken Token {
      get {
        if(!mCreator.CredentialsValid) throw new InvalidCredentialsException("Not logged on, or credentials expired.");
        return mCreator.AuthToken;
      }
    }

    #endregion

    private ConnectBase mCreator;
  }

  /// <summary>
  /// This class provides the functionality to work with jobs on the GALBERIX Connect Service:
  /// Inquiry information for a job, creating jobs, updating jobs.
  /// </summary>
  public class ConnectJob {
    public ConnectJob(ConnectBase creator) {
      if(creator == null) throw new ArgumentNullException();
      mCreator = creator;
      if(!mCreator.CredentialsValid) throw new InvalidCredentialsException("Not logged on, or credentials expired.");
    }

    public void GetJobs() {
    }

    public void UpdateJob(ref int? connectJobId, int? contactId, DateTime startTime,
      string description, string reasonForCall, string notes, string jobStreet,
      string jobCity, string jobRegion, string jobPostalCode) {
      var updatedJobId = connectJobId; // need a second variable because ref parameters cannot be used inside lambda expressions
      WcfCall<JobClient>.Use(jc => {
        var sj = new SimpleJob();
        // update existing job
        if(updatedJobId != null) {
          sj.JobID = (int)updatedJobId;
          throw new Exception("Not supported.. yet?? Constraint error on server");
        }
        // create new job
        if(contactId != null) sj.ContactID = (int)contactId;
        sj.JobDate = startTime;
        sj.Description = description;
        sj.ReasonForCall = reasonForCall;
        sj.Note = notes;
        sj.Address1 = jobStreet;
        sj.City = jobCity;
        sj.State = jobRegion;
        sj.PostalCode = jobPostalCode;
        var createdJob = this.SaveJob(sj, jc);
        if(createdJob.ReasonForCall != sj.ReasonForCall ||
          createdJob.Description != sj.Description) {
          throw new Exception("Unable to update Connect job");
        };
        updatedJobId = createdJob.JobID;
      });
      connectJobId = (int)updatedJobId;
    }

    #region Properties

    private AuthorizationToken Token {
      get {
        if(!mCreator.CredentialsValid) throw new InvalidCredentialsException("Not logged on, or credentials expired.");
        return mCreator.AuthToken;
      }
    }


    #endregion

    /// <summary>
    /// Saves the job through the job service, re-verifying the credentials and retrying
    /// up to three times when the call fails.
    /// </summary>
    /// <param name="simpleJob"> the job (minus JobID) to create the query and send it to Galberix Connect</param>
    /// <param name="jc">not necessary to pass the JobClient for our WCF pattern but ok.</param>
    /// <returns>the job as created by the service</returns>
    private SimpleJob SaveJob(SimpleJob simpleJob, JobClient jc) {
      if(simpleJob == null) throw new ArgumentNullException("simpleJob");
      if(jc == null) throw new ArgumentNullException("SimpleJob");

      for(int i = 0; i < 3; i++) {
        SimpleJob sj;
        try {
          sj = jc.Save(simpleJob, Token);
        } catch {
          bool needsUserName, needsPassword;
          if(!mCreator.TryVerifyCredentials(out needsPassword, out needsUserName)) {
            if(needsUserName || needsPassword) {
              throw new Exception("Could not authenticate");
            } else Thread.Sleep(500);
          }
          continue;
        }
        return sj;

      }// end creating job with proper pass and jobID
      throw new Exception("Could not create GALBERIXConnect Job");
    }

    private ConnectBase mCreator;
  }

  #region GALBERIXConnect web service auto generated classes

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.Runtime.Serialization.DataContractAttribute(Name = "TaldaVo.ConnectLink.Common.Services.Galberix.AuthorizationToken", Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces.Public")]
  public partial class AuthorizationToken : object, System.Runtime.Serialization.IExtensibleDataObject {

    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

    private System.DateTime ExpirationDateField;

    private string TokenField;

    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
      get {
        return this.extensionDataField;
      }
      set {
        this.extensionDataField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime ExpirationDate {
      get {
        return this.ExpirationDateField;
      }
      set {
        this.ExpirationDateField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Token {
      get {
        return this.TokenField;
      }
      set {
        this.TokenField = value;
      }
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.Runtime.Serialization.DataContractAttribute(Name = "TaldaVo.ConnectLink.Common.Services.Galberix.SimpleJob", Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces.Public")]
  public partial class SimpleJob : object, System.Runtime.Serialization.IExtensibleDataObject {

    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

    private string Address1Field;

    private string Address2Field;

    private string CityField;

    private int ContactIDField;

    private string CustomerField;

    private string DescriptionField;

    private System.DateTime JobDateField;

    private int JobIDField;

    private string NoteField;

    private string PostalCodeField;

    private string ReasonForCallField;

    private string StateField;

    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
      get {
        return this.extensionDataField;
      }
      set {
        this.extensionDataField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Address1 {
      get {
        return this.Address1Field;
      }
      set {
        this.Address1Field = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Address2 {
      get {
        return this.Address2Field;
      }
      set {
        this.Address2Field = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string City {
      get {
        return this.CityField;
      }
      set {
        this.CityField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public int ContactID {
      get {
        return this.ContactIDField;
      }
      set {
        this.ContactIDField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Customer {
      get {
        return this.CustomerField;
      }
      set {
        this.CustomerField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Description {
      get {
        return this.DescriptionField;
      }
      set {
        this.DescriptionField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime JobDate {
      get {
        return this.JobDateField;
      }
      set {
        this.JobDateField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public int JobID {
      get {
        return this.JobIDField;
      }
      set {
        this.JobIDField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Note {
      get {
        return this.NoteField;
      }
      set {
        this.NoteField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string PostalCode {
      get {
        return this.PostalCodeField;
      }
      set {
        this.PostalCodeField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string ReasonForCall {
      get {
        return this.ReasonForCallField;
      }
      set {
        this.ReasonForCallField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string State {
      get {
        return this.StateField;
      }
      set {
        this.StateField = value;
      }
    }
  }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.Runtime.Serialization.DataContractAttribute(Name = "TaldaVo.ConnectLink.Common.Services.Galberix.SimpleJobFilter", Namespace = "http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces.Public")]
  public partial class SimpleJobFilter : object, System.Runtime.Serialization.IExtensibleDataObject {

    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

    private string Address1Field;

    private string CityField;

    private string ContactFileAsField;

    private System.Nullable<int> ContactIDField;

    private System.Nullable<System.DateTime> EndDateField;

    private System.Nullable<bool> ExcludeClosedJobsField;

    private System.Nullable<System.DateTime> JobDateField;

    private System.Nullable<int> JobIDField;

    private string PostalCodeField;

    private string ReasonForCallField;

    private System.Nullable<bool> ShowJobsAssignedToCurrentUserField;

    private System.Nullable<System.DateTime> StartDateField;

    private string StateField;

    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
      get {
        return this.extensionDataField;
      }
      set {
        this.extensionDataField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Address1 {
      get {
        return this.Address1Field;
      }
      set {
        this.Address1Field = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string City {
      get {
        return this.CityField;
      }
      set {
        this.CityField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string ContactFileAs {
      get {
        return this.ContactFileAsField;
      }
      set {
        this.ContactFileAsField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<int> ContactID {
      get {
        return this.ContactIDField;
      }
      set {
        this.ContactIDField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<System.DateTime> EndDate {
      get {
        return this.EndDateField;
      }
      set {
        this.EndDateField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<bool> ExcludeClosedJobs {
      get {
        return this.ExcludeClosedJobsField;
      }
      set {
        this.ExcludeClosedJobsField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<System.DateTime> JobDate {
      get {
        return this.JobDateField;
      }
      set {
        this.JobDateField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<int> JobID {
      get {
        return this.JobIDField;
      }
      set {
        this.JobIDField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string PostalCode {
      get {
        return this.PostalCodeField;
      }
      set {
        this.PostalCodeField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string ReasonForCall {
      get {
        return this.ReasonForCallField;
      }
      set {
        this.ReasonForCallField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<bool> ShowJobsAssignedToCurrentUser {
      get {
        return this.ShowJobsAssignedToCurrentUserField;
      }
      set {
        this.ShowJobsAssignedToCurrentUserField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<System.DateTime> StartDate {
      get {
        return this.StartDateField;
      }
      set {
        this.StartDateField = value;
      }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public string State {
      get {
        return this.StateField;
      }
      set {
        this.StateField = value;
      }
    }
  }

  #endregion
}
