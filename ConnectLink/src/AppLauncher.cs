/*
 * Main launcher window logic for managing jobspaces (workspaces), open job windows, capture-device
 * conflicts, registration login and the secondary windows. Workspace methods check a folder, then
 * build, move or convert a WorkSpace, and keep the shared Instance state in step: SaveFolder,
 * ArchiveFolder, WorkSpaceHelper.Workspaces, the JobSelector views and ActionHistory. The Show*
 * methods check whether they run on the UI thread. If not, they queue themselves on the Dispatcher
 * and return; otherwise they show and activate a window held in a field. Registration methods loop
 * through the login and account-creation dialogs until a final status is reached, then write the
 * result to the registration file. Drive-ejection methods close any job window whose folder is on
 * the drive before releasing it.
 */
using ConnectLink.Controls;
using ConnectLink.Hardware;
using ConnectLink.Windows;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.ActionHistory;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Hardware;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.JobTabs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Products;
using TaldaVo.ConnectLink.Common.Registration;
using TaldaVo.ConnectLink.Gui.Dialogs;
using TaldaVo.ConnectLink.Gui.Extensions;
using TaldaVo.ConnectLink.Gui.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace ConnectLink
{
    // Interaction logic for AppLauncher.xaml
    public partial class AppLauncher : Window, IDatabaseSerializable, IWorkspaceLoadProgress
    {

        #region Public Methods

        /// <summary>
        /// Moves every job, then every recycled job, from oldWs into newWs's folders. Name, type
        /// and all references are switched to newWs only after both moves succeed. Returns false at
        /// the first failed move, leaving jobs already moved in place. Also returns false when any
        /// later step throws; that exception is logged. Both workspaces' Recycled members are read
        /// here, so they are expected to be set.
        /// </summary>
        public bool MoveWorkspace(WorkSpace oldWs, WorkSpace newWs)
        {
            if (!JobAction.PerformJobAction(oldWs.Jobs, newWs.Location, ActionType.Move, Instance))
            {
                return false;
            }

            if (!JobAction.PerformJobAction(oldWs.Recycled.Jobs, newWs.Recycled.Location, ActionType.Move, Instance))
            {
                return false;
            }

            try
            {
                newWs.Name = oldWs.Name;
                newWs.Type = oldWs.Type;
                // Only Jobs and Archive workspaces are tied to the stored save and archive folder
                // settings; other types leave both unchanged.
                if (oldWs.Type == WorkspaceType.Jobs)
                {
                    Instance.SaveFolder = newWs.Location;
                }
                if (oldWs.Type == WorkspaceType.Archive)
                {
                    Instance.ArchiveFolder = newWs.Location;
                }
                // Compared by reference. Swapping keeps the import target and the default
                // workspace pointing at a workspace that stays in the list after oldWs is removed.
                if (_workSpaceHelper.ImportWorkSpace == oldWs)
                {
                    _workSpaceHelper.ImportWorkSpace = newWs;
                }
                if (_defaultWorkspace == oldWs)
                {
                    _defaultWorkspace = newWs;
                }
                Instance.JobSelector.SetSelectedTab(newWs.Location, Instance.JobSelector.ItemList);
                Instance.WorkSpaceHelper.Workspaces.Remove(oldWs);
                if (oldWs.Recycled != null)
                {
                    // Each old folder is deleted only when it has no files and no subfolders, so
                    // anything the moves left behind stays on disk. The recycle folder is checked
                    // first, then the workspace folder.
                    if (Directory.Exists(oldWs.Recycled.Location) && Directory.GetFiles(oldWs.Recycled.Location).Length == 0 && Directory.GetDirectories(oldWs.Recycled.Location).Length == 0)
                    {
                        Directory.Delete(oldWs.Recycled.Location);
                    }
                }
                if (Directory.Exists(oldWs.Location) && Directory.GetFiles(oldWs.Location).Length == 0 && Directory.GetDirectories(oldWs.Location).Length == 0)
                {
                    Directory.Delete(oldWs.Location);
                }
            }
            catch (Exception e)
            {
                // The same text is passed as both log messages, together with the exception and
                // the method name.
                string Message = string.Format("Error moving workspace.  Message = {0}.", e.Message);
                _logger.CreateLogEntry(e, "MoveWorkspace", Message, Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts the passed external jobspace back into a drive-based jobspace.
        /// </summary>
        /// <param name="ws">The external jobspace to convert.</param>
        /// <remarks>No action is taken if the passed jobspace is not an external jobspace.</remarks>
        public void ConvertJobSpaceToDrive(WorkSpace ws)
        {
            if (!ws.IsExternalLocation())
            {
                return;
            }

            // ShowSevereMessage returns the index of the chosen button, and only 0 (Yes)
            // continues; any other result cancels the conversion.
            if (Alert.ShowSevereMessage(GetWindow(this), LocaleSelector.GetValue("JobSpaceToDriveTitle"), LocaleSelector.GetValue("JobSpaceToDriveMessage"), "Yes", "No") != 0)
            {
                return;
            }

            // The executing assembly's name selects the per-application folder under which the
            // default Archive or Jobs directory is built.
            string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;

            // Pointing the localized JobArchive or Jobs setting back at the default application
            // folder replaces the external location for that workspace type. Other types skip this
            // step.
            if (ws.Type == WorkspaceType.Archive)
            {
                string archivePath = Utilities.GetApplicationDirectory(assemblyName, "Archive");
                _workSpaceHelper.SetPropertyValue(LocaleSelector.GetValue("JobArchive"), archivePath);
            }
            else if (ws.Type == WorkspaceType.Jobs)
            {
                string path = Utilities.GetApplicationDirectory(assemblyName, "Jobs");
                _workSpaceHelper.SetPropertyValue(LocaleSelector.GetValue("Jobs"), path);
            }

            // Tear-down order: the folder's workspace reference is dropped, then the workspace is
            // removed and logged in the action history. It is then taken out of the list, and the
            // recycled and import views are refreshed.
            WorkSpace.RemoveWorkSpaceReference(new DirectoryInfo(ws.Location));
            ws.RemoveWorkspace();
            Instance.ActionHistory.CreateRemoveJobSpace(ws);
            Instance.WorkSpaceHelper.Workspaces.Remove(ws);
            Instance.JobSelector.RefreshRecycledItems();
            Instance.JobSelector.RefreshImportItems();
        }

        /// <summary>
        /// Checks a folder as a new jobspace, loads it on a background worker while a nested
        /// dispatcher frame keeps the UI running, then registers it. An empty selectedDir opens a
        /// folder picker first. A cancelled picker, or any rejected location, returns null.
        /// Rejected locations are CD-ROM drives, unknown or rootless drives, and a folder that is
        /// already a workspace on that volume. So are a folder inside or containing another
        /// workspace, and a drive root the user declines.
        /// </summary>
        public WorkSpace AddWorkspace(string selectedDir)
        {
            if (string.IsNullOrEmpty(selectedDir))
            {
                selectedDir = FolderSelectDialog.ShowFolderSelectDialog(new WindowInteropHelper(this).Handle, LocaleSelector.Instance.Strings["SelectJobSpace"]);
            }

            if (string.IsNullOrEmpty(selectedDir))
            {
                return null;
            }

            //Actually get the drivestring (ex = c:\)
            string driveString = Path.GetPathRoot(selectedDir);

            // Set only when the chosen folder is a whole drive root and the user confirms using
            // it.
            bool IsRoot = false;

            //Get the drive info for the selected path
            DriveInfo drive = new DriveInfo(driveString);

            WorkSpace ws;
            // Any exception raised during these checks is reported with the NoDriveLetter message
            // instead of propagating.
            try
            {

                if (drive.DriveType == DriveType.CDRom)
                {
                    Alert.ShowMessage(this, "InvalidLocationTitle", string.Format(LocaleSelector.GetValue("CDDriveInvalid"), Path.GetPathRoot(selectedDir)));
                    return null;
                }

                if (drive.DriveType == DriveType.Unknown || drive.DriveType == DriveType.NoRootDirectory)
                {
                    Alert.ShowMessage(this, "InvalidLocationTitle", string.Format(LocaleSelector.GetValue("InvalidLocation"), selectedDir));
                    return null;
                }

                //Check if the selected folder is already a jobspace
                ws = _workSpaceHelper.LocationIsWorkspace(selectedDir, Utilities.GetVolumeId(drive.RootDirectory.FullName));
                if (ws != null)
                {
                    Alert.ShowMessage(this, "InvalidLocationTitle", string.Format(LocaleSelector.GetValue("LocationIsWorkspace"), selectedDir, ws.Name));
                    return null;
                }

                // DriveInfo.Name has a trailing separator (C:\), so only a path equal to the root
                // in that exact form counts as a root selection. The parent and child overlap
                // checks run only for non-root folders.
                if (drive.Name == selectedDir)
                {
                    // ShowMessage returns the button index; anything other than 0 (Yes) abandons
                    // the root selection.
                    if (Alert.ShowMessage(this, "RootAsDriveTitle", string.Format(LocaleSelector.GetValue("RootAsDriveMessage"), selectedDir), "Yes", "No") != 0)
                    {
                        return null;
                    }
                    IsRoot = true;
                }
                else
                {
                    //Check if the child isn't already in a jobpace
                    ws = _workSpaceHelper.ParentIsWorkspace(selectedDir);
                    if (ws != null)
                    {
                        Alert.ShowMessage(this, "InvalidLocationTitle", string.Format(LocaleSelector.GetValue("ParentIsWorkspace"), selectedDir, ws.Name));
                        return null;
                    }

                    ws = _workSpaceHelper.ChildIsWorkspace(selectedDir);
                    if (ws != null)
                    {
                        Alert.ShowMessage(this, "InvalidLocationTitle", string.Format(LocaleSelector.GetValue("ChildIsWorkspace"), selectedDir, ws.Name));
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                Alert.ShowMessage(this, "InvalidLocationTitle", string.Format(LocaleSelector.GetValue("NoDriveLetter"), selectedDir));
                AddWorkspace(null);
                return null;
            }

            // Before a whole drive becomes a jobspace, existing workspace references on it and
            // external workspaces registered on that drive are cleared.
            if (IsRoot)
            {
                WorkSpace.RemoveWorkSpaceReference(new DirectoryInfo(selectedDir));
                Instance.ExternalWorkspaceManager.RemoveWorkSpacesFromDrive(new DriveInfo(selectedDir));
            }

            // _loadingJobsProgress, _frame and _showProgress are fields, so the worker's
            // completion handler below reads and clears them.
            _loadingJobsProgress = new ProgressPopup(this);

            _loadingJobsProgress.Title = LocaleSelector.GetValue("LoadingJobs");
            _loadingJobsProgress.ShowCancelButton = false;
            _loadingJobsProgress.SetText(LocaleSelector.GetValue("LoadingJobs"));

            DirectoryInfo dir = new DirectoryInfo(selectedDir);

            //show loading progress window
            _frame = new DispatcherFrame();

            WorkSpace workspace = null;
            BackgroundWorker bgw = new BackgroundWorker();
            // Runs on a pool thread and builds the workspace from the folder, its name and the
            // volume id of its root.
            bgw.DoWork += (s, args) => args.Result = _workSpaceHelper.GetLocalWorkspace(dir, dir.Name, Utilities.GetVolumeId(Path.GetPathRoot(dir.FullName)));
            // Raised through the UI thread's synchronization context, which the nested frame keeps
            // pumping. A load error or a non-WorkSpace result leaves workspace null; the popup is
            // closed either way.
            bgw.RunWorkerCompleted += (s, args) =>
            {
                if (_loadingJobsProgress != null)
                {
                    _loadingJobsProgress.Close();
                }
                if (args.Error == null && args.Result is WorkSpace)
                {
                    workspace = (WorkSpace)args.Result;
                }
                _frame.Continue = false;
                _showProgress = false;
            };
            bgw.RunWorkerAsync(dir);

            Dispatcher.PushFrame(_frame);

            // The completion handler clears _showProgress, so the dialog opens here only if it was
            // set again after that point.
            if (_showProgress)
            {
                _loadingJobsProgress.ShowDialog();
            }
            _showProgress = false;

            // Registers the result with the helper on this window's dispatcher, refreshes
            // dependent views and records the creation in the action history before returning it.
            Instance.WorkSpaceHelper.AddWorkspace(workspace, this.Dispatcher);
            Instance.JobSelector.RefreshRecycledItems();
            Instance.JobSelector.RefreshImportItems();
            Instance.ActionHistory.CreateNewJobSpace(workspace);
            return workspace;
        }

        /// <summary>
        /// Only the first non-empty argument is acted on, because both branches end in break.
        /// "Auto_Launch_Squid" creates a new job only when the autostart preference is on and the
        /// driver path exists and is not reported broken. The video device must also be found. Any
        /// other value that is not "-jobfolder" and names no existing file or folder shows a
        /// job-not-found message.
        /// </summary>
        public void ParseCommandLineArguments(List<string> args)
        {
            if (args.Count == 0)
            {
                return;
            }
            foreach (String arg in args)
            {
                if (!String.IsNullOrEmpty(arg))
                {
                    if (arg == "Auto_Launch_Squid")
                    {
                        if (Utilities.SystemData.Preferences.AutostartSquid
                            && !String.IsNullOrEmpty(TroubleshootingUtilities.GetConexantDriverPath())
                            && !TroubleshootingUtilities.IsConexantDriverBroken()
                            && HardwareManager.Instance.FindSquidVideoDevice())
                        {
                            Instance.CreateNewJob();
                        }
                        break;
                    }
                    else if (arg != "-jobfolder" && !File.Exists(arg) && !Directory.Exists(arg))
                    {
                        Alert.ShowMessage(this, "JobNotFound", LocaleSelector.Instance.Strings["CouldNotFindJob"] + ": \"" + arg + "\".  " + LocaleSelector.Instance.Strings["PleaseSelectJobToLoad"]);
                    }
                    break;
                }
            }


        }

        /// <summary>
        /// Asks each open job window, in JobWindows order, to stop its recording.
        /// </summary>
        public void StopAllRecordings()
        {
            foreach (JobWindow jobWin in Instance.JobWindows)
            {
                jobWin.StopRecording();
            }
        }

        /// <summary>
        /// Clears device conflicts so that window can use captureDevice and audioDevice. For each
        /// other job window sharing either device, returns true early if that window's other device
        /// is no longer listed by the hardware manager. Otherwise asks (prompt) or checks whether
        /// it may release its devices, and if so sets it to none. Returns false as soon as any
        /// other window has an AudioImage. Otherwise returns the last conflict result, or true when
        /// no window conflicted.
        /// </summary>
        public bool CheckOpenControls(JobWindow window, VideoCaptureDevice captureDevice, AudioInputDevice audioDevice, bool prompt)
        {
            //You can only have one connection to each device.
            bool isValid = true;
            foreach (JobWindow jobWindow in this.JobWindows)
            {
                if (!jobWindow.Equals(window)) // Don't compare to self
                {
                    if (jobWindow.CurrentCapture == captureDevice || jobWindow.CurrentAudio == audioDevice)
                    {
                        // Copied into a local that the lambdas below capture.
                        JobWindow jobWin = jobWindow;
                        // Example: the other window has video selected, and its current audio
                        // device is missing from AudioInputDevices. It is treated as leaving one
                        // device free, so true is returned without asking.
                        if (jobWindow.CurrentCapture != jobWindow.HardwareSelector.videoNone && jobWin.CurrentAudio != null && HardwareManager.Instance.AudioInputDevices.Where(d => d == jobWin.CurrentAudio).ToArray().Length == 0)
                        {
                            //one is available, start that one
                            return true;
                        }

                        if (jobWindow.CurrentAudio != jobWindow.HardwareSelector.audioNone && jobWin.CurrentCapture != null && HardwareManager.Instance.VideoCaptureDevices.Where(d => d == jobWin.CurrentCapture).ToArray().Length == 0)
                        {
                            //one is available, start that one
                            return true;
                        }
                        // prompt chooses between asking the user and a silent check; the outcome
                        // replaces any earlier result.
                        isValid = prompt ? jobWindow.PromptControlChange() : jobWindow.CheckControlChange();
                        if (isValid)
                        {
                            jobWindow.SelectControlNone();
                        }
                    }
                    if (jobWindow.AudioImage != null)
                    {
                        return false;
                    }

                }
            }

            return isValid;
        }

        /// <summary>
        /// Folder paths are compared with ordinary string equality, so case or trailing-separator
        /// differences count as different folders.
        /// </summary>
        public bool IsJobFolderOpen(Job job)
        {
            return JobWindows.Any(win => win.Job.AbsoluteFolderPath == job.AbsoluteFolderPath);
        }

        public bool IsJobWindowOpen()
        {
            return JobWindows.Count > 0;
        }

        /// <summary>
        /// Called off the UI thread, the request is queued through the SetSettings delegate and the
        /// method returns at once; the window appears later.
        /// </summary>
        public void ShowSettingsWindow(SettingsWindow.TabItem tabSelection)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new SettingsWindow.SetSettings(ShowSettingsWindow), tabSelection);
                return;
            }
            _settingsWindow.Show();
            _settingsWindow.Activate();
            _settingsWindow.SetSelectedTab(tabSelection);
        }

        /// <summary>
        /// Same as the one-argument overload, then also selects selectedItem inside the chosen tab.
        /// </summary>
        public void ShowSettingsWindow(SettingsWindow.TabItem tabSelection, object selectedItem)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ShowSettingsWindow(tabSelection, selectedItem)));
                return;
            }
            _settingsWindow.Show();
            _settingsWindow.Activate();
            _settingsWindow.SetSelectedTab(tabSelection);
            _settingsWindow.SetSelectedItem(selectedItem);
        }

        /// <summary>
        /// Works as a login/logout toggle. When logged in and not forced, it logs out and saves the
        /// registration file. Otherwise it runs the login flow when forced or when stored info
        /// exists. With no stored info it calls itself with forceLoginWindow true, so the recursion
        /// is one level deep. UpdateLoginInfoDisplay runs at every level.
        /// </summary>
        public void EquipmentLogin(bool forceLoginWindow)
        {
            if (!forceLoginWindow && Instance.Registration.LoggedIn)
            {
                //Just log out and do not show the login window
                Instance.Registration.LoggedIn = false;
                Instance.Registration.Serialize(Utilities.RegistrationFullPath);
                Instance.ActionHistory.CreateRegistrationLogout();
            }
            else
            {
                if (forceLoginWindow || Instance.Registration.HasInfo)
                {
                    // Read before login changes HasInfo, so templates are refreshed only on the
                    // first registration.
                    bool ShowUpdateWindow = !Instance.Registration.HasInfo;

                    // Passing true means the dialog is handed a false auto-login flag whatever the
                    // stored setting is.
                    RegistrationInformation regInfo = ShowEquipmentLoginScreen(true);
                    Instance.Registration.SetRegInformation(regInfo);
                    if (Instance.Registration.LoggedIn)
                    {
                        Instance.ActionHistory.CreateRegistrationLogin(Instance.Registration.Contact.FullName);
                        Instance.JobSelector.RefreshEquipment();
                        if (ShowUpdateWindow)
                        {
                            Instance.JobSelector.RefreshTemplates();
                        }
                        Instance.UpdateHqVersionRegistration();
                        // Saved only after a successful login; a failed or cancelled attempt
                        // leaves the registration file unchanged.
                        Instance.Registration.Serialize(Utilities.RegistrationFullPath);
                    }
                }
                else
                {
                    EquipmentLogin(true);
                }
            }
            UpdateLoginInfoDisplay();
        }

        /// <summary>
        /// Starts from the registration file and returns it unchanged when there is no internet
        /// connection. Otherwise loops while status is New or Retry. New opens account creation and
        /// keeps the created record only if IsComplete; an incomplete one leaves status New, so
        /// login shows again. USER_SUCCESS takes the login result and marks it logged in. Any other
        /// status copies the dialog's selection, which ends the loop unless it is New or Retry.
        /// </summary>
        private RegistrationInformation ShowEquipmentLoginScreen(bool ignoreAuto)
        {
            RegistrationInformation regInfo = RegistrationInformation.Deserialize(Utilities.RegistrationFullPath);
            if (!Utilities.CheckInternetConnection.IsConnectedToInternet())
            {
                Alert.ShowMessage(this, LocaleSelector.GetValue("No_Internet"), LocaleSelector.GetValue("RegistrationConnection"));
                return regInfo;
            }

            while (regInfo.Selection.Status == RegStatus.New || regInfo.Selection.Status == RegStatus.Retry)
            {
                RegistrationInformation login = RegistrationLogin.Login(this, regInfo, !ignoreAuto && regInfo.AutoLogin);
                switch (login.Selection.Status)
                {
                    case RegStatus.New:
                        regInfo.Selection = login.Selection;
                        RegistrationInformation created = RegistrationCreate.ShowWindow(this, regInfo);
                        if (created != null && created.IsComplete)
                        {
                            regInfo = created;
                        }
                        break;
                    case RegStatus.USER_SUCCESS:
                        regInfo = login;
                        regInfo.LoggedIn = true;
                        break;
                    default:
                        regInfo.Selection = login.Selection;
                        break;
                }
            }
            return regInfo;
        }

        public void ShowContactsWindow()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(ShowContactsWindow));
                return;
            }
            _contactsWindow.Show();
            _contactsWindow.Activate();
        }

        /// <summary>
        /// A visible update window is only brought forward; a hidden one is closed and discarded. A
        /// visible squid update window is also just brought forward. Otherwise model "lt1000",
        /// compared in lower case, shows the squid window. Any other product, or null, gets a new
        /// UpdateInstructionWindow built with the registration's product types.
        /// </summary>
        public void ShowUpdateWindow(Product p)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ShowUpdateWindow(p)));
                return;
            }
            if (_updateWindow != null)
            {
                if (_updateWindow.IsVisible)
                {
                    _updateWindow.Show();
                    _updateWindow.Activate();
                    return;
                }
                _updateWindow.Close();
                _updateWindow = null;
            }
            if (_squidUpdateWindow.IsVisible)
            {
                _squidUpdateWindow.Show();
                _squidUpdateWindow.Activate();
                return;
            }

            if (p != null)
            {
                var model = p.ProductType.Model.ToLower();
                if (model == "lt1000")
                {
                    _squidUpdateWindow.Show();
                    _squidUpdateWindow.Activate();
                    return;
                }
                if (_updateWindow != null)
                {
                    _updateWindow.Close();
                    _updateWindow = null;
                }
                _updateWindow = new ConnectLink.Instruction.UpdateInstructionWindow(p, _regInformation.ProductTypes);
                _updateWindow.Show();
                _updateWindow.Activate();
            }
            else
            {
                if (_updateWindow != null)
                {
                    _updateWindow.Close();
                    _updateWindow = null;
                }
                _updateWindow = new ConnectLink.Instruction.UpdateInstructionWindow(null, _regInformation.ProductTypes);
                _updateWindow.Show();
                _updateWindow.Activate();
            }
        }

        /// <summary>
        /// Adds the product picked in the AddProduct dialog to the local registration. It then
        /// sends a registration request with the stored email and password. A cancelled dialog
        /// returns with no change.
        /// </summary>
        public void AddEquipment()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(AddEquipment));
                return;
            }
            Product product = AddProduct.ShowWindow(this, _regInformation.ProductTypes);
            if (product == null)
            {
                return;
            }
            _regInformation.AddProduct(product);
            RegConnection.ProductRegister(product, _regInformation.Contact.EmailAddress, _regInformation.Password);
        }

        /// <summary>
        /// Returns without sending when not logged in or when p is null. Also returns when the
        /// registration list already has a product with the same serial and model that is marked
        /// registered. Otherwise sends the registration request.
        /// </summary>
        public void RegisterProduct(Product p)
        {
            if (!AppLauncher.Instance.Registration.LoggedIn || p == null)
            {
                return;
            }
            if (AppLauncher.Instance.Registration.ProductList.Any
                (           prod => prod.Serial == p.Serial &&
                            prod.ProductType.Model == p.ProductType.Model
                            && prod.Registered)
            ) { return; }
            AppLauncher.Instance.RegConnection.ProductRegister(p, AppLauncher.Instance.Registration.Contact.EmailAddress, AppLauncher.Instance.Registration.Password);
        }
        /// <summary>
        /// Owner is set on every call; an already visible manager is only activated rather than
        /// shown again.
        /// </summary>
        public void ShowJobGroupManager()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(ShowJobGroupManager));
                return;
            }
            _jobGroupManager.Owner = this;
            if (_jobGroupManager.IsVisible)
            {
                _jobGroupManager.Activate();
                return;
            }
            _jobGroupManager.Show();
            _jobGroupManager.Activate();
        }

        /// <summary>
        /// The jobspace is assigned before the visibility check, so an already open properties
        /// window switches to wrk.
        /// </summary>
        public void ShowJobGroupProperties(WorkSpace wrk)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ShowJobGroupProperties(wrk)));
                return;
            }
            _jobspaceProperties.Owner = this;
            _jobspaceProperties.Jobspace = wrk;
            if (_jobspaceProperties.IsVisible)
            {
                _jobspaceProperties.Activate();
                return;
            }
            _jobspaceProperties.Show();
            _jobspaceProperties.Activate();
        }

        /// <summary>
        /// As with the jobspace properties, the job is assigned first, so an open window switches
        /// to the new job.
        /// </summary>
        public void ShowJobProperties(Job job)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => this.ShowJobProperties(job)));
                return;
            }
            _jobProperties.Owner = this;
            _jobProperties.Job = job;
            if (_jobProperties.IsVisible)
            {
                _jobProperties.Activate();
                return;
            }
            _jobProperties.Show();
            _jobProperties.Activate();
        }

        /// <summary>
        /// A minimized launcher is restored to Normal before it is shown and activated.
        /// </summary>
        public void ShowAppWindow()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(ShowAppWindow));
                return;
            }
            if (WindowState == WindowState.Minimized)
            {
                WindowState = System.Windows.WindowState.Normal;
            }
            Show();
            Activate();
        }

        /// <summary>
        /// Checks if our jobs are using the drive that is being ejected, closes jobs if it needs to.
        /// </summary>
        /// <param name="drive">Drive we are ejecting (normal, external dvd drive)</param>
        /// <returns>True if our AppLauncher got all the locks it needs, False if it didn't.</returns>
        /// <exception cref="ArgumentNullException">If the drive passed in is null</exception>
        public bool SoftEjectDrive(DriveInfo drive)
        {
            if (drive == null)
            {
                throw new ArgumentNullException();
            }
            // Drives not tracked in NormalDrives need no locks here, so the eject is allowed at
            // once.
            if (!HardwareManager.NormalDrives.Contains(drive))
            {
                return true;
            }
            // Button index 1 is No, which refuses the eject.
            if (Alert.ShowMessage(this, LocaleSelector.Instance.Strings["EjectingDrive"] + " '" + drive.Name + "'", LocaleSelector.Instance.Strings["EjectWarning"],
        "Yes", "No") == 1)
            {
                return false;
            }

            // A job is using our drive.. Since we are dealing in soft ejection, we will nicely try to eject our drive
            // meaning that we will try to show any job windows using this drive and ask the user to close each one manually.
            var driveSpecifier = drive.Name.ToLowerInvariant();
            // A job matches when its folder path starts with the drive name, both in lower case;
            // for example E:\ matches e:\jobs\site1. Each matching window is activated and must
            // close. The first window that refuses ends the method with false, and windows already
            // closed stay closed.
            foreach (var jobWindow in JobWindows)
            {
                if (jobWindow.Job.AbsoluteFolderPath.ToLower().StartsWith(driveSpecifier))
                {
                    var newWin = jobWindow;
                    jobWindow.Dispatcher.BeginInvoke(new Action(() => newWin.Activate()));
                    if (!jobWindow.CloseJobWindow())
                    {
                        return false;
                    }
                }
            }

            // Understood, we have all the locks we need!
            if (HardwareManager.NormalDrives.Contains(drive))
            {
                HardwareManager.NormalDrives.Remove(drive);
            }

            return true;
        }

        /// <summary>
        /// Checks if our jobs are using the drive that is being ejected, closes jobs if it needs to.
        /// </summary>
        /// <param name="drive">Drive we are ejecting (normal, external dvd drive)</param>
        /// <returns>True if our AppLauncher got all the locks it needs, False if it didn't.</returns>
        /// <exception cref="ArgumentNullException">If the drive passed in is null</exception>
        public bool HardEjectDrive(DriveInfo drive)
        {
            // Delegates to SoftEjectDrive and passes its result through unchanged.
            if (!SoftEjectDrive(drive))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns the selected job-selector tab into an inline edit box. Only workspace, external
        /// jobspace, products, saved values, recycling and import tabs qualify, and product tabs
        /// only while logged in. The current text goes to _lastName, the display TextBlock is
        /// hidden, and the rename TextBox is shown and focused. Key-up and focus-loss handlers are
        /// then attached.
        /// </summary>
        public void EnableRenameWorkspace()
        {
            _renamingWorkspace = true;
            TreeViewItem item = JobSelector.Tabs.ContainerFromItem(MainContent.SelectedTab);

            if (item == null || !(item.DataContext is JobTabView)) return;
            if (((JobTabView)item.DataContext).Type != TabType.Workspace
                && ((JobTabView)item.DataContext).Type != TabType.ExternalJobSpace
                && ((JobTabView)item.DataContext).Type != TabType.Products
                && ((JobTabView)item.DataContext).Type != TabType.SavedValues
                && ((JobTabView)item.DataContext).Type != TabType.RecyclingDirectory
                && ((JobTabView)item.DataContext).Type != TabType.ImportCan) return;
            if (((JobTabView)item.DataContext).ContentData is Product && !Registration.LoggedIn) return;

            // Both named template parts must be found; if either is missing nothing changes.
            TextBox control = GetChild<TextBox>(item, "tbRename");
            TextBlock block = GetChild<TextBlock>(item, "tbDisplay");

            if (control == null || block == null)
            {
                return;
            }

            _lastName = block.Text;
            control.Visibility = Visibility.Visible;
            block.Visibility = Visibility.Collapsed;
            control.Focus();
            control.KeyUp += tbRename_KeyUp;
            control.LostKeyboardFocus += tbRename_LostKeyboardFocus;

        }

        /// <summary>
        /// A failure to start the URL is traced and shown to the user instead of propagating.
        /// </summary>
        public void LaunchUrl(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                Alert.ShowMessage(this, "Error", LocaleSelector.Instance.Strings["LaunchBrowserError"] + url);
            }
        }

        #endregion  Public Methods

        #region Separated Methods

        /// <summary>
        /// Builds a new, unsaved job inside ws. The default folder name is the current local time
        /// in yyyy-MM-dd@HH-mm-ss form. When naming is on and a name is entered, the cleaned name
        /// becomes the folder name and the raw name the job name. An empty entry keeps the
        /// timestamp and the passed jobName.
        /// </summary>
        DatabaseJob CreateJobFromPath(WorkSpace ws, string jobName, bool isLive)
        {
            string tempName = DateTime.Now.ToString("yyyy-MM-dd@HH-mm-ss");
            if (Utilities.SystemData.Preferences.NameNewJobs)
            {
                var name = StringEntryWindow.ShowWin(this, LocaleSelector.Instance.Strings["Enter_JobNameTitle"], LocaleSelector.Instance.Strings["Enter_JobName"]);
                if (!string.IsNullOrEmpty(name))
                {
                    tempName = Utilities.CleanupFileName(name, "_");
                    jobName = name;
                }
            }

            string path = Path.Combine(ws.Location, tempName);

            // An existing folder of that name is replaced by a name from GetCopyFolderName, so two
            // jobs created in the same second do not share a folder.
            if (new DirectoryInfo(path).Exists)
            {
                path = Utilities.GetCopyFolderName(path, string.Empty);
            }

            // Display precision, units and bookmark sorting come from the current preferences;
            // SetJobDefaults then applies the remaining defaults.
            DatabaseJob job = new DatabaseJob(path, jobName)
            {
                WorkSpace = ws,
                WorkSpaceLocation = ws.Location,
                IsLiveJob = isLive,
                DistanceDisplayPrecision = Utilities.SystemData.Preferences.DecimalPrecision,
                DistanceDisplayUnits = Utilities.SystemData.Preferences.DisplayUnits,
                SortType = Utilities.SystemData.Preferences.BookmarkSortingType
            };
            Utilities.SetJobDefaults(job);

            return job;
        }

        #endregion Separated Methods
    }
}
