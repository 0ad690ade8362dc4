using System;
using System.Linq;
using System.Net;
using System.Threading;
using TaldaVo.ConnectLink.Common.Products;
using TaldaVo.ConnectLink.Common.Registration;
using Xunit;

namespace TaldaVo.ConnectLink.Common.Services.Tests
{
    [Collection("Servers")]
    public class RegistrationTests
    {
        private readonly Servers mServers;

        public RegistrationTests(Servers servers)
        {
            mServers = servers;
        }

        /// <summary>
        /// One request through a new connection, as the registration windows make them.
        /// </summary>
        private static RegistrationArgs Call(Action<RegistrationConnection> request)
        {
            var connection = new RegistrationConnection(Utilities.RegistrationAddress);
            RegistrationArgs result = null;
            var done = new ManualResetEventSlim();
            connection.OnResponseComplete += (sender, args) => { result = args; done.Set(); };
            request(connection);
            Assert.True(done.Wait(20000), "no reply");
            return result;
        }

        private static RegistrationInformation NewUser(string email)
        {
            var info = new RegistrationInformation { Password = "s3cret&pass", Industry = "Plumbing" };
            info.Contact.FirstName = "Ann";
            info.Contact.LastName = "Lee";
            info.Contact.EmailAddress = email;
            info.Contact.Address.City = "Leeds";
            return info;
        }

        [Fact]
        public void CreateUserLogInAndManageProducts()
        {
            const string email = "ann@hq.example";
            Assert.Equal(RegStatus.USER_REGISTERED, Call(c => c.UserCreate(NewUser(email))).Message);
            Assert.Equal(RegStatus.USER_ALREADY_REGISTERED, Call(c => c.UserCreate(NewUser(email))).Message);
            Assert.Equal(RegStatus.INVALID_USER_OR_PASSWORD, Call(c => c.UserLogin(email, "wrong")).Message);

            RegistrationArgs login = Call(c => c.UserLogin(email, "s3cret&pass"));
            Assert.Equal(RegStatus.USER_SUCCESS, login.Message);
            var info = (RegistrationInformation)login.Data;
            Assert.Equal("Lee", info.Contact.LastName);
            Assert.Equal("Leeds", info.Contact.Address.City);
            Assert.Empty(info.ProductList);

            var products = (RegistrationInformation)Call(c => c.GetProducts()).Data;
            ProductType camera = products.ProductTypes.Single(t => t.Model == "HQ");

            var bad = new Product("12-34", "Van", camera) { SoftwareVersion = "2.0.0" };
            Assert.Equal(RegStatus.INVALID_SERIAL_FORMAT_FOR_PRODUCT, Call(c => c.ProductRegister(bad, email, "s3cret&pass")).Message);
            var product = new Product("12345678", "Van camera", camera) { SoftwareVersion = "2.0.0" };
            RegistrationArgs registered = Call(c => c.ProductRegister(product, email, "s3cret&pass"));
            Assert.Equal(RegStatus.SERIAL_REGISTERED, registered.Message);
            Assert.Equal("Van camera", ((Product)registered.Data).Nickname);

            product.Nickname = "Truck 2";
            Assert.Equal(RegStatus.SERIAL_NICKNAME_UPDATED, Call(c => c.ProductChangeNick(product, email, "s3cret&pass")).Message);
            Product listed = ((RegistrationInformation)Call(c => c.UserLogin(email, "s3cret&pass")).Data).ProductList.Single();
            Assert.Equal("12345678", listed.Serial);
            Assert.Equal("Truck 2", listed.Nickname);

            Assert.Equal(RegStatus.SERIAL_UNREGISTERED, Call(c => c.ProductUnregister(product, email, "s3cret&pass")).Message);
            Assert.Empty(((RegistrationInformation)Call(c => c.UserLogin(email, "s3cret&pass")).Data).ProductList);
        }

        /// <summary>
        /// A request that fails (an error status, or no server listening) is no longer counted as
        /// waiting, so the login stays offered.
        /// </summary>
        [Fact]
        public void FailedRequestsAreNotLeftWaiting()
        {
            foreach (string address in new[] { "http://127.0.0.1:12931/registration/none", "http://127.0.0.1:1/registration/register" })
            {
                var connection = new RegistrationConnection(address);
                var done = new ManualResetEventSlim();
                RegistrationArgs result = null;
                connection.OnResponseComplete += (sender, args) => { result = args; done.Set(); };
                connection.UserLogin("ann@hq.example", "s3cret&pass");
                Assert.True(done.Wait(20000), "no reply");
                Assert.Equal(RegStatus.GENERIC_FAIL, result.Message);
                Assert.False(connection.IsWaiting);
            }
        }

        [Fact]
        public void ResetPasswordLinkIsSignedForItsAddress()
        {
            const string email = "bo@hq.example";
            Assert.Equal(RegStatus.USER_REGISTERED, Call(c => c.UserCreate(NewUser(email))).Message);
            Assert.Equal(RegStatus.USER_REGISTERED, Call(c => c.UserCreate(NewUser("bo@hz.example"))).Message);

            // The link that RequestResetPassword opens in the browser.
            string link = Utilities.RegistrationResetPasswordAddress + string.Format("?ac=send_reset&em={0}&hs={1}",
                Uri.EscapeDataString(email), RegistrationResetPassword.GenerateEmailHash(email));
            new WebClient().DownloadString(link);
            Assert.Contains(email, mServers.Registration.PasswordResets);
            // The signature of one address does not pass for another.
            Assert.Throws<WebException>(() => new WebClient().DownloadString(link.Replace("%40hq.", "%40hz.")));
        }
    }
}
