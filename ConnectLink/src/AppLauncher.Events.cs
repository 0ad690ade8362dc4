/*
 * Event handlers, command bindings and helpers for the main launcher window, which is also the
 * app's single shared instance reached through Instance. Startup runs from mainContent_Loaded,
 * which logs in to or queries the registration service; the replies come back through
 * _regConnection_OnResponseComplete and update the product list, the equipment view and the saved
 * registration file. The CanExecute handlers decide from the selected tab, the selected jobs and
 * the attached hardware whether each menu command is enabled. Shutdown is split between OnClosing,
 * which may cancel the close, and OnClosed, which saves state and tears down child windows,
 * subscriptions and the hardware manager.
 */
namespace ConnectLink
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Markup;
	using SyviVex.Uploader;
	
	
	/// <summary>
	/// AppLauncher
	/// </summary>
	public partial class AppLauncher : System.Windows.Window, TaldaVo.ConnectLink.Common.Database.IDatabaseSerializable, TaldaVo.ConnectLink.Common.JobLocation.IWorkspaceLoadProgress
	{
		/// <summary>
		/// Determine if this job has any active or waiting uploads
		/// </summary>
		/// <param name="j">Job to check</param>
		/// <returns>If the job has any uploads, true is returned, else false.</returns>
		public bool JobHasUploads(TaldaVo.ConnectLink.Common.Jobs.Job j)
		{
			// Scans every task known to the API client, not only those started from this window,
			// so an upload started earlier still blocks actions on the job.
			foreach (TorveZo.Hqx.Service.WebApi.Client.ClientTask ct in Instance.ApiClient.Tasks)
			{
				if ((ct.Task is TorveZo.Hqx.Service.WebApi.DataModels.YouTubeUploadTask))
				{
					TorveZo.Hqx.Service.WebApi.DataModels.YouTubeUploadTask uploadTask = ((TorveZo.Hqx.Service.WebApi.DataModels.YouTubeUploadTask)(ct.Task));
					// A task belongs to the job when its upload file path is exactly equal
					// (case-sensitive string equality) to the video path of any bookmark in the
					// job.
					if (j.AllBookmarks.Any(b => (b.VideoFilePath == uploadTask.StartData.FilePath)))
					{
						// Paused, Queued, Running, Warning and Failed all count as outstanding, so
						// a failed upload still ties up the job; any other status is treated as
						// finished and the scan moves on.
						if (((ct.Task.Status == TorveZo.Hqx.Service.WebApi.DataModels.TaskStatusCode.Paused) 
									|| ((ct.Task.Status == TorveZo.Hqx.Service.WebApi.DataModels.TaskStatusCode.Queued) 
									|| ((ct.Task.Status == TorveZo.Hqx.Service.WebApi.DataModels.TaskStatusCode.Running) 
									|| ((ct.Task.Status == TorveZo.Hqx.Service.WebApi.DataModels.TaskStatusCode.Warning) 
									|| (ct.Task.Status == TorveZo.Hqx.Service.WebApi.DataModels.TaskStatusCode.Failed))))))
						{
							// The first outstanding upload is enough; the rest of the tasks are
							// not examined.
							return true;
						}
					}
				}
			}
			// Reached when no task matches the job, including when the task list is empty.
			return false;
		}

		/// <summary>
		/// Attempt to find an element candidate in the visual tree
		/// </summary>
		/// <param name="parent">Starting node</param>
		/// <param name="childName">Child element name</param>
		/// <typeparam name="T">Type of candidate that we are searching for</typeparam>
		/// <returns>Returns null if nothing is found</returns>
		private T GetChild<T>(DependencyObject parent, string childName) where T : DependencyObject
		{
			// Ends the recursion; it also makes a null container from the caller give null instead
			// of throwing.
			if (parent == null)
			{
				return null;
			}
			T foundChild = null;
			// Depth-first search: each child is checked in order, and a child that is not of type
			// T is searched recursively before its next sibling is checked.
			int numberOfChildren = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
			for (int i = 0; i < numberOfChildren; i++)
			{
				DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
				T candidate = child as T;
				if (candidate == null)
				{
					// The recursive result is only returned if non-null; otherwise the loop
					// continues to the next sibling.
					foundChild = this.GetChild<T>(child, childName);
					if ((foundChild != null))
					{
						break;
					}
					continue;
				}
				// With a name given, a child of type T whose Name differs is skipped without
				// searching its descendants, so a matching element nested inside another T is
				// never found.
				if (!string.IsNullOrEmpty(childName))
				{
					FrameworkElement frameworkElement = child as FrameworkElement;
					// Only a FrameworkElement has a Name, so a T that is a plain DependencyObject
					// can never match a named search.
					if ((frameworkElement != null && frameworkElement.Name == childName))
					{
						foundChild = ((T)(child));
						break;
					}
					continue;
				}
				// With a null or empty name, the first T in depth-first order is returned; for
				// example a Grid holding a Border with a TextBox inside yields that TextBox when T
				// is TextBox.
				foundChild = ((T)(child));
				break;
			}
			return foundChild;
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			// Effects is reset to None before passing it on, so the helper is always shown that
			// this window accepts no drop.
			e.Effects = DragDropEffects.None;
			TaldaVo.ConnectLink.Gui.DragDrop.WpfExtensions.DropTargetHelper.DragEnter(this, e.Data, e.GetPosition(this), e.Effects);
			// Marking the event handled stops it routing further before the base class handler
			// runs.
			e.Handled = true;
			base.OnDragEnter(e);
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			e.Effects = DragDropEffects.None;
			TaldaVo.ConnectLink.Gui.DragDrop.WpfExtensions.DropTargetHelper.DragOver(e.GetPosition(this), e.Effects);
			e.Handled = true;
			base.OnDragOver(e);
		}

		protected override void OnDragLeave(DragEventArgs e)
		{
			TaldaVo.ConnectLink.Gui.DragDrop.WpfExtensions.DropTargetHelper.DragLeave(e.Data);
			e.Handled = true;
			base.OnDragLeave(e);
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// A running update keeps the app open: the update window is brought forward and the
			// close is cancelled, and the remaining shutdown steps below are not reached.
			if ((_updateWindow != null && _updateWindow.IsUpdating))
			{
				_updateWindow.Show();
				_updateWindow.Activate();
				e.Cancel = true;
				return;
			}
			if ((_squidUpdateWindow != null && _squidUpdateWindow.IsUpdating))
			{
				_squidUpdateWindow.Show();
				_squidUpdateWindow.Activate();
				e.Cancel = true;
				return;
			}
			// Job windows are asked to close only for a user close, and only when the settings
			// window exists; if any refuses, the close is cancelled and nothing below is
			// unsubscribed.
			if (!_systemClose && _settingsWindow != null)
			{
				if (!CloseAllJobWindows())
				{
					e.Cancel = true;
					base.OnClosing(e);
					return;
				}
			}
			// Unsubscribing here means registration replies that arrive while the window is
			// closing are no longer handled.
			RegConnection.OnResponseComplete -= this._regConnection_OnResponseComplete;
			foreach (TaldaVo.ConnectLink.Common.ActionHistory.ActionItem actionItem in ActionHistory.History)
			{
				actionItem.ForceUnwireActions();
			}
			// Handlers on each client task are removed before the client is stopped, so status and
			// completion events fired during Stop do not reach this window.
			if ((mApiClient != null))
			{
				mApiClient.OnTaskAdded -= this.mApiClient_OnTaskAdded;
				foreach (TorveZo.Hqx.Service.WebApi.Client.ClientTask myTask in mApiClient.Tasks)
				{
					myTask.OnStatusEvent -= this.myTask_OnStatusEvent;
					myTask.OnCompletion -= this.myTask_OnCompletion;
				}
				mApiClient.Stop();
			}
			// On a logoff or shutdown close (set in SystemEvents_SessionEnding) the method returns
			// without calling the base OnClosing.
			if (_systemClose)
			{
				return;
			}
			base.OnClosing(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			// Each child window is closed and its field cleared; ForceClose is used on the windows
			// that have it, while the update window gets a plain Close.
			if (_updateWindow != null)
			{
				_updateWindow.Close();
			}
			_updateWindow = null;
			if (_squidUpdateWindow != null)
			{
				_squidUpdateWindow.ForceClose();
			}
			_squidUpdateWindow = null;
			if (_settingsWindow != null)
			{
				_settingsWindow.ForceClose();
			}
			_settingsWindow = null;
			if (_contactsWindow != null)
			{
				_contactsWindow.ForceClose();
			}
			_contactsWindow = null;
			if (_jobGroupManager != null)
			{
				_jobGroupManager.ForceClose();
			}
			_jobGroupManager = null;
			if (_jobspaceProperties != null)
			{
				_jobspaceProperties.ForceClose();
			}
			_jobspaceProperties = null;
			if (_jobProperties != null)
			{
				_jobProperties.ForceClose();
			}
			_jobProperties = null;
			if (_externalWorkspaceManager != null)
			{
				_externalWorkspaceManager.StopQueue();
			}
			// Registration data is written to its file before the database settings are saved, and
			// the action history is written last, after the system event subscriptions are
			// removed.
			if (_regInformation != null)
			{
				_regInformation.Serialize(TaldaVo.ConnectLink.Common.Utilities.RegistrationFullPath);
			}
			TaldaVo.ConnectLink.Common.Database.SqliteDatabaseConnection.Instance.SaveApplcationSettings(this);
			TaldaVo.ConnectLink.Common.Database.SqliteDatabaseConnection.Instance.SaveApplcationSettings(AppLauncher.Instance.WorkSpaceHelper);
			TaldaVo.ConnectLink.Common.Database.SqliteDatabaseConnection.Instance.SaveApplcationSettings(AppLauncher.Instance.JobSelector);
			// Called without a null check, so _hardwareManager must have been created before the
			// window can close.
			_hardwareManager.Dispose();
			Microsoft.Win32.SystemEvents.PowerModeChanged -= this.SystemEvents_PowerModeChanged;
			Microsoft.Win32.SystemEvents.SessionEnding -= this.SystemEvents_SessionEnding;
			this.MainContent.Loaded -= this.mainContent_Loaded;
			AppLauncher.Instance.ActionHistory.WriteHistory(System.IO.Path.Combine(TaldaVo.ConnectLink.Common.Utilities.LoggingPath, TaldaVo.ConnectLink.Common.Utilities.EventLogFileName));
			base.OnClosed(e);
		}

		private void mainContent_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Command-line arguments are parsed first, before the registration connection and
				// the external workspaces are set up.
				this.ParseCommandLineArguments(EntryPoint.CommandArgs);
				this._regConnection = new TaldaVo.ConnectLink.Common.Registration.RegistrationConnection(TaldaVo.ConnectLink.Common.Utilities.RegistrationAddress);
				// The response handler is attached before any request is sent, so no reply from
				// the login or product request below can be missed.
				RegConnection.OnResponseComplete += this._regConnection_OnResponseComplete;
				// Only login automatically when auto-login is set, a password is stored and the internet is reachable.
				if (this._regInformation.AutoLogin && !string.IsNullOrEmpty(this._regInformation.Password) && TaldaVo.ConnectLink.Common.Utilities.CheckInternetConnection.IsConnectedToInternet())
				{
					this._regConnection.UserLogin(this._regInformation.Contact.EmailAddress, this._regInformation.Password);
				}
				else
				{
					// Without an automatic login the saved registration file is read, and the
					// product list is only requested when online.
					TaldaVo.ConnectLink.Common.Registration.RegistrationInformation.Deserialize(TaldaVo.ConnectLink.Common.Utilities.RegistrationFullPath);
					if (TaldaVo.ConnectLink.Common.Utilities.CheckInternetConnection.IsConnectedToInternet())
					{
						RegConnection.GetProducts();
					}
				}
				this._externalWorkspaceManager.CreateExternalWorkspaces();
				this._stopWatch.Stop();
				TimeSpan ts = this._stopWatch.Elapsed;
				// The elapsed time is shown as hours:minutes:seconds.hundredths; for example 1,234
				// ms gives Milliseconds 234, divided by 10 is 23, printed as 00:00:01.23.
				this._logger.CreateLogEntry(TaldaVo.Common.ErrorSeverity.Informational, "mainContent_Loaded", string.Format("App startup took {0}", (string.Format("{0:00}:{1:00}:{2:00}.{3:00}", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds / 10))), "");
			}
			catch (Exception ex)
			{
				// Any startup failure shows its message and shuts the application down.
				TaldaVo.ConnectLink.Gui.Windows.Alert.ShowMessage(this, "Error", ex.Message);
				Application.Current.Shutdown();
			}
				// This block is outside the try, so it runs after a successful startup and also
				// after the catch above has requested shutdown.
				if (this._tryService)
				{
					if (TaldaVo.ConnectLink.Common.Utilities.ServiceRunning("TorveZo.Hqx.Service.exe") == false)
					{
						// A result of 0 pairs with the first button label, "Yes", which is the
						// only answer that retries the service.
						if (TaldaVo.ConnectLink.Gui.Windows.Alert.ShowMessage(this, TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("StartService_Title"), TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("StartService_Message"), new string[] {
									"Yes",
									"No"}) == 0)
						{
							this.RetryService();
						}
					}
				}
			}
        /// <summary>
        /// Quick method to call to add *this* product type if possible on registration re-login
        /// </summary>
        public void UpdateHqVersionRegistration()
        {
            // Finds this machine's own registered product: the model must equal the HQ model
            // constant and the serial must equal the local serial, both compared in lower case.
            foreach (TaldaVo.ConnectLink.Common.Products.Product p in this._regInformation.ProductList)
            {
                if (p.Registered && ((p.ProductType.Model.ToLower() == TaldaVo.ConnectLink.Common.Utilities.HqProductModel) && (p.Serial.ToLower() == TaldaVo.ConnectLink.Common.Utilities.SystemData.SerialNumber.Serial.ToLower())))
                {
                    // The local instance name follows the server-side nickname on every call, even
                    // when the version does not change.
                    TaldaVo.ConnectLink.Common.Utilities.SystemData.SerialNumber.InstanceName = p.Nickname;
                    if ((System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString().ToLower() != p.SoftwareVersion.ToLower()))
                    {
                        p.SoftwareVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
                        RegConnection.UpdateProduct(p, _regInformation.Contact.EmailAddress, _regInformation.Password);
                    }
                }
            }
        }
		private void _regConnection_OnResponseComplete(object obj, TaldaVo.ConnectLink.Common.Registration.RegistrationArgs args)
		{
			// Only the success and serial cases set refresh; the default error case records a
			// message and returns before the equipment refresh and the save.
			bool refresh = false;
			TaldaVo.ConnectLink.Common.RegStatus status = args.Message;
			switch (status)
			{
				case TaldaVo.ConnectLink.Common.RegStatus.USER_SUCCESS:
					refresh = true;
					TaldaVo.ConnectLink.Common.Registration.RegistrationInformation info = args.Data as TaldaVo.ConnectLink.Common.Registration.RegistrationInformation;
					if (info != null)
					{
						// The server reply carries no password or login preferences, so they are
						// copied over from the current registration before it is replaced.
						info.Password = this._regInformation.Password;
						info.RememberLogin = this._regInformation.RememberLogin;
						info.AutoLogin = this._regInformation.AutoLogin;
						info.LoggedIn = true;
						AppLauncher.Instance.ActionHistory.CreateRegistrationLogin(this._regInformation.Contact.FullName);
					}
					if (info != null)
					{
						info.UpdateProductTypeChanges();
						AppLauncher.Instance.Registration.SetRegInformation(info);
					}
                    //Silently update DraraRio HQ registration to server if necessary -- our registration needs to match the running version!
                    UpdateHqVersionRegistration();
					break;
				case TaldaVo.ConnectLink.Common.RegStatus.PRODUCTS_SUCCESS:
					refresh = true;
					// Only the product types from the reply are kept; the rest of the current
					// registration stays as it was.
					TaldaVo.ConnectLink.Common.Registration.RegistrationInformation currentInfo = args.Data as TaldaVo.ConnectLink.Common.Registration.RegistrationInformation;
					if (currentInfo != null)
					{
						AppLauncher.Instance.Registration.ProductTypes = currentInfo.ProductTypes;
						AppLauncher.Instance.Registration.UpdateProductTypeChanges();
					}
					break;
				case TaldaVo.ConnectLink.Common.RegStatus.SERIAL_REGISTERED:
					{
						refresh = true;
						TaldaVo.ConnectLink.Common.Products.Product product = args.Data as TaldaVo.ConnectLink.Common.Products.Product;
						TaldaVo.ConnectLink.Common.Products.Product productFromList = null;
						// idx counts list positions so the matching entry can be removed by index;
						// it is only used when a match was found.
						int idx = -1;
						foreach (TaldaVo.ConnectLink.Common.Products.Product item in this._regInformation.ProductList)
						{
							idx += 1;
							if (((product != null) && ((item.ProductType.Model == product.ProductType.Model) && (item.Serial == product.Serial))))
							{
								productFromList = item;
								break;
							}
						}
						if ((productFromList != null))
						{
							// Removal and re-add are both queued to the UI thread with BeginInvoke
							// at the same priority, so they run in queue order: for list [A, B, C]
							// with B matching, idx is 1, B is removed, then the new product is
							// appended, giving [A, C, B'].
							this.Dispatcher.BeginInvoke(new Action(delegate()
							{
								this._regInformation.ProductList.RemoveAt(idx);
							}));
						}
						this.Dispatcher.BeginInvoke(new Action(delegate()
						{
							this._regInformation.ProductList.Add(product);
						}));
						if (product != null)
						{
							// Registration is logged to the action history with a "nickname -
							// product type name" label.
							AppLauncher.Instance.ActionHistory.CreateEquipmentAddProduct(string.Format("{0} - {1}", product.Nickname, product.ProductType.Name), product);
						}
						break;
					}
				case TaldaVo.ConnectLink.Common.RegStatus.SERIAL_UPDATED:
				case TaldaVo.ConnectLink.Common.RegStatus.SERIAL_NICKNAME_UPDATED:
				{
					refresh = true;
					TaldaVo.ConnectLink.Common.Products.Product product = args.Data as TaldaVo.ConnectLink.Common.Products.Product;
					TaldaVo.ConnectLink.Common.Products.Product productFromList = null;
					int idx = -1;
					// This case searches Registration.ProductList rather than
					// _regInformation.ProductList used in the registered case.
					foreach (TaldaVo.ConnectLink.Common.Products.Product item in Registration.ProductList)
					{
						idx++;
						if (product != null && item.ProductType.Model == product.ProductType.Model &&
							item.Serial == product.Serial)
						{
							productFromList = item;
							// When the updated product is this machine, its nickname becomes the
							// local instance name at once, on the calling thread.
							if (item.Serial.ToLower() == TaldaVo.ConnectLink.Common.Utilities.SystemData.SerialNumber.Serial.ToLower())
							{
								TaldaVo.ConnectLink.Common.Utilities.SystemData.SerialNumber.InstanceName = item.Nickname;
							}
							break;
						}
					}
					if (productFromList != null)
					{
						// As with registration, the old entry is removed by index and the updated
						// one appended, both queued on the UI thread.
						Dispatcher.BeginInvoke(new Action(() => Registration.ProductList.RemoveAt(idx)));
					}
					Dispatcher.BeginInvoke(new Action(() => Registration.ProductList.Add(product)));
					if (product != null)
					{
						ActionHistory.CreateEquipmentEditProduct($"{product.Nickname} - {product.ProductType.Name}", product);
					}
				}
				break;
				case TaldaVo.ConnectLink.Common.RegStatus.SERIAL_UNREGISTERED:
				{
					// Only the history entry is written here; the list change is not made in this
					// case, and the equipment view is refreshed below.
					refresh = true;
					TaldaVo.ConnectLink.Common.Products.Product product = args.Data as TaldaVo.ConnectLink.Common.Products.Product;
					if (product != null)
					{
						ActionHistory.CreateEquipmentRemoveProduct($"{product.Nickname} - {product.ProductType.Name}", product);
					}
					break;
				}
				default:
				{
					TaldaVo.ConnectLink.Common.Registration.RegistrationMessage msg;
					// Errors tied to a product carry its serial in the message; other errors carry
					// only the status.
					if (args.Data is TaldaVo.ConnectLink.Common.Products.Product)
					{
						msg = new TaldaVo.ConnectLink.Common.Registration.RegistrationMessage(
								((TaldaVo.ConnectLink.Common.Products.Product) args.Data).Serial, status);
						AppLauncher.Instance.ActionHistory.CreateEquipmentError(msg.Message, args.Data);
					}
					else
					{
						msg = new TaldaVo.ConnectLink.Common.Registration.RegistrationMessage(status);
						AppLauncher.Instance.ActionHistory.CreateEquipmentError(msg.Message);
					}
					// Sets the error message as the registration view's selection, so it can be
					// shown.
					Registration.Selection = msg;
					break;
				}
			}
			if (refresh == false)
			{
				return;
			}
			// The equipment list is rebuilt, the registration saved to its file and the login
			// display updated, in that order.
			JobSelector.RefreshEquipment();
			AppLauncher.Instance.Registration.Serialize(TaldaVo.ConnectLink.Common.Utilities.RegistrationFullPath);
			UpdateLoginInfoDisplay();
		}

		private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
		{
			// The non-short-circuit | gives the same result as || here; only logoff and system
			// shutdown trigger the close steps.
			if ((e.Reason == Microsoft.Win32.SessionEndReasons.Logoff | e.Reason == Microsoft.Win32.SessionEndReasons.SystemShutdown))
			{
				// Setting this first makes OnClosing skip the job-window close prompt and the base
				// call when the app is closed by the session ending.
				_systemClose = true;
				StopAllRecordings();
				// A job window that refuses to close cancels the session end itself.
				if (!CloseAllJobWindows())
				{
					e.Cancel = true;
				}
			}
		}

		private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
		{
			_logger.CreateLogEntry(TaldaVo.Common.ErrorSeverity.Informational, "AppLauncher.SystemEvents_PowerModeChanged", "PowerMode set to " + e.Mode, "PowerMode set to " + e.Mode);
			// Only Suspend acts; recordings are stopped before the job windows are saved. Resume
			// and other mode changes are just logged.
			if ((e.Mode == Microsoft.Win32.PowerModes.Suspend))
			{
				StopAllRecordings();
				SaveAllJobWindows();
			}
		}

		/// <summary>
		/// Will load assemblies that WindowsFormsHost components are dependent upon
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="args">Event args</param>
		/// <returns>The assembly that was found.</returns>
		private static System.Reflection.Assembly LoadComponentAssembly(object sender, ResolveEventArgs args)
		{
			string name = args.Name;
			if (args.Name.Contains(','))
			{
				name = args.Name.Substring(0, args.Name.IndexOf(','));
			}
			string assemblyName = name + ".dll";
			try
			{
				// An assembly already loaded in the domain is preferred, matched by its manifest
				// module file name.
				foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (assembly.ManifestModule.Name == assemblyName)
					{
						return assembly;
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			// Otherwise the dll is loaded from the directory of the executing assembly, if present
			// there.
			string dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			if ((dir != null))
			{
				string fullPath = System.IO.Path.Combine(dir, assemblyName);
				if (System.IO.File.Exists(fullPath))
				{
					return System.Reflection.Assembly.LoadFrom(fullPath);
				}
			}
			// Returning null lets the runtime's normal failure for an unresolved assembly go
			// ahead.
			return null;
		}

		private void self_Loaded(object sender, RoutedEventArgs e)
		{
			// Applies the window state held back in _delayedState, now that the window has loaded.
			this.WindowState = _delayedState;
		}

		private void tbRename_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if ((e.Key == Key.Return))
			{
				e.Handled = true;
				// Return commits the name typed in the box.
				RenameWorkspace();
			}
			if ((e.Key == Key.Escape))
			{
				e.Handled = true;
				// Escape finds the rename box inside the tree item of the selected tab and puts
				// back _lastName, then RenameWorkspace commits that restored name, which ends the
				// edit.
				System.Windows.Controls.TreeViewItem container = TaldaVo.ConnectLink.Gui.Extensions.TreeViewExtensions.ContainerFromItem(JobSelector.Tabs, MainContent.SelectedTab);
				System.Windows.Controls.TextBox tb = GetChild<System.Windows.Controls.TextBox>(container, "tbRename");
				if ((tb != null))
				{
					tb.Text = _lastName;
				}
				RenameWorkspace();
			}
		}

		private void tbRename_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Leaving the box commits the edit just as Return does.
			RenameWorkspace();
		}

		private void SearchBox_Search(object sender, RoutedEventArgs e)
		{
			// Search runs only when the event came from a TextBox holding text; an empty box
			// leaves the current view alone.
			if ((e.OriginalSource is System.Windows.Controls.TextBox && !string.IsNullOrEmpty(((System.Windows.Controls.TextBox)(e.OriginalSource)).Text)))
			{
				_searchText = ((System.Windows.Controls.TextBox)(e.OriginalSource)).Text;
				// The field filter is cleared so a typed search covers all fields.
				_searchField = string.Empty;
				JobSelector.RefreshSearchItems();
				// The results are rebuilt before switching to the search results tab, so the tab
				// opens on the new items.
				JobSelector.SetSelectedTab("SearchResults", JobSelector.ItemList);
			}
		}

		private void Open_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Opening needs a selected job that exists on disk, on a tab that is not a CD-ROM,
			// defined workspace, folder or equipment tab. CanExecute is only ever set to true, so
			// otherwise it stays false.
			if (((JobSelector.SelectedJob != null) && (JobSelector.SelectedTab != null)
						&& ((JobSelector.SelectedJob.Exists == true) 
						&& ((JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.CdRom) 
						&& ((JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.DefinedWorkspace) 
						&& ((JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.Folder) 
						&& (JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.Equipment)))))))
			{
				e.CanExecute = true;
			}
			// Marking handled stops the query from routing on, so this answer is the final one.
			e.Handled = true;
		}

		private void OpenBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Every selected job is passed, not only the focused one.
			JobSelector.OpenJob(JobSelector.SelectedJobs);
		}

		private void CreateJob_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			CreateNewJob();
		}

		private void CreateJob_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// CD-ROM and folder tabs never allow new jobs.
			if ((JobSelector.SelectedTab != null) && (JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.CdRom) && (JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.Folder))
			{
				if ((JobSelector.SelectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace))
				{
					// Jobs can only be created in a workspace tab when that workspace's status is
					// Online (a drive's: Removable).
					if (((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(JobSelector.SelectedTab.ContentData)).Status == TaldaVo.ConnectLink.Common.WorkspaceStatus.Online || ((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(JobSelector.SelectedTab.ContentData)).Status == TaldaVo.ConnectLink.Common.WorkspaceStatus.Removable)
					{
						e.CanExecute = true;
					}
				}
				else if (JobSelector.SelectedTab.Type == TaldaVo.ConnectLink.Common.TabType.Equipment && JobSelector.SelectedTab.Connection != TaldaVo.ConnectLink.Common.TabConnection.Registered && JobSelector.SelectedTab.Connection != TaldaVo.ConnectLink.Common.TabConnection.Disconnected)
				{
					if ((JobSelector.SelectedTab.ContentData is TaldaVo.ConnectLink.Common.Products.Product))
					{
						// A product tab with this model (compared in lower case) is kept disabled;
						// an equipment tab with other content is enabled.
						if ((((TaldaVo.ConnectLink.Common.Products.Product)(JobSelector.SelectedTab.ContentData)).ProductType.Model.ToLowerInvariant() != "st-33qplus"))
						{
							e.CanExecute = true;
						}
					}
					else
					{
						e.CanExecute = true;
					}
				}
			}
			e.Handled = true;
		}

		private void Archive_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled when at least one selected job qualifies and none of the qualifying ones has
			// outstanding uploads; an empty selection leaves it disabled.
			foreach (TaldaVo.ConnectLink.Common.Jobs.Job job in JobSelector.SelectedJobs)
			{
				if (job.Exists == true && JobSelector.SelectedTab != null && ((JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.CdRom) && ((JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.Folder) && ((JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.Archive) && (JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.Equipment)))))
				{
					// Qualifying also needs a USB ticket tab or a workspace that is Online or
					// Removable.
					if ((JobSelector.SelectedTab.Type == TaldaVo.ConnectLink.Common.TabType.CdRom) || ((JobSelector.SelectedTab.Type == TaldaVo.ConnectLink.Common.TabType.UsbTicket) || (JobSelector.SelectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace && (((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(JobSelector.SelectedTab.ContentData)).Status == TaldaVo.ConnectLink.Common.WorkspaceStatus.Online || ((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(JobSelector.SelectedTab.ContentData)).Status == TaldaVo.ConnectLink.Common.WorkspaceStatus.Removable))))
					{
						if (!JobHasUploads(job))
						{
							e.CanExecute = true;
						}
						else
						{
							// The first qualifying job with uploads disables the command and ends
							// the loop, overriding any earlier job that had enabled it.
							e.CanExecute = false;
							break;
						}
					}
				}
			}
			e.Handled = true;
		}

		private void ArchiveJob_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Without an archive folder or a selected job the command does nothing.
			if (AppLauncher.Instance.ArchiveFolder == null)
			{
				return;
			}
			if ((JobSelector.SelectedJobs.Count < 1))
			{
				return;
			}
			// All selected jobs are archived together into the archive folder.
			JobAction.PerformJobAction(JobSelector.SelectedJobs, AppLauncher.Instance.ArchiveFolder, TaldaVo.ConnectLink.Common.ActionType.Archive, AppLauncher.Instance);
		}

		private void CloseBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The result, whether every window agreed to close, is not used here.
			CloseAllJobWindows();
		}

		private void CloseBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (Instance.IsJobWindowOpen())
			{
				e.CanExecute = true;
			}
			// The query is not passed on to other handlers, whatever the result.
			e.ContinueRouting = false;
			e.Handled = true;

		}

		private void SaveBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			SaveAllJobWindows();
		}

		private void SaveBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (JobWindows.Count > 0)
			{
				// One open window whose job lacks write access disables Save for all windows;
				// windows with no job are ignored.
				if (JobWindows.Where(j => j.Job != null).Any(j => !j.Job.HasWriteAccess))
				{
					e.Handled = true;
					return;
				}
				e.CanExecute = true;
			}
			e.Handled = true;
		}

		private void SettingsBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Opens settings on the Preferences tab.
			Instance.ShowSettingsWindow(ConnectLink.Windows.SettingsWindow.TabItem.Preferences);
		}

		private void SettingsBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Settings is always available.
			e.CanExecute = true;
			e.Handled = true;
		}

		private void EjectBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			TaldaVo.ConnectLink.Common.JobTabs.JobTabView tab = MainContent.SelectedTab;
			if (tab == null)
			{
				return;
			}
			// The tab is matched by its internal title.
			string tabName = tab.InternalTitle;
			// A tab is matched to a drive by its internal title against the drive name or, for a
			// drive's workspace tab, its volume id. Normal drives are soft-ejected, while disc
			// drives only open their tray when a disc is loaded.
			System.IO.DriveInfo driveInfo = _hardwareManager.NormalDrives.FirstOrDefault(di => tabName == di.Name || tabName == TaldaVo.ConnectLink.Common.Utilities.GetVolumeId(di.Name));
			if (driveInfo == null)
			{
				// If no normal drive matches, the first disc drive of that name with a disc loaded
				// has its tray opened; without a disc nothing happens.
				foreach (ConnectLink.Hardware.CdDvdDrive drive in _hardwareManager.CdDvdDrives.Where(drive => tabName == drive.DriveName))
				{
					if (drive.DiscIsLoaded)
					{
						drive.OpenDoor();
						return;
					}
				}
				return;
			}
			// A matched normal drive is soft-ejected without a drive type check here;
			// EjectBinding_CanExecute is what limits this to removable drives.
			SoftEjectDrive(driveInfo);
		}

		private void EjectBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			// Disabled by default; the command is only enabled below on a positive match.
			e.CanExecute = false;
			TaldaVo.ConnectLink.Common.JobTabs.JobTabView tab = MainContent.SelectedTab;
			if (tab == null)
			{
				return;
			}
			string tabName = tab.InternalTitle;
			System.IO.DriveInfo driveInfo = _hardwareManager.NormalDrives.FirstOrDefault(di => tabName == di.Name || tabName == TaldaVo.ConnectLink.Common.Utilities.GetVolumeId(di.Name));
			// A matched normal drive enables Eject only if it is removable, so a fixed drive's tab
			// keeps it disabled.
			if (driveInfo != null && driveInfo.DriveType == System.IO.DriveType.Removable)
			{
				e.CanExecute = true;
				return;
			}
			// A disc drive named as the tab enables Eject only while a disc is loaded.
			if (_hardwareManager.CdDvdDrives.Where(drive => tabName == drive.DriveName).Any(drive => drive.DiscIsLoaded))
			{
				e.CanExecute = true;
			}
		}

		private void AddWorkspaceBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Passing null adds a workspace without a preset.
			AddWorkspace(null);
		}

		private void AddWorkspaceBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Any selected tab is enough to add a workspace.
			if (MainContent.SelectedTab != null)
			{
				e.CanExecute = true;
			}
			e.Handled = true;
		}

		private void EquipmentAddBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = AppLauncher.Instance.MainContent.SelectedTab;
			// Adding equipment needs a selected tab whose content is a product that is not yet
			// registered.
			if (selectedTab != null && (selectedTab.ContentData is TaldaVo.ConnectLink.Common.Products.Product && !((TaldaVo.ConnectLink.Common.Products.Product)(selectedTab.ContentData)).Registered))
			{
				e.CanExecute = true;
			}
			e.Handled = true;
		}
	}
}
