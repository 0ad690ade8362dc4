/*
 * Implements the routed-command CanExecute and Executed handlers for the launcher window's
 * equipment, support, workspace, external-tool and job commands. Most handlers first read the
 * selected tab from MainContent or JobSelector. They act only when that tab's ContentData is a
 * Product or a WorkSpace, and cast it only after an `is` check. Commands that need an account
 * check Registration.LoggedIn, call EquipmentLogin(false) when it is false, read the flag again
 * and stop if it is still false. CanExecute handlers leave CanExecute at false unless every
 * condition passes, and most set Handled so that result ends the query.
 */
namespace ConnectLink {
    public partial class AppLauncher : System.Windows.Window, TaldaVo.ConnectLink.Common.Database.IDatabaseSerializable, TaldaVo.ConnectLink.Common.JobLocation.IWorkspaceLoadProgress {

        /// <summary>
        /// Registers the Product passed as the command parameter, using the current account's email
        /// address and password. If LoggedIn is still false after the EquipmentLogin prompt, the
        /// method returns and nothing is registered.
        /// </summary>
        private void EquipmentAddBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            if (!Instance.Registration.LoggedIn) {
                Instance.EquipmentLogin(false);
                if (!Instance.Registration.LoggedIn) {
                    return;
                }
            }
            // The product comes from the command parameter, not the selected tab. A binding
            // without a Product parameter therefore does nothing here, even after a login prompt
            // has already been shown.
            if (e.Parameter is TaldaVo.ConnectLink.Common.Products.Product) {
                Instance.RegConnection.ProductRegister(((TaldaVo.ConnectLink.Common.Products.Product)(e.Parameter)), Instance.Registration.Contact.EmailAddress, Instance.Registration.Password);
            }
        }

