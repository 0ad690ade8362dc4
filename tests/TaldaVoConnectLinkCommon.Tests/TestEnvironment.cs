using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaldaVo.ConnectLink.Common.Tests
{
    /// <summary>
    /// Each test starts as the program does: user folders set, then the settings loaded.
    /// </summary>
    public abstract class TestBase
    {
        protected TestBase()
        {
            TestEnvironment.Start();
        }
    }

    /// <summary>
    /// Points the user folders (application data, documents) at a fresh folder, so the settings
    /// database, the job index and the workspaces of a run start empty.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "clcommon-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("HOME", Root);
        }

        public static void Start()
        {
            if (Utilities.SystemData == null)
                Utilities.LoadSystemData();
        }

        public static string NewFolder(string name)
        {
            string path = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
