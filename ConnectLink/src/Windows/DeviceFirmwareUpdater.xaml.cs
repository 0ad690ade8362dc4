/*
 * Runs a firmware update window for two device models. For a QRing it first reads the device mode;
 * for a Locator it checks the device folder. It then downloads the package through UpdateCheck,
 * extracts it into a folder beside the package and picks the firmware files out of that folder.
 * The Update button then either programs the QRing through QRingProgrammer or copies the files
 * into the Locator's bootloader_files folder. Each long step runs on a BackgroundWorker whose
 * completion handler starts the next step, and the Set* helpers post UI changes to the dispatcher
 * so worker threads can call them. State passes between steps in fields (mPackagePath,
 * mExtractPath, mMode, mUpdateFileList), and mCancellation is a latch that Cancel sets and the
 * progress, checksum and copy code polls; nothing here clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Products;
using TaldaVo.ConnectLink.Common.Registration;
using TaldaVo.ConnectLink.Common.Streams;
using ClassLogger = TaldaVo.Common.ClassLogger;

namespace ConnectLink.Windows
{
	/// <summary>
	/// Interaction logic for DeviceFirmwareUpdater.xaml
	/// </summary>
	public partial class DeviceFirmwareUpdater
	{
		#region Private

		// Device paths
		private string mDevicePath;
		/// <summary>
		/// Set by VerifyQRing from the extracted folder and passed, with mFirmwareFilePath, to
		/// StartArmProgramming.
		/// </summary>
		private string mBootloaderFilePath;
		private string mFirmwareFilePath;
		/// <summary>
		/// Local path of the downloaded package: FirmwareDataPath joined with the server's
		/// rename_filename. Extraction reads it and derives the extract folder from it.
		/// </summary>
		private string mPackagePath;
		/// <summary>
		/// Folder the package is unpacked into. VerifyLocator and VerifyQRing scan only its top
		/// level.
		/// </summary>
		private string mExtractPath;
		/// <summary>
		/// Files to copy to the Locator, built fresh by VerifyLocator. GetChecksum and
		/// PerformLocatorUpdate read it, and LocatorWorkerOnDoWork copies the entries in list
		/// order.
		/// </summary>
		private List<string> mUpdateFileList;

		// Services
		private Product mProduct;
		/// <summary>
		/// Created per update check; its OnProgress event drives the rest of the download path.
		/// </summary>
		private UpdateCheck mUpdateCheck;
		/// <summary>
		/// Subscribed to ProgrammingProgress before the programming worker starts, so early
		/// progress is reported.
		/// </summary>
		private QRingProgrammer mProgrammer;
		/// <summary>
		/// Written on a worker thread by infoWorker_DoWork and read on the UI thread by
		/// infoWorker_RunWorkerCompleted and VerifyQRing.
		/// </summary>
		private DeviceMode mMode;
		/// <summary>
		/// Polls the QRing every five seconds at background priority while its mode is Unknown;
		/// mTimer_Tick is attached only when that state is seen.
		/// </summary>
		private DispatcherTimer mTimer = new DispatcherTimer(DispatcherPriority.Background)
		{
			Interval = new TimeSpan(0, 0, 0, 5, 0)
		}; // Check Qring mode
		/// <summary>
		/// Bytes of Locator files already copied. fileCopyCallback adds this to the current file's
		/// transferred bytes to get overall progress.
		/// </summary>
		private long m_bytes;
		/// <summary>
		/// Sum of the sizes of the files in mUpdateFileList that exist at the start of a Locator
		/// copy; missing files add nothing.
		/// </summary>
		private long m_totalSize;

		// UI windows + status
		private BackgroundWorker mProgramWorker;
		/// <summary>
		/// One-way cancellation latch set by Cancel. The download, checksum and copy loops read it
		/// between steps.
		/// </summary>
		private bool mCancellation;

		// Hardware model
		private const string LOCATORMODEL = "sr-24";
		/// <summary>
		/// Both model strings are compared against ProductType.Model after ToLowerInvariant, so
		/// they must stay lowercase to match.
		/// </summary>
		private const string QRINGMODEL = "st-33qplus";

		// File names
		private const string UPDATEAVAIL = "update_avail.dat";
		/// <summary>
		/// Status files written into the extract folder by VerifyLocator and copied to the Locator
		/// with the firmware.
		/// </summary>
		private const string VERSIONS = "versions.txt";
		private const string BTUPDATEAVAIL = "bt_update_avail.dat";
		private const string UPDATECHECKSUM = "update_checksum.dat";
		private const string JUMPTOBOOT = "jump_to_boot.jtb";
		/// <summary>
		/// These are matched as substrings of the lowercased full file path, not as exact file
		/// names.
		/// </summary>
		private const string ARMAPPFILE = "arm_app_file";
		private const string DSPAPFILE = "dsp_app_file";
		private const string BOOTFILE = "dsp_pic_boot_file";
		private const string PICFILE = "pic_app_file";
		private const string BTUPDATEFILE = "bt_update_file";

		// Update strings
		private const string DSPUPDATE = "DSP_UPDATE_AVAIL";
		/// <summary>
		/// Written one per line into update_avail.dat, once for each firmware part selected for
		/// update.
		/// </summary>
		private const string PICUPDATE = "PIC_UPDATE_AVAIL";
		private const string ARMUPDATE = "ARM_UPDATE_AVAIL";

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public DeviceFirmwareUpdater()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Class initializer
		/// </summary>
		/// <param name="owner">Parent window</param>
		/// <param name="product">Product object</param>
		/// <param name="devicePath">Physical location of the connectlink</param>
		public DeviceFirmwareUpdater(Window owner, Product product, string devicePath)
		{
			Owner = owner;
			mDevicePath = devicePath;
			mProduct = product;

			InitializeComponent();
			// Only the QRing model reads the device first. Every other model goes straight to
			// GetUpdateVersion, which checks the device folder only for the Locator model.
			Title = string.Format(LocaleSelector.GetValue("DeviceUpdaterTitle"), product.ProductType.Name);
			// Determine if Locator or QRing
			if (product.ProductType.Model.ToLowerInvariant() == QRINGMODEL)
			{
				// QRing - get serialnumber and mode
				GetDeviceInfo();
			}
			else
			{
				// Get Locator version
				GetUpdateVersion();
			}
		}

		/// <summary>
		/// QRing Information
		/// </summary>
		private void GetDeviceInfo()
		{
			// stateWorker_DoWork calls this from a worker thread, so the call is re-posted to the
			// UI thread before any control or worker is touched.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke((Action)GetDeviceInfo);
				return;
			}

			// Without a device path the QRing cannot be queried, so the window stops here with
			// only the close button shown.
			if (string.IsNullOrEmpty(mDevicePath))
			{
				// No device found
				ShowCancel(false);
				SetConnection(false);
				SetStatus(LocaleSelector.GetValue("DeviceNotFound"));
				SetDetails(LocaleSelector.GetValue("DeviceNotDetected"));
				return;
			}

			// Start a background worker to get the info from the device
			mProgramWorker = new BackgroundWorker();
			// The worker only stores the device mode; the completion handler decides whether to
			// wait for the device or fetch the update.
			mProgramWorker.DoWork += infoWorker_DoWork;
			mProgramWorker.RunWorkerCompleted += infoWorker_RunWorkerCompleted;
			mProgramWorker.RunWorkerAsync();	
		}

		/// <summary>
		/// Get the update files from the server
		/// </summary>
		private void GetUpdateVersion()
		{
			// Check for path first, need to check for locator otherwise the update will fail after a prompt [#12419]
			if (mProduct.ProductType.Model.ToLowerInvariant() == LOCATORMODEL)
			{
				// A Locator is a folder on disk; if that folder is gone the download is skipped.
				if (!Directory.Exists(mDevicePath))
				{
					// No device found
					SetConnection(false);
					ShowCancel(false);
					SetStatus(LocaleSelector.GetValue("DeviceNotFound"));
					SetDetails(LocaleSelector.GetValue("DeviceNotDetected"));
					return;
				}
			}

			// Setup the helper object
			mUpdateCheck = new UpdateCheck(mProduct);

			// Get the update
			var uci = mUpdateCheck.CheckForUpdate(AppLauncher.Instance.Registration.Contact.EmailAddress,
				AppLauncher.Instance.Registration.LoggedIn ? AppLauncher.Instance.Registration.Password : null);
			// A null version means the server offered nothing usable. The method returns before
			// subscribing to progress or starting the download, so extraction never runs.
			if (uci.version == null)
			{
				ShowCancel(false);
				SetProgress(0);
				SetStatus(LocaleSelector.GetValue("DeviceIncorrectVersion"));
				SetDetails(LocaleSelector.GetValue("DeviceIncorrectVersionDetails"));
				SetConnection(false);
				return;
			}

			// Attach to events
			mUpdateCheck.OnProgress += mFirmware_OnProgress;

			// Set the firmware path
			mPackagePath = Path.Combine(AppLauncher.Instance.FirmwareDataPath, uci.rename_filename);

			SetProgress(0);
			ShowCancel(true);
			SetStatus(LocaleSelector.GetValue("DeviceDownloading"));
			// Download progress, completion and errors all arrive through mFirmware_OnProgress,
			// which starts ExtractPackage once the download is done.
			SetDetails(string.Format(LocaleSelector.GetValue("DeviceDownloadingFirmwareVersion"), mProduct.LatestSoftwareVersion));

			// Start the download
			mUpdateCheck.StartDownload(uci.url, mPackagePath, uci.updateCRC);
		}

		/// <summary>
		/// Extract the package and start the update
		/// </summary>
		private void ExtractPackage()
		{
			try
			{
				// Get root path
				var root = Path.GetDirectoryName(mPackagePath);
				// For a package at X\pkg.zip the extract folder becomes X\pkg, created if it does
				// not exist yet.
				var fileName = Path.GetFileNameWithoutExtension(mPackagePath);
			
				// This return updates no status, so the window keeps whatever the download step
				// last showed.
				if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(fileName))
				{
					return;
				}

				var packagePath = new DirectoryInfo(Path.Combine(root, fileName));
				if (!packagePath.Exists)
				{
					// Create the directory
					Directory.CreateDirectory(packagePath.FullName);
				}

				// Stored for VerifyLocator and VerifyQRing, which run after extraction and scan
				// this folder.
				mExtractPath = packagePath.FullName;

				// Start a background worker to extract
				var worker = new BackgroundWorker();
				worker.DoWork += ExtractWorkerOnDoWork;
				worker.RunWorkerCompleted += ExtractWorkerOnRunWorkerCompleted;
				SetProgress(0);
				SetStatus(LocaleSelector.GetValue("DeviceExtracting"));
				SetDetails(LocaleSelector.GetValue("DeviceExtractingDetails"));
				// The folder path is the worker argument; ExtractWorkerOnDoWork exits without a
				// result if the argument is not a string.
				worker.RunWorkerAsync(packagePath.FullName);
			}
			catch (Exception ex)
			{
				SetProgress(0);
				SetStatus(LocaleSelector.GetValue("DeviceError"));
				SetDetails(LocaleSelector.GetValue("DeviceErrorDetails"));
				SetConnection(false);
				// Any exception up to starting the worker ends here with the update button hidden
				// and the error logged.
				var logger = new ClassLogger(LoggingLibrary.UpdateChanges, "ExtractPackage");
				logger.CreateLogEntry(ex, System.Reflection.MethodBase.GetCurrentMethod().Name,
					"An exception occurred extracting files in Updater Program", string.Empty);
			}
			
		}

		/// <summary>
		/// QRing programmer
		/// </summary>
		private void PerformQringUpdate()
		{
			try
			{
				// Create object
				mProgrammer = new QRingProgrammer();
				mProgrammer.ProgrammingProgress += programmer_ProgrammingProgress;

				// Start the background worker
				mProgramWorker = new BackgroundWorker();
				mProgramWorker.DoWork += programWorker_DoWork;
				mProgramWorker.RunWorkerCompleted += programWorker_RunWorkerCompleted;

				// The update button is hidden for the whole run so a second programming run cannot
				// be started from it.
				SetConnection(false);
				ShowCancel(true);
				SetProgress(0);
				SetStatus(LocaleSelector.GetValue("DeviceProgramming"));
				SetDetails(LocaleSelector.GetValue("DeviceConnectingDetails"));
				SetNotice(LocaleSelector.GetValue("DevicePowerNotice"));

				// Start the background Updater
				mProgramWorker.RunWorkerAsync();
			}
			catch (Exception)
			{
				SetConnection(false);
				ShowCancel(false);
				SetStatus(LocaleSelector.GetValue("QRingUpdateFailed"));
				SetDetails(string.Empty);
				SetNotice(LocaleSelector.GetValue("QRingUpdateFailMessage"));
			}
		}

		/// <summary>
		/// Locator
		/// </summary>
		private void PerformLocatorUpdate()
		{
			try
			{
				// The device folder is checked again because the device can be removed between
				// verification and clicking Update.
				if (!Directory.Exists(mDevicePath))
				{
					// No device found
					SetStatus(LocaleSelector.GetValue("LocatorUpdateDisconnected"));
					SetDetails(string.Empty);
					SetNotice(LocaleSelector.GetValue("LocatorUpdateDisconnectedDetails"));
					SetConnection(false);
					return;
				}

				// Start the background worker
				mProgramWorker = new BackgroundWorker {WorkerSupportsCancellation = true};
				// A single worker copies every file. Cancellation is checked between files here,
				// and inside a file through mCancellation in fileCopyCallback.
				mProgramWorker.DoWork += LocatorWorkerOnDoWork;
				mProgramWorker.RunWorkerCompleted += locatorWorker_RunWorkerCompleted;

				// Get total bytes
				m_totalSize = 0;

				// The total is computed before copying so the copy callback can report one overall
				// percentage instead of one per file.
				foreach (var file in mUpdateFileList)
				{
					var fileInfo = new FileInfo(file);
					if (fileInfo.Exists)
					{
						m_totalSize += fileInfo.Length;
					}
				}

				SetConnection(false);
				ShowCancel(true);
				SetProgress(0);
				SetStatus(LocaleSelector.GetValue("DeviceCopying"));
				SetDetails(LocaleSelector.GetValue("DeviceConnectingDetails"));
				SetNotice(LocaleSelector.GetValue("DevicePowerNotice"));

				// Start the background Updater
				mProgramWorker.RunWorkerAsync();
			}
			catch (Exception)
			{
				SetConnection(false);
				SetStatus(LocaleSelector.GetValue("LocatorUpdateFailed"));
				SetDetails(string.Empty);
				SetNotice(LocaleSelector.GetValue("LocatorUpdateFailMessage"));
			}
		}

		/// <summary>
		/// Locator verification
		/// </summary>
		private void VerifyLocator()
		{
			// Check update files
			try
			{
				// Init strings
				var dspFile = string.Empty;
				var picFile = string.Empty;
				var armFile = string.Empty;
				var bootFile = string.Empty;
				var bluFile = string.Empty;

				// Only update_avail.dat, versions.txt and the checksum file are written below; the
				// Bluetooth marker and jump_to_boot.jtb are added to the list without being
				// written by this method.
				var btFile = Path.Combine(mExtractPath, BTUPDATEAVAIL);
				var updateFile = Path.Combine(mExtractPath, UPDATEAVAIL);
				var versionFile = Path.Combine(mExtractPath, VERSIONS);
				var checksumFile = Path.Combine(mExtractPath, UPDATECHECKSUM);
				var jtbFile = Path.Combine(mExtractPath, JUMPTOBOOT);
				mUpdateFileList = new List<string>();

				// Directory.GetFiles without options lists only the top level, so files in
				// subfolders of the extract folder are not seen.
				foreach (var file in Directory.GetFiles(mExtractPath))
				{
					var extension = Path.GetExtension(file);
					if (string.IsNullOrEmpty(extension))
					{
						continue;
					}

					// Only .hex and .dfu files (any case) are considered; every other file is
					// skipped.
					if (!(extension.ToLowerInvariant() == ".hex" || extension.ToLowerInvariant() == ".dfu"))
					{
						continue;
					}

					// Checks run in the order arm, dsp, boot, pic, Bluetooth, and each file fills
					// at most one slot. If several files match the same name, the last one
					// enumerated wins.
					if (file.ToLowerInvariant().Contains(ARMAPPFILE))
					{
						armFile = file;
					}
					else if (file.ToLowerInvariant().Contains(DSPAPFILE))
					{
						dspFile = file;
					}
					else if (file.ToLowerInvariant().Contains(BOOTFILE))
					{
						bootFile = file;
					}
					else if (file.ToLowerInvariant().Contains(PICFILE))
					{
						picFile = file;
					}
					else if (file.ToLowerInvariant().Contains(BTUPDATEFILE))
					{
						bluFile = file;
					}
				}

				SetProgress(0);
				SetStatus(LocaleSelector.GetValue("DeviceComplete"));
				SetDetails(LocaleSelector.GetValue("DeviceExtractionComplete"));

				// The four core files are required; the Bluetooth update file is optional.
				if (!string.IsNullOrEmpty(dspFile) && !string.IsNullOrEmpty(picFile) && !string.IsNullOrEmpty(armFile) && !string.IsNullOrEmpty(bootFile))
				{
					// Check the versions
					var latestVersion = mProduct.LatestSoftwareVersion.Split('.').Select(n => Convert.ToInt32(n)).ToArray();
					// Parts map by position: 0 DSP, 1 ARM, 2 PIC, 3 Bluetooth. A non-numeric part
					// makes Convert.ToInt32 throw, and the outer catch reports a verify failure.
					var currentVersion = mProduct.SoftwareVersion.Split('.').Select(n => Convert.ToInt32(n)).ToArray();
					// At least three parts are required. Index 3 is read further down when the
					// latest version has a fourth part; a current version without one counts as older.
					if (latestVersion.Length < 3 || currentVersion.Length < 3)
					{
						SetStatus(LocaleSelector.GetValue("DeviceIncorrectVersion"));
						SetDetails(LocaleSelector.GetValue("DeviceVersionError"));
						SetConnection(false);
						ShowCancel(false);
						return;
					}

					var needsBoot = false;
					var updateSb = new StringBuilder();
					var versionSb = new StringBuilder();
					versionSb.AppendLine(string.Format("DSP:{0}", latestVersion[0]));
					versionSb.AppendLine(string.Format("ARM:{0}", latestVersion[1]));
					versionSb.AppendLine(string.Format("PIC:{0}", latestVersion[2]));
					if (latestVersion.Length > 3)
					{
						versionSb.AppendLine(string.Format("BLU:{0}", latestVersion[3]));
					}

					// DSP
					if (latestVersion[0] > currentVersion[0])
					{
						// A part is selected only when the latest number is strictly greater, so
						// an equal or older device part is skipped.
						updateSb.AppendLine(DSPUPDATE);
						needsBoot = true;
						mUpdateFileList.Add(dspFile);
					}

					// ARM
					if (latestVersion[1] > currentVersion[1])
					{
						updateSb.AppendLine(ARMUPDATE);
						needsBoot = true;
						mUpdateFileList.Add(armFile);
					}

					// PIC
					if (latestVersion[2] > currentVersion[2])
					{
						// A PIC-only update does not set needsBoot, so the boot file is not added
						// for it.
						updateSb.AppendLine(PICUPDATE);
						mUpdateFileList.Add(picFile);
					}

					// BLE
					if (latestVersion.Length > 3 && (currentVersion.Length <= 3 || latestVersion[3] > currentVersion[3]))
					{
						if (!string.IsNullOrEmpty(bluFile))
						{
							mUpdateFileList.Add(bluFile);
						}
						mUpdateFileList.Add(btFile);
					}

					// Needed on ARM and DSP
					if (needsBoot)
					{
						mUpdateFileList.Add(bootFile);
					}

					// Update all files
					if (mUpdateFileList.Count <= 0)
					{
						// When no part is newer, every file is queued and every marker written, so
						// the device is reflashed in full.
						mUpdateFileList.Add(dspFile);
						updateSb.AppendLine(DSPUPDATE);
						mUpdateFileList.Add(armFile);
						updateSb.AppendLine(ARMUPDATE);
						mUpdateFileList.Add(picFile);
						updateSb.AppendLine(PICUPDATE);
						mUpdateFileList.Add(bootFile);
						if (!string.IsNullOrEmpty(bluFile))
						{
							mUpdateFileList.Add(bluFile);
						}
						mUpdateFileList.Add(btFile);
					}

					// Checksum -----------------------------------
					var checksum = GenerateChecksum();

					// After genChecksum() if cancelled->break
					if (mCancellation == true)
					{
						// The checksum can be interrupted by Cancel. The method then returns
						// before any status file is written, so no update is offered.
						SetStatus("Cancelled");
						SetDetails("Download cancelled by user");
						SetProgress(0);
						ShowCancel(false);
						return;
					}
					
					// Write files to disk
					WriteFile(updateFile, updateSb.ToString());
					// The status files are appended after the checksum has run, so the checksum
					// covers only the firmware .hex files selected above.
					mUpdateFileList.Add(updateFile);
					WriteFile(versionFile, versionSb.ToString());
					mUpdateFileList.Add(versionFile);
					WriteFile(checksumFile, checksum);
					mUpdateFileList.Add(checksumFile);
					// jump_to_boot.jtb is listed last and is not written here, so it is copied
					// after every other file.
					mUpdateFileList.Add(jtbFile);
					// Only this path shows the update button for a Locator; BtnUpdate_OnClick then
					// starts PerformLocatorUpdate with the list built here.
					SetConnection(true);
					ShowCancel(false);
					SetProgress(0);
					SetStatus(LocaleSelector.GetValue("DeviceReady"));
					SetDetails(LocaleSelector.GetValue("DeviceUpdateDetails"));
					SetNotice(LocaleSelector.GetValue("LocatorNotice"));
				}
				else
				{
					// Didn't find all the right files
					SetConnection(false);
					ShowCancel(false);
					SetStatus(LocaleSelector.GetValue("DeviceExtractFailed"));
					SetDetails(string.Empty);
					SetNotice(LocaleSelector.GetValue("DeviceExtractFailMessage"));
				}
			}
			catch (Exception)
			{
				SetConnection(false);
				ShowCancel(false);
				SetStatus(LocaleSelector.GetValue("DeviceVerifyFailed"));
				SetDetails(string.Empty);
				SetNotice(LocaleSelector.GetValue("DeviceVerifyFailMessage"));
			}
		}

		/// <summary>
		/// Get the checksum
		/// </summary>
		/// <returns></returns>
		private string GenerateChecksum()
		{
			// Set status
			SetStatus(LocaleSelector.GetValue("DeviceVerifying"));
			// Blocks its caller until GetChecksum finishes but keeps the UI responsive, so
			// progress posted from the worker still shows.
			SetDetails(LocaleSelector.GetValue("DeviceVerifyingDetails"));
			var checksum = string.Empty;

			// PushFrame runs a nested dispatcher loop that processes queued UI work until the
			// frame's Continue becomes false.
			var mFrame = new DispatcherFrame();

			// Start the background worker
			mProgramWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
			// Assigning mProgramWorker here means a Cancel during the checksum calls CancelAsync
			// on this worker. GetChecksum itself stops through mCancellation.
			mProgramWorker.DoWork += delegate
			{
				checksum = GetChecksum();
			};
			mProgramWorker.RunWorkerCompleted += delegate
			{
				// RunWorkerCompleted is raised on the UI thread here, and ending the frame lets
				// PushFrame return with the computed checksum.
				mFrame.Continue = false;
			};
			mProgramWorker.RunWorkerAsync();

			// Without this nested loop the method would return the empty string before the worker
			// had finished.
			Dispatcher.PushFrame(mFrame);

			return checksum;
		}

		/// <summary>
		/// Actual method getting the checksum
		/// </summary>
		private string GetChecksum()
		{
			// Init
			var checkCount = 0;
			// The divisor counts every entry, including .dfu files that are skipped. With two .hex
			// files out of four entries, progress shows 25 and then 50.
			var fileCount = mUpdateFileList.Count;
			var index = 0;

			foreach (var file in mUpdateFileList)
			{
				// Break when canceled
				if (mCancellation == true)
				{
					break;
				}

				// The comparison is exact and case-sensitive, so only files ending in lowercase
				// .hex are summed.
				if (Path.GetExtension(file) != ".hex")
				{
					continue;
				}

				index++;
				var perc = index / (double)fileCount;
				SetProgress((int)(perc * 100));

				// The file is read one byte at a time and each byte's value, 0 to 255, is added to
				// checkCount.
				using (var fileStream = new FileStream(file, FileMode.Open))
				{
					for (var i = 0; i < fileStream.Length; i++)
					{
						// Breaks the for loop
						if (mCancellation == true)
						{
							break;
						}

						var value = fileStream.ReadByte();
						// checkCount is an int summed in an unchecked context, so large totals
						// wrap around rather than throw.
						checkCount += value;
					}
				}
			}

			// Get encoded result
			var checkSumBytes = BitConverter.GetBytes(checkCount);
			// On little-endian machines the bytes are reversed so the string reads most
			// significant byte first.
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(checkSumBytes);
			}

			// For a sum of 0x01020304 the result is the eight uppercase hex digits 01020304.
			return BitConverter.ToString(checkSumBytes).Replace("-", "").ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Get files from the extraction point
		/// </summary>
		private void VerifyQRing()
		{
			try
			{
				// Cleared first so files found on an earlier run cannot satisfy the check below.
				mBootloaderFilePath = string.Empty;
				mFirmwareFilePath = string.Empty;

				foreach (var file in Directory.GetFiles(mExtractPath))
				{
					var extension = Path.GetExtension(file);
					// Unlike the Locator scan, only .hex files count here.
					if (string.IsNullOrEmpty(extension) || extension.ToLowerInvariant() != ".hex")
					{
						continue;
					}

					// A path containing bootloader is taken as the bootloader even if it also
					// contains st-33q.
					if (file.ToLowerInvariant().Contains("bootloader"))
					{
						mBootloaderFilePath = file;
					}
					else if (file.ToLowerInvariant().Contains("st-33q"))
					{
						mFirmwareFilePath = file;
					}
				}

				SetProgress(0);
				SetStatus(LocaleSelector.GetValue("DeviceComplete"));
				SetDetails(LocaleSelector.GetValue("DeviceExtractionComplete"));

				// Both files must be present before the update button is shown.
				if (!string.IsNullOrEmpty(mBootloaderFilePath) && !string.IsNullOrEmpty(mFirmwareFilePath))
				{
					// Both modes show the same button and notice and differ only in their status
					// text. Any other mode shows no button, leaving the extraction-complete text.
					if (mMode == DeviceMode.BootloaderMode)
					{
						SetConnection(true);
						ShowCancel(false);
						SetProgress(0);
						SetStatus(LocaleSelector.GetValue("DeviceConnected"));
						SetDetails(LocaleSelector.GetValue("QRingBootloaderDetails"));
						SetNotice(LocaleSelector.GetValue("QRingNotice"));
					}
					else if (mMode == DeviceMode.Mode)
					{
						SetConnection(true);
						ShowCancel(false);
						SetProgress(0);
						SetStatus(LocaleSelector.GetValue("DeviceReady"));
						SetDetails(LocaleSelector.GetValue("DeviceUpdateDetails"));
						SetNotice(LocaleSelector.GetValue("QRingNotice"));
					}
				}
				else
				{
					SetConnection(false);
					SetStatus(LocaleSelector.GetValue("DeviceExtractFailed"));
					// The empty string is passed through LocaleSelector.GetValue, unlike the other
					// branches, which pass string.Empty straight to SetDetails.
					SetDetails(LocaleSelector.GetValue(string.Empty));
					SetNotice(LocaleSelector.GetValue("DeviceExtractFailMessage"));
				}
			}
			catch (Exception)
			{
				SetConnection(false);
				SetStatus(LocaleSelector.GetValue("DeviceVerifyFailed"));
				SetDetails(string.Empty);
				SetNotice(LocaleSelector.GetValue("DeviceVerifyFailMessage"));
			}
		}

		/// <summary>
		/// Write status file
		/// </summary>
		/// <param name="path">File path</param>
		/// <param name="text">Text to write</param>
		private void WriteFile(string path, string text)
		{
			// The file is emptied or created before StreamWriter opens it, and the given text then
			// replaces any earlier content.
			ClearOrCreateFile(path);

			using (var sw = new StreamWriter(path))
			{
				sw.Write(text);
			}
		}

		/// <summary>
		/// Clear the file or create if doesn't exist
		/// </summary>
		/// <param name="path">File name to open</param>
		private void ClearOrCreateFile(string path)
		{
			// Truncating an existing file keeps the file itself in place rather than deleting it.
			if (File.Exists(path))
			{
				var fs = File.Open(path, FileMode.Open);
				fs.SetLength(0);
				fs.Close();
			}
			else
			{
				File.Create(path).Dispose();
			}
		}

		#region Progress

		/// <summary>
		/// Set the progress bar value
		/// </summary>
		/// <param name="prog">Progress</param>
		private void SetProgress(int prog)
		{
			// Every Set* helper follows this pattern: called off the UI thread, it queues itself
			// with BeginInvoke and returns at once, so the control changes later, not before the
			// call returns.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke((Action)(() => SetProgress(prog)));
				return;
			}

			progress.Value = prog;
		}

		/// <summary>
		/// Set the status text
		/// </summary>
		/// <param name="text">Text</param>
		private void SetStatus(string text)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke((Action)(() => SetStatus(text)));
				return;
			}

			tbStatus.Text = text;
		}

		/// <summary>
		/// Set the detail text
		/// </summary>
		/// <param name="text">Text</param>
		private void SetDetails(string text)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke((Action)(() => SetDetails(text)));
				return;
			}

			tbDetails.Text = text;
		}

		/// <summary>
		/// Set the notice text
		/// </summary>
		/// <param name="text">Text</param>
		private void SetNotice(string text)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke((Action)(() => SetNotice(text)));
				return;
			}

			// An empty or null notice hides the notice block instead of showing blank text.
			if (string.IsNullOrEmpty(text))
			{
				tbNotice.Visibility = Visibility.Collapsed;
				return;
			}

			tbNotice.Visibility = Visibility.Visible;
			tbNotice.Text = text;
		}

		/// <summary>
		/// Sets the cancel button
		/// </summary>
		/// <param name="state">Is cancelable</param>
		private void ShowCancel(bool state)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke((Action)(() => ShowCancel(state)));
				return;
			}

			// Cancel disables the cancel button, so showing it again re-enables it for the next
			// step.
			if (state)
			{
				btnCancel.IsEnabled = true;
				btnCancel.Visibility = Visibility.Visible;
				btnClose.Visibility = Visibility.Collapsed;
			}
			else
			{
				btnCancel.Visibility = Visibility.Collapsed;
				btnClose.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Set the update button
		/// </summary>
		/// <param name="state">Is clickable</param>
		private void SetConnection(bool state)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke((Action)(() => SetConnection(state)));
				return;
			}

			// The update button is collapsed, not disabled, whenever an update cannot be started.
			btnUpdate.Visibility = state ? Visibility.Visible : Visibility.Collapsed;
		}

		#endregion

		#region Background Workers

		private void locatorWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Cancelled is true only when LocatorWorkerOnDoWork set Cancel after
			// CancellationPending; a copy stopped through the callback comes back as a failed
			// result instead.
			if (e.Cancelled)
			{
				// Cancelled
				SetStatus("Cancelled");
				SetDetails("Download cancelled by user");
				SetNotice(string.Empty);
				SetConnection(false);
				SetProgress(0);
			}
			else if (e.Result is bool && (bool)e.Result)
			{
				// Success
				SetProgress(0);
				SetStatus(LocaleSelector.GetValue("DeviceSuccess"));
				SetDetails(string.Format(LocaleSelector.GetValue("LocatorSuccessDetails"), mProduct.LatestSoftwareVersion));
				SetNotice(string.Empty);
				CompleteImage.Visibility = Visibility.Visible;
				progress.Visibility = Visibility.Collapsed;
				// PendingVersion is recorded only on a successful copy.
				mProduct.PendingVersion = mProduct.LatestSoftwareVersion;
			}
			else
			{
				// Failed
				SetProgress(0);
				SetStatus(LocaleSelector.GetValue("DeviceFailed"));
				SetDetails(LocaleSelector.GetValue("LocatorFailedDetails"));
				SetNotice(string.Empty);
				CompleteImage.Visibility = Visibility.Collapsed;
				progress.Visibility = Visibility.Visible;
			}
			// Every outcome ends with only the close button shown.
			ShowCancel(false);
		}

		private void LocatorWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
		{
			// Copying stops at the first failed file: the loop checks completed before the next
			// file and breaks.
			var completed = true;

			try
			{
				foreach (var path in mUpdateFileList)
				{
					if (((BackgroundWorker)sender).CancellationPending)
					{
						doWorkEventArgs.Cancel = true;
						break;
					}

					if (!completed)
					{
						break;
					}

					var sourceFile = new FileInfo(path);

					// Write to memory stick
					var destFile = Path.Combine(Path.Combine(mDevicePath, "bootloader_files"), sourceFile.Name);
					// An existing read-only copy on the device has its read-only flag removed
					// before it is overwritten.
					if (File.Exists(destFile))
					{
						Utilities.RemoveReadOnly(destFile);
					}
					// Restartable and Overwrite are passed for every file; fileCopyCallback
					// reports progress and can stop the copy.
					completed = global::System.IO.FileEx.Copy(path, destFile, CopyFileOptions.Restartable | CopyFileOptions.Overwrite, fileCopyCallback);
					// Result holds the outcome of the last copy attempted, which is false if the
					// loop stopped on a failure.
					doWorkEventArgs.Result = completed;
					
					// Record the progress to avoid false at 100% because of overwrite
					var file = new FileInfo(Path.Combine(Path.Combine(mDevicePath, "bootloader_files"), sourceFile.Name));
					if (file.Exists)
					{
						// The size of the copied file on the device is added, so the next file's
						// progress starts from the bytes already done.
						m_bytes += file.Length;
					}

				}
			}
			catch (Exception)
			{
				// Any exception, such as removal of the device mid-copy, is turned into a failed
				// result rather than a worker error.
				doWorkEventArgs.Result = false;
			}
		}

		private void fileCopyCallback(object sender, CopyFileEventArgs args)
		{
			// Update the progress
			var progress = (m_bytes + args.TotalBytesTransferred) / (double)m_totalSize;
			// Example: 400,000 bytes done, 100,000 transferred of the current file and a 1,000,000
			// total give 50 percent.
			var newb = m_bytes + args.TotalBytesTransferred;

            // The user could have cancelled. If so, set the event args' CopyFileAction status to 'Quiet' to cancel copying.
            if (mCancellation)
            {
                // Setting Quiet tells the copy routine to stop; progress is not updated after
                // that.
                args.CopyFileAction = CopyFileAction.Quiet;
                return;
            }

			SetProgress((int)(progress * 100));
			SetDetails(string.Format("{0} of {1}", Utilities.BytesToString(newb), Utilities.BytesToString(m_totalSize)));
			
			// The completion text appears when the running byte count reaches the precomputed
			// total.
			if (progress * 100 >= 100)
			{
				SetStatus(LocaleSelector.GetValue("DeviceCopyComplete"));
			}
		}

		private void infoWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Twilight zone states
			if ((int)mMode == -1)
			{
				// Ignore this state
				return;
			}

			// In Unknown mode the device is polled by the timer until it reports Mode; only then
			// is the update check run.
			if (mMode == DeviceMode.Unknown)
			{
				// Check interval to see if in mode
				SetStatus(LocaleSelector.GetValue("DeviceNotReady"));
				SetDetails(LocaleSelector.GetValue("QRingNotReadyInstructions"));
				ShowCancel(false);
				// The handler is detached again in stateWorker_DoWork before GetDeviceInfo is
				// called.
				mTimer.Tick += mTimer_Tick;
				mTimer.Start();
			}
			else
			{
				// Grab the update information from server
				GetUpdateVersion();
			}
		}

		private void infoWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Get the SerialNumber and Mode from QRing
			QRingProgrammer.GetSerialNumber(mDevicePath);
			// The serial number call's return value is not used here; only the mode is kept.
			mMode = QRingProgrammer.GetDeviceMode(mDevicePath);
		}

		private void programWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// StartArmProgramming's result is treated as success only if it is a bool true; an
			// exception in the worker produces false.
			if (e.Result is bool && (bool)e.Result)
			{
				// Success
				SetProgress(0);
				SetStatus(LocaleSelector.GetValue("DeviceSuccess"));
				SetDetails(string.Format(LocaleSelector.GetValue("QRingSuccessDetails"), mProduct.LatestSoftwareVersion));
				SetNotice(string.Empty);
				CompleteImage.Visibility = Visibility.Visible;
				progress.Visibility = Visibility.Collapsed;
				// As for the Locator, PendingVersion is updated only on success.
				mProduct.PendingVersion = mProduct.LatestSoftwareVersion;
			}
			else
			{
				// Fail
				SetProgress(0);
				SetStatus(LocaleSelector.GetValue("DeviceFailed"));
				SetDetails(LocaleSelector.GetValue("QRingFailedDetails"));
				SetNotice(string.Empty);
				CompleteImage.Visibility = Visibility.Collapsed;
				progress.Visibility = Visibility.Visible;
			}
			ShowCancel(false);
		}

		private void programWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				// The file paths come from VerifyQRing, which ran before the update button was
				// shown.
				e.Result = mProgrammer.StartArmProgramming(mDevicePath, mBootloaderFilePath, mFirmwareFilePath);
			}
			catch (Exception)
			{
				e.Result = false;
			}
		}

		private void programmer_ProgrammingProgress(object sender, QRingProgrammerProgressArgs e)
		{
			// The Completed step returns without touching the progress bar; the verifying steps
			// change the detail text and then report progress.
			switch (e.Status)
			{
				case ProgrammingStep.Completed:
					return;
				case ProgrammingStep.VerifyingBootLoader:
					SetDetails(LocaleSelector.GetValue("QRingWritingBootloader"));
					break;
				case ProgrammingStep.VerifyingFirmware:
					SetDetails(LocaleSelector.GetValue("QRingWritingSoftware"));
					break;
			}
			// Example: 30,000 of 120,000 bytes gives 25 percent.
			SetProgress((int)(e.BytesComplete / (double)e.TotalBytes * 100));
		}

		#endregion

		#region Events

		private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
		{
			Cancel();
		}

		/// <summary>
		/// Cancel workers
		/// </summary>
		private void Cancel()
		{
			// Status is set and the button disabled at once; the steps that poll mCancellation
			// report the final cancelled state when they see it.
			SetStatus("Cancelling");
			btnCancel.IsEnabled = false;
			// The flag is read by fileCopyCallback, GetChecksum and mFirmware_OnProgress, which
			// stop their work when it is set.
			mCancellation = true;

			// Only the most recent worker held in mProgramWorker receives CancelAsync; it has an
			// effect only on workers created with WorkerSupportsCancellation.
			if (mProgramWorker != null && mProgramWorker.IsBusy)
			{
				mProgramWorker.CancelAsync();
			}
		}

		private void BtnClose_OnClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Closing the window cancels any running step the same way as the cancel button.
			Cancel();

			base.OnClosing(e);
		}

		private void BtnUpdate_OnClick(object sender, RoutedEventArgs e)
		{
			// Any model other than these two does nothing when Update is clicked.
			if (mProduct.ProductType.Model.ToLowerInvariant() == LOCATORMODEL)
			{
				PerformLocatorUpdate();
			}
			else if (mProduct.ProductType.Model.ToLowerInvariant() == QRINGMODEL)
			{
				PerformQringUpdate();
			}
		}
		
		private void ExtractWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
		{
			// Extract Complete
			if (args.Error == null && args.Result is bool && (bool)args.Result)
			{
				// Verification is chosen by model; any other model does nothing after a successful
				// extraction.
				if (mProduct.ProductType.Model.ToLowerInvariant() == QRINGMODEL)
				{
					VerifyQRing();
				}
				else if (mProduct.ProductType.Model.ToLowerInvariant() == LOCATORMODEL)
				{
					VerifyLocator();
				}
			}
			else
			{
				SetConnection(false);
				ShowCancel(false);
				SetStatus(LocaleSelector.GetValue("DeviceExtractFailed"));
				SetDetails(string.Empty);
				SetNotice(LocaleSelector.GetValue("DeviceExtractFailMessage"));
			}
		}

		private void ExtractWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
		{
			// Returning here leaves Result null, which the completion handler treats as a failed
			// extraction.
			if (!(doWorkEventArgs.Argument is string))
			{
				return;
			}
			
			var rootFolder = new DirectoryInfo(doWorkEventArgs.Argument.ToString());
			// The folder is created by ExtractPackage before this worker starts.
			if (!rootFolder.Exists)
			{
				// Root folder doesn't exist
				return;
			}

			// Start extract
			using (var zipCompress = new ZipCompressedStream(mPackagePath, FileMode.Open))
			{
				// The extraction result becomes the worker result, and extraction progress goes to
				// CopyStreamProgress.
				doWorkEventArgs.Result = zipCompress.ExtractToExistingFolder(rootFolder, true, CopyStreamProgress, null);
			}
		}

		private void CopyStreamProgress(object sender, CopyStreamEventArgs args)
		{
            // A Quiet action is left as it is and no progress is shown.
            if (args.CopyFileAction == CopyFileAction.Quiet)
            {
                args.CopyFileAction = CopyFileAction.Quiet;
                return;
            }

            // This percentage covers the current file only, so the bar restarts for each file in
            // the package.
            var p = (int) (args.TotalBytesTransferred/(double) args.TotalFileSize*100);
			SetProgress(p);
		}

		/// <summary>
		/// Checks the QRing state
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mTimer_Tick(object sender, EventArgs e)
		{
			// Each tick starts a new worker, so a slow device query can overlap the next tick.
			var worker = new BackgroundWorker();
			worker.DoWork += stateWorker_DoWork;
			worker.RunWorkerAsync();
		}

		private void stateWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			QRingProgrammer.GetSerialNumber(mDevicePath);
			var mode = QRingProgrammer.GetDeviceMode(mDevicePath);

			// Once the device reports Mode, polling stops and GetDeviceInfo runs the full query
			// and update check again.
			if (mode == DeviceMode.Mode)
			{
				// Stop the timer
				mTimer.Tick -= mTimer_Tick;
				mTimer.Stop();
				GetDeviceInfo();
			}
		}

		#endregion

		#region Firmware

		private void mFirmware_OnProgress(object sender, long bytesDownloaded, long totalBytes, bool isDone, Exception ex)
		{
			// The progress bar is set directly inside a queued action rather than through
			// SetProgress.
			Dispatcher.BeginInvoke((Action)(() => progress.Value = (int)(bytesDownloaded * 100 / totalBytes)));

			// On a download error the exception is logged and reported, the update button is
			// hidden, and extraction is not started.
			if (ex != null)
			{
				// Problem downloading the file
				Dispatcher.BeginInvoke((Action)(() =>
				{
					var logger = new ClassLogger(LoggingLibrary.UpdateChanges, "UpdateChanges");
					logger.CreateLogEntry(ex, System.Reflection.MethodBase.GetCurrentMethod().Name,
						"An exception occurred downloading files in Updater Program", string.Empty);
					SetConnection(false);
					ExceptionReporter.ReportException(ex, string.Empty);
				}));
				return;
			}

			// Extraction is queued on the dispatcher so ExtractPackage runs on the UI thread.
			if (isDone)
			{
				// Update the detail
				SetStatus(LocaleSelector.GetValue("DeviceComplete"));
				SetDetails(LocaleSelector.GetValue("DeviceCompleteDetails"));

				// Start the background extraction
				Dispatcher.BeginInvoke((Action)(ExtractPackage));
			}
		    else if (mCancellation)
		    {
		        // The user has canceled.
                // Set canceled status
                SetStatus("Cancelled");
                SetDetails("Download cancelled by user");
                SetProgress(0);
		        // Setting Cancelled on UpdateCheck passes the user's cancel on to the download.
		        mUpdateCheck.Cancelled = true;
		    }
		}
		#endregion
	}
}
