/*
 * Wraps a zip archive on disk for listing, extracting, adding and replacing entries, with progress
 * reporting and cancellation. mFileEntries caches entry names read by the constructor, and the
 * insert and directory-replace methods keep it in step. Each operation reopens the file by name
 * through SharpZipLib's ZipFile. A private ProgressWrapper carries the caller's handler, tag,
 * running total and cancel flag. During extraction StreamUtils.Copy reports through
 * StreamProgress; during writes each FileSource hands out a StreamWithProgress that reports as it
 * is read. Any CopyFileAction other than Continue cancels the operation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using ZipFile = ICSharpCode.SharpZipLib.Zip.ZipFile;
using System.Windows;

namespace TaldaVo.ConnectLink.Common.Streams
{
	public class ZipCompressedStream : IDisposable
	{
		#region Dispose log
		private bool m_currentlyDisposed = false;
		#endregion

		private string mFileName = "";
		private FileMode mFileMode = FileMode.Open;
		private List<ZipEntry> mFileEntries = new List<ZipEntry>();

		public ZipCompressedStream(string fileName, System.IO.FileMode mode)
		{
			if (String.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException();
			}

			mFileName = fileName;
			mFileMode = mode;

			// A zero-length file is accepted as an empty archive, so the cache stays empty and
			// entries can be inserted later.
			using (FileStream fileStream = new FileStream(mFileName, mFileMode, FileAccess.Read))
			{
				if (fileStream.Length == 0)
					return;
				using (ZipInputStream zipStream = new ZipInputStream(fileStream))
				{
					ZipEntry entry = zipStream.GetNextEntry();
					while (entry != null)
					{
						mFileEntries.Add(entry);
						entry = zipStream.GetNextEntry();
					}
				}
			}
		}

		#region Public Methods
		/// <summary>
		/// Gets a list of all entries in the zip file. 
		/// </summary>
		public List<string> GetEntries()
		{
			return (from ZipEntry i in mFileEntries
					select i.Name).ToList();
		}

		public long GetExtractedSize()
		{
			long fullSize = 0;

			foreach (ZipEntry i in mFileEntries)
			{
				fullSize += i.Size;
			}
			return fullSize;

		}

		/// <summary>
		/// Extract a single entry from the zip file and copy it to the wanted destination. 
		/// </summary>
		public bool ExtractEntry(string name, Stream destination)
		{
			return ExtractEntry(name, destination, null, null);
		}

		public bool ExtractEntry(string name, Stream destination, CopyStreamEventHandler handler, object tag)
		{
			if (String.IsNullOrEmpty(name) || destination == null)
			{
				throw new ArgumentNullException();
			}
			if (name.EndsWith("/"))
			{
				throw new Exception("Cannot extract directory entry.");
			}

			// Single throws InvalidOperationException if the name is missing from the cache or
			// appears more than once.
			ZipEntry entry = (from ZipEntry i in mFileEntries
							  where i.Name == name
							  select i).Single();

			if (entry.IsDirectory)
			{
				throw new Exception("Cannot extract directory entry.");
			}

			using (FileStream fileStream = new FileStream(mFileName, FileMode.Open, FileAccess.Read))
			{
				using (ZipFile zipFile = new ZipFile(fileStream))
				{
					// The entry is looked up again by name because GetInputStream needs an index
					// from this ZipFile's own directory.
					int index = zipFile.FindEntry(entry.Name, false);

					if (index < 0)
						throw new Exception("Entry not found");

					Stream source = zipFile.GetInputStream(index);

					// The total comes from this one entry's uncompressed size and BytesSoFar stays
					// 0, so StreamProgress reports the bytes copied of this entry.
					ProgressWrapper progressWrapper = new ProgressWrapper(handler, tag, zipFile.GetEntry(entry.Name).Size);
					// Uses a 40 KB buffer, with the callback fired at one-second intervals and the
					// wrapper as sender; false is returned if the handler cancels.
					StreamUtils.Copy(source, destination, new byte[4096 * 10], StreamProgress, new TimeSpan(0, 0, 1), progressWrapper, entry.Name);

					return !progressWrapper.Canceled;
				}
			}
		}

		public bool ExtractToExistingFolder(DirectoryInfo di, bool overwriteFiles)
		{
			return ExtractToExistingFolder(di, overwriteFiles, null, null);
		}

		public bool ExtractToExistingFolder(DirectoryInfo di, bool overwriteFiles, CopyStreamEventHandler handler, object tag)
		{
			if (di == null || !di.Exists)
			{
				throw new DirectoryNotFoundException();
			}

			using (FileStream fileStream = new FileStream(mFileName, FileMode.Open, FileAccess.Read))
			{
				using (ZipFile zipFile = new ZipFile(fileStream))
				{
					// This first pass totals all uncompressed sizes so that progress is reported
					// against the whole archive.
					long totalSize = 0;
					foreach (ZipEntry entry in zipFile)
					{
						totalSize += entry.Size;
					}

					ProgressWrapper progressWrapper = new ProgressWrapper(handler, tag, totalSize);

					foreach (ZipEntry entry in zipFile)
					{
						// Directory entries are skipped, because ExtractFile creates the folders
						// each file needs.
						if (entry.IsFile)
						{
							ExtractFile(zipFile.GetInputStream(entry), entry, di, overwriteFiles, progressWrapper);
							// Adding each finished entry's size makes the reported total
							// cumulative: with entries of 100 and 300 bytes, 50 bytes into the
							// second reports 150 of 400.
							progressWrapper.BytesSoFar += entry.Size;
							if (progressWrapper.Canceled)
							{
								return false;
							}
						}
					}
				}
			}
			return true;
		}

		private void ExtractFile(Stream input, ZipEntry entry, DirectoryInfo di, bool overwriteFiles, ProgressWrapper wrapper)
		{
			if (input == null || entry == null || di == null)
			{
				throw new ArgumentNullException();
			}

			if (Path.IsPathRooted(entry.Name))
			{
				throw new ArgumentOutOfRangeException(@"File object in archive should not be rooted");
			}

			string basePath = di.FullName;
			// A trailing separator is added so the prefix test below cannot match a sibling
			// folder, such as C:\out2 for base C:\out.
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				basePath += Path.DirectorySeparatorChar;
			}

			// GetFullPath resolves .. segments: an entry ../x.txt under C:\out\ becomes C:\x.txt,
			// fails the prefix test and is rejected.
			string targetPath = Path.GetFullPath(Path.Combine(basePath, entry.Name));
			if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentOutOfRangeException(@"File object in archive should stay inside the target folder");
			}

			FileInfo file = new FileInfo(targetPath);
			// An existing file is replaced only when overwriteFiles is set and the file is not
			// read-only, system or a directory.
			if (file.Exists)
			{
				if (!overwriteFiles)
				{
					throw new FieldAccessException("File already exists, cannot overwrite.");
				}
				else if ((file.Attributes & (FileAttributes.ReadOnly | FileAttributes.System | FileAttributes.Directory)) != 0)
				{
					throw new FieldAccessException("Cannot overwrite readonly/system files");
				}
			}

			// Missing parent folders are created before the file is opened; FileMode.Create then
			// truncates any existing file.
			EnsurePathExists(file.Directory);

			using (FileStream fileStream = file.Open(FileMode.Create, FileAccess.Write))
			{
				byte[] buffer = new byte[4096 * 10];
				StreamUtils.Copy(input, fileStream, buffer, StreamProgress, new TimeSpan(0, 0, 1), wrapper, file.Name);
			}
		}

		/// <summary>
		/// Recurses to the top-most missing ancestor first, so folders are created from the root
		/// downward; reaching a null parent throws.
		/// </summary>
		private void EnsurePathExists(DirectoryInfo path)
		{
			if (path == null)
			{
				throw new ArgumentNullException();
			}

			if (!path.Exists)
			{
				EnsurePathExists(path.Parent);
				DirectoryEx.CreatePublicDirectory(path.FullName);
			}
		}

		/// <summary>
		/// Callback for StreamUtils.Copy: the sender is the ProgressWrapper passed to Copy, and e
		/// is SharpZipLib's ProgressEventArgs, whose Processed counts bytes of the current entry.
		/// </summary>
		private void StreamProgress(object sender, ProgressEventArgs e)
		{
			ProgressWrapper wrapper = (ProgressWrapper)sender;

			long totalSoFar = wrapper.BytesSoFar + (long)e.Processed;

			if (wrapper.Handler != null)
			{
				CopyStreamEventArgs args = new CopyStreamEventArgs(e.Name, wrapper.Tag, wrapper.TotalSize, totalSoFar);
				wrapper.Handler(this, args);

				if (args.CopyFileAction != CopyFileAction.Continue)
				{
					wrapper.Canceled = true;
					// Setting ContinueRunning to false stops StreamUtils.Copy, and Canceled lets
					// the calling method return false.
					e.ContinueRunning = false;
				}
			}
		}

		public void InsertNewFileEntry(FileInfo file, string relativeName, CopyStreamEventHandler handler, object tag)
		{
			if (file == null || !file.Exists || String.IsNullOrEmpty(relativeName))
			{
				throw new ArgumentNullException();
			}
			// Names with a leading or trailing slash are refused, since they would be rooted or
			// would name a directory.
			if (relativeName.EndsWith("\\") || relativeName.EndsWith("/") || relativeName.StartsWith("\\") || relativeName.StartsWith("/"))
			{
				throw new ArgumentOutOfRangeException();
			}

			// Backslashes become forward slashes before the duplicate check, so both separators
			// map to the same zip name.
			relativeName = relativeName.Replace('\\', '/');

			ZipEntry existingEntry = (from ZipEntry i in mFileEntries where i.Name == relativeName select i).SingleOrDefault();
			if (existingEntry != null)
			{
				throw new Exception("File entry already exists.");
			}

			using (FileStream fileStream = new FileStream(mFileName, FileMode.Open, FileAccess.ReadWrite))
			{
				// An empty file has no zip directory to read, so a new archive is created on the
				// stream instead.
				using (ZipFile zipFile = fileStream.Length > 0 ? new ZipFile(fileStream) : ZipFile.Create(fileStream))
				{
					ProgressWrapper wrapper = new ProgressWrapper(handler, tag, file.Length);
					zipFile.BeginUpdate();
					// Stored writes the file uncompressed; its FileSource is read while
					// CommitUpdate writes the archive, which is when progress is reported.
					zipFile.Add(new FileSource(file.FullName, wrapper), relativeName, CompressionMethod.Stored);
					zipFile.CommitUpdate();
					// The cache gets an entry carrying only the name, which is enough for later
					// duplicate checks and GetEntries.
					mFileEntries.Add(new ZipEntry(relativeName));
				}
			}
		}

		public void ReplaceEntryWithFile(string entryName, FileInfo file, CopyStreamEventHandler handler, object tag)
		{
			if (String.IsNullOrEmpty(entryName) || file == null || !file.Exists)
			{
				throw new ArgumentNullException();
			}

			ZipEntry existingEntry = (from ZipEntry i in mFileEntries where i.Name == entryName select i).Single();

			if (existingEntry.IsDirectory)
			{
				throw new Exception("Cannot replace directory entry.");
			}

			using (FileStream fileStream = new FileStream(mFileName, FileMode.Open, FileAccess.ReadWrite))
			{
				using (ZipFile zipFile = fileStream.Length > 0 ? new ZipFile(fileStream) : ZipFile.Create(fileStream))
				{
					ProgressWrapper wrapper = new ProgressWrapper(handler, tag, file.Length);
					zipFile.BeginUpdate();
					ZipEntry tmpEntry = new ZipEntry("name");

					zipFile.Add(new FileSource(file.FullName, wrapper), existingEntry.Name, CompressionMethod.Stored);

					zipFile.CommitUpdate();
				}
			}
		}

		public void ReplaceWithDirectoryContents(DirectoryInfo directory, CopyStreamEventHandler handler, object tag, bool compress)
		{
			if (directory == null || !directory.Exists)
			{
				throw new ArgumentNullException();
			}

			using (FileStream fileStream = new FileStream(mFileName, FileMode.Create, FileAccess.ReadWrite))
			{
				mFileEntries.Clear();
				using (ZipFile zipFile = ZipFile.Create(fileStream))
				{
					List<ZipEntry> newEntries = new List<ZipEntry>();

					zipFile.BeginUpdate();
					// The wrapper turns a total of 0 into 1, and AddFileSystemInfoObject then adds
					// each file's length, so files of 100 and 200 bytes give 301.
					ProgressWrapper wrapper = new ProgressWrapper(handler, tag, 0);
					AddFileSystemInfoObject(zipFile, directory.GetFileSystemInfos(), directory.FullName, newEntries,
											wrapper, compress ? CompressionMethod.Deflated : CompressionMethod.Stored);
					zipFile.CommitUpdate();

					mFileEntries.AddRange(newEntries);
				}
			}
		}

		/// <summary>
		/// Adds every file under infos to the pending update, recursing into subfolders, while
		/// growing wrapper.TotalSize and collecting name-only cache entries; folders get no entry
		/// of their own, so empty folders are not stored.
		/// </summary>
		private void AddFileSystemInfoObject(ZipFile zf, FileSystemInfo[] infos, string baseDirectory, List<ZipEntry> newEntries, ProgressWrapper wrapper, CompressionMethod method)
		{
			foreach (FileSystemInfo fsObject in infos)
			{
				if (fsObject is FileInfo)
				{
					wrapper.TotalSize += ((FileInfo)fsObject).Length;

					string relative = fsObject.FullName.Substring(baseDirectory.Length, fsObject.FullName.Length - baseDirectory.Length);
					relative = relative.Replace('\\', '/').TrimStart('/');

					zf.Add(new FileSource(fsObject.FullName, wrapper), relative, method);

					newEntries.Add(new ZipEntry(relative));
				}
				else if (fsObject is DirectoryInfo)
				{
					AddFileSystemInfoObject(zf, ((DirectoryInfo)fsObject).GetFileSystemInfos(), baseDirectory, newEntries,
											wrapper, method);
				}
			}
		}



		#endregion

		#region Helper Classes
		/// <summary>
		/// Mutable state shared by one operation: the handler and tag to report to, the expected
		/// total, the bytes of files already finished, and whether cancellation was requested.
		/// </summary>
		private class ProgressWrapper
		{
			public CopyStreamEventHandler Handler = null;
			public object Tag = null;
			public bool Canceled = false;
			public long TotalSize = 0;
			public long BytesSoFar = 0;

			public ProgressWrapper(CopyStreamEventHandler handler, object tag, long totalSize)
			{
				// A total of 0 is stored as 1, so the reported total is never zero.
				if (totalSize == 0)
				{
					TotalSize = 1;
				}
				else
				{
					TotalSize = totalSize;
				}
				Handler = handler;
				Tag = tag;
			}
		}

		private class FileSource : IStaticDataSource
		{
			private ProgressWrapper mWrapper = null;
			private string mFileName = "";
			public FileSource(string file, ProgressWrapper wrapper)
			{
				if (String.IsNullOrEmpty(file) || !File.Exists(file))
				{
					throw new System.IO.FileNotFoundException();
				}
				mFileName = file;
				mWrapper = wrapper;
			}

			public Stream GetSource()
			{
				return new StreamWithProgress(mFileName, FileMode.Open, FileAccess.Read, mWrapper);
			}

			/// <summary>
			/// A FileStream that counts the bytes read and calls the handler whenever progress in
			/// this file grows by more than 5 percent.
			/// </summary>
			public class StreamWithProgress : FileStream
			{
				private long mBytesRead = 0;
				private long mLength;
				private double mLastProgress = 0;
				private ProgressWrapper mWrapper = null;

				public StreamWithProgress(string fileName, FileMode mode, FileAccess access, ProgressWrapper wrapper)
					: base(fileName, mode, access, FileShare.ReadWrite)
				{
					mLength = this.Length;

					// An empty file's length is taken as 1 so that the progress fraction below
					// never divides by zero.
					if (mLength == 0)
					{
						mLength = 1;
					}

					mWrapper = wrapper;
				}

				public override int Read(byte[] array, int offset, int count)
				{

					int b = base.Read(array, offset, count);

					mBytesRead += (long)b;

					long totalSoFar = mBytesRead + mWrapper.BytesSoFar;

					double progress = (double)mBytesRead / mLength;
					// For a 1000-byte file read in 40-byte chunks, 40 bytes gives 0.04 and is not
					// reported, 80 gives 0.08 and is, and the next report waits for more than
					// 0.13, at 160.
					if (progress > (mLastProgress + .05))
					{
						mLastProgress = progress;
						OnProgressChanged();
					}

					return b;
				}

				protected override void Dispose(bool disposing)
				{
					if (mWrapper != null)
					{
						// Adding this file's length when the stream closes lets the next file's
						// reports continue from the running total.
						mWrapper.BytesSoFar += Length;
					}

					base.Dispose(disposing);
				}

				private void OnProgressChanged()
				{
					long totalSoFar = mBytesRead + mWrapper.BytesSoFar;

					if (mWrapper != null && mWrapper.Handler != null)
					{
						CopyStreamEventArgs args = new CopyStreamEventArgs(this.Name, mWrapper.Tag, mWrapper.TotalSize, totalSoFar);
						mWrapper.Handler(this, args);

						if (args.CopyFileAction != CopyFileAction.Continue)
						{
							mWrapper.Canceled = true;
							// Throwing from inside the read aborts the commit in progress.
							throw new Exception("Canceled");
						}
					}
				}
			}

		}
		#endregion

		#region Disposing
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// Only the first Dispose call clears the cache; later calls do nothing.
			if (!m_currentlyDisposed)
			{
				m_currentlyDisposed = true;
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			mFileEntries.Clear();
		}
		#endregion
	}
}
