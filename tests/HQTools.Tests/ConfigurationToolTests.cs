using System;
using System.IO;
using System.Linq;
using HQTools.Utilities;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;
using Xunit;

namespace HQTools.Tests
{
    public class ConfigurationToolTests : TestBase
    {
        /// <summary>
        /// HqConfigWizard: start (ApplicationGlobals), regional settings page (Next saves), both
        /// contact info pages (Next saves), exit; then the next start sees what was saved.
        /// </summary>
        [Fact]
        public void RegionalSettingsAndContactsAreKeptForTheNextStart()
        {
            bool hadSettings = File.Exists(Path.Combine(TaldaVo.ConnectLink.Common.Utilities.GetAppStoragePath(), "Settings.db3"));
            ApplicationGlobals.CreateApplicationGlobals();
            Assert.Equal(hadSettings, ApplicationGlobals.Instance.SystemDataExists);
            SystemSettings data = TaldaVo.ConnectLink.Common.Utilities.SystemData;

            // RegionalSettingsDisplay.SaveSettings
            data.Preferences.DecimalPrecision = DecimalPointPrecision.Three;
            data.Preferences.DisplayUnits = DistanceDisplayUnits.Meters;
            data.Preferences.SelectedLocale = "English - US";
            data.CaptureSettings.CameraType = data.Preferences.DvdTvFormat = DvdTvFormat.PAL;
            data.Save();

            // ContactInfoDisplay.SaveSettings, registered user page: the settings, then a contact
            // copied from them.
            data.UserDataSettings.FirstName = "Ann";
            data.UserDataSettings.LastName = "Lee";
            data.UserDataSettings.EmailAddress = "ann@example.org";
            data.UserDataSettings.Address.City = "Leeds";
            data.UserDataSettings.ContactType = ContactType.RegisteredUser;
            data.EmailSettings.EmailAddress = "ann@example.org";
            TaldaVo.ConnectLink.Common.Utilities.SetRegisteredMACAddress();
            var user = new Contact { FirstName = "Ann", LastName = "Lee", EmailAddress = "ann@example.org", ContactType = ContactType.RegisteredUser };
            user.Address.CopyValuesFrom(data.UserDataSettings.Address);
            SqliteDatabaseConnection.Instance.SaveContact(user);
            data.Save();

            // Default inspector page: a contact of its own, made the default.
            var inspector = new Contact { FirstName = "Bo", LastName = "Berg", ContactType = ContactType.RegisteredUser };
            inspector.Address.City = "York";
            SqliteDatabaseConnection.Instance.SaveContact(inspector);
            data.Preferences.DefaultUserGuid = inspector.UniqueId;
            data.Save();
            ApplicationGlobals.Instance.SaveApplicationData();

            ApplicationGlobals.CreateApplicationGlobals();
            data = TaldaVo.ConnectLink.Common.Utilities.SystemData;
            Assert.True(ApplicationGlobals.Instance.SystemDataExists);
            Assert.Equal(DecimalPointPrecision.Three, data.Preferences.DecimalPrecision);
            Assert.Equal(DistanceDisplayUnits.Meters, data.Preferences.DisplayUnits);
            Assert.Equal(DvdTvFormat.PAL, data.CaptureSettings.CameraType);
            Assert.Equal("Leeds", data.UserDataSettings.Address.City);
            Assert.Equal("ann@example.org", data.EmailSettings.EmailAddress);
            Assert.NotEqual(string.Empty, data.SerialNumber.RegisteredMacAddress);
            // ContactInfoDisplay.LoadSettings finds the registered user's contact again by name and
            // address (so the next save updates it), and the default inspector by DefaultUserGuid.
            Assert.Contains(SqliteDatabaseConnection.Instance.GetAllContacts(), c => c.UniqueId == user.UniqueId
                && c.LastName == data.UserDataSettings.LastName && c.Address.Equals(data.UserDataSettings.Address));
            // The settings keep the user apart from the contact list, which holds one copy.
            Assert.Single(SqliteDatabaseConnection.Instance.GetAllContacts(), c => c.LastName == "Lee");
            Assert.Equal(inspector.UniqueId, data.Preferences.DefaultUserGuid);
            Assert.Equal("York", SqliteDatabaseConnection.Instance.GetAllContacts().Single(c => c.UniqueId == data.Preferences.DefaultUserGuid).Address.City);
        }
    }
}
