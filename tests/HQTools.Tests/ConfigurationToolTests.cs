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
        /// HqConfigWizard's registered user page (ContactInfoDisplay, WPF) keeps the user in the
        /// settings and saves a contact whose address is copied from them; at the next start the
        /// page finds that contact again by name and address (so its next save updates it), and
        /// the contact list holds the user once.
        /// </summary>
        [Fact]
        public void RegisteredUserIsFoundAgainAmongTheContactsAtTheNextStart()
        {
            ApplicationGlobals.CreateApplicationGlobals();
            SystemSettings data = TaldaVo.ConnectLink.Common.Utilities.SystemData;
            data.UserDataSettings.FirstName = "Ann";
            data.UserDataSettings.LastName = "Lee";
            data.UserDataSettings.Address.City = "Leeds";
            var user = new Contact { FirstName = "Ann", LastName = "Lee", ContactType = ContactType.RegisteredUser };
            user.Address.CopyValuesFrom(data.UserDataSettings.Address);
            SqliteDatabaseConnection.Instance.SaveContact(user);
            data.Save();

            ApplicationGlobals.CreateApplicationGlobals();
            data = TaldaVo.ConnectLink.Common.Utilities.SystemData;
            Assert.Equal("Leeds", data.UserDataSettings.Address.City);
            Contact found = Assert.Single(SqliteDatabaseConnection.Instance.GetAllContacts(), c => c.LastName == data.UserDataSettings.LastName);
            Assert.Equal(user.UniqueId, found.UniqueId);
            Assert.True(found.Address.Equals(data.UserDataSettings.Address));
        }
    }
}
