/*
 * Relays task and device lifecycle notifications through one shared object. Callers invoke a
 * Signal method, which raises the matching event so each subscribed handler runs synchronously
 * with this object as sender and the given argument. The object is created on first access of
 * Instance and kept in a static field, so publishers and subscribers are connected only when both
 * go through Instance. Adding a task carries a data-model Task, while the other task signals carry
 * a ThreadTask.
 */
using System;
using TorveZo.Hqx.Service.Engine.Devices;
using TorveZo.Hqx.Service.Engine.Tasks;
using TorveZo.Hqx.Service.WebApi.DataModels;

namespace TorveZo.Hqx.Service.WebApi {
    [Serializable]
    public class WebApiData {
        /// <summary>
        /// Only the add-task signal takes the web data-model Task; removal, start, pause and cancel
        /// identify the task by its engine ThreadTask.
        /// </summary>
        public delegate void OnTaskAddedHandler(WebApiData sender, TorveZo.Hqx.Service.WebApi.DataModels.Task task);
        public delegate void OnTaskRemovedHandler(WebApiData sender, ThreadTask task);
        public delegate void OnTaskStartHandler(WebApiData sender, ThreadTask task);
        public delegate void OnTaskPauseHandler(WebApiData sender, ThreadTask task);
        public delegate void OnTaskCancelHandler(WebApiData sender, ThreadTask task);
        public delegate void OnDeviceAddedHandler(WebApiData sender, DeviceTask device);
        public delegate void OnDeviceRemovedHandler(WebApiData sender, DeviceTask device);
        public delegate void OnDeviceCancelHandler(WebApiData sender, DeviceTask device);



        private static WebApiData _instance;
        public static WebApiData Instance {
            // Creates the object on the first read; every later read returns that same object.
            get { return _instance ?? ( _instance = new WebApiData() ); }
        }

        public event OnTaskAddedHandler   OnTaskAdded;
        public event OnTaskRemovedHandler OnTaskRemoved;
        public event OnTaskStartHandler   OnTaskStart;
        public event OnTaskPauseHandler   OnTaskPause;
        public event OnTaskCancelHandler  OnTaskCancel;

        public event OnDeviceAddedHandler  OnDeviceAdded;
        public event OnDeviceRemovedHandler OnDeviceRemoved;

        public event OnDeviceCancelHandler OnDeviceCancel;
        public void SignalAddTask(TorveZo.Hqx.Service.WebApi.DataModels.Task task) {
            // An event with no subscribers is null, so this check makes a signal with no listeners
            // do nothing instead of throwing.
            if(OnTaskAdded != null) {
                OnTaskAdded(this, task);
            }
        }

        public void SignalStartTask(ThreadTask task) {
            if(OnTaskStart != null) {
                OnTaskStart(this, task);
            }
        }

        public void SignalPauseTask(ThreadTask task) {
            if(OnTaskPause != null) {
                OnTaskPause(this,task);
            }
        }

        public void SignalCancelTask(ThreadTask task) {
            if(OnTaskCancel != null) {
                OnTaskCancel(this, task);
            }
        }

        public void SignalRemoveTask(ThreadTask task) {
            if(OnTaskRemoved != null) {
                OnTaskRemoved(this,task);	
            }
        }

        /// <summary>
        /// Device cancel is a separate event from device removal, so a handler subscribed to one is
        /// not called for the other.
        /// </summary>
        public void SignalCancelDevice(DeviceTask device) {
            if(OnDeviceCancel != null) {
                OnDeviceCancel(this,device);
            }
        }

        public void SignalAddDevice(DeviceTask device) {
            if(OnDeviceAdded != null) {
                OnDeviceAdded(this,device);	
            }
        }

        public void SignalRemoveDevice(DeviceTask device) {
            if(OnDeviceRemoved != null) {
                OnDeviceRemoved(this,device);
            }
        }
    }
}
