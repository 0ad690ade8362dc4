 /*
  * Implements the job list's commands and the equipment, registration and layout upkeep of the job
  * selector. Each CanExecute handler enables a command from the selected jobs' existence, write
  * access and open state, then marks the event handled. Copy and Cut store a snapshot of the
  * selection in _copySource with _copyType, and Paste later feeds that snapshot to
  * JobAction.PerformJobAction for the selected workspace tab, logs it and clears it. Rename Media
  * builds a rename string per job from a preference or a dialog and submits the renamed jobs as a
  * Move. RefreshEquipment keeps the product tabs in line with the registration's product list, and
  * the last region saves and restores splitter sizes as name/value pairs.
  */
 using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.ActionHistory;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.JobTabs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Products;
using TaldaVo.ConnectLink.Common.Registration;
using TaldaVo.ConnectLink.Gui;
using TaldaVo.ConnectLink.Gui.Dialogs;
using TaldaVo.ConnectLink.Gui.Windows;

namespace ConnectLink.Controls
{
	public partial class JobSelector : UserControl, IDatabaseSerializable 
	{
		/// <summary>
		/// CanExecute stays false unless set here. One job must be unopened, existing and writable;
		/// for several jobs HasOpened is not checked, and any null, missing or read-only job leaves
		/// it false. For jobs A, B, C with C read-only, the loop sets true, true, then false and
		/// stops.
		/// </summary>
		private void MarkOpenedBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (SelectedJobs.Count > 0)
			{
				if (SelectedJobs.Count == 1)
				{
					if (!SelectedJobs[0].HasOpened && SelectedJobs[0].Exists && SelectedJobs[0].HasWriteAccess)
					{
						e.CanExecute = true;
					}
				}
				else
				{
					foreach (Job job in SelectedJobs)
					{
						if (job == null || !job.Exists || !job.HasWriteAccess)
						{
							e.CanExecute = false;
							break;
						}

						e.CanExecute = true;
					}
				}
			}

			e.Handled = true;
		}

		/// <summary>
		/// Mirrors MarkOpenedBinding_CanExecute, except that a single selected job must already be
		/// opened; the multi-job loop is the same.
		/// </summary>
		private void MarkUnopenedBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (SelectedJobs.Count > 0)
			{
				if (SelectedJobs.Count == 1)
				{
					if (SelectedJobs[0].HasOpened && SelectedJobs[0].Exists && SelectedJobs[0].HasWriteAccess)
					{
						e.CanExecute = true;
					}
				}
				else
				{
					foreach (Job job in SelectedJobs)
					{
						if (job == null || !job.Exists || !job.HasWriteAccess)
						{
							e.CanExecute = false;
							break;
						}

						e.CanExecute = true;
					}
				}
			}

