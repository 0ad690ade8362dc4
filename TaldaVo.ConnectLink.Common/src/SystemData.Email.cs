using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Email;

namespace TaldaVo.ConnectLink.Common
{
    /// <summary>
    /// The e-mail settings of SystemSettings, built with the e-mail part.
    /// </summary>
    public partial class SystemSettings
    {
        private EmailSettings mEmailSettings = new EmailSettings();

        public EmailSettings EmailSettings
        {
            get { return mEmailSettings; }
            set { mEmailSettings = value ?? new EmailSettings(); }
        }

        partial void LoadParts(SqliteDatabaseConnection db)
        {
            db.SetApplicationSettings(mEmailSettings);
        }

        partial void SaveParts(SqliteDatabaseConnection db)
        {
            db.SaveApplcationSettings(mEmailSettings);
        }
    }
}