        /// <summary>
        /// Enables removal only for a selected tab showing a Product whose Connection is neither
        /// SetupToolData nor VisualInspectData. For example, a Product tab opened with the
        /// SetupToolData connection stays disabled. Handled is set on every path, so a false result
        /// stands.
        /// </summary>
        private void EquipmentRemoveBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if (((selectedTab != null) 
                        && ((selectedTab.ContentData is TaldaVo.ConnectLink.Common.Products.Product) 
                        && ((selectedTab.Connection != TaldaVo.ConnectLink.Common.TabConnection.SetupToolData) 
                        && (selectedTab.Connection != TaldaVo.ConnectLink.Common.TabConnection.VisualInspectData))))) {
                e.CanExecute = true;
            }
            e.Handled = true;
        }
        
        /// <summary>
        /// Asks for a login only when the Product parameter is already marked Registered. An
        /// unregistered product goes straight to UnregisterProduct without any prompt or login
        /// check.
        /// </summary>
        private void EquipmentRemoveBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            if ((e.Parameter is TaldaVo.ConnectLink.Common.Products.Product)) {
                if ((((TaldaVo.ConnectLink.Common.Products.Product)(e.Parameter)).Registered 
                            && (Instance.Registration.LoggedIn == false))) {
                    Instance.EquipmentLogin(false);
                    if ((Instance.Registration.LoggedIn == false)) {
                        return;
                    }
                }
                this.UnregisterProduct(((TaldaVo.ConnectLink.Common.Products.Product)(e.Parameter)));
            }
        }
        
        /// <summary>
        /// Enables creating equipment whenever any tab is selected, whatever that tab shows.
        /// </summary>
        private void EquipmentCreateBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            if ((this.MainContent.SelectedTab != null)) {
                e.CanExecute = true;
            }
            e.Handled = true;
        }
        
        /// <summary>
        /// Applies the same login gate as the other equipment commands: prompt if logged out, then
        /// stop if the prompt did not log the user in. Only after that does AddEquipment run.
        /// </summary>
        private void EquipmentCreateBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            if ((Registration.LoggedIn == false)) {
                Instance.EquipmentLogin(false);
                if ((Instance.Registration.LoggedIn == false)) {
                    return;
                }
            }
            this.AddEquipment();
        }
        
        /// <summary>
        /// Login is offered only while logged out and while RegConnection exists and reports
        /// IsWaiting as false. The command is disabled whenever RegConnection is null or IsWaiting
        /// is true.
        /// </summary>
        private void EquipmentLoginBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            if (((Registration.LoggedIn == false) 
                        && ((RegConnection != null) 
                        && (RegConnection.IsWaiting == false)))) {
                e.CanExecute = true;
            }
            e.Handled = true;
        }
        
        /// <summary>
        /// Calls EquipmentLogin(false) without checking the login state first. The CanExecute
        /// handler above is what keeps this from running while already logged in.
        /// </summary>
        private void EquipmentLoginBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            Instance.EquipmentLogin(false);
        }
        
        /// <summary>
        /// Always enabled. The Executed handler is what checks whether a Product tab is selected.
        /// </summary>
        private void EquipmentUpdateBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        /// <summary>
        /// Does nothing when no tab is selected or the selected tab holds something other than a
        /// Product.
        /// </summary>
        private void EquipmentUpdateBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if ((selectedTab == null)) {
                return;
            }
            if ((selectedTab.ContentData is TaldaVo.ConnectLink.Common.Products.Product)) {
                // The only difference from the GetLatestVersion command is this true flag passed
                // to CheckForUpdate; that command passes false.
                this.CheckForUpdate(((TaldaVo.ConnectLink.Common.Products.Product)(selectedTab.ContentData)), true);
            }
        }
        
        /// <summary>
        /// Always enabled, like the update command. Eligibility is decided inside Executed.
        /// </summary>
        private void EquipmentGetLatestVersionBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        private void EquipmentGetLatestVersionBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if ((selectedTab == null)) {
                return;
            }
            if ((selectedTab.ContentData is TaldaVo.ConnectLink.Common.Products.Product)) {
                // Same lookup as the update command, calling CheckForUpdate with false instead of
                // true.
                this.CheckForUpdate(((TaldaVo.ConnectLink.Common.Products.Product)(selectedTab.ContentData)), false);
            }
        }
        
        /// <summary>
        /// Always enabled. Executed returns quietly when the selected tab is not a Product tab.
        /// </summary>
        private void EquipmentSupportWebsiteBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        /// <summary>
        /// Opens the most specific support page available, in order: the product type's SupportUrl,
        /// then its ProductUrl, then the application-wide URL from
        /// Utilities.GetApplicationSupportUrl.
        /// </summary>
        private void EquipmentSupportWebsiteBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if ((selectedTab == null)) {
                return;
            }
            if ((selectedTab.ContentData is TaldaVo.ConnectLink.Common.Products.Product)) {
                TaldaVo.ConnectLink.Common.Products.Product prod = ((TaldaVo.ConnectLink.Common.Products.Product)(selectedTab.ContentData));
                string loc;
                // IsNullOrEmpty treats null and "" the same. So a ProductType with SupportUrl ""
                // and a ProductUrl set opens the ProductUrl.
                if ((string.IsNullOrEmpty(prod.ProductType.SupportUrl) == false)) {
                    loc = prod.ProductType.SupportUrl;
                }
                else {
                    if ((string.IsNullOrEmpty(prod.ProductType.ProductUrl) == false)) {
                        loc = prod.ProductType.ProductUrl;
                    }
                    else {
                        loc = TaldaVo.ConnectLink.Common.Utilities.GetApplicationSupportUrl();
                    }
                }
                // Any exception thrown while launching is caught and dropped. A location that
                // cannot be opened produces no message and leaves the window unchanged.
                try {
                    // The Process object only carries the StartInfo. The static Process.Start call
                    // is what actually launches the location.
                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                    p.StartInfo = new System.Diagnostics.ProcessStartInfo(loc);
                    System.Diagnostics.Process.Start(p.StartInfo);
                }
                catch (System.Exception) {
                }
            }
        }
        
        private void EquipmentSupportEmailBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        /// <summary>
        /// Builds a support email target from the product type's SupportEmail, falling back to the
        /// SupportEmail application setting when that value is null or empty.
        /// </summary>
        private void EquipmentSupportEmailBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if ((selectedTab == null)) {
                return;
            }
            if ((selectedTab.ContentData is TaldaVo.ConnectLink.Common.Products.Product)) {
                TaldaVo.ConnectLink.Common.Products.Product prod = ((TaldaVo.ConnectLink.Common.Products.Product)(selectedTab.ContentData));
                string addr;
                if ((string.IsNullOrEmpty(prod.ProductType.SupportEmail) == false)) {
                    addr = prod.ProductType.SupportEmail;
                }
                else {
                    addr = ConnectLink.Properties.Settings.Default.SupportEmail;
                }
                // Only a string containing '@' gets the "mailto: " prefix. A value without '@',
                // such as a web address stored in the setting, is launched unchanged.
                if ((addr.IndexOf(char.Parse("@")) >= 0)) {
                    addr = ("mailto: " + addr);
                }
                // As with the support website, launch exceptions are swallowed, so a failed launch
                // shows nothing to the user.
                try {
                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                    p.StartInfo = new System.Diagnostics.ProcessStartInfo(addr);
                    System.Diagnostics.Process.Start(p.StartInfo);
                }
                catch (System.Exception) {
                }
            }
            // Unlike the other Executed handlers in this class, this one marks the event handled
            // after running.
            e.Handled = true;
        }
        
        /// <summary>
        /// Account information is enabled only while logged in. Executed does not check the login
        /// state again.
        /// </summary>
        private void EquipmentAccountInfoBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            if ((Registration.LoggedIn == true)) {
                e.CanExecute = true;
            }
            e.Handled = true;
        }
        
        private void EquipmentAccountInfoBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            // Opens the settings window directly on its EquipmentLocker tab.
            this.ShowSettingsWindow(ConnectLink.Windows.SettingsWindow.TabItem.EquipmentLocker);
        }
        
        /// <summary>
        /// Enabled only while logged out.
        /// </summary>
        private void EquipmentAccountBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            if ((Registration.LoggedIn == false)) {
                e.CanExecute = true;
            }
            e.Handled = true;
        }
        
        /// <summary>
        /// Executed still runs the login gate before opening the user-info editor. Invoking it
        /// while logged out therefore prompts for a login first, and stops if that login does not
        /// succeed.
        /// </summary>
        private void EquipmentAccountBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            if ((Instance.Registration.LoggedIn == false)) {
                Instance.EquipmentLogin(false);
                if ((Instance.Registration.LoggedIn == false)) {
                    return;
                }
            }
            this.JobSelector.EditEquipmentLockerUserInfo();
        }
        
        /// <summary>
        /// Sign-up is always enabled, whatever the login state.
        /// </summary>
        private void EquipmentSignupBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        private void EquipmentSignupBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.JobSelector.SignupEquipmentLocker();
        }
        
        /// <summary>
        /// Enabled only for a non-empty string parameter. A null, non-string or "" parameter
        /// returns early without setting Handled, so the CanExecute query can keep routing to other
        /// handlers.
        /// </summary>
        private void EquipmentJobSearchBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            if (string.IsNullOrEmpty((e.Parameter as string))) {
                return;
            }
            e.CanExecute = true;
            e.Handled = true;
        }
        
        /// <summary>
        /// Stores the parameter as the search text and fixes the search field to "Serial", then
        /// refreshes the search items and switches JobSelector to the SearchResults tab. For
        /// example, parameter "A123" searches serials for A123.
        /// </summary>
        private void EquipmentJobSearchBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            if ((e.Parameter is string)) {
	            this._searchText = ((string)(e.Parameter));
                this._searchField = "Serial";
                this.JobSelector.RefreshSearchItems();
                this.JobSelector.SetSelectedTab("SearchResults", this.JobSelector.ItemList);
            }
        }
        
        /// <summary>
        /// Removes the selected workspace after a severe confirmation. Index 0 of the button array
        /// is "Yes", so only that answer proceeds.
        /// </summary>
        private void RemoveWorkspaceBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            e.Handled = true;
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if (((selectedTab == null) 
                        || (selectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace == false))) {
                return;
            }
            TaldaVo.ConnectLink.Common.JobLocation.WorkSpace workspace = ((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(selectedTab.ContentData));
            if ((TaldaVo.ConnectLink.Gui.Windows.Alert.ShowSevereMessage(this, TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["RemoveWorkspace"], TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["RemoveWorkspaceMessage"], new string[] {
                            "Yes",
                            "No"}) == 0)) {
                // RecycleBin and MetricsLink workspaces are skipped even after the user confirms.
                // CanExecute normally keeps the command disabled for them anyway.
                if (((workspace.Type != TaldaVo.ConnectLink.Common.WorkspaceType.RecycleBin) 
                            && (workspace.Type != TaldaVo.ConnectLink.Common.WorkspaceType.MetricsLink))) {
                    // Order of steps: drop the directory reference for the workspace's Location,
                    // let the workspace remove itself, and record the removal in ActionHistory
                    // while the object is still intact. Only then is it removed from
                    // WorkSpaceHelper.Workspaces and the recycled and import lists refreshed.
                    TaldaVo.ConnectLink.Common.JobLocation.WorkSpace.RemoveWorkSpaceReference(new System.IO.DirectoryInfo(workspace.Location));
                    workspace.RemoveWorkspace();
                    Instance.ActionHistory.CreateRemoveJobSpace(workspace);
                    Instance.WorkSpaceHelper.Workspaces.Remove(workspace);
                    Instance.JobSelector.RefreshRecycledItems();
                    Instance.JobSelector.RefreshImportItems();
                }
            }
        }
        
        /// <summary>
        /// Applies the same eligibility rule as the Executed handler: a WorkSpace tab whose Type is
        /// neither RecycleBin nor MetricsLink.
        /// </summary>
        private void RemoveWorkspaceBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.Handled = true;
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if (((selectedTab == null) 
                        || (selectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace == false))) {
                return;
            }
            TaldaVo.ConnectLink.Common.JobLocation.WorkSpace workspace = ((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(selectedTab.ContentData));
            if (((workspace.Type != TaldaVo.ConnectLink.Common.WorkspaceType.RecycleBin) 
                        && (workspace.Type != TaldaVo.ConnectLink.Common.WorkspaceType.MetricsLink))) {
                e.CanExecute = true;
            }
        }
        
        /// <summary>
        /// Starts renaming without checking the selection again. It relies on the CanExecute rules
        /// below.
        /// </summary>
        private void RenameWorkspaceBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.EnableRenameWorkspace();
        }
        
        /// <summary>
        /// Enables rename for any WorkSpace tab except External ones, or for a Product tab when
        /// logged in and the product is Registered. Any other content stays disabled.
        /// </summary>
        private void RenameWorkspaceBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.Handled = true;
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if ((selectedTab == null)) {
                return;
            }
            if ((selectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)) {
                if ((((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(selectedTab.ContentData)).Type != TaldaVo.ConnectLink.Common.WorkspaceType.External)) {
                    e.CanExecute = true;
                }
                // Returning here means a WorkSpace tab never reaches the Product test below,
                // whether or not it was enabled.
                return;
            }
            if ((selectedTab.ContentData is TaldaVo.ConnectLink.Common.Products.Product)) {
                if (((Registration.LoggedIn == true) 
                            && ((TaldaVo.ConnectLink.Common.Products.Product)(selectedTab.ContentData)).Registered)) {
                    e.CanExecute = true;
                }
            }
        }
        
        /// <summary>
        /// Passes the selected workspace's Location to AddWorkspace, adding that folder as a job
        /// space. CanExecute limits this to External workspaces.
        /// </summary>
        private void SetAsJobSpace_OnExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if ((selectedTab == null)) {
                return;
            }
            if ((selectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace) == false) {
                return;
            }
            this.AddWorkspace(((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(selectedTab.ContentData)).Location);
        }
        
        /// <summary>
        /// Enabled only when the selected tab holds a WorkSpace whose Type is External.
        /// </summary>
        private void SetAsJobSpace_OnCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.Handled = true;
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if ((selectedTab == null)) {
                return;
            }
            if ((selectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace) == false) {
                return;
            }
            if ((((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(selectedTab.ContentData)).Type == TaldaVo.ConnectLink.Common.WorkspaceType.External)) {
                e.CanExecute = true;
            }
        }
        
        /// <summary>
        /// Converts the selected workspace to a drive through ConvertJobSpaceToDrive. Tabs that do
        /// not hold a WorkSpace are ignored.
        /// </summary>
        private void SetAsDrive_OnExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if ((selectedTab == null)) {
                return;
            }
            if ((selectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace) == false) {
                return;
            }
            this.ConvertJobSpaceToDrive(((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(selectedTab.ContentData)));
        }
        
        /// <summary>
        /// Eligibility here comes from IsExternalLocation() rather than from Type. This handler
        /// never sets Handled, so the query can keep routing.
        /// </summary>
        private void SetAsDrive_OnCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if ((selectedTab == null)) {
                return;
            }
            if ((selectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace) == false) {
                return;
            }
            if ((((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(selectedTab.ContentData)).IsExternalLocation() == true)) {
                e.CanExecute = true;
            }
        }
        
        /// <summary>
        /// Moves a workspace to a location chosen through AddWorkspace(null). A null result means
        /// no new workspace was created, and nothing moves.
        /// </summary>
        private void ChangeLocationBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            e.Handled = true;
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if (((selectedTab == null) 
                        || (selectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace == false))) {
                return;
            }
            if ((TaldaVo.ConnectLink.Gui.Windows.Alert.ShowSevereMessage(this, TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["ChangeWorkspaceLocation"], TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["ChangeWorkspaceLocationMessage"], new string[] {
                            "Yes",
                            "No"}) == 0)) {
                TaldaVo.ConnectLink.Common.JobLocation.WorkSpace workspace = ((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(selectedTab.ContentData));
                TaldaVo.ConnectLink.Common.JobLocation.WorkSpace newWorkSpace = this.AddWorkspace(null);
                if ((newWorkSpace != null)) {
                    // History is recorded only when MoveWorkspace returns true. The item is a
                    // Normal-priority CustomAction whose text fills the localized
                    // ActionHistory_MoveAction format with the old workspace name as {0} and the
                    // new location as {1}.
                    if ((this.MoveWorkspace(workspace, newWorkSpace) == true)) {
                        Instance.ActionHistory.CreateCustomAction(new TaldaVo.ConnectLink.Common.ActionHistory.ActionItem(TaldaVo.ConnectLink.Common.ActionType.CustomAction, TaldaVo.ConnectLink.Common.ActionPriority.Normal, null, null, newWorkSpace.Location, string.Format(TaldaVo.ConnectLink.Common.Locale.LocaleSelector.GetValue("ActionHistory_MoveAction"), workspace.Name, newWorkSpace.Location)));
                    }
                }
            }
        }
        
        /// <summary>
        /// Enabled only for a workspace whose Status is Online and whose Type is not External.
        /// Offline or removable workspaces cannot be moved.
        /// </summary>
        private void ChangeLocationBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.Handled = true;
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if (((selectedTab == null) 
                        || (selectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace == false))) {
                return;
            }
            TaldaVo.ConnectLink.Common.JobLocation.WorkSpace workspace = ((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(selectedTab.ContentData));
            if (((workspace.Status == TaldaVo.ConnectLink.Common.WorkspaceStatus.Online) 
                        && (workspace.Type != TaldaVo.ConnectLink.Common.WorkspaceType.External))) {
                e.CanExecute = true;
            }
        }
        
        /// <summary>
        /// Properties are available for any WorkSpace tab, whatever its type or status.
        /// </summary>
        private void JobspacePropertiesBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.Handled = true;
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if (((selectedTab == null) 
                        || (selectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace == false))) {
                return;
            }
            e.CanExecute = true;
        }
        
        /// <summary>
        /// Checks the selection again before showing the job group properties, so an invocation
        /// that bypasses CanExecute still ignores non-WorkSpace tabs.
        /// </summary>
        private void JobspacePropertiesBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if (((selectedTab == null) 
                        || (selectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace == false))) {
                return;
            }
            this.ShowJobGroupProperties(((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(selectedTab.ContentData)));
        }
        
        /// <summary>
        /// Delegates to the parameterless overload, which supplies the enabled state for emptying
        /// the recycle bin.
        /// </summary>
        private void EmptyRecycleBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
	        e.CanExecute = this.EmptyRecycleBinding_CanExecute();
            e.Handled = true;
        }
        
        /// <summary>
        /// Delegates to the parameterless overload that does the emptying.
        /// </summary>
        private void EmptyRecycleBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.EmptyRecycleBinding_Executed();
        }
        
        /// <summary>
        /// Only moves keyboard focus to SearchBox. The search itself starts from that box.
        /// </summary>
        private void SearchJobs_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.SearchBox.Focus();
        }
        
        /// <summary>
        /// Enabled whenever a tab is selected in MainContent.
        /// </summary>
        private void SearchJobs_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = (this.MainContent.SelectedTab != null);
            e.Handled = true;
        }
        
        private void VideoConfiguration_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        /// <summary>
        /// Runs HQTools.exe from ConnectLinkPath with no arguments.
        /// </summary>
        private void VideoConfiguration_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            System.Diagnostics.Process.Start(System.IO.Path.Combine(Instance.ConnectLinkPath, "HQTools.exe"));
        }
        
        private void DdReset_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        private void DdReset_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            // Runs the same HQTools.exe with the single argument "dbreset".
            System.Diagnostics.Process.Start(System.IO.Path.Combine(Instance.ConnectLinkPath, "HQTools.exe"), "dbreset");
        }
        
        private void ConfigurationTool_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        private void ConfigurationTool_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            // Runs HQTools.exe with the argument "config".
            System.Diagnostics.Process.Start(System.IO.Path.Combine(Instance.ConnectLinkPath, "HQTools.exe"), "config");
        }
        
        private void VideoWizard_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
            e.Handled = true;
        }
        
        private void VideoWizard_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            // Creates the wizard and calls Run, inside this process rather than as a separate
            // executable.
            new TaldaVo.ConnectLink.Gui.VideoConfigurationWizard.VideoConfigurationWizard().Run();
        }
        
        /// <summary>
        /// Each selected job is tested in turn. A job with uploads forces false and ends the loop.
        /// For example, with three selected jobs where the second has uploads, the result is false
        /// even though the first job set it true. With no selected jobs the loop never runs and the
        /// command stays disabled. RemovableDrive and Search tabs never enable deletion.
        /// </summary>
        private void DeleteJob_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            foreach (TaldaVo.ConnectLink.Common.Jobs.Job job in this.JobSelector.SelectedJobs) {
                if (((this.JobSelector.SelectedTab != null) 
                            && ((this.JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.RemovableDrive) 
                            && (this.JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.Search)))) {
                    // Deleting is allowed from the recycle bin, from the import tab, or from a
                    // workspace whose status is Online or Removable.
                    if (((this.JobSelector.SelectedTab.Type == TaldaVo.ConnectLink.Common.TabType.RecyclingDirectory) 
                                || ((this.JobSelector.SelectedTab.Type == TaldaVo.ConnectLink.Common.TabType.ImportItems) 
                                || ((this.JobSelector.SelectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace) 
                                && ((((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(this.JobSelector.SelectedTab.ContentData)).Status == TaldaVo.ConnectLink.Common.WorkspaceStatus.Online) 
                                || (((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(this.JobSelector.SelectedTab.ContentData)).Status == TaldaVo.ConnectLink.Common.WorkspaceStatus.Removable)))))) {
                        if ((this.JobHasUploads(job) == false)) {
                            e.CanExecute = true;
                        }
                        else {
                            e.CanExecute = false;
                            break;
                        }
                    }
                }
            }
            e.Handled = true;
        }
        
        /// <summary>
        /// Splits the selection in two. Jobs that do not exist or lack write access are collected
        /// into jobsMissing and only taken out of the list. The rest are deleted outright when the
        /// tab is the recycling directory, and recycled otherwise.
        /// </summary>
        private void DeleteBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            if ((this.JobSelector.SelectedJobs.Count <= 0)) {
                return;
            }
            System.Collections.ObjectModel.ObservableCollection<TaldaVo.ConnectLink.Common.Jobs.Job> jobsToDelete = this.JobSelector.SelectedJobs;
            System.Collections.ObjectModel.ObservableCollection<TaldaVo.ConnectLink.Common.Jobs.Job> jobsMissing = new System.Collections.ObjectModel.ObservableCollection<TaldaVo.ConnectLink.Common.Jobs.Job>();
            // Walks backwards so RemoveAt(i) never shifts an item that has not been visited yet.
            // For example, with three jobs where indexes 2 and 0 qualify, index 2 is removed first
            // and index 0 is still in place.
            for (int i = (jobsToDelete.Count - 1); (i > -1); i = (i - 1)) {
                // Remove any jobs from the list that are missing or that are not writeable
                if (((jobsToDelete[i].Exists == false) || (jobsToDelete[i].HasWriteAccess == false))) {
                    jobsMissing.Add(jobsToDelete[i]);
                    jobsToDelete.RemoveAt(i);
                }
            }
            if ((jobsToDelete.Count > 0)) {
                if ((this.JobSelector.SelectedTab.Type == TaldaVo.ConnectLink.Common.TabType.RecyclingDirectory)) {
                    this.JobSelector.DeleteJob(jobsToDelete, false);
                }
                else {
                    this.JobSelector.RecycleJobs(jobsToDelete);
                }
            }
            if ((jobsMissing.Count > 0)) {
                this.JobSelector.RemoveJobs(jobsMissing);
            }
        }
        
        /// <summary>
        /// In code, the accepted tab types are RemovableDrive and Search. Each also requires at
        /// least one entry in SelectedJobs.
        /// </summary>
        private void ImportBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            // Import needs a selected job, and the selected tab must be either ExternalJobs or
            // Search.
            if ((this.JobSelector.SelectedJob != null) && (this.JobSelector.SelectedTab != null)) {
                if ((this.JobSelector.SelectedTab.Type == TaldaVo.ConnectLink.Common.TabType.RemovableDrive)) {
                    if ((this.JobSelector.SelectedJobs.Count > 0)) {
                        e.CanExecute = true;
                    }
                }
                else {
                    if ((this.JobSelector.SelectedTab.Type == TaldaVo.ConnectLink.Common.TabType.Search)) {
                        if ((this.JobSelector.SelectedJobs.Count > 0)) {
                            e.CanExecute = true;
                        }
                    }
                }
            }
            e.Handled = true;
        }
        
        private void ImportBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            // Imports the current selection, passing false for both ImportJobs flags.
            this.JobSelector.ImportJobs(this.JobSelector.SelectedJobs, false, false);
        }
        
        /// <summary>
        /// Imports every job of the workspace shown in the selected tab. Nothing happens when
        /// ContentData is not a WorkSpace or the workspace has no jobs.
        /// </summary>
        private void ImportAllBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            TaldaVo.ConnectLink.Common.JobLocation.WorkSpace workspace = (this.JobSelector.SelectedTab.ContentData as TaldaVo.ConnectLink.Common.JobLocation.WorkSpace);
            if (((workspace != null) 
                        && (workspace.Jobs.Count > 0))) {
                this.JobSelector.ImportJobs(workspace.Jobs, false, false);
            }
        }
        
        /// <summary>
        /// Proceeds only when a job is selected and the tab is a RemovableDrive tab holding a
        /// WorkSpace. The WorkSpace is then read again from MainContent's selected tab.
        /// </summary>
        private void RemoveAllImportedBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            if (((this.JobSelector.SelectedJob == null) 
                        || ((this.JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.RemovableDrive) 
                        || ((this.JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.RemovableDrive) 
                        || (this.JobSelector.SelectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace == false))))) {
                return;
            }
            TaldaVo.ConnectLink.Common.JobTabs.JobTabView selectedTab = this.MainContent.SelectedTab;
            if ((selectedTab == null)) {
                return;
            }
            TaldaVo.ConnectLink.Common.JobLocation.WorkSpace ws = (selectedTab.ContentData as TaldaVo.ConnectLink.Common.JobLocation.WorkSpace);
            if ((ws == null)) {
                return;
            }
            // Collects every job of that workspace not flagged IsNew. ToList fixes the set before
            // it is passed to RemoveImportItems.
            System.Collections.Generic.List<TaldaVo.ConnectLink.Common.Jobs.Job> selectedJobs = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(ws.Jobs, (TaldaVo.ConnectLink.Common.Jobs.Job job)=>{
                    return (job.IsNew == false);
                }));
            if ((selectedJobs.Count > 0)) {
                this.JobSelector.RemoveImportItems(selectedJobs);
            }
        }
        
        /// <summary>
        /// Enabled on a RemovableDrive WorkSpace tab when at least one of its jobs is not flagged
        /// IsNew. For example, 5 new jobs out of 5 gives 5 == 5 and disables it, while 3 new out of
        /// 5 enables it. An empty workspace returns early, and Handled is never set.
        /// </summary>
        private void RemoveAllImportedBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            if (((this.JobSelector.SelectedJob == null) || (this.JobSelector.SelectedTab == null)
                        || ((this.JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.RemovableDrive) 
                        || ((this.JobSelector.SelectedTab.Type != TaldaVo.ConnectLink.Common.TabType.RemovableDrive) 
                        || (this.JobSelector.SelectedTab.ContentData is TaldaVo.ConnectLink.Common.JobLocation.WorkSpace == false))))) {
                return;
            }
            TaldaVo.ConnectLink.Common.JobLocation.WorkSpace workspace = ((TaldaVo.ConnectLink.Common.JobLocation.WorkSpace)(this.JobSelector.SelectedTab.ContentData));
            if ((workspace.Jobs.Count <= 0)) {
                return;
            }
            System.Collections.Generic.IEnumerable<TaldaVo.ConnectLink.Common.Jobs.Job> selectedJobs = System.Linq.Enumerable.Where(workspace.Jobs, (TaldaVo.ConnectLink.Common.Jobs.Job job)=>{
                    return (job.IsNew == true);
                });
            e.CanExecute = (System.Linq.Enumerable.Count(selectedJobs) != workspace.Jobs.Count);
        }
        
        /// <summary>
        /// Enabled on a RemovableDrive tab with a non-empty selection only when none of the
        /// selected jobs is flagged IsNew. A single new job among the selection disables the
        /// command.
        /// </summary>
        private void RemoveImportedBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
            if (((this.JobSelector.SelectedJobs != null) 
                        && ((this.JobSelector.SelectedJobs.Count > 0) && (this.JobSelector.SelectedTab != null)
                        && (this.JobSelector.SelectedTab.Type == TaldaVo.ConnectLink.Common.TabType.RemovableDrive)))) {
                System.Collections.Generic.IEnumerable<TaldaVo.ConnectLink.Common.Jobs.Job> queryResult = System.Linq.Enumerable.Where(this.JobSelector.SelectedJobs, (TaldaVo.ConnectLink.Common.Jobs.Job job)=>{
                        return (job.IsNew == true);
                    });
                e.CanExecute = !System.Linq.Enumerable.Any(queryResult);
            }
            e.Handled = true;
        }
    }
}
