/*
 * Static helpers that turn DirectShow HRESULTs into exceptions or warnings and pass log entries to
 * a ClassLogger that each caller supplies.
 */
using System;
using DirectShowLib;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.MediaPlayer.Players
{
    /// <summary>
    /// Utilities for use with MediaPlayerBase and its subclasses.
    /// </summary>
    internal static class MediaPlayerUtilities
    {
        #region public static methods

        /// <summary>
        /// Failure codes throw through DsError.ThrowExceptionForHR. Success codes other than S_OK,
        /// such as S_FALSE (1), are only logged as warnings. Any exception is logged with the
        /// method name and the error text, then rethrown with throw; so its stack trace is kept.
        /// </summary>
        public static void CheckDsReturnValue(string methodName, int result, ClassLogger logger)
        {
            string message;

            try
            {
                // throw an exception if HR is bad
                DsError.ThrowExceptionForHR(result);

                // log anything that isn't a successful result
                if (result != NativeMethods.S_OK)
                {
                    message = String.Format("Non-zero return in DirectShow call MediaPlayer method {0}.  Return value = {1}.  Message = {2}", methodName,
                        result, DsError.GetErrorText(result));
                    CreateLogEntry(ErrorSeverity.Warning, methodName, message, logger);
                }

            }
            catch (Exception ex)
            {
                // log the exception and rethrow
                message = String.Format("Error in DirectShow call MediaPlayer method {0}.  Return value = {1}.  Message = {2}", methodName, result,
                                DsError.GetErrorText(result));
                CreateLogEntry(ex, methodName, message, logger);
                throw;
            }
        }

        /// <summary>
        /// The same text is given to the logger twice, once for each of its message parameters.
        /// </summary>
        public static void CreateLogEntry(ErrorSeverity severity, string methodName, string message, ClassLogger logger)
        {
            logger.CreateLogEntry(severity, methodName, message, message);
        }

        public static void CreateLogEntry(Exception ex, string methodName, string message, ClassLogger logger)
        {
            logger.CreateLogEntry(ex, methodName, message, message);
        }

        #endregion
    }
}
