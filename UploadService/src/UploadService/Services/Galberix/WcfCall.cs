using System;
using System.Reflection;
using System.ServiceModel;

using TaldaVo.Common;

namespace UploadService.Services.Galberix
{
    // set the generic type restraint so we can use these as T
    public static class WcfCall<T> where T: ICommunicationObject, new()
    {
        // we want to setup the common Open and close
        public static void Use(UseServiceDelegate<T> code)
        {
            // Open runs outside the try, so if Open throws, neither Close nor Abort is called.
            var client = new T();
            client.Open();
            try
            {
                // this invokes our delegate method
                code.Invoke(client);
            }
            finally
            {
                // close it and if it errors, abort it
                try
                {
                    client.Close();
                }
                catch (Exception ex)
                {
                    new ClassLogger (LoggingLibrary.ActionOriented, "UploadService.Services.Galberix").CreateLogEntry(ex, MethodBase.GetCurrentMethod().Name, "WcfCall caught exception", "");

                    // Abort after a failed Close releases the channel; an exception thrown inside
                    // the delegate still reaches the caller.
                    client.Abort();
                }
            }
        }
    }
}
