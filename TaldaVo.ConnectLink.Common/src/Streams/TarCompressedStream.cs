/*
 * Wraps a tar archive on disk and caches its entry headers so names can be listed without
 * reopening it. Every operation reopens the file by name. The constructor and
 * ReplaceWithDirectoryContents scan all headers into mFileEntries. ExtractEntry looks a name up in
 * that cache, then rereads the archive in order to copy it, while ExtractToExistingFolder unpacks
 * everything through SharpZipLib's TarArchive. No file handle stays open between calls, so Dispose
 * only clears the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib.Tar;
using System.IO;

namespace TaldaVo.ConnectLink.Common.Streams
{
	public class TarCompressedStream : IDisposable
	{
		#region Dispose log
		private bool m_currentlyDisposed = false;
		#endregion

		private string mTarFileName = "";
		private FileMode mFileMode = FileMode.Open;
		private List<TarEntry> mFileEntries = new List<TarEntry>();

		public TarCompressedStream(string tarFileName, System.IO.FileMode mode)
		{
			if (String.IsNullOrEmpty(tarFileName))
			{
				throw new ArgumentNullException();
			}

			mTarFileName = tarFileName;
			mFileMode = mode;

			// The mode passed to the constructor is used only here, with read access; later calls
			// open the archive themselves.
			using (FileStream fileStream = new FileStream(mTarFileName, mFileMode, FileAccess.Read))
			{
				using (TarInputStream tarStream = new TarInputStream(fileStream))
				{
					TarEntry entry = tarStream.GetNextEntry();
					while (entry != null)
					{
						mFileEntries.Add(entry);
						entry = tarStream.GetNextEntry();
					}
				}
			}
		}

		#region Public Methods
		/// <summary>
		/// Gets a list of all entries in the tar file. 
		/// </summary>
		public List<string> GetEntries()
		{
			return (from TarEntry i in mFileEntries
					select i.Name).ToList();
		}

		/// <summary>
		/// Extract a single entry from the tar file and copy it to the wanted destination. 
		/// </summary>
		public void ExtractEntry(string name, Stream destination)
		{
			if (String.IsNullOrEmpty(name) || destination == null)
			{
				throw new ArgumentNullException();
			}
			if (name.EndsWith("/"))
			{
				throw new Exception("Cannot extract directory entry. ");
			}

			// Single throws InvalidOperationException when the cache has no entry, or more than
			// one entry, with this name.
			TarEntry entry = (from TarEntry i in mFileEntries
							  where i.Name == name
							  select i).Single();

			using (FileStream fileStream = new FileStream(mTarFileName, FileMode.Open, FileAccess.Read))
			{
				using (TarInputStream tarStream = new TarInputStream(fileStream))
				{
					// Tar has no index, so headers are read in order until the name matches;
					// CopyEntryContents then copies only that entry's data.
					TarEntry currentEntry = tarStream.GetNextEntry();
					while (currentEntry != null)
					{
						if (currentEntry.Name == entry.Name)
						{
							tarStream.CopyEntryContents(destination);
							return;
						}

						currentEntry = tarStream.GetNextEntry();
					}
				}
			}
		}

		public void ExtractToExistingFolder(DirectoryInfo di, bool overwriteFiles)
		{
			if (di == null || !di.Exists)
			{
				throw new DirectoryNotFoundException();
			}

			using (FileStream fileStream = new FileStream(mTarFileName, FileMode.Open, FileAccess.Read))
			{
				// A zero-length archive is treated as empty and nothing is extracted.
				if (fileStream.Length == 0)
					return;
				using (TarArchive archive = TarArchive.CreateInputTarArchive(fileStream))
				{
					// Keep-old-files is the inverse of overwriteFiles; with AsciiTranslate off,
					// entry bytes are written unchanged.
					archive.SetKeepOldFiles(!overwriteFiles);
					archive.AsciiTranslate = false;
					archive.ExtractContents(di.FullName);
				}
			}
		}

		public void ReplaceWithDirectoryContents(DirectoryInfo directory)
		{
			if (directory == null || !directory.Exists)
			{
				throw new ArgumentNullException();
			}

			using (FileStream fileStream = new FileStream(mTarFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
			{
				using (TarArchive archive = TarArchive.CreateOutputTarArchive(fileStream))
				{
					mFileEntries.Clear();
					archive.AsciiTranslate = false;
					// Setting RootPath, with forward slashes, makes entry names relative to the
					// directory rather than absolute paths.
					archive.RootPath = directory.FullName.Replace('\\', '/');

					foreach (FileSystemInfo fsi in directory.GetFileSystemInfos())
					{
						TarEntry entry = TarEntry.CreateEntryFromFile(fsi.FullName);
						// Passing true recurses into subdirectories, so the whole tree is written.
						archive.WriteEntry(entry, true);
						mFileEntries.Add(entry);
					}
				}
			}

			// The cache is rebuilt by rereading the written archive, so it holds the headers as
			// stored, including entries added by recursion.
			mFileEntries.Clear();
			using (FileStream readStream = new FileStream(mTarFileName, FileMode.Open, FileAccess.Read))
			{
				using (TarInputStream tarStream = new TarInputStream(readStream))
				{
					TarEntry readEntry = tarStream.GetNextEntry();
					while (readEntry != null)
					{
						mFileEntries.Add(readEntry);
						readEntry = tarStream.GetNextEntry();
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
			// The flag makes every Dispose call after the first do nothing.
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
