using System.IO;
using Microsoft.Win32;
using TaldaVo.ConnectLink.Common;
using Xunit;

namespace HQTools.Tests
{
    using Utilities = TaldaVo.ConnectLink.Common.Utilities;

    public class TroubleshooterTests : TestBase
    {
        /// <summary>
        /// At start and after the ffdshow repair (FfdshowRepair) HQ's programs are put on ffdshow's
        /// whitelist, keeping the programs there and adding none twice.
        /// </summary>
        [Fact]
        public void FfdshowWhitelistGetsHqProgramsOnce()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\GNU\ffdshow"))
                key.SetValue("whitelist", "vlc.exe;SyviVex.exe");

            Utilities.AddHQToFfdshowWhitelist();
            Utilities.AddHQToFfdshowWhitelist();

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\GNU\ffdshow"))
                Assert.Equal("vlc.exe;SyviVex.exe;HQTools.exe", key.GetValue("whitelist"));
            // The audio decoder is not installed here, and is left alone.
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\GNU\ffdshow_audio"));
        }

        /// <summary>
        /// The playback test (HqWizard's PlaybackStep) plays the test video that ships beside the
        /// program.
        /// </summary>
        [Fact]
        public void PlaybackTestVideoShipsBesideTheProgram()
        {
            Assert.True(File.Exists(TroubleshootingUtilities.GetTestVideoFilePath()), TroubleshootingUtilities.GetTestVideoFilePath());
        }

        /// <summary>
        /// The driver repairs look beside the program: the camera driver repair
        /// (BrokenCameraDriverRepair) is offered only with the driver package there, and installs
        /// nothing without it.
        /// </summary>
        [Fact]
        public void DriverRepairNeedsTheShippedDriverPackage()
        {
            string saved = Utilities.ApplicationPath;
            Utilities.ApplicationPath = NewFolder("install");
            try
            {
                // The ffdshow repair (FfdshowRepair) looks for its installer below the folder of
                // the install path, which is the program's folder.
                Assert.Equal(Utilities.ApplicationPath, Path.GetDirectoryName(Utilities.InstallPath));
                uint exitStatus;
                Assert.Equal(string.Empty, TroubleshootingUtilities.GetConexantDriverPath());
                Assert.False(TroubleshootingUtilities.InstallConexantDrivers(out exitStatus));
                Assert.Equal(2u, exitStatus);

                string drivers = Directory.CreateDirectory(Path.Combine(Utilities.ApplicationPath, "Drivers", "LT1000")).FullName;
                File.WriteAllText(Path.Combine(drivers, "lt1000.inf"), "[Version]");
                Assert.Equal(Path.Combine(drivers, "lt1000.inf"), TroubleshootingUtilities.GetConexantDriverPath());
            }
            finally
            {
                Utilities.ApplicationPath = saved;
            }
        }
    }
}
