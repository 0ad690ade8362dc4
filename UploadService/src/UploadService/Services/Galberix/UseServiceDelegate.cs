/*
 * Declares a callback that receives a WCF communication object of type T.
 */
using System.ServiceModel;

namespace UploadService.Services.Galberix
{
    public delegate void UseServiceDelegate<T>(T proxy) where T : ICommunicationObject;
}
