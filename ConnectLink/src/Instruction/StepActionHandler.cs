/*
 * Runs one named step action against a device and reports the outcome through the
 * StepActionPerformed event. On the first call it picks a device-actions object from the
 * instruction's product category and model, then keeps it for all later calls on this handler.
 * Each call maps the action name to one device method. It then raises an event whose result is
 * Complete when that method succeeds and Incomplete otherwise, and some actions also pass back a
 * device path.
 */
using TaldaVo.ConnectLink.Common.Products;

namespace ConnectLink.Instruction
{
    public class StepActionHandler
    {
        public delegate void StepActionPerformedEventHandler(object sender, StepResultValues e);

        /// <summary>
        /// PerformStepAction assigns only Complete and Incomplete.
        /// </summary>
        public enum StepActionResult
        {
            Unknown = 0,
            Incomplete = 1,
            Complete = 2,
            Waiting = 3,
        }

        public class StepResultValues
        {
            public StepActionResult ResultType { get; set; }
            /// <summary>
            /// Carries the device path for checkconnected and for a successful getdeviceinfo; it is
            /// null otherwise.
            /// </summary>
            public object ResultData { get; set; }
        }

        /// <summary>
        /// Created on the first call with a matching product and reused afterwards, even when later
        /// instructions name another product.
        /// </summary>
        private DeviceActions mDevice;
        private string mAction;

        public void RaiseActionEvent(StepResultValues res)
        {
            OnStepActionPerformed(res);
        }

        public event StepActionPerformedEventHandler StepActionPerformed;

        protected void OnStepActionPerformed(StepResultValues e)
        {
            if (StepActionPerformed != null)
            {
                StepActionPerformed(this, e);
            }
        }

        public void PerformStepAction(object wind, Instruction instruction, string action)
        {
            var status = false;
            var res = new StepResultValues();

            
            if (mDevice == null)
            {
                // Category and model are matched case-insensitively. LOCR and LOCX need one exact
                // model, while CCU accepts any model; every other combination leaves mDevice null.
                switch (instruction.Product.ProductType.Category.Abbreviation.ToUpperInvariant())
                {
                    case "LOCR":
                        if (instruction.Product.ProductType.Model.ToLowerInvariant() == "sr-24")
                        {
                            mDevice = new ActionsSR24 { DevicePath = instruction.DevicePath, Device = instruction.Product };
                        }
                        break;
                    case "LOCX":
                        if (instruction.Product.ProductType.Model.ToLowerInvariant() == "st-33qplus")
                        {
                            mDevice = new ActionsSt33qPlus { DevicePath = instruction.DevicePath, Device = instruction.Product };
                        }
                        break;
                    case "CCU":
                        mDevice = new ActionCCU { DevicePath = instruction.DevicePath, Device = instruction.Product };
                        break;
                }
            }

            // Returns without raising any event when no device class matched or no action was
            // given, so a listener waiting for a result gets none.
            if (mDevice == null || string.IsNullOrEmpty(action))
            {
                return ;
            }

            mAction = action;
            // Action names are case-insensitive. An unrecognised name leaves status false and
            // reports Incomplete.
            switch (mAction.ToLowerInvariant())
            {
                case "connect":
                    status = mDevice.Connect();
                    break;
                case "disconnect":
                    status = mDevice.Disconnect();
                    break;
                case "checkconnected":
                    status = mDevice.CheckConnected();
                    res.ResultData = mDevice.DevicePath;
                    break;
                case "downloadfirmware":
                    status = mDevice.DownloadFirmware();
                    break;
                case "updatefirmware":
                    status = mDevice.UpdateFirmware(wind, instruction.GetUpdateStep());
                    break;
                case "checkdisconnected":
                    status = mDevice.CheckDisconnected();
                    break;
                case "verifyupdated":
                    status = mDevice.VerifyUpdated();
                    break;
                case "getdeviceinfo":
                    object path = mDevice.GetDeviceInformation(wind, instruction.GetUpdateStep(), instruction.VersionURL);

                    // CANCEL counts as success but clears the stored path and sends no data. A
                    // null path leaves status false and reports Incomplete.
                    if ((string)path == "CANCEL")
                    {
                        status = true;
                        mDevice.DevicePath = null;
                    }
                    else if (path != null)
                    {
                        status = true;
                        // The returned path is stored on the device for later actions and also
                        // reported to the listener.
                        mDevice.DevicePath = path;
                        res.ResultData = path;
                    }

                    break;

            }

            res.ResultType = status == true ? StepActionResult.Complete : StepActionResult.Incomplete;

            RaiseActionEvent(res);


        }

    }
}
