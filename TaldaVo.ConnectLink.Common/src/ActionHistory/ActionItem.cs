/*
 * Records one entry of an action history: an action type with target, source, destination and tag
 * objects, from which the constructor builds a localized display string once all fields are set.
 * When the action object is a ClientTask that is still pending, running, halted or waiting to
 * retry, the item subscribes to the task's status, progress and completion events and updates
 * Progress, HasProgress, LogString and sometimes LogType as the task reports. Setters raise
 * PropertyChanged so bound views refresh. The owning ActionHistory is held through a weak
 * reference, and PerformAction hands the item back to it through RaiseActionEvent.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using TorveZo.Hqx.Service.WebApi.Client;
using TorveZo.Hqx.Service.WebApi.DataModels;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.JobLocation;
using System.Xml.Serialization;

namespace TaldaVo.ConnectLink.Common.ActionHistory
{
    /// <summary>
    /// Derives from EventArgs so the item itself can be the payload when ActionHistory raises its
    /// action event.
    /// </summary>
    public class ActionItem : EventArgs, INotifyPropertyChanged
    {
        private ActionType _type;
        private object _source;
        /// <summary>
        /// After construction _target and _source hold a new ObservableCollection&lt;Job&gt;
        /// whenever a single Job or a sequence of Jobs was passed; otherwise they hold the object
        /// as given.
        /// </summary>
        private object _dest;
        private object _target;
        private object _tag;

        /// <summary>
        /// Set only as a side effect of the string generators. GetActionString and
        /// GetActionInfoString set it true, GetInfoString sets it false, and any helper that falls
        /// back to an "unknown" text clears it, so its final value depends on which helpers
        /// GenerateString reached.
        /// </summary>
        private bool _hasAction = false;

        /// <summary>
        /// Written directly in the constructor, without notification, when the task is still
        /// active; later changes go through HasProgress so listeners are told.
        /// </summary>
        private bool _hasProgress = false;

        private string _logString;
        /// <summary>
        /// Percentage from 0 to 100, filled by task_OnProgress and forced to 100 on completion.
        /// </summary>
        private int _progress = 0;

        [XmlIgnore]
        public ActionHistory ActionHistory
        {
            // Returns null once the history has been collected, so callers must check before use.
            get
            {
                if (_actionHistory != null && _actionHistory.IsAlive)
                    return _actionHistory.Target as ActionHistory;

                // Drops the dead reference so later reads return null at the first check.
                _actionHistory = null;

                return null;
            }
            set
            {
                // A weak reference lets the history be collected even while items still point back
                // at it.
                _actionHistory = value != null ? new WeakReference(value) : null;
            }
        }

        /// <summary>
        /// Backing field for ActionHistory; null when no owner was set or the owner is gone.
        /// </summary>
        private WeakReference _actionHistory;

        #region XML Elements
        [XmlAttribute("LogType")]
        public ActionType LogType
        {
            get { return _type; }
            // task_OnCompletion can change the type to UpdateReady after construction, hence the
            // notification.
            set
            {
                _type = value;
                OnPropertyChanged("LogType");
            }
        }
        [XmlAttribute("LogTime")]
        public DateTime LogTime { get; set; }

        [XmlAttribute("LogString")]
        public string LogString
        {
            get { return _logString; }
            // Assigned once at the end of construction and replaced by a completion message when a
            // watched task finishes.
            set
            {
                _logString = value;
                OnPropertyChanged("LogString");
            }
        }
        [XmlAttribute("Details")]
        public string Details
        {
            // Computed on every read rather than stored; only ExceptionReport items produce text.
            get { return GetDetailsString(); }
        }
        [XmlIgnore]
        public bool HasAction
        {
            // Read-only from outside; its value comes from the display generators.
            get { return _hasAction; }
        }
        [XmlIgnore]
        public object Destination
        {
            // The destination, target, source and tag getters return what the constructor stored,
            // so target and source may be the wrapped job collections.
            get { return _dest; }
        }
        [XmlIgnore]
        public object Target
        {
            get { return _target; }
        }
        [XmlIgnore]
        public object Source
        {
            get { return _source; }
        }
        [XmlIgnore]
        public object Tag
        {
            get { return _tag; }
        }
        #endregion

        #region Added items for the action queue
        [XmlIgnore]
        public ActionPriority Priority { get; private set; }

        [XmlIgnore]
        public object ActionObject { get; private set; }

        [XmlIgnore]
        public bool HasProgress
        {
            get { return _hasProgress; }
            set
            {
                _hasProgress = value;
                OnPropertyChanged("HasProgress");
            }
        }

        [XmlIgnore]
        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }
        #endregion
        /// <summary>
        /// Leaves every field at its default; XmlSerializer needs a public parameterless
        /// constructor to rebuild items.
        /// </summary>
        public ActionItem()
        {

        }

        public ActionItem(ActionType type, ActionPriority priority, object target, object source, object dest, object tag, object actionObject)
        {
            _type = type;
            Priority = priority;
            // The timestamp is taken at construction, not when the action actually ran.
            LogTime = DateTime.Now;
            _dest = dest;
            _source = source;

            try
            {
                // Normalizes the target so the generators only handle one job shape. A single Job
                // becomes a one-element collection whose JobName is shown, and a list of three
                // Jobs becomes a copied collection shown through the "ActionHistory_Jobs" format
                // with 3. If copying throws, the raw object is kept.
                if (target is System.Collections.Generic.IEnumerable<Job>)
                    _target = new ObservableCollection<Job>((System.Collections.Generic.IEnumerable<Job>)target);
                else if (target is Job)
                    _target = new ObservableCollection<Job>(new[] { (Job)target });
                else
                    _target = target;
            }
            catch (Exception)
            {
                _target = target;
            }

            try
            {
                // Same normalization as for the target, applied to the source.
                if (source is System.Collections.Generic.IEnumerable<Job>)
                    _source = new ObservableCollection<Job>((System.Collections.Generic.IEnumerable<Job>)source);
                else if (source is Job)
                    _source = new ObservableCollection<Job>(new[] { (Job)source });
                else
                    _source = source;
            }
            catch (Exception)
            {
                _source = source;
            }

            try
            {
                // Only a ClientTask is kept as ActionObject; any other action object is ignored.
                if (actionObject is ClientTask)
                {
                    ActionObject = actionObject;

                    var task = (ClientTask) actionObject;

                    // A task that has already finished gets no handlers, and HasProgress stays
                    // false for it.
                    if (task.Task.Status == TaskStatusCode.Pending ||
                        task.Task.Status == TaskStatusCode.Running ||
                        task.Task.Status == TaskStatusCode.RunningHalted ||
                        task.Task.Status == TaskStatusCode.ReadyForRetry)
                    {
                        // The field is written directly because nothing can have subscribed to
                        // PropertyChanged while the constructor is still running.
                        _hasProgress = true;
                        // Wireup to Task Status Events for this event
                        task.OnStatusEvent += task_OnEventStatus;
                        task.OnCompletion += task_OnCompletion;
                        task.OnProgress += task_OnProgress;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while inspecting the task is written to the console and construction
                // carries on, leaving the item without progress tracking.
                Console.WriteLine(ex.Message);
            }
            // The tag must be stored before the display string is built, since many formatting
            // branches read it.
            _tag = tag;
            // This has to go last!
            LogString = GenerateString();
        }

        /// <summary>
        /// Passes a null action object, so items made this way never track task progress.
        /// </summary>
        public ActionItem(ActionType type, ActionPriority priority, object target, object source, object dest, object tag) : this(type, priority, target, source, dest, tag, null) { }

        /// <summary>
        /// Returns false on every path; the real work is done by whatever handles ActionHistory's
        /// action event.
        /// </summary>
        public bool PerformAction()
        {
            if (!_hasAction)
                return false;

            // The weak reference may already be dead, in which case nothing is raised.
            if (ActionHistory == null)
                return false;

            ActionHistory.RaiseActionEvent(this);

            return false;
        }

        /// <summary>
        /// Detaches all three task handlers so a discarded item stops reacting to a task that is
        /// still running.
        /// </summary>
        public void ForceUnwireActions()
        {
            if (!(ActionObject is ClientTask))
                return;
            ClientTask task = (ClientTask) ActionObject;
            task.OnStatusEvent -= task_OnEventStatus;
            task.OnProgress -= task_OnProgress;
            task.OnCompletion -= task_OnCompletion;
        }

        #region Display Generators
        /// <summary>
        /// Chooses the generator by type. The task-like types listed first use the tag text and
        /// mark the item as an action, Info uses the tag text without an action, and the rest go to
        /// GetActionString.
        /// </summary>
        private string GenerateString()
        {
            string logString;
            switch (_type)
            {
                case ActionType.YouTube:
                case ActionType.FtpUpload:
                case ActionType.FileDownload:
                case ActionType.Navigate:
                case ActionType.Update:
                case ActionType.UpdateReady:
                case ActionType.AvailableHQDownload:
                    logString = GetActionInfoString();
                    break;
                case ActionType.Info:
                    logString = GetInfoString();
                    break;
                default:
                    logString = GetActionString();
                    break;
            }

            // A null or empty result, such as the empty string GetActionString returns for an
            // unmatched type, is replaced by the localized unknown-action text.
            return string.IsNullOrEmpty(logString) ? LocaleSelector.GetValue("ActionHistory_UnknownAction") : logString;
        }

        /// <summary>
        /// Job collections show the job count when there are more than one and the JobName when
        /// there is one; a WorkSpace shows its Name and an Exception its ToString text. Anything
        /// else, including null, shows the unknown-target text and clears _hasAction.
        /// </summary>
        private string GetTargetString()
        {
            string target;
            if (_target is ObservableCollection<Job> || _target is ObservableCollection<DatabaseJob>)
            {
                target = ((ObservableCollection<Job>)_target).Count > 1 ? string.Format(LocaleSelector.GetValue("ActionHistory_Jobs"), ((ObservableCollection<Job>)_target).Count) : ((ObservableCollection<Job>)_target)[0].JobName;
            }
            else if (_target is WorkSpace)
            {
                target = ((WorkSpace)_target).Name;
            }
            else if (_target is Exception)
            {
                target = _target.ToString();
            }
            else
            {
                //don't want to mislabel something that isn't an action
                target = LocaleSelector.GetValue("ActionHistory_UnknownTarget");
                _hasAction = false;
            }
            return target;
        }

        /// <summary>
        /// A WorkSpace gives its Name, a string is used as is, and a Job gives its JobName. A null
        /// or other destination shows the unknown-destination text and clears _hasAction.
        /// </summary>
        private string GetDestString()
        {
            string dest;
            if (_dest is WorkSpace)
            {
                dest = ((WorkSpace)_dest).Name;
            }
            else if (_dest is string)
            {
                dest = _dest.ToString();
            }
            else if (_dest is Job)
            {
                dest = ((Job)_dest).JobName;
            }
            //exception for empty dest
            else
            {
                dest = LocaleSelector.GetValue("ActionHistory_UnknownDestination");
                _hasAction = false;
            }
            return dest;
        }

        /// <summary>
        /// Mirrors GetTargetString for job collections, and a ReportableError source contributes
        /// its UserMessage. Other values fall back to the unknown-source text and clear _hasAction.
        /// </summary>
        private string GetSourceString()
        {
            string source;
            if (_source is ObservableCollection<Job> || _source is ObservableCollection<DatabaseJob>)
            {
                source = ((ObservableCollection<Job>)_source).Count > 1 ? string.Format(LocaleSelector.GetValue("ActionHistory_Jobs"), ((ObservableCollection<Job>)_source).Count) : ((ObservableCollection<Job>)_source)[0].JobName;
            }
            else if (Source is ReportableError)
            {
                var error = (ReportableError) Source;
                source = error.UserMessage;
            }
            else
            {
                //don't want to mislabel something that isn't an action
                source = LocaleSelector.GetValue("ActionHistory_UnknownSource");
                _hasAction = false;
            }
            return source;
        }

        /// <summary>
        /// A string or Exception tag is turned into text with ToString. A null or other tag gives
        /// the unknown-tag text and clears _hasAction.
        /// </summary>
        private string GetTagString()
        {
            string tag;
            if (_tag is string)
            {
                tag = _tag.ToString();
            }
            else if (_tag is Exception)
            {
                tag = _tag.ToString();
            }
            else
            {
                //don't want to mislabel something that isn't an action
                tag = LocaleSelector.GetValue("ActionHistory_UnknownTag");
                _hasAction = false;
            }
            return tag;
        }

        /// <summary>
        /// Returns the item's details to be shown when on this object is selected
        /// </summary>
        /// <returns></returns>
        private string GetDetailsString()
        {
            // Only ExceptionReport produces details, formatted as the exception text followed by
            // the tag on a second line, or "NONE" without a tag; every other type yields an empty
            // string.
            string details = string.Empty;
            switch (_type)
            {
                case ActionType.ExceptionReport:
                    details = string.Format("Exception - {0}\nJob File Path - {1}", GetTargetString(),
                                            _tag != null ? GetTagString() : "NONE");
                    break;
               
                default:
                    break;
            }

            return details;
        }

        /// <summary>
        /// returns the info string as it is taken from the tag
        /// </summary>
        /// <returns></returns>
        private string GetInfoString()
        {
            // Info entries are never actions, and GetTagString can only clear the flag further.
            _hasAction = false;
            return GetTagString();
        }
        /// <summary>
        /// returns the action info string as taken from the tag
        /// </summary>
        /// <returns></returns>
        private string GetActionInfoString()
        {
            // Set true before reading the tag. A null or non-string tag still clears it, so a
            // YouTube entry without a tag shows the unknown-tag text and has no action.
            _hasAction = true;
            return GetTagString();
        }
        /// <summary>
        /// returns a string describing the action
        /// </summary>
        /// <returns></returns>
        private string GetActionString()
        {
            // Starts true, and any helper that falls back clears it. A Copy with a Job target but
            // a null destination ends with HasAction false. Types that consult no helper, such as
            // RegistrationLogout, keep it true.
            _hasAction = true;
            switch (_type)
            {
                case ActionType.Copy:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_CopyAction"), GetTargetString(), GetDestString());
                case ActionType.Import:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_ImportAction"), GetTargetString(), GetDestString());
                case ActionType.SkipRename:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_SkippedRename"), GetTargetString(), GetDestString());
                case ActionType.Move:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_MoveAction"), GetTargetString(), GetDestString());
                case ActionType.Restore:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_RestoreAction"), GetTargetString(), GetDestString());
                case ActionType.Recycle:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_RecycleAction"), GetTargetString());
                case ActionType.DeleteJob:
                case ActionType.EmptyRecycle:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_DeleteAction"), GetTargetString());
				case ActionType.RepairFailed:
					return string.Format(LocaleSelector.GetValue("RepairVideoFailed"), GetTargetString());
                case ActionType.RepairSuccess:
                    // Uses the singular text when the target is a one-job collection; otherwise
                    // the tag supplies the text.
                    if (_target is System.Collections.Generic.IEnumerable<Job> && ((ObservableCollection<Job>)_target).Count == 1)
					    return string.Format(LocaleSelector.GetValue("RepairVideoSuccessSingle"), GetTargetString());
                    else
					    return string.Format(LocaleSelector.GetValue("RepairVideoSuccess"), GetTagString());
				case ActionType.Rename:
                case ActionType.RenameJobSpace:
                    // The tag text fills the first placeholder and the target the second.
                    return string.Format(LocaleSelector.GetValue("ActionHistory_RenameAction"), GetTagString(), GetTargetString());
                case ActionType.Open:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_OpenAction"), GetTargetString());
                case ActionType.CreateJob:
				case ActionType.CreateDVD:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_CreateAction"), GetTargetString());
                case ActionType.AddJobSpace:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_AddJobSpaceAction"), GetDestString());
                case ActionType.RemoveJobSpace:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_RemoveJobSpaceAction"), GetDestString());
                case ActionType.Merge:
                    // Merge and Split put the source first and the target second.
                    return string.Format(LocaleSelector.GetValue("ActionHistory_MergeAction"), GetSourceString(), GetTargetString());
                case ActionType.Split:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_SplitAction"), GetSourceString(), GetTargetString());
                case ActionType.Save:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_SaveAction"), GetTargetString());
                case ActionType.FoundNewEquipment:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_FoundNewEquipment"), GetTagString());
                case ActionType.RegistrationLogin:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_RegistrationLoginAction"),GetTagString());
                case ActionType.RegistrationLogout:
                    return LocaleSelector.GetValue("ActionHistory_RegistrationLogoutAction");
                case ActionType.RegistrationEditProduct:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_RegistrationEditProductAction"), GetTagString());
                case ActionType.RegistrationEditUserInfo:
                    return LocaleSelector.GetValue("ActionHistory_RegistrationEditUserInfoAction");
                case ActionType.RegistrationAddProduct:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_RegistrationAddProductAction"), GetTagString());
                case ActionType.RegistrationRemoveProduct:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_RegistrationRemoveProductAction"), GetTagString());
                case ActionType.RegistrationError:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_RegistrationLockerErrorAction"),GetTagString());
                case ActionType.JobError:
                    // JobError describes the destination, while JobWarning describes the source,
                    // which may be a ReportableError's UserMessage.
                    return string.Format(LocaleSelector.GetValue("ActionHistory_JobErrorAction"), GetDestString());
                case ActionType.JobWarning:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_JobWarningAction"), GetSourceString());
                case ActionType.ReportAdded:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_ReportAdded"), GetTargetString());
                case ActionType.ReportEmailAdded:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_ReportEmailAdded"), GetTargetString());
                case ActionType.ReportInfoAdded:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_ReportInfoAdded"), GetTargetString());
                case ActionType.ReportInfoEmailAdded:
                    return string.Format(LocaleSelector.GetValue("ActionHistory_ReportInfoEmailAdded"), GetTargetString());
                case ActionType.ExceptionReport:
                    // The tag text is passed to LocaleSelector as a lookup key here rather than
                    // shown directly; without a tag the generic exception text is used.
                    return _tag == null ? LocaleSelector.GetValue("ActionHistory_ExceptionOccurred") : LocaleSelector.GetValue(GetTagString());
            }

            // Unmatched types return an empty string so GenerateString can substitute the
            // unknown-action text.
            return string.Empty;
        }
        #endregion

        #region Task Status Handlers

        /// <summary>
        /// Only the Started event is acted on; every other event code leaves the handlers attached.
        /// Once Started arrives, only the status handler is removed, so later progress and
        /// completion still update this item.
        /// </summary>
        void task_OnEventStatus(ClientTask sender, TaskEvent eventData)
        {
            // Check to make sure we are running
            if (eventData.EventCode != TaskEventCode.Started)
                return;

            // Once we are running we don't need to check this one any more
            sender.OnStatusEvent -= task_OnEventStatus;

            // Progress and HasProgress go through their setters so bound views see the start, even
            // though the constructor already set the flag silently.
            Progress = 0;
            HasProgress = true;
        }

        void task_OnProgress(ClientTask sender, TaskProgress data)
        {
            // The multiplication by 100d makes the division floating point. For 3 of 8 items done
            // this gives 37.5, which Math.Round's default to-even rounding turns into 38.
            Progress = (int) Math.Round(100d * data.ItemsDone/data.ItemsTotal);
        }

        /// <summary>
        /// Only the progress handler is detached here; ForceUnwireActions removes the rest.
        /// </summary>
        void task_OnCompletion(ClientTask sender, TaskCompletionData data)
        {
            // No need to check this any more
            sender.OnProgress -= task_OnProgress;
            
            string completionMessage = string.Empty;

            // Picks a message by completion status and the task's Type string. Task types other
            // than the three named leave the message empty, so LogString stays unchanged.
            switch (data.Status)
            {
                case TaskStatusCode.Cancelled:
                case TaskStatusCode.TimedOut:
                    // Cancelled and TimedOut share the "cancelled" text, which is stamped with the
                    // current short time.
                    switch (sender.Task.Type)
                    {
                        case "YouTubeUploadTask":
                            // Only the file name part of the path is shown, through
                            // Path.GetFileName.
                            completionMessage = string.Format(LocaleSelector.GetValue("UploadingYouTubeCancelled"), Path.GetFileName(((YouTubeUploadTask)sender.Task).StartData.FilePath), DateTime.Now.ToShortTimeString());
                            break;
                        case "FtpUploadTask":
                            completionMessage = string.Format(LocaleSelector.GetValue("UploadingFtpCancelled"), Path.GetFileName(((FtpUploadTask)sender.Task).StartData.LocalFilePath), DateTime.Now.ToShortTimeString());
                            break;
                        case "FileDownloadTask":
                            completionMessage = string.Format(LocaleSelector.GetValue("FileDownloadCancelled"), Path.GetFileName(((FileDownloadTask)sender.Task).StartData.DestinationPath), DateTime.Now.ToShortTimeString());
                            break;
                    }
                    break;
                case TaskStatusCode.Failed:
                    // Failure messages carry data.Error in place of a time stamp.
                    switch (sender.Task.Type)
                    {
                        case "YouTubeUploadTask":
                            completionMessage = string.Format(LocaleSelector.GetValue("UploadingYouTubeFailed"), Path.GetFileName(((YouTubeUploadTask)sender.Task).StartData.FilePath), data.Error);
                            break;
                        case "FtpUploadTask":
                            completionMessage = string.Format(LocaleSelector.GetValue("UploadingFtpFailed"), Path.GetFileName(((FtpUploadTask)sender.Task).StartData.LocalFilePath), data.Error);
                            break;
                        case "FileDownloadTask":
                            completionMessage = string.Format(LocaleSelector.GetValue("FileDownloadFailed"), Path.GetFileName(((FileDownloadTask)sender.Task).StartData.DestinationPath), data.Error);
                            break;
                    }
                    break;
                case TaskStatusCode.Success:
                    switch (sender.Task.Type)
                    {
                        case "YouTubeUploadTask":
                            completionMessage = string.Format(LocaleSelector.GetValue("UploadingYouTubeComplete"), Path.GetFileName(((YouTubeUploadTask)sender.Task).StartData.FilePath), DateTime.Now.ToShortTimeString());
                            break;
                        case "FtpUploadTask":
                            completionMessage = string.Format(LocaleSelector.GetValue("UploadingFtpComplete"), Path.GetFileName(((FtpUploadTask)sender.Task).StartData.LocalFilePath), DateTime.Now.ToShortTimeString());
                            break;
                        case "FileDownloadTask":
                            // The output data is cast to the download output type so its
                            // DisplayName can be preferred over the file name when it is not
                            // empty.
                            var data1 = (FileDownloadTaskOutputData)data.OutputData;
                                // a downloaded update for the HQ product is reported as ready to install
                                if (sender.Task.Properties.ContainsKey("Product") && 
                                    sender.Task.Properties["Product"].ToString().ToLowerInvariant() == 
                                    Utilities.HqProductModel.ToLowerInvariant())
                                {
                                    // The product match compares both sides in lower case; a match
                                    // also switches LogType to UpdateReady, which raises its own
                                    // change notification.
                                    completionMessage = string.Format(LocaleSelector.GetValue("HQDownloadUpdateComplete"),
                                   string.IsNullOrEmpty(data1.DisplayName) ?
                                   Path.GetFileName(((FileDownloadTask)sender.Task).StartData.DestinationPath) :
                                   data1.DisplayName);
                                    LogType = ActionType.UpdateReady;
                                }
                                else
                                {
                                    completionMessage = string.Format(LocaleSelector.GetValue("FileDownloadComplete"),string.IsNullOrEmpty(data1.DisplayName) ?
                                    Path.GetFileName(((FileDownloadTask)sender.Task).StartData.DestinationPath) : data1.DisplayName, DateTime.Now.ToShortTimeString());
                                }
                                // The task's "HasNotified" property is set after either download
                                // message is built.
                                sender.SetProperty("HasNotified", true);
                            break;
                    }
                    break;
            }
            // Runs for every completion status, including failure, so the progress display always
            // ends full and hidden.
            Progress = 100;
            HasProgress = false;

            // An empty message keeps the original log text.
            if (!string.IsNullOrEmpty(completionMessage))
                LogString = completionMessage;
        }
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised by the LogType, LogString, HasProgress and Progress setters.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name passed must match the property name exactly, or bindings will not refresh.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        #endregion
    }
}
