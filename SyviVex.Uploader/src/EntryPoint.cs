using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using UploadServiceCommon;
using static UploadServiceCommon.Queue;
using TaldaVo.ConnectLink.Common;
using Application = System.Windows.Forms.Application;
using Ext = System.IO.Path;
using VB = Microsoft.VisualBasic;
using MS = System.Windows.MessageBoxResult;
using MB = System.Windows.MessageBoxButton;
using MI = System.Windows.MessageBoxImage;

namespace SyviVex.Uploader
{
    /// <summary>
    /// Collects the launch arguments and passes them to the single-instance manager.
    /// </summary>
    public class EntryPoint
    {

        [System.Runtime.InteropServices.DllImport("shell32.dll", SetLastError = true)]
        static extern IntPtr CommandLineToArgvW([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);

        [STAThread]
        public static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            //Check for click once params
            if (AppDomain.CurrentDomain.SetupInformation.ActivationArguments != null && AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData != null)
            {
                // ClickOnce activation data takes precedence. The process command line is parsed
                // only when no activation data is present.
                CommandArgs.AddRange(AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData);
            }
            else
            {
                // Only the text after the program path is parsed, so the resulting list holds the
                // real arguments and not the executable name.
                string commandArgs = GetCommandArgs();
                if (!string.IsNullOrEmpty(commandArgs))
                {
                    var parsedArgs = CommandLineToArgs(commandArgs).ToList();
                    if (parsedArgs.Any())
                    {
                        CommandArgs.AddRange(parsedArgs);
                    }
                }
            }

            // ToArray passes a copy of the list as it stands now. Entries added to CommandArgs
            // later are not included in it.
            SingleInstanceManager manager = new SingleInstanceManager();
            manager.Run(CommandArgs.ToArray());
        }

        public static List<string> CommandArgs = new List<string>();

        /// <summary>
        /// Converts a command line to a WinAPI like args array.
        /// </summary>
        /// <param name="commandLine">command line</param>
        /// <returns>The arguments parsed from the command line.</returns>
        public static String[] CommandLineToArgs(String commandLine)
        {
            int argc;
            // CommandLineToArgvW returns one allocated block, or zero on failure. Because
            // SetLastError is true, Win32Exception picks up the failure reason.
            var argv = CommandLineToArgvW(commandLine, out argc);
            if (argv == IntPtr.Zero)
                throw new System.ComponentModel.Win32Exception();
            try
            {
                var args = new string[argc];
                for (var i = 0; i < args.Length; i++)
                {
                    // argv is an array of pointers, so entry i sits at byte offset i *
                    // IntPtr.Size, for example 16 for i = 2 in a 64-bit process.
                    var p = Marshal.ReadIntPtr(argv, i * IntPtr.Size);
                    args[i] = Marshal.PtrToStringUni(p);
                }

                return args;
            }
            finally
            {
                // Runs even if reading a string throws, so the block is released on every path.
                Marshal.FreeHGlobal(argv);
            }
        }

        /// <summary>
        /// Returns everything after the program path, or an empty string when there is no unquoted
        /// space. A quoted span is skipped whole, so a space inside a quoted path is not taken as
        /// the separator.
        /// </summary>
        public static string GetCommandArgs()
        {
            var cmdLine = Environment.CommandLine;
            var args = string.Empty;
            var currentPos = 0;
            do
            {
                if (currentPos >= cmdLine.Length) break;

                // Find the position separator ' ' or start of quote '"'
                currentPos = cmdLine.IndexOfAny(new[] {' ', '\"'}, currentPos);

                // Either we have run to the end of the line, or we have spaces without quotes
                if (currentPos == -1) break;

                // For "\"C:\My App\a.exe\" x.jpg", the quoted path is jumped over and the first
                // unquoted space yields "x.jpg".
                if (cmdLine[currentPos] != '\"')
                {
                    // No quotes, everything after the space is an "argument"
                    args = cmdLine.Substring(currentPos + 1);
                    break;
                }

                // Jump to the closing quote
                currentPos = cmdLine.IndexOf('"', currentPos + 1) + 1;
            }
            while (currentPos > 0); // (if IndexOf fails, we lose out on a nice loop exit. Consider it done.)

            return args;
        }
    }
}
