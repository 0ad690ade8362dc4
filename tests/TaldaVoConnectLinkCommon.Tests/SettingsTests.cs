using System.Linq;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using Xunit;

namespace TaldaVo.ConnectLink.Common.Tests
{
    public class SettingsTests : TestBase
    {
        [Fact]
        public void StoreAndReadSettingsAndContacts()
        {
            Utilities.LoadSystemData();
            Utilities.SystemData.Preferences.DisplayUnits = DistanceDisplayUnits.Meters;
            Utilities.SystemData.Preferences.AutoSaveTime = 12;
            Utilities.SystemData.SerialNumber.Serial = "SN-42";
            Utilities.SystemData.UserDataSettings.FirstName = "Rui";
            Utilities.SystemData.JobGroups.List.Add(new JobGroup("#FF0000", "Urgent"));
            Utilities.SystemData.NoteStyles.Add(new NoteStyle { StyleName = "Root", Note = "Roots at joint", Code = "RF" });
            Utilities.SystemData.DvdTemplatesActual.Add(new DVDTemplates("Plain", new UserDVDSettings()));
            Utilities.SystemData.Save();

            Utilities.LoadSystemData();
            SystemSettings data = Utilities.SystemData;
            Assert.Equal(DistanceDisplayUnits.Meters, data.Preferences.DisplayUnits);
            Assert.Equal(12, data.Preferences.AutoSaveTime);
            Assert.Equal("SN-42", data.SerialNumber.Serial);
            Assert.Equal("Rui", data.UserDataSettings.FirstName);
            Assert.Contains(data.JobGroups.List, g => g.GroupName == "Urgent");
            Assert.Equal("RF", data.NoteStyles.Single(n => n.StyleName == "Root").Code);
            Assert.Equal("Plain", data.DvdTemplates.Single().Name);

            var db = SqliteDatabaseConnection.Instance;
            var contact = new Contact { FirstName = "Mia", LastName = "Berg", EmailAddress = "mia@example.org" };
            contact.BusinessAddress.City = "Oslo";
            db.SaveContact(contact);
            Contact stored = db.GetAllContacts().Single(c => c.UniqueId == contact.UniqueId);
            Assert.Equal("Oslo", stored.BusinessAddress.City);

            stored.LastName = "Berg-Lund";
            db.UpdateContacts(new[] { stored }.ToList());
            Assert.Equal("Berg-Lund", db.GetContact(contact.UniqueId).LastName);

            db.DeleteContacts(new[] { stored }.ToList());
            Assert.DoesNotContain(db.GetAllContacts(), c => c.UniqueId == contact.UniqueId);
        }

        [Fact]
        public void FirstStartSelectsTheDefaultLanguage()
        {
            // The program's start selects the stored language by its full name (AppLauncher).
            Assert.True(LocaleSelector.Instance.SetLocaleByFullName(new UserPreferences().SelectedLocale));
        }
    }
}
