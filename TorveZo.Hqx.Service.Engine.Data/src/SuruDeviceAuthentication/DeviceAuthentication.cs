using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace TorveZo.SuruDeviceAuthentication
{
    /// <summary>
    /// Client of the Suru account server: sign-up, login and the products and devices registered to
    /// the account. The token of the last sign-up, login or device registration goes with each call.
    /// </summary>
    public class DeviceAuthentication
    {
        private readonly HttpClient _client;
        private string _token;

        public DeviceAuthentication(string serverUrl)
        {
            _client = new HttpClient { BaseAddress = new Uri(serverUrl) };
        }

        public async Task<string> SignUp(SuruSignupInfo signupInfo)
        {
            return _token = await Send<string>(HttpMethod.Post, "signup", signupInfo);
        }

        public async Task Login(string identifier)
        {
            _token = await Send<string>(HttpMethod.Post, "login", new SuruLoginInfo { Identifier = identifier });
        }

        public async Task Logout()
        {
            await Send<string>(HttpMethod.Post, "logout", null);
            _token = null;
        }

        public Task<List<SuruProductInfo.SuruProductCategory>> GetAllProducts()
        {
            return Send<List<SuruProductInfo.SuruProductCategory>>(HttpMethod.Get, "products", null);
        }

        public Task RegisterProduct(string email, string nickname, string product, string serial, string version)
        {
            return Send<string>(HttpMethod.Post, "products", new RegisterProductInfo { Email = email, Nickname = nickname, Product = product, Serial = serial, Version = version });
        }

        public async Task<string> RegisterDevice(string email, string product, string identifier, string serial, string version, string nickname, string platform)
        {
            return _token = await Send<string>(HttpMethod.Post, "devices", new RegisterDeviceInfo
            {
                Email = email, Product = product, Identifier = identifier, Serial = serial, Version = version, Nickname = nickname, Platform = platform
            });
        }

        public Task UpdateRegisteredProduct(string id, string nickname, string version)
        {
            return Send<string>(HttpMethod.Put, "products/" + Uri.EscapeDataString(id), new UpdateProductInfo { Id = id, Nickname = nickname, Version = version });
        }

        public Task UnregisterProduct(string id)
        {
            return Send<string>(HttpMethod.Delete, "products/" + Uri.EscapeDataString(id), null);
        }

        private async Task<T> Send<T>(HttpMethod method, string path, object body)
        {
            var request = new HttpRequestMessage(method, path);
            if (_token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
            }
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            var response = await _client.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }
    }
}
