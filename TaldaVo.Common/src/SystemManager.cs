/*
 * Wraps file, network and assembly-loading calls behind ISystemManager and writes a log entry when
 * they fail. A static instance made by the type's static initializer is handed out by
 * GetSystemManager, yet the constructor is public, so other instances can also be made.
 * LoadAssembly checks the path, then whether the file exists, then loads it, turning each failure
 * it handles into a logged AssemblyLoadFailException. The plug-in loader catches that exception
 * type when a load fails.
 */
#region using

using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using TaldaVo.Common.Interfaces;

#endregion

namespace TaldaVo.Common {
    public class SystemManager : LoggingClassBase, ISystemManager {
        #region Fields

        // Create the single reference to the system manager.
        private static SystemManager ms_Singleton = new SystemManager();

        #endregion

        #region Constructors

        /// <summary>
        /// Log entries go under the Common library with the class name "SystemManager".
        /// </summary>
        public SystemManager() : base(LoggingLibrary.Common, "SystemManager") {}

        #endregion

        #region Static Methods

        public static SystemManager GetSystemManager() {
            return ms_Singleton;
        }

        #endregion

        #region Methods

        public bool FileExists(string filePath) {
            return File.Exists(filePath);
        }

        /// <summary>
        /// On NetworkInformationException the error is logged and the original exception is
        /// rethrown with "throw;", so its stack trace is kept and the null initial value is never
        /// returned.
        /// </summary>
        public NetworkInterface[] GetAllNetworkInterfaces() {
            NetworkInterface[] networkInterfaces = null;

            try {
                networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch(NetworkInformationException) {
                var message = string.Format("A NetworkInformationException occurred when attempting to retrieve the system network interfaces.");
                CreateLogEntry(ErrorSeverity.Error, "GetAllNetworkInterfaces", message, message);
                throw;
            }

            return networkInterfaces;
        }

        /// <summary>
        /// A non-empty path to an existing file returns the loaded Assembly. A null or empty path,
        /// a missing file, or a FileLoadException or BadImageFormatException during the load each
        /// log an error and throw AssemblyLoadFailException. Other exceptions from
        /// Assembly.LoadFile pass through unlogged.
        /// </summary>
        public Assembly LoadAssembly(string filePath) {
            Assembly assemblyObject = null;

            if(!string.IsNullOrEmpty(filePath)) {
                if(File.Exists(filePath)) {
                    // Try to load the assembly.
                    try {
                        // Assembly.LoadFile requires an absolute path. A relative path that
                        // File.Exists accepts raises ArgumentException here, which neither catch
                        // below handles.
                        assemblyObject = Assembly.LoadFile(filePath);
                    }

                    // Catch errors that occur when loading the assembly.
                    catch(FileLoadException fileLoadException) {
                        var message = string.Format("A FileLoadException occurred when attempting to load assembly {0}. Message = {1}.", filePath, fileLoadException.Message);
                        CreateLogEntry(ErrorSeverity.Error, "LoadAssembly", message, message);
                        // Keeps the original as the inner exception and records filePath as the
                        // assembly name.
                        var assemblyLoadFailException = new AssemblyLoadFailException(message, fileLoadException, filePath);
                        throw assemblyLoadFailException;
                    }
                    catch(BadImageFormatException badImageFormatException) {
                        var message = string.Format("A BadImageFormatException occurred when attempting to load assembly {0}. Message = {1}.", filePath, badImageFormatException.Message);
                        CreateLogEntry(ErrorSeverity.Error, "LoadAssembly", message, message);
                        var assemblyLoadFailException = new AssemblyLoadFailException(message, badImageFormatException, filePath);
                        throw assemblyLoadFailException;
                    }
                }
                else {
                    var message = string.Format("LoadAssembly was unable to locate the file {0} on the system.", filePath);
                    CreateLogEntry(ErrorSeverity.Error, "LoadAssembly", message, message);
                    // Only the message is set, so no inner exception or file path travels with it.
                    var exception = new AssemblyLoadFailException(message);
                    throw exception;
                }
            }
            else {
                var message = "LoadAssembly was called with a null or blank filePath";
                CreateLogEntry(ErrorSeverity.Error, "LoadAssembly", message, message);
                var exception = new AssemblyLoadFailException(message);
                throw exception;
            }

            // Reached only after a successful load, since every other branch throws.
            return assemblyObject;
        }

        #endregion
    }
}
