/*
 * Reads web-service logins through ObjectReaderBase, giving it the stored procedure name and a
 * WebServicesLoginMapper that turns each result row into a WebServicesLogin.
 */
using TaldaVo.Data.Base;

namespace TaldaVo.Data.WebServices
{
    public class WebServicesLoginReader : ObjectReaderBase<WebServicesLogin>
    {
        public WebServicesLoginReader(string connectionString)
            : base(connectionString)
        { }

        #region Protected Methods
        protected override string CommandText
        {
            get { return "usp_GetWebServicesLogins"; }
        }

        protected override MapperBase<WebServicesLogin> GetMapper()
        {
            // A new mapper is created on each call.
            MapperBase<WebServicesLogin> mapper = new WebServicesLoginMapper();
            return mapper;
        }

        #endregion // Protected Methods
    }
}
