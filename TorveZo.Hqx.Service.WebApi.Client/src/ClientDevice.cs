/*
 * Wraps one Device model with the Client that created it, so device properties can be changed
 * locally and pushed to the service. Property writes update the in-memory Properties first and
 * then post to the service on a thread-pool thread, while reads only consult the local copy.
 * Client calls SetStatusEvent when its event stream reports a change for this device, and that
 * raises OnStatusEvent to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using TorveZo.Hqx.Service.WebApi.DataModels;

namespace TorveZo.Hqx.Service.WebApi.Client
{
    public class ClientDevice
    {

        public delegate void StatusEventHandler(ClientDevice sender, DeviceEvent data);


        public Device Device;

        public event StatusEventHandler OnStatusEvent;

        protected Client _apiClient;

        public ClientDevice(Client apiClient, Device device)
        {
            Device = device;
            _apiClient = apiClient;
        }

        public string Id
        {
            get {return Device.Id;}
        }

        public string Type
        {
            get { return Device.Type; }
        }


        /// <summary>
        /// The caller does not wait for the service call or see its result, so GetProperty shows
        /// the new value before the service has it.
        /// </summary>
        public void SetProperty(string propertyName, object propertyValue) 
        {
            if (propertyValue != null)
            {
                Device.Properties[propertyName] = propertyValue;
                ThreadPool.QueueUserWorkItem(t =>
                                                 {
                                                     _apiClient.PostJson(
                                                         string.Format("api/device/{0}/properties/{1}", Device.Id,
                                                                       propertyName), propertyValue);
                                                 });
            }
            else
            {
                // A null value means removal: the key is dropped locally if present, and a POST
                // with an empty body goes to the same property path.
                object value;
                Device.Properties.TryGetValue(propertyName, out value);
                if (value != null)
                {
                    Device.Properties.Remove(propertyName);
                }
                ThreadPool.QueueUserWorkItem(t =>
                                                 {
                                                     _apiClient.Post(
                                                         string.Format("api/device/{0}/properties/{1}", Device.Id,
                                                                       propertyName));
                                                 });
            }
        }


        public void UnsetProperty(string propertyName)
        {
            SetProperty(propertyName, null);
        }

        /// <summary>
        /// Returns null both for a missing key and for a removed one.
        /// </summary>
        public object GetProperty(string propertyName)
        {
            object propertyValue;
            Device.Properties.TryGetValue(propertyName, out propertyValue);
            return propertyValue;
        }

        /// <summary>
        /// Client also calls this for Removed events after it has taken this wrapper out of its
        /// Devices list.
        /// </summary>
        public void SetStatusEvent(DeviceEvent data)
        {
            if (OnStatusEvent != null)
            {
                OnStatusEvent(this, data);
            }
        }
    }
}
