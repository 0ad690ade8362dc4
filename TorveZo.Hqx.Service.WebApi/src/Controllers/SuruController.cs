using TorveZo.Hqx.Service.Engine.Data;
using TorveZo.SuruDeviceAuthentication;
using System.Threading.Tasks;
using System.Web.Http;

// ReSharper disable CheckNamespace
namespace TorveZo.Hqx.Service.WebApi.Controllers
  // ReSharper restore CheckNamespace
{
  /// <summary>
  /// Interface for the suru mobile application
  /// </summary>
  public class SuruController : ApiController
  {
    /// <summary>
    /// Signup a user.
    /// </summary>
    /// <param name="signupInfo">The signup info.</param>
    [HttpPost]
    [ActionName("Signup")]
    public async Task Signup([FromBody]SuruSignupInfo signupInfo)
    {
      // The method returns a Task, so the response is sent only after the await finishes,
      // and the status thrown in the catch answers the same request.
      try
      {
        // The token is handed to the engine only after sign-up succeeds. A failed sign-up stores
        // nothing.
        var token = await EngineData.Instance.SuruDeviceAuthentication.SignUp(signupInfo);
        EngineData.Instance.TokenReceived(token);
      }
      catch
      {
        // Any sign-up failure is reported as 404, whatever the cause was.
        throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
      }
    }

    /// <summary>
    /// Login.
    /// </summary>
    /// <param name="loginInfo">The login info.</param>
    [HttpPost]
    [ActionName("Login")]
    public async Task Login([FromBody]SuruLoginInfo loginInfo)
    {
      try
      {
        // A null loginInfo throws on the Identifier access and is reported the same way as a
        // rejected login.
        await EngineData.Instance.SuruDeviceAuthentication.Login(loginInfo.Identifier);
      }
      catch
      {
        // A failed login is reported as 401 Unauthorized, unlike the other actions here, which use
        // 404.
        throw new HttpResponseException(System.Net.HttpStatusCode.Unauthorized);
      }
    }

    /// <summary>
    /// Logout.
    /// </summary>
    [HttpGet]
    [ActionName("Logout")]
    public async Task Logout()
    {
      // Logout has no try/catch. An exception thrown by the await propagates through the returned Task
      // and is not caught here.
      await EngineData.Instance.SuruDeviceAuthentication.Logout();
    }

    /// <summary>
    /// Gets the products.
    /// </summary>
    [HttpGet]
    [ActionName("GetAllProducts")]
    public async Task<System.Collections.Generic.List<SuruProductInfo.SuruProductCategory>> GetAllProducts()
    {
      // A failure answers 404 instead of a list.
      System.Collections.Generic.List<SuruProductInfo.SuruProductCategory> output = null;

      try
      {
        // This action returns a Task, so it is awaited properly.
        output = await EngineData.Instance.SuruDeviceAuthentication.GetAllProducts();
      }
      catch
      {
        throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
      }

      return output;
    }

    /// <summary>
    /// Registers the product.
    /// </summary>
    /// <param name="productInfo">The product info.</param>
    [HttpPost]
    [ActionName("RegisterProduct")]
    public async Task RegisterProduct([FromBody]RegisterProductInfo productInfo)
    {
      try
      {
        // All fields are passed through unchecked, and a null body is reported as 404.
        await EngineData.Instance.SuruDeviceAuthentication.RegisterProduct(productInfo.Email, productInfo.Nickname, productInfo.Product, productInfo.Serial, productInfo.Version);
      }
      catch
      {
        throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
      }
    }

    /// <summary>
    /// Registers the device.
    /// </summary>
    /// <param name="deviceInfo">The device info.</param>
    [HttpPost]
    [ActionName("RegisterDevice")]
    public async Task RegisterDevice([FromBody]RegisterDeviceInfo deviceInfo)
    {
      try
      {
        // Device registration returns a token, which is passed to the engine just as in Signup.
        var token = await EngineData.Instance.SuruDeviceAuthentication.RegisterDevice(deviceInfo.Email, deviceInfo.Product, deviceInfo.Identifier, deviceInfo.Serial, deviceInfo.Version, deviceInfo.Nickname, deviceInfo.Platform);
        EngineData.Instance.TokenReceived(token);
      }
      catch
      {
        throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
      }
    }

    /// <summary>
    /// Updates the registered product.
    /// </summary>
    /// <param name="productInfo">The product info.</param>
    [HttpPut]
    [ActionName("UpdateProduct")]
    public async Task UpdateRegisteredProducts([FromBody]UpdateProductInfo productInfo)
    {
      try
      {
        // Only the nickname and version are updated. The product is identified by Id.
        await EngineData.Instance.SuruDeviceAuthentication.UpdateRegisteredProduct(productInfo.Id, productInfo.Nickname, productInfo.Version);
      }
      catch
      {
        throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
      }
    }

    /// <summary>
    /// Unregisteres the product.
    /// </summary>
    /// <param name="productInfo">The product info.</param>
    [HttpDelete]
    [ActionName("UnregisterProduct")]
    public async Task UnregisterProduct([FromBody]UpdateProductInfo productInfo)
    {
      try
      {
        // The body is read on a DELETE request and only its Id is used.
        await EngineData.Instance.SuruDeviceAuthentication.UnregisterProduct(productInfo.Id);
      }
      catch
      {
        throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
      }
    }
  }
}
