/*
 * Exposes the engine's device list over HTTP. Reads convert engine device tasks into
 * DataModels.Device objects. Writes either hand a device to WebApiData's Signal methods or act on
 * the device directly. Each single-device action finds its target in EngineData.Instance.Devices
 * by lowercasing both ids, so "DEV1" and "dev1" match. Lookups use First, which throws when
 * nothing matches, and each action has a catch-all that answers 404. A missing device, a failing
 * conversion and a failing signal therefore all reach the client as Not Found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using TorveZo.Hqx.Service.Engine.Data;

namespace TorveZo.Hqx.Service.WebApi.Controllers
{
    public class DeviceController : ApiController
    {
        // GET api/device/5
        public DataModels.Device Get(string deviceId)
        {
            DataModels.Device d = null;
            try
            {
                // If several devices differ only in the case of their ids, only the first of them
                // in the engine list is returned.
                d =
                    DataModelConverter.Convert(
                        TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Devices.First(d1 => d1.Id.ToLower() == deviceId.ToLower()));
            }
            catch
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            return d;
        }

        // GET api/device
        public IEnumerable<DataModels.Device> Get()
        {
            // ToList builds the converted list before returning, so the response holds a filled
            // list rather than a deferred query that would read the engine collection later.
            return (from d in TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Devices select DataModelConverter.Convert(d))
                .ToList();
        }

        // POST api/device
        public void Post(TorveZo.Hqx.Service.Engine.Devices.DeviceTask device)
        {
            // The body is bound straight to the engine's DeviceTask type and passed on unchanged,
            // with no lookup or id check here.
            WebApiData.Instance.SignalAddDevice(device);
        }

        /// <summary>
        /// NonAction keeps Web API from routing requests to this overload, so it runs only when
        /// called from code.
        /// </summary>
        [NonAction]
        public void Post([FromBody] DataModels.DummyTask task)
        {
            WebApiData.Instance.SignalAddTask(task);
        }

        // POST api/device/5/add
        public void Post(string deviceId, string command)
        {
            // Trimming and lowercasing make " Connect " equal to "connect". Any word other than
            // the four below is ignored, and the request completes without error.
            string com = command.ToLower().Trim();
            try
            {
                var d = TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Devices.First(d1 => d1.Id.ToLower() == deviceId.ToLower());
                if (d != null)
                {
                    // The add and remove commands go through WebApiData signals, while connect and
                    // disconnect call the device itself within the request.
                    if (com == "add")
                    {
                        WebApiData.Instance.SignalAddDevice(d);
                    }
                    else if (com == "remove")
                    {
                        WebApiData.Instance.SignalRemoveDevice(d);
                    }
                    else if (com == "connect")
                    {
                        d.Connect();
                    }
                    else if (com == "disconnect")
                    {
                        d.Disconnect();
                    }
                }
                else
                {
                    throw new HttpResponseException(HttpStatusCode.NotFound);
                }
            }
            catch
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
        }

        // POST api/device/1/MeasureToGround/{ image: <bitmap> }
        public void Post(string deviceId, string propertyName, object propertyObject)
        {
            try
            {
                var d = TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Devices.First(d1 => d1.Id.ToLower() == deviceId.ToLower());
                if (d != null)
                {
                    // A non-null value adds the entry under propertyName or replaces it. A null
                    // value asks for the entry to be removed.
                    if (propertyObject != null)
                    {
                        d.CustomProperties[propertyName] = propertyObject;
                    }
                    else
                    {
                        object o;
                        d.CustomProperties.TryGetValue(propertyName, out o);
                        // An entry is removed only when its stored value is non-null, so a key
                        // that maps to null stays in place.
                        if (o != null)
                        {
                            d.CustomProperties.Remove(propertyName);
                        }
                    }
                }
                else
                {
                    throw new HttpResponseException(HttpStatusCode.NotFound);
                }
            }
            catch
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
        }

        // PUT api/device/5
        public void Put(int id, [FromBody] string value)
        {
        }

        // DELETE api/device
        public void Delete()
        {
            try
            {
                // The list is sized to the current device count. It collects each device while
                // this loop sends that device a cancel signal.
                var removeDevices = new List<TorveZo.Hqx.Service.Engine.Devices.DeviceTask>(TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Devices.Count);

                foreach (var d in TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Devices)
                {
                    removeDevices.Add(d);
                    WebApiData.Instance.SignalCancelDevice(d);
                }

                // Remove signals are sent from the copy, only after every device has been
                // cancelled, and not while the engine collection is being enumerated.
                foreach (var d in removeDevices)
                {
                    WebApiData.Instance.SignalRemoveDevice(d);
                }
                removeDevices.Clear();
            }
            catch
            {
                // An empty device list sends no signals and succeeds; only a thrown exception
                // leads here.
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
         }

        // DELETE api/device/5
        public void Delete(string deviceId)
        {
            try
            {
                var d = TorveZo.Hqx.Service.Engine.Data.EngineData.Instance.Devices.First(d1 => d1.Id.ToLower() == deviceId.ToLower());
                if (d != null)
                {
                    // Cancel comes before remove, the same order used when every device is
                    // deleted.
                    WebApiData.Instance.SignalCancelDevice(d);
                    WebApiData.Instance.SignalRemoveDevice(d);  
                }
                else
                {
                    throw new HttpResponseException(HttpStatusCode.NotFound);
                }
            }
            catch
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
        }
    }
}
