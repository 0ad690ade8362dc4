/*
 * Imports jobs into a workspace and handles the follow-up work. ImportJobs narrows the incoming
 * jobs and tries to repair damaged videos, deferring jobs that lack space or write access. It then
 * picks a destination workspace and drops merged or already present jobs. It can prompt for new
 * names before running the import action. On success it records history and flags the stored
 * copies as new through FlagNewItems, which may also run deferred repairs. It then saves contacts
 * and updates registered equipment. The _isImporting field blocks a second import while one runs
 * and is reset on every path that gets past the repair step. The rest of the file finds new jobs
 * for a workspace, rebuilds the search results tab, and handles the copy, properties and mark
 * opened or unopened commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;

using TaldaVo.ConnectLink.Common.ActionHistory;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Products;
using static TaldaVo.ConnectLink.Common.Utilities;
using TaldaVo.ConnectLink.Gui;
using TaldaVo.Networking;
using System.Linq;
using TaldaVo.ConnectLink.Common.Video;
using System.Windows.Controls.Primitives;
using ConnectLink.Windows;
using TaldaVo.ConnectLink.Gui.Windows;
using TaldaVo.ConnectLink.Common.JobTabs;

namespace ConnectLink.Controls
{
    /// <summary>
    /// Interaction logic for JobSelector.xaml
    /// </summary>
    public partial class JobSelector : UserControl, IDatabaseSerializable
    {
        #region Import
        /// <summary>
        /// When auto is true, the existing-job check is skipped and the imported jobs are queued
        /// for selection afterwards. When tutorial is true, the workspace picker is never shown.
        /// </summary>
        public void ImportJobs(IList<Job> jobItemsToImport, bool auto, bool tutorial)
        {
            // Returns at once, writing no history, on an empty list, while another import is
            // running, or while the application is updating.
            if (jobItemsToImport.Count <= 0 || _isImporting || AppLauncher.Instance.IsUpdating)
                return;
            // GetSyncImportJobs may shrink the list. If nothing remains, the import stops before
            // any repair attempt or prompt.
            var list = GetSyncImportJobs(jobItemsToImport);
            if (list.Count <= 0)
                return;
            var repFiles = new List<Mp4Recovery.RepairFile>();
            repFiles.AddRange(GetRepairFiles(list));
            // All jobs' damaged files are repaired in one batch. Per-job deferral is considered
            // only when that batch reports failure, so a successful repair defers nothing.
            if (repFiles.Count > 0 && !RepairDamagedVideos(repFiles))
            {
                // CheckRepair supplies the jobs considered for deferral after the batch repair
                // failed. Only these jobs are measured for space and write access.
                var jobs = CheckRepair(list);
                if (jobs.Count > 0)
                {
                    foreach (var job in jobs)
                    {
                        var files = GetRepairFiles(new List<Job> { job });
                        long spaceNeeded = 0;
                        long spaceAvailable = 0;
                        foreach (var f in files)
                        {
                            // Assigned rather than summed, so if the job has no repair files both
                            // values stay 0 and the check below still defers the job.
                            spaceAvailable = Mp4Recovery.GetSpaceAvailable(f);
                            spaceNeeded += Mp4Recovery.GetSpaceNeeded(f);
                        }
                        // The job is deferred when the repair needs at least as much space as is
                        // free, or when its folder cannot be written. spaceAvailable holds the free space
                        // reported for the last file only, while spaceNeeded sums the need of every
                        // file.
                        if (spaceNeeded >= spaceAvailable || !job.HasWriteAccess)
                        {
                            // Jobs are matched by folder path rather than by reference, scanning
                            // from the end and stopping at the first hit. If two entries share a
                            // folder, only the later one is flagged RepairLater.
                            for (var i = list.Count - 1; i > -1; i--)
                            {
                                if (job.AbsoluteFolderPath == list[i].AbsoluteFolderPath)
                                {
                                    list[i].RepairLater = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Set only after the repair step. From here every early return clears it, as at 89 and
            // 105; otherwise each later call would stop at the guard.
            _isImporting = true;
            // Data log jobs always go to the log workspace. Otherwise the picker window is shown
            // when neither tutorial nor the PromptImportJobs preference is true, and in other
            // cases the configured import workspace is kept.
            var selected = AppLauncher.Instance.WorkSpaceHelper.ImportWorkSpace;
            if (list.OfType<DataLogJob>().Any())
                selected = AppLauncher.Instance.WorkSpaceHelper.GetLogWorkspace();
            else if (!tutorial && !SystemData.Preferences.PromptImportJobs)
            {
                // A null result from the picker is treated as cancelling the import, so the guard
                // is reset and nothing is imported.
                selected = ImportSelectionWindow.ShowSelection(Window.GetWindow(this), AppLauncher.Instance.WorkSpaceHelper.Workspaces, list.Count);
                if (selected == null)
                {
                    _isImporting = false;
                    return;
                }
            }
            // Any workspace that is not Online, whether picked, default or the log workspace, is
            // replaced by the one found for the save folder.
            if (selected != null && selected.Status != WorkspaceStatus.Online)
                selected = null;
            if (selected == null)//fall back to the save folder workspace if the selected workspace is not valid
                selected = FindWorkspace(AppLauncher.Instance.SaveFolder);
            ObservableCollection<Job> jobList = new ObservableCollection<Job>(list);
            // Merge checking always runs; the existing-job check runs only for manual imports.
            // Either step can remove jobs, and an empty result ends the import before any action.
            jobList = CheckMergeJobs(jobList);
            if (auto == false)
            {
                jobList = CheckExistingJobs(jobList);
            }
            if (jobList.Count <= 0)
            {
                _isImporting = false;
                return;
            }
            // The external workspace manager stays suspended through the rename prompts and the
            // import action. Suspend is set back to false right after PerformJobAction.
            AppLauncher.Instance.ExternalWorkspaceManager.Suspend = true;
            if (SystemData.Preferences.RenameImportMedia || SystemData.Preferences.RenameImportJobs)
            {
                // doAll turns true once the user chooses cancel-all, and every later job is then
                // marked RenameSkipped without a prompt. selection and v carry the user's last
                // choice and custom text into the next dialog as its starting values.
                bool doAll = false;
                int selection = 0;
                string v = string.Empty;
                // This loop runs over jobList, so jobs removed by the merge or existing-job
                // checks are not prompted for.
                foreach (var job in jobList)
                {
                    string res;
                    // The four field keys build the name from job data. Any other preference value
                    // is used as the literal name after CleanupFileName.
                    switch (SystemData.Preferences.RenameImportString)
                    {
                        case "field_datetime":
                            res = SystemData.CleanupFileName(job.StartTime.ToString("yyyy-MM-dd@hh-mm-ss").Replace('/', '-'), "_");
                            break;
                        case "field_customer":
                            res = SystemData.CleanupFileName(job.Customer.FullName, "_");
                            break;
                        case "field_address":
                            res = SystemData.CleanupFileName(job.Location.Street, "_");
                            break;
                        case "field_equipment":
                            res = SystemData.CleanupFileName(GetEquipmentRename(job), "_");
                            break;
                        default:
                            res = SystemData.CleanupFileName(SystemData.Preferences.RenameImportString, "_");
                            break;
                    }
                    // NameStyle first records the preference key. A choice or custom text from the
                    // dialog below overwrites it.
                    job.NameStyle = SystemData.Preferences.RenameImportString;
                    if (!doAll)
                    {
                        // The dialog appears only when the preferred pattern produced an empty
                        // name; a non-empty result is applied without asking.
                        if (string.IsNullOrEmpty(res))
                        {
                            var index0Val = LocaleSelector.GetValue("RenameSelectionChoice_Message");
                            if (SystemData.Preferences.RenameImportString.StartsWith("field_"))
                            {
                                // For a field key, the message names the field that came out
                                // empty, instead of the generic choice message.
                                index0Val = string.Format(LocaleSelector.GetValue("RenameSelectionEmpty_Message"), LocaleSelector.GetValue(SystemData.Preferences.RenameImportString));
                            }

                            // Each option is "label,value", with a localized field name and this
                            // job's actual value. The switch below maps selections 1 to 4 to the
                            // same four keys in the same order, and 0 leaves NameStyle as it is.
                            string[] ret = StringSelectionWindow.ShowWin(Window.GetWindow(this), true, true, true, jobList.Count > 1, true, true, string.Format(LocaleSelector.GetValue("RenameSelection_Title"), job.JobName), LocaleSelector.GetValue("RenameSelection_Header"),
                                index0Val, new List<string> { string.Format("{0},{1}", LocaleSelector.GetValue("field_datetime"), job.StartTime.ToString("yyyy-MM-dd@hh-mm-ss").Replace('/', '-')),
                                    string.Format("{0},{1}", LocaleSelector.GetValue("field_customer"), job.Customer.FullName),
                                    string.Format("{0},{1}", LocaleSelector.GetValue("field_address"), job.Location.Street),
                                    string.Format("{0},{1}", LocaleSelector.GetValue("field_equipment"), GetEquipmentRename(job))},                                     v, selection);
                            // ret[0] is the chosen name. ret[1], when present, is the option
                            // index, and ret[2], when present, is custom text that becomes both
                            // NameStyle and the next dialog's default.
                            res = ret[0];
                            if (ret.Length > 1)
                            {
                                selection = Convert.ToInt32(ret[1]);
                                switch (selection)
                                {
                                    case 0:
                                        break;
                                    case 1:
                                        job.NameStyle = "field_datetime";
                                        break;
                                    case 2:
                                        job.NameStyle = "field_customer";
                                        break;
                                    case 3:
                                        job.NameStyle = "field_address";
                                        break;
                                    case 4:
                                        job.NameStyle = "field_equipment";
                                        break;
                                }
                            }
                            if (ret.Length > 2)
                            {
                                v = ret[2];
                                job.NameStyle = v;
                            }
                            // An empty name and the cancel-all marker both leave the job under its
                            // original name, flagged as skipped so FlagNewItems can report it.
                            if (string.IsNullOrEmpty(res) || res == "event_cancelall")
                            {
                                job.RenameSkipped = true;
                            }
                        }
                    }
                    else
                    {
                        job.RenameSkipped = true;
                    }
                    // The marker is cleared here, outside the dialog branch, so it can never be
                    // stored as RenameString. doAll then makes every remaining job skip its
                    // prompt.
                    if (res == "event_cancelall")
                    {
                        doAll = true;
                        res = string.Empty;
                    }
                    // Only a non-empty name is applied. RenameMedia copies the RenameImportMedia
                    // preference for that job.
                    if (!string.IsNullOrEmpty(res))
                    {
                        job.RenameString = res;
                        job.RenameMedia = SystemData.Preferences.RenameImportMedia;
                    }
                }
            }
            // The action runs on jobList, so jobs dropped by the merge or existing-job checks are
            // not imported. History and flagging below use jobList too.
            var success = JobAction.PerformJobAction(new ObservableCollection<Job>(jobList), selected.Location,
                ActionType.Import, AppLauncher.Instance);

            AppLauncher.Instance.ExternalWorkspaceManager.Suspend = false;

            // The steps after a successful action run in a fixed order. FlagNewItems looks up the
            // stored copies in selected.Jobs, so it must come after the action.
            if (success)
            {
                AppLauncher.Instance.ActionHistory.CreateImport(jobList, selected);
                if (auto)
                {
                    foreach (var job in jobList)
                    {
                        // The jobs are queued in _preSelectedJobs. If SetSelectedTab returns
                        // false, they are selected right away and the queue is cleared; otherwise
                        // they stay queued.
                        _preSelectedJobs.Add(job);
                    }
                    if (!SetSelectedTab(selected.Location, ItemList))
                    {
                        SelectOnlyJobs(_preSelectedJobs);
                        _preSelectedJobs.Clear();
                    }
                }
                FlagNewItems(jobList, selected);
                CheckContacts(jobList);
                CheckEquipment(jobList);
            }
            else
            {
                // A failed action produces one ImportException entry, which names only the first
                // job's folder even when several jobs were imported.
                AppLauncher.Instance.ActionHistory.CreateCustomAction(new ActionItem(ActionType.ImportException, ActionPriority.Normal, new JobImportException(String.Format("An exception occurred loading job from {0}", jobList[0].AbsoluteFolderPath)), jobList[0].AbsoluteFolderPath, null, "ImportException"));
            }

            // Recycled and import items are refreshed after both success and failure, before the
            // guard is released.
            RefreshRecycledItems();
            RefreshImportItems();
            _isImporting = false;
        }
        #region New Items
        /// <summary>
        /// For each imported job, the workspace copy with the same UniqueId is marked new and
        /// unopened and takes over the RenameSkipped flag. It is then saved without changing its
        /// modified state. Copies flagged NeedsRepairAfter have their files gathered and repaired
        /// in one batch at the end, and the outcome becomes a history entry. Skipped renames are
        /// reported together in one entry.
        /// </summary>
        public void FlagNewItems(ObservableCollection<Job> jobList, WorkSpace selected)
        {
            var skipped = new List<Job>();
            var repairAfter = new List<Job>();
            var repFiles = new List<Mp4Recovery.RepairFile>();
            foreach (var newJob in jobList)
            {
                try
                {
                    // Among copies sharing the UniqueId, the one with the highest ItemId wins;
                    // with ItemIds 4 and 9, the copy with 9 is used. Aggregate without a seed
                    // throws when nothing matches, so an unmatched job ends up in the catch and is
                    // logged, not skipped by the null check.
                    var existingJob = selected.Jobs.Where(p => p.UniqueId == newJob.UniqueId).Aggregate((i1, i2) => i1.ItemId > i2.ItemId ? i1 : i2);
                    if (existingJob == null)
                        continue;
                    existingJob.IsNew = true;
                    existingJob.HasOpened = false;
                    existingJob.RenameSkipped = newJob.RenameSkipped;
                    if (existingJob.RenameSkipped)
                        skipped.Add(newJob);
                    existingJob.SaveWithoutModify();
                    // The flag has been handed to the stored copy, so it is cleared on the
                    // incoming job.
                    newJob.RenameSkipped = false;
                    if (existingJob.NeedsRepairAfter)
                    {
                        repFiles.AddRange(GetRepairFiles(new List<Job> { (existingJob) }));
                        repairAfter.Add(existingJob);
                    }
                }
                catch (Exception errors)
                {
                    _logger.CreateLogEntry(ErrorSeverity.Error, "JobSelector FlagNewItems", errors.Message, "Aggregate function in linq was unable to find any jobs to compare with");
                }
            }
            if (repFiles.Count > 0)
            {
                if (!RepairDamagedVideos(repFiles))
                {
                    // Only jobs still reporting NeedsRepair or NeedsRepairAfter after the failed
                    // batch are reported. The entry uses the first such job's workspace.
                    List<Job> joblist = repairAfter.Where(j => j.NeedsRepair || j.NeedsRepairAfter).ToList();
                    if (joblist.Any())
                    {
                        AppLauncher.Instance.ActionHistory.CreateRepairFailed(joblist, joblist[0].WorkSpace);
                    }
                }
                else
                {
                    // The success entry carries the number of repaired files as invariant-culture
                    // text, such as "3" for three files.
                    AppLauncher.Instance.ActionHistory.CreateRepairSuccess(repairAfter, repairAfter[0].WorkSpace, repFiles.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            if (skipped.Count > 0)
            {
                AppLauncher.Instance.ActionHistory.CreateRenameSkip(skipped, selected);
            }
        }
        #endregion
        /// <summary>
        /// For a registered product it builds "nickname, or model name if there is no nickname,
        /// then Job or Log, then the counter". For an unregistered job with a source it builds
        /// "source, Job or Log, counter", and otherwise "Job or Log, counter". The counter is
        /// padded to four digits. It returns empty when both serial and source are empty, and the
        /// job name if an exception occurs.
        /// </summary>
        public string GetEquipmentRename(Job job)
        {
            var ret = job.JobName;
            try
            {
                if (string.IsNullOrEmpty(job.Serial) && string.IsNullOrEmpty(job.Source))
                    return string.Empty;
                var name = job is DataLogJob ? LocaleSelector.Instance.Strings["Log"] : LocaleSelector.Instance.Strings["Job"];
                var product = AppLauncher.Instance.Registration.FindProduct(job.Serial, job.Source);
                // Every call increments ImportCounter before formatting, so an equipment rename
                // also advances the counter when only the dialog options are built. With the
                // counter at 41, the suffix becomes "0042".
                if (product != null)
                    ret = string.IsNullOrEmpty(product.Nickname) ? string.Format("{0} {1} {2:0000}", product.ProductType.Name, name, ++SystemData.Preferences.ImportCounter) : string.Format("{0} {1} {2:0000}", product.Nickname, name, ++SystemData.Preferences.ImportCounter);
                else ret = string.IsNullOrEmpty(job.Source) ? String.Format("{0} {1:0000}", name, ++SystemData.Preferences.ImportCounter) : String.Format("{0} {1} {2:0000}", job.Source, name, ++SystemData.Preferences.ImportCounter);
            }
            catch (Exception err)
            {
                _logger.CreateLogEntry(ErrorSeverity.Error, "JobSelector GetEquipmentRename", err.Message, "Error generating equipment name");
            }
            return ret;
        }
        #region Check Contacts
        /// <summary>
        /// Gathers every non-empty customer and inspector from each job and its segments, repeats
        /// included. Each one is matched by first and last name against the database. An equal
        /// record is saved as it is. A differing record takes the existing ids, is updated and then
        /// saved. A contact with no name match is saved as new.
        /// </summary>
        private void CheckContacts(IEnumerable<Job> jobList)
        {
            List<Contact> toprocess = new List<Contact>(); // list of contacts to check
            foreach (Job j in jobList)
            {
                if (!j.Customer.IsNullOrEmpty())
                {
                    toprocess.Add(j.Customer);
                }
                if (!j.Inspector.IsNullOrEmpty())
                {
                    toprocess.Add(j.Inspector);
                }
                foreach (Segment s in j.Segments)
                {
                    if (!s.Customer.IsNullOrEmpty())
                    {
                        toprocess.Add(s.Customer);
                    }
                    if (!s.Inspector.IsNullOrEmpty())
                    {
                        toprocess.Add(s.Inspector);
                    }
                }
            }

            foreach (Contact c in toprocess)
            {
                //check if preexisting
                Contact preexisting = new Contact();
                preexisting.CopyValuesFrom(c);
                // The contact list is reloaded for each contact. A contact saved earlier in this
                // loop can then match a repeat, such as the same customer on two segments.
                List<Contact> contactlist = SqliteDatabaseConnection.Instance.GetAllContacts();
                foreach (Contact contact in contactlist)
                {
                    // Only the first stored contact with the same first and last name is
                    // considered; the loop stops there in both branches.
                    if (contact.FirstName == preexisting.FirstName && contact.LastName == preexisting.LastName)
                    {
                        if (contact.Equals(preexisting))
                        {
                            preexisting = contact;
                            break;
                        }
                        else // Existing contact is being updated
                        {
                            preexisting.ItemId = contact.ItemId;
                            preexisting.Address.ItemId = contact.Address.ItemId;
                            SqliteDatabaseConnection.Instance.UpdateContacts(new List<Contact> { preexisting });
                            break;
                        }
                    }
                }
                // save contact, overwriting any old copy
                SqliteDatabaseConnection.Instance.SaveContact(preexisting);
            }
        }
        #endregion
        /// <summary>
        /// For each job with a source and serial, finds the registered product by model, ignoring
        /// case, and by serial. When a newer version is known and the product is not the HQ model,
        /// a job version above the registered one updates the registration. Otherwise the product
        /// is queued as out of date. Equipment is then registered, the list is refreshed once, and
        /// out-of-date products are reported.
        /// </summary>
        private void CheckEquipment(IList<Job> jobList)
        {
            if (jobList == null || jobList.Count <= 0)
                return;
            var outofdate = new ArrayList();
            bool refresh = false;
            foreach (var job in jobList)
            {
                try
                {
                    if (string.IsNullOrEmpty(job.Source) || string.IsNullOrEmpty(job.Serial)) continue;
                    // First throws when no registered product matches. The catch only writes the
                    // message to the console, so the job still reaches the equipment registration
                    // below, which is outside the try.
                    var regProd = AppLauncher.Instance.Registration.ProductList.First(p => p.ProductType.Model.ToLower() == job.Source.ToLower() && p.Serial == job.Serial);
                    if (!string.IsNullOrEmpty(regProd.LatestSoftwareVersion) && regProd.LatestSoftwareVersion != regProd.SoftwareVersion && regProd.ProductType.Model.ToLowerInvariant() != SystemData.HqProductModel)
                    {
                        
                        // If the job's version is greater than the registered version, the device
                        // was updated: the registration is set to the job's version and the device
                        // is not reported as out of date.
                        if (ProductVersion.VersionCompareResult.SecondIsGreater == ProductVersion.CompareVersions(regProd.SoftwareVersion, job.Version))
                        {
                            regProd.SoftwareVersion = job.Version;
                            regProd.PendingVersion = string.Empty;
                            AppLauncher.Instance.RegConnection.UpdateProduct(regProd, AppLauncher.Instance.Registration.Contact.EmailAddress, AppLauncher.Instance.Registration.Password);
                        }
                        else
                        {
                            outofdate.Add(regProd);
                        }
                    }
                }
                catch (Exception errors)
                {
                    Console.WriteLine(errors.Message);
                }
                // Runs for every job with a source and serial, whatever the lookup above did,
                // except jobs whose source is "dvdimport" in any letter case.
                if (!string.IsNullOrEmpty(job.Source) && !string.IsNullOrEmpty(job.Serial) && job.Source.ToLower() != "dvdimport")
                {
                    AppLauncher.Instance.Registration.AddEquipmentToProducts(job.Source, job.Serial, string.Empty, job.Version);
                    refresh = true;
                }
            }
            // The equipment view is refreshed once after the loop, however many jobs were
            // registered.
            if (refresh)
                RefreshEquipment();
            if (outofdate.Count <= 0)
                return;
            var devlist = new List<String>();
            // The full message text is the duplicate key. The same product seen through two jobs,
            // or two products with the same nickname, serial and version, yields only one history
            // entry.
            foreach (Product product in outofdate)
            {
                var error = LocaleSelector.Instance.Strings["FollowingDevicesOutOfDateSoftware"];
                error += Environment.NewLine;
                error += product.Nickname;
                if (!string.IsNullOrEmpty(product.Serial))
                    error += " (Serial No. " + product.Serial + ")";
                if (!string.IsNullOrEmpty(product.SoftwareVersion))
                    error += " - v" + product.SoftwareVersion;

                if (!devlist.Contains(error))
                {
                    devlist.Add(error);
                    AppLauncher.Instance.ActionHistory.CreateCustomAction(
                    new ActionItem(ActionType.OutOfDateSoftware, ActionPriority.Normal,
                        product, null, product, error));
                }
            }
        }

        #endregion
        #region New Order
        /// <summary>
        /// Candidates are the given workspace's jobs, or all external jobs when space is null. Each
        /// candidate is compared with the last known job sharing its UniqueId. It is kept only when
        /// the comparison says ImportNewer and is dropped otherwise, while candidates with no match
        /// are kept. A matched known job is removed from existingJobs so it cannot match a second
        /// candidate.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Job> GetNewJobs(WorkSpace space)
        {
            var newJobs = space != null ? new ObservableCollection<Job>(space.Jobs) : new ObservableCollection<Job>(AppLauncher.Instance.ExternalWorkspaceManager.GetAllExternalJobs());
            var existingJobs = GetAllJobs();
            for (var j = newJobs.Count - 1; j > -1; j--)
            {
                var match = newJobs[j];
                for (var i = existingJobs.Count - 1; i > -1; i--)
                {
                    if (existingJobs[i].UniqueId != match.UniqueId)
                        continue;
                    var existingJob = existingJobs[i];
                    var result = CompareJobHistory(new List<Job> { existingJob }, match, out _);
                    existingJobs.RemoveAt(i);
                    // newJobs holds the same Job objects as the workspace. Clearing IsNew here
                    // therefore changes the workspace's job even though that job is dropped from
                    // the result on the next lines.
                    if (newJobs[j].IsNew && result != HistoryCompareType.ImportNewer)
                        newJobs[j].IsNew = false;
                    if (result == HistoryCompareType.ImportNewer)
                        break;
                    newJobs.RemoveAt(j);
                    break;
                }
            }
            // Every survivor is marked new, whether it had no match or was an ImportNewer match.
            foreach (var job in newJobs)
            {
                job.IsNew = true;
            }
            return newJobs;
        }
        #endregion
        #region SearchResults
        /// <summary>
        /// With no search text, nothing changes and any existing results tab stays. Otherwise the
        /// search is rerun and the SearchResults tab is replaced by a new one added at the end of
        /// ItemList.
        /// </summary>
        public void RefreshSearchItems()
        {
            if (!GetSearchResults())
                return;
            if (FindJobTab("SearchResults", ItemList) != null)
                RemoveJobTab("SearchResults", ItemList);
            ItemList.Add(new JobTabView("SearchResults", null, TabType.Search, _searchResults));
        }

        private bool GetSearchResults()
        {
            if (string.IsNullOrEmpty(AppLauncher.Instance.SearchText))
                return false;
            var space = GetAllValidJobs();
            // The same _searchResults collection is emptied and refilled, and the new tab is built
            // over it.
            _searchResults.Clear();
            // An empty SearchField searches all valid jobs broadly; a set field limits the match
            // to that field.
            var list = string.IsNullOrEmpty(AppLauncher.Instance.SearchField) ? JobSearch.BasicSearch(space, AppLauncher.Instance.SearchText) : JobSearch.FieldSearch(space, AppLauncher.Instance.SearchField, AppLauncher.Instance.SearchText);
            foreach (var job in list)
            {
                _searchResults.Add(job);
            }
            return true;
        }
        #endregion

        #region Command Bindings

        /// <summary>
        /// Copy is enabled only for an existing selected job whose folder is not open. Handled is
        /// always set, so the query never passes on to other handlers.
        /// </summary>
        private void JobCopy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (SelectedJob != null && SelectedJob.Exists && !AppLauncher.Instance.IsJobFolderOpen(SelectedJob))
            {
                e.CanExecute = true;
            }
            e.Handled = true;
        }
        private void JobPropertiesBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Properties open only when the command comes from a list item whose DataContext is a
            // Job. Otherwise nothing happens and Handled stays unset.
            if (e.OriginalSource is DraggableJobListViewItem && (e.OriginalSource as DraggableJobListViewItem).DataContext is Job)
            {
                AppLauncher.Instance.ShowJobProperties(((DraggableJobListViewItem)e.OriginalSource).DataContext as Job);
            }
        }
        private void JobPropertiesBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (SelectedJob != null)
                e.CanExecute = true;
            e.Handled = true;
        }
        /// <summary>
        /// A single job is marked and saved directly, but only if it exists, is writable and is not
        /// yet opened. Several jobs go through MarkOpened with true. The first job's workspace gets
        /// its unopened count refreshed, and a null workspace is only logged.
        /// </summary>
        private void MarkOpenedBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (SelectedJobs != null && SelectedJobs.Count > 0)
            {
                List<Job> jobs = new List<Job>(SelectedJobs);
                if (jobs.Count < 1 || jobs[0] == null)
                    return;
                WorkSpace space = jobs[0].WorkSpace;

                if (jobs.Count == 1)
                {
                    if (jobs[0] != null && jobs[0].Exists && jobs[0].HasWriteAccess && !jobs[0].HasOpened)
                    {
                        jobs[0].HasOpened = true;
                        jobs[0].SaveWithoutModify();
                    }
                }
                else
                {
                    MarkOpened(new List<Job>(SelectedJobs), true);
                }

                if (space != null)
                {
                    RefreshWorkspaceUnopenedCount(space);
                }
                else
                {
                    _logger.CreateLogEntry(ErrorSeverity.Information, "JobSelector MarkUnopenedBinding_Executed", "Job Space was null", "Invalid Job Space");
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// Mirrors the mark opened handler: a single job is changed only if it is currently opened,
        /// and several jobs go through MarkOpened with false.
        /// </summary>
        private void MarkUnopenedBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (SelectedJobs != null && SelectedJobs.Count > 0)
            {
                List<Job> jobs = new List<Job>(SelectedJobs);
                if (jobs.Count < 1 || jobs[0] == null)
                    return;
                WorkSpace space = jobs[0].WorkSpace;

                if (jobs.Count == 1)
                {
                    if (jobs[0] != null && jobs[0].Exists && jobs[0].HasWriteAccess && jobs[0].HasOpened)
                    {
                        jobs[0].HasOpened = false;
                        jobs[0].SaveWithoutModify();
                    }
                }
                else
                {
                    MarkOpened(new List<Job>(SelectedJobs), false);
                }

                if (space!=null)
                {
                    RefreshWorkspaceUnopenedCount(space);
                }
                else
                {
                    _logger.CreateLogEntry(ErrorSeverity.Information, "JobSelector MarkUnopenedBinding_Executed", "Job Space was null", "Invalid Job Space");
                }
            }
            e.Handled = true;
        }
        #endregion
    }
}
