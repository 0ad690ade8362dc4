/*
 * Holds a web service login as a database item: the name it is assigned to, a user name, a
 * password, a user type and a reporting system id. The constructor checks the three strings and
 * the user type through GeneralUtilities, with LoggingLibrary.ThrowException as the failure
 * action, and starts ReportingSystemId at GeneralUtilities.InvalidInt. The assigned-to name and
 * user name are fixed after construction, while the password, user type and reporting system id
 * can change.
 */
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.WebServices
{
  public class WebServicesLogin : DatabaseItem
  {
    #region Constants
    private const int MAX_ASSIGNED_TO_LENGTH = 30;
    private const int MAX_UN_PW_LENGTH = 20;
    #endregion

    #region Instance Fields
    private readonly string assignedToName;
    private readonly string userName;
    private string password;
    private WebServiceUserType userType;
    #endregion

    public WebServicesLogin(int databaseId, WebServiceUserType userType, string assignedToName,
      string userName, string password)
      : base(databaseId)
    {
      GeneralUtilities.VerifyStringNotNullOrBlank(assignedToName, "assignedToName", LoggingLibrary.ThrowException);
      GeneralUtilities.VerifyStringNotNullOrBlank(userName, "userName", LoggingLibrary.ThrowException);
      GeneralUtilities.VerifyStringNotNullOrBlank(password, "password", LoggingLibrary.ThrowException);
      GeneralUtilities.VerifyIsValidEnum(userType, "userType", LoggingLibrary.ThrowException);

      this.assignedToName = assignedToName;
      this.userName = userName;
      this.userType = userType;
      this.password = password;
      this.ReportingSystemId = GeneralUtilities.InvalidInt;
    }

    #region Public Properties
    /// <summary>
    /// Gets the name of the person or group to which the logged in user gets attributed.
    /// </summary>
    public string AssignedToName
    {
      get { return this.assignedToName; }
    }

    /// <summary>
    /// These length limits are only exposed for callers to use; the user name and password share
    /// the same 20-character limit.
    /// </summary>
    public int MaximumAssignedToLength
    {
      get { return MAX_ASSIGNED_TO_LENGTH; }
    }

    public int MaximumPasswordLength
    {
      get { return MAX_UN_PW_LENGTH; }
    }

    public int MaximumUserNameLength
    {
      get { return MAX_UN_PW_LENGTH; }
    }

    public string Password
    {
      get { return this.password; }
      set { this.password = GeneralUtilities.GetStringValue(value); }
    }

    public int ReportingSystemId { get; set; }

    public string UserName
    {
      get { return this.userName; }
    }

    public WebServiceUserType UserType
    {
      get { return this.userType; }
      // An invalid enum value is dropped silently, and the previous user type stays.
      set
      {
        if(GeneralUtilities.IsValidEnumValue(value))
        {
          this.userType = value;
        }
      }
    }
    #endregion

    #region Public Static Properties
    /// <summary>
    /// Builds a new instance on each access, with id 0 and the Unknown user type.
    /// </summary>
    public static WebServicesLogin Empty
    {
      get
      {
        return new WebServicesLogin(0, WebServiceUserType.Unknown, GeneralUtilities.InvalidString,
          GeneralUtilities.InvalidString, GeneralUtilities.InvalidString);
      }
    }
    #endregion
  }
}