			e.Handled = true;
		}

		/// <summary>
		/// Only the focused SelectedJob needs to exist, but every selected job needs write access.
		/// Only the focused job's folder is tested for being open before Cut is allowed.
		/// </summary>
		private void JobCut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (SelectedJob != null && SelectedJob.Exists && SelectedJob.HasWriteAccess)
			{
				if (SelectedJobs.Any(job => !job.HasWriteAccess))
				{
					e.Handled = true;
					return;
				}

				if (!AppLauncher.Instance.IsJobFolderOpen(SelectedJob))
					e.CanExecute = true;
			}

			e.Handled = true;
		}

		private void JobCopyBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The new list holds the selection as it is now, so later selection changes don't
			// alter what gets pasted.
			_copySource = new List<Job>();
			_copySource.AddRange(SelectedJobs);
			_copyType = ActionType.Copy;
		}

		void JobCutBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The previous cut's gray rows are reset first, so only the current cut stays marked.
			ClearCutColoring();
			foreach (Object item in _loadedListView.SelectedItems)
			{
				// ContainerFromItem gives null for rows that have no generated container, such as
				// virtualized rows off screen, so those rows are not grayed.
				ListViewItem viewItem = _loadedListView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
				if (viewItem != null)
					viewItem.Foreground = Brushes.Gray;
			}

			_copySource = new List<Job>();
			_copySource.AddRange(SelectedJobs);
			// Move makes the later paste relocate the jobs rather than duplicate them.
			_copyType = ActionType.Move;
		}

		private void SelectAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (_loadedListView != null && _loadedListView.Items.Count > 0)
			{
				e.CanExecute = true;
			}
			e.Handled = true;
		}

		private void SelectAllBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (_loadedListView != null && _loadedListView.Items.Count > 0)
			{
				_loadedListView.SelectedItems.Clear();
				// Each item is cast to Job, so the list must hold only Job items or the loop
				// throws.
				foreach (Job item in _loadedListView.Items)
				{
					_loadedListView.SelectedItems.Add(item);
				}
			}
		}

		private void ExportJobBookmarks_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (SelectedJobs != null && SelectedJobs.Count > 0)
			{
				// A single missing job disables the export for the whole selection.
				if (SelectedJobs.Any(selectedJob => !selectedJob.Exists))
				{
					e.CanExecute = false;
					e.Handled = true;
					return;
				}

				e.CanExecute = true;
			}

			e.Handled = true;
		}

		private void ExportJobBookmarks_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The event is marked handled before any early return, so the command never bubbles on
			// to another handler.
			e.Handled = true;
			if (SelectedJobs == null || SelectedJobs.Count <= 0)
				return;

			Window owner = Window.GetWindow(this);
			if (owner == null)
				return;

			// The native folder dialog needs the owner's HWND, which is why a null owner window
			// ends the export above.
			string folderToSave = FolderSelectDialog.ShowFolderSelectDialog(
				new WindowInteropHelper(owner).Handle,
				LocaleSelector.Instance.Strings["SelectExportFolder"]);

			if (string.IsNullOrEmpty(folderToSave))
				return;

			// Iterates over a copy, so selection changes during the file actions can't disturb the
			// loop.
			List<Job> jobsToCopy = new List<Job>(SelectedJobs);

			foreach (Job job in jobsToCopy)
			{
				// A clone is loaded for display so that AllBookmarks is filled without loading the
				// listed job itself.
				Job jobClone = job.Clone();
				jobClone.LoadForDisplay();

				// Only bookmarks whose file exists are kept; a video bookmark gives its video
				// path, any other its image path.
				List<string> list = (from bookmark in jobClone.AllBookmarks
										where bookmark.FileExists
										select bookmark.IsVideoBookmark ? bookmark.VideoFilePath : bookmark.ImageFilePath).ToList();

				// The target folder is the chosen folder plus the job name, with invalid file name
				// characters replaced by "-", passed through GetCopyFolderName with "_".
				string copyFolder =
					Utilities.GetCopyFolderName(
						Path.Combine(folderToSave,
						Utilities.CleanupFileName(jobClone.JobName, "-")), "_");

				// A job with no existing bookmark files is skipped.
				if (list.Count > 0)
				{
					JobAction.PerformFileAction(list, copyFolder, jobClone.JobName, ActionType.ExportJobBookmarks, Window.GetWindow(this));
				}
			}

			try
			{
				// Opens the export folder in the shell; a failure is ignored, since the export
				// itself has finished.
				System.Diagnostics.Process.Start(folderToSave);
			}
			catch (Exception)
			{
				//Cannot open file
				return;
			}
		}

		/// <summary>
		/// Needs a workspace tab that is not the recycle tab and a non-empty _copySource. In the
		/// loop, a job with pending uploads or an open folder disables Paste and stops it, and a
		/// job whose folder is missing changes nothing. For jobs A (folder missing) and B (folder
		/// present, closed) the result is true; if every folder is missing it stays false.
		/// </summary>
		private void JobPaste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (SelectedTab != null)
			{
				WorkSpace space = SelectedTab.ContentData as WorkSpace;
				if (space != null && _copySource.Count > 0)
				{
					if (space.Status != WorkspaceStatus.Recycletab)
					{
						foreach (Job item in _copySource)
						{
							if (AppLauncher.Instance.JobHasUploads(item))
							{
								e.CanExecute = false;
								break;
							}
							else if (Directory.Exists(item.AbsoluteFolderPath))
							{
								if (AppLauncher.Instance.IsJobFolderOpen(item))
								{
									e.CanExecute = false;
									break;
								}
								else
								{
									e.CanExecute = true;
								}
							}
						}
					}
				}
			}
			e.Handled = true;
		}

		private void JobPasteBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (SelectedTab == null)
				return;

			WorkSpace workspace = SelectedTab.ContentData as WorkSpace;
			if (workspace == null)
				return;

			string targetLocation = workspace.Location;

			// New collections are passed because _copySource is cleared right after, and the
			// action and history entry keep their own lists.
			JobAction.PerformJobAction(new ObservableCollection<Job>(_copySource),
				targetLocation,
				_copyType,
				AppLauncher.Instance);

			// Logs the paste as an Info item with the same copy type, with the workspace as the
			// target.
			AppLauncher.Instance.ActionHistory.CreateCustomAction(new ActionItem(_copyType, ActionPriority.Info, new ObservableCollection<Job>(_copySource), null, workspace, null));

			// Clearing makes a Cut paste only once; a later Paste is disabled until Copy or Cut
			// runs again.
			_copySource.Clear();
			ClearCutColoring();
		}

		private void RenameBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Rename is limited to exactly one selected job.
			if (SelectedJobs.Count == 1 && SelectedJob != null && SelectedJob.Exists && SelectedJob.HasWriteAccess)
			{
				e.CanExecute = true;
			}
			e.Handled = true;
		}

		private void RenameBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			RenameJob();
		}

		private void RenameMediaBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Any number of jobs may be selected, but only the focused SelectedJob is tested for
			// existence and write access.
			if (SelectedJobs.Count > 0 && SelectedJob != null && SelectedJob.Exists && SelectedJob.HasWriteAccess)
			{
				e.CanExecute = true;
			}
			e.Handled = true;
		}

		/// <summary>
		/// Each job gets a rename string, from the chosen style or from a per-job dialog. Jobs that
		/// end with a non-empty string get RenameMedia set and are moved to the selected
		/// workspace's location, and that Move carries out the rename.
		/// </summary>
		private void RenameMediaBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (SelectedTab == null)
				return;

			WorkSpace workspace = SelectedTab.ContentData as WorkSpace;
			if (workspace == null)
				return;

			string targetLocation = workspace.Location;

			if (SelectedJobs == null || SelectedJobs.Count <= 0)
				return;

			ObservableCollection<Job> tempCol = new ObservableCollection<Job>();

			string renameStyle = Utilities.SystemData.Preferences.RenameImportString;
            string renameValue = string.Empty;
            int selectedItem;
            // Maps the saved style to the dialog's preselected entry: the four field keys give 1
            // to 4, and any other text gives 5 and is prefilled as custom text. For example,
            // "field_customer" gives 2.
            switch (Utilities.SystemData.Preferences.RenameImportString)
            {
                case "field_datetime":
                    selectedItem = 1;
                    break;
                case "field_customer":
                    selectedItem = 2;
                    break;
                case "field_address":
                    selectedItem = 3;
                    break;
                case "field_equipment":
                    selectedItem = 4;
                    break;
                default:
                    selectedItem = 5;
                    renameValue = Utilities.SystemData.Preferences.RenameImportString;
                    break;
            }
				
			// With several jobs the user picks one style for all. options[0] is the style or
			// custom text and options[1] is the chosen index; an empty style cancels the whole
			// rename.
			if (SelectedJobs.Count > 1)
			{
				string[] options = StringSelectionWindow.ShowWin(
					Window.GetWindow(this),
					true,
					false,
					true,
                    false, false, false,
					LocaleSelector.GetValue("RenameSelection_GenericTitle"),
					LocaleSelector.GetValue("RenameSelection_Header"),
					LocaleSelector.GetValue("RenameSelectionChoice_Message"),
					new List<string>()
					{
                        $"{LocaleSelector.GetValue("field_datetime")},field_datetime",
						$"{LocaleSelector.GetValue("field_customer")},field_customer",
						$"{LocaleSelector.GetValue("field_address")},field_address",
						$"{LocaleSelector.GetValue("field_equipment")},field_equipment"
					},
					renameValue,
					selectedItem);

				renameStyle = options[0];
				if (string.IsNullOrEmpty(renameStyle))
					return;

				selectedItem = Convert.ToInt32(options[1]);
			}

			bool cancelAll = false;
            // Reset so the per-job dialogs start blank unless a custom style sets it below.
            renameValue = string.Empty;
			foreach (Job job in SelectedJobs)
			{
				string renameString;

				// Field styles read the value from each job. The date uses "hh", a 12-hour clock,
				// so 14:05 and 02:05 give the same text. Any other style is the custom text
				// itself, used as the name for every job.
				switch (renameStyle)
				{
					case "field_datetime":
						renameString = Utilities.CleanupFileName(job.StartTime.ToString("yyyy-MM-dd@hh-mm-ss").Replace('/','-'), "_");
						break;

					case "field_customer":
						renameString = Utilities.CleanupFileName(job.Customer.FullName, "_");
						break;

					case "field_address":
                        renameString = Utilities.CleanupFileName(job.Location.Street, "_");
						break;

					case "field_equipment":
						renameString = Utilities.CleanupFileName(GetEquipmentRename(job), "_");
						break;

					default:
						renameString = Utilities.CleanupFileName(renameStyle, "_");
						renameValue = renameStyle;
						break;
				}

				string modified = renameStyle;
				// NameStyle is set even for jobs that are later skipped or cancelled.
				job.NameStyle = renameStyle;

				if (!cancelAll)
				{
					// A per-job dialog appears when there is one job, or when the field gives an
					// empty value, such as a customer with no name. Once cancelAll is set, no more
					// dialogs appear, and jobs with an empty value are left out.
					if (string.IsNullOrEmpty(renameString) || SelectedJobs.Count == 1)
					{
						string renameMessage = LocaleSelector.GetValue("RenameSelectionChoice_Message");
						if(renameStyle.StartsWith("field_") == true)
						{
							renameMessage = string.Format(LocaleSelector.GetValue("RenameSelectionEmpty_Message"), LocaleSelector.GetValue(renameStyle));
						}

						// The two options that depend on Count > 1 are on only for a multi-job
						// rename; the list offers this job's own field values as choices.
						string[] options = StringSelectionWindow.ShowWin(
							Window.GetWindow(this),
							true,
							true,
							true,
							(SelectedJobs.Count > 1),
							(SelectedJobs.Count > 1),
                            true,
							string.Format(LocaleSelector.GetValue("RenameSelection_Title"), job.JobName),
							LocaleSelector.GetValue("RenameSelection_Header"),
                            renameMessage,
							new List<string>()
							{
								$"{LocaleSelector.GetValue("field_datetime")},{job.StartTime.ToString("yyyy-MM-dd@hh-mm-ss").Replace('/','-')}",
								$"{LocaleSelector.GetValue("field_customer")},{job.Customer.FullName}",
								$"{LocaleSelector.GetValue("field_address")},{job.Location.Street}",
								$"{LocaleSelector.GetValue("field_equipment")},{GetEquipmentRename(job)}"
							},
							renameValue,
							selectedItem);

						// An empty answer flags the job as skipped, and the empty renameString
						// keeps it out of tempCol below.
						if (string.IsNullOrEmpty(options[0]))
						{
							job.RenameSkipped = true;
						}

						renameString = options[0];
						// options[1] turns the chosen index back into a style key; an index
						// outside 1 to 4 leaves the style empty.
						if (options.Length > 1)
						{
							selectedItem = Convert.ToInt32(options[1]);
							switch (selectedItem)
							{
								case 1:
									modified = "field_datetime";
									break;

								case 2:
									modified = "field_customer";
									break;

								case 3:
									modified = "field_address";
									break;

								case 4:
									modified = "field_equipment";
									break;

                                default:
                                    modified = string.Empty;
                                    break;
							}
						}

                        // options[2], when returned, is custom text that replaces the style and is
                        // reused as the prefill for the next job's dialog.
                        if (options.Length > 2)
                        {
                            renameValue = options[2];
                            modified = renameValue;
                        }

						job.NameStyle = modified;
					}
				}

				// The dialog returns this marker text to cancel all. It stops further dialogs and
				// leaves this job out, while later jobs with a non-empty automatic value are still
				// renamed.
				if (renameString == "event_cancelall")
				{
					cancelAll = true;
					renameString = string.Empty;
				}

				if (!string.IsNullOrEmpty(renameString))
				{
					job.RenameString = renameString;
					job.RenameMedia = true;
					job.NameStyle = modified;
					tempCol.Add(job);
				}
			}

			// Nothing to rename: no Move is started.
			if (tempCol.Count <= 0)
				return;

			JobAction.PerformJobAction(tempCol,
				targetLocation,
				ActionType.Move,
				AppLauncher.Instance);
		}

        private void Header_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.SelectedJob == null)
                return;

            // Right-clicking the header copies the focused job's folder path to the clipboard.
            Clipboard.SetText(this.SelectedJob.AbsoluteFolderPath);
        }

        public void RefreshEquipment()
        {
            // Called off the UI thread, the method re-queues itself on the dispatcher, because
            // ItemList and the tabs belong to the UI thread.
            if (!Dispatcher.CheckAccess())
			{
                Dispatcher.BeginInvoke(new Action(RefreshEquipment));
				return;
			}

			List<JobTabView> itemToRemove = new List<JobTabView>();

			// When logged in, each product tab not in the registration's list is either re-added
			// as unregistered (it is this machine's serial or not registered) or marked for
			// removal.
			if (AppLauncher.Instance.Registration.LoggedIn == true)
			{
				foreach (JobTabView tab in this.ItemList)
				{
					if (tab.ContentData is Product)
					{
						Product newProduct = (Product)tab.ContentData;
						bool contains = AppLauncher.Instance.Registration.ProductList.Any(prod => newProduct.Serial == prod.Serial && newProduct.ProductType.Model == prod.ProductType.Model);
						if (!contains)
						{
							if (newProduct.Serial == Utilities.SystemData.SerialNumber.Serial || newProduct.Registered == false)
							{
								newProduct.Registered = false;
								newProduct.Nickname = string.Empty;
								AppLauncher.Instance.Registration.AddProduct(newProduct);
							}
							else
							{
								itemToRemove.Add(tab);
							}
						}
					}
				}

				// Tabs are removed after the loop, since changing ItemList during the foreach
				// would throw.
				if (itemToRemove.Count > 0)
				{
					foreach (JobTabView tab in itemToRemove)
					{
						if (this.ItemList.Contains(tab))
							this.ItemList.Remove(tab);
					}
				}
			}

			// Syncs tabs with the registered products, skipping the dvdimport model.
			foreach (Product product in AppLauncher.Instance.Registration.ProductList)
			{
				if (product.ProductType.Model.ToLower() == "dvdimport")
				{
					continue;
				}
				// Registers at most one unregistered product per call and returns at once, so the
				// later products and the UNK pass below wait for a later refresh.
				if (AppLauncher.Instance.Registration.LoggedIn && !product.Registered)
				{
					AppLauncher.Instance.RegisterProduct(product);
					return;
				}

				bool contains = false;
				foreach (JobTabView tab in ItemList)
				{
					// A tab matches on a non-empty serial and a case-insensitive model; its
					// content is replaced with the current product object.
					if (tab.ContentData is Product
						&& !string.IsNullOrEmpty(((Product)tab.ContentData).Serial)
						&& ((Product)tab.ContentData).Serial == product.Serial
						&& ((Product)tab.ContentData).ProductType.Model.ToLower() == product.ProductType.Model.ToLower())
					{
						tab.ContentData = product;
						
						contains = true;
					}
				}

				if (!contains && !string.IsNullOrEmpty(product.Serial))
				{
					TabType type = TabType.Equipment;
					// An HQ tab is used only when the model is the HQ model and the serial is this
					// machine's; otherwise the product gets an Equipment tab.
					if (product.ProductType.Model.ToLower() == Utilities.HqProductModel && product.Serial == Utilities.SystemData.SerialNumber.Serial)
					{
						type = TabType.HQ;
					}

                    // The unique-name check stops a second tab for the same product; the
                    // new-equipment history entry is written only when a tab is added.
                    if (this.FindJobTab(product.UniqueName, this.ItemList) == null)
                    {
                        ItemList.Add(new JobTabView(product.UniqueName, null, type, product));
                        AppLauncher.Instance.ActionHistory.CreateFoundNewEquipment(product.ProductType.Name, product);
                    }
                }
            }

			foreach (JobTabView tab in ItemList)
			{
				if (tab.ContentData is Product)
				{
					// Products whose category abbreviation is UNK are rebuilt through
					// AddEquipmentToProducts from their model, serial, nickname and software
					// version, and the result replaces the tab content.
					if (((Product)tab.ContentData).ProductType.Category.Abbreviation.ToUpperInvariant() == "UNK")
					{
						tab.ContentData = AppLauncher.Instance.Registration.AddEquipmentToProducts(
							((Product)tab.ContentData).ProductType.Model
							, ((Product)tab.ContentData).Serial
							, ((Product)tab.ContentData).Nickname
							, ((Product)tab.ContentData).SoftwareVersion);
					}
				}
			}
		}

		public void EditEquipmentLockerUserInfo()
		{
			// Without an internet connection, only a warning is logged and no dialog opens.
			if (Utilities.CheckInternetConnection.IsConnectedToInternet() == false)
			{
                AppLauncher.Instance.ActionHistory.CreateWarning(LocaleSelector.GetValue("Internet_NotConnected"));
				return;
			}

            ConnectLink.Windows.RegistrationCreate win = new ConnectLink.Windows.RegistrationCreate(Window.GetWindow(this),
				AppLauncher.Instance.Registration);

			win.ShowDialog();
			// A cancelled dialog logs nothing; otherwise success or the selection's error message
			// goes to the action history.
			if (!win.Cancelled)
			{
				if (win.TransactionSuccess)
				{
					AppLauncher.Instance.ActionHistory.CreateEquipmentEditUserInfo();
				}
				else
				{
					AppLauncher.Instance.ActionHistory.CreateEquipmentError(win.RegInfo.Selection.Message);
				}
			}
		}

		public void SignupEquipmentLocker()
		{
			if (Utilities.CheckInternetConnection.IsConnectedToInternet() == false)
			{
                AppLauncher.Instance.ActionHistory.CreateWarning(LocaleSelector.GetValue("Internet_NotConnected"));
				return;
			}

			// Returns null when the user backs out; an incomplete result is also ignored.
			RegistrationInformation newInfo = ConnectLink.Windows.RegistrationCreate.ShowWindow(Window.GetWindow(this),
					AppLauncher.Instance.Registration);

			if (newInfo != null)
			{
				if (newInfo.IsComplete)
				{
					// The new registration is assigned before saving, so the saved file and the
					// in-memory state match before the login refresh.
					AppLauncher.Instance.Registration = newInfo;
					AppLauncher.Instance.Registration.Serialize(Utilities.RegistrationFullPath);

					//Refresh and login
					AppLauncher.Instance.EquipmentLogin(true);
				}
			}
		}
        
		public void RefreshTemplates()
		{
			// Workspace, job and read-only tabs share JobDataTemplate. FindResource throws if any
			// of these keys is not found.
			this.PART_SelectedContentHost.ContentTemplateSelector =
				new DetailsTemplateSelector()
				{
					ProductTemplate = (DataTemplate)this.FindResource("ProductTemplate"),
					JobsTemplate = (DataTemplate)this.FindResource("JobDataTemplate"),
					RecycleTemplate = (DataTemplate)this.FindResource("RecycledDataTemplate"),
					WorkspaceTemplate = (DataTemplate)this.FindResource("JobDataTemplate"),
					SearchTemplate = (DataTemplate)this.FindResource("SearchDataTemplate"),
					DvdTemplate = (DataTemplate)this.FindResource("DvdImport"),
					SignupTemplate = (DataTemplate)this.FindResource("SignupTemplate"),
					OfflineTemplate = (DataTemplate)this.FindResource("OfflineDataTemplate"),
					ReadOnlyTemplate = (DataTemplate)this.FindResource("JobDataTemplate"),
					RemovableTemplate = (DataTemplate)this.FindResource("NewItemDataTemplate"),
					UnknownTemplate = (DataTemplate)this.FindResource("UnknownTemplate")

				};
		}

		private void btnSplit_Click(object sender, RoutedEventArgs e)
		{
			Button work = e.OriginalSource as Button;
			if (work == null)
				return;

			// The clicked button must sit in a ContentPresenter whose DataContext is a
			// DatabaseItem; that item is selected first, so the split window opens for it.
			ContentPresenter presenter = work.TemplatedParent as ContentPresenter;
			if (presenter != null && presenter.DataContext is DatabaseItem)
			{
				AppLauncher.Instance.JobSelector.SelectJob(new List<DatabaseItem>() { (DatabaseItem)presenter.DataContext });
				AppLauncher.Instance.ShowSplitSessionWindow();
			}
		}

		#region GroupAssociation Implementation
		/// <summary>
		/// Fixed key under which the layout values below are grouped.
		/// </summary>
		public string GroupName
		{
			get { return "ConnectLink.Gui.JobSelector"; }
		}

		/// <summary>
		/// Each known name sets one grid size from text parsed by GridLengthConverter, such as
		/// "250", "Auto" or "2*". Unknown names are ignored, and a parse error is written to the
		/// console and leaves the size unchanged.
		/// </summary>
		public void SetPropertyValue(string propertyName, string propertyValue)
		{
			try
			{
				GridLengthConverter glc = new GridLengthConverter();
				if (propertyName == "ActionColumnHeight")
				{
					object o = glc.ConvertFromString(propertyValue);
					if (o != null)
					{
						this.Logrow.Height = (GridLength)o;
					}
				}
				else if ((propertyName == "DetailsColumnHeight"))
				{
					object o = glc.ConvertFromString(propertyValue);
					if (o != null)
					{
						this.Detailsrow.Height = (GridLength)o;
					}
				}
				else if ((propertyName == "JobTabColumnWidth"))
				{
					object o = glc.ConvertFromString(propertyValue);
					if (o != null)
					{
						this.Tabcolumn.Width = (GridLength)o;
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}

		public List<KeyValuePair<string, string>> GetPropertyValues()
		{
			// A collapsed details row reports a height of 0, so the last remembered height is
			// saved instead and the row reopens at its old size. For example, a row hidden after
			// being 180 high saves _tempDetailsRowHeight rather than 0.
			string detailsHeight = Detailsrow.ActualHeight.Equals(0.0) ? _tempDetailsRowHeight.ToString() : Detailsrow.ActualHeight.ToString(CultureInfo.InvariantCulture);

			return new List<KeyValuePair<string, string>>()
			{
				new KeyValuePair<string, string>("ActionColumnHeight", Logrow.ActualHeight.ToString(CultureInfo.InvariantCulture)),
				new KeyValuePair<string, string>("DetailsColumnHeight", detailsHeight),
				new KeyValuePair<string, string>("JobTabColumnWidth", Tabcolumn.ActualWidth.ToString(CultureInfo.InvariantCulture))
			};
		}

		#endregion

	}
}
