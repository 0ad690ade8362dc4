using System;
using System.IO;
using Xunit;

namespace TaldaVoConnectLinkCommon.Media.Tests
{
    /// <summary>
    /// FileEx.Copy/Move hand the copy itself, its progress and its cancel to kernel32
    /// (CopyFileEx/MoveFileWithProgress), which Mono lacks; what runs here is tested.
    /// </summary>
    public class FileExTests
    {
        [Fact]
        public void CopiesMovesAndDeletesFoldersAndFiles()
        {
            string work = MediaTools.NewTempFolder();
            var source = Directory.CreateDirectory(Path.Combine(work, "job"));
            Directory.CreateDirectory(Path.Combine(source.FullName, "Session1"));
            string clip = Path.Combine(source.FullName, "Session1", "clip.mpg");
            File.WriteAllText(clip, "video");
            File.SetAttributes(clip, FileAttributes.ReadOnly);

            DirectoryEx.Copy(source, new DirectoryInfo(Path.Combine(work, "copy")));
            Assert.Equal("video", File.ReadAllText(Path.Combine(work, "copy", "Session1", "clip.mpg")));

            Assert.True(FileEx.TryCopy(clip, Path.Combine(work, "copy", "Session1", "clip.mpg"), true));
            Assert.False(FileEx.TryCopy(Path.Combine(work, "none.mpg"), Path.Combine(work, "x.mpg"), true));

            DirectoryEx.Rename(Path.Combine(work, "copy"), Path.Combine(work, "moved"));
            Assert.Throws<Exception>(() => DirectoryEx.Rename(source.FullName, Path.Combine(work, "moved")));

            DirectoryEx.Delete(source.FullName, true, true);
            Assert.False(source.Exists && Directory.Exists(source.FullName));
            Assert.True(FileEx.TryDelete(Path.Combine(work, "moved", "Session1", "clip.mpg"), true));
            Assert.False(FileEx.TryDelete(Path.Combine(work, "moved", "Session1", "clip.mpg"), true));
        }

        [Fact]
        public void CopyAndMoveRefuseBadArgumentsBeforeTheNativeCall()
        {
            string work = MediaTools.NewTempFolder();
            string file = Path.Combine(work, "a.txt");
            File.WriteAllText(file, "a");
            Assert.Throws<ArgumentOutOfRangeException>(() => FileEx.Copy(file, Path.Combine(work, "b.txt"), (CopyFileOptions)0x4));
            Assert.Throws<FileNotFoundException>(() => FileEx.Copy(Path.Combine(work, "none.txt"), Path.Combine(work, "b.txt"), CopyFileOptions.Restartable | CopyFileOptions.Overwrite, (s, e) => { }));
            Assert.Throws<FileNotFoundException>(() => FileEx.Move(Path.Combine(work, "none.txt"), Path.Combine(work, "b.txt"), MoveFileOptions.All, (s, e) => { }));
            Assert.Throws<ArgumentException>(() => FileEx.Move(file, "", MoveFileOptions.None, null));
        }
    }
}
