using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HQTools.Tests
{
    /// <summary>
    /// Points the user folders (application data, documents, the registry) at a fresh folder, so
    /// the settings database and the job index of a run start empty.
    /// </summary>
    public abstract class TestBase
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "hqtools-tests-" + Guid.NewGuid().ToString("N"));

        static TestBase()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("HOME", Root);
        }

        protected static string NewFolder(string name)
        {
            string path = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
