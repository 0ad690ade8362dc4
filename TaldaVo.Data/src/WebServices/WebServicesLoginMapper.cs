/*
 * Maps one data record to a WebServicesLogin, turning each NULL column into an invalid sentinel
 * and the user type text into a WebServiceUserType value. An unrecognised user type is logged and
 * mapped to Unknown without failing the read. A DataException is wrapped in a
 * DatabaseMappingException, logged and rethrown.
 */
using System;
using System.Data;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.WebServices
{
    public class WebServicesLoginMapper : MapperBase<WebServicesLogin>
    {
        public WebServicesLoginMapper()
            : base("WebServicesLoginMapper")
        {
        }

        protected override WebServicesLogin Read(IDataRecord record)
        {
            try
            {
                String assignedTo = DBNull.Value == record["AssignedToName"] ? GeneralUtilities.InvalidString : (String)record["AssignedToName"];
                String userName = DBNull.Value == record["UserName"] ? GeneralUtilities.InvalidString : (String)record["UserName"];
                String userType = DBNull.Value == record["UserType"] ? GeneralUtilities.InvalidString : (String)record["UserType"];
                String password = DBNull.Value == record["Password"] ? GeneralUtilities.InvalidString : (String)record["Password"];
                Int32 reportingSystemId = DBNull.Value == record["ReportingSystemId"] ? GeneralUtilities.InvalidInt : (Int32)record["ReportingSystemId"];
                Int32 id = DBNull.Value == record["Id"] ? GeneralUtilities.InvalidInt : (Int32)record["Id"];

                WebServiceUserType type = WebServiceUserType.Unknown;
                try
                {
                    // Enum.Parse is case-sensitive here and throws on a name it does not know. It
                    // also accepts a numeric string, even one that matches no defined member.
                    type = (WebServiceUserType)Enum.Parse(typeof(WebServiceUserType), userType);
                }
                catch (Exception)
                {
                    CreateLogEntry(ErrorSeverity.Medium, "Read", "The user type for the login is not recognized.", GeneralUtilities.GetLocalizedProgrammingError());
                }

                // ReportingSystemId is not a constructor argument, so it is set through the object
                // initializer right after construction.
                return new WebServicesLogin(id, type, assignedTo, userName, password) {ReportingSystemId = reportingSystemId};
            }
            catch (DataException sqlEx)
            {
                DatabaseMappingException dmEx = DataUtilities.CreateMappingException("WebServicesLoginData", "WebServicesLoginMapper", sqlEx);
                CreateLogEntry(ErrorSeverity.High, "Read", dmEx.Message, GeneralUtilities.GetLocalizedProgrammingError());
                throw dmEx;
            }
        }
    }
}
