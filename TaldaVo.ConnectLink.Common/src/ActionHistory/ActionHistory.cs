/*
 * Keeps an in-memory, newest-first list of user-visible actions and appends it to an XML log file.
 * The Create* helpers each build an ActionItem with a fixed type and priority and pass it to
 * CreateCustomAction, which moves onto the dispatcher thread before inserting at the front of
 * History. WriteHistory copies History into an ActionList, loads any ActionList already stored at
 * the given path, and merges the two so the newest items stay first. It then serializes the result
 * back to the same file. ActionList holds the item list plus one running counter per counted
 * action type, and AddListItem keeps the counters in step with the list.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Timers;
using System.Xml.Serialization;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.ActionHistory
{
    public class ActionHistory
    {
        /// <summary>
        /// Index 0 holds the newest item because CreateCustomAction inserts at the front, and
        /// WriteHistory relies on that order when it merges.
        /// </summary>
        private ObservableCollection<ActionItem> _history;

        /// <summary>
        /// This field is static, so one dispatcher is shared by every ActionHistory instance. When
        /// it is left null, each call falls back to the dispatcher of the calling thread.
        /// </summary>
        public static Dispatcher MainDispatcher;
        public Dispatcher Dispatcher
        {
            get
            {
                // With MainDispatcher null, Dispatcher.CurrentDispatcher belongs to whichever
                // thread asks. CheckAccess in CreateCustomAction is then true, and items are
                // inserted directly on that thread.
                return MainDispatcher ?? Dispatcher.CurrentDispatcher;
            }
        }


        #region Properites

        /// <summary>
        /// Replacing the collection makes later Create* calls insert into the new one. WriteHistory
        /// skips the write entirely when the collection is null or empty.
        /// </summary>
        public ObservableCollection<ActionItem> History
        {
            get { return this._history; }
            set { this._history = value; }
        }

        #endregion

        public ActionHistory()
        {
            this._history = new ObservableCollection<ActionItem>();
        }

        /// <summary>
        /// Appends every item currently in History to the XML file at location. History itself is
        /// not cleared, so items already written are written again by the next call.
        /// </summary>
        public void WriteHistory(string location)
        {
            if ((this._history != null) && (this._history.Count > 0))
            {
                 // Copying through AddListItem reverses the order: History [C, B, A] with C newest
                 // becomes [A, B, C] here. The front-inserting merge below then restores C to the
                 // top.
                 var newActionList = new ActionList();

                foreach (ActionItem log in this._history)
                {
                    newActionList.AddListItem(log);
                }

                Stream outStream = null, inStream = null;
                // This list starts empty, so a missing file merges into a fresh list whose
                // counters are all zero.
                ActionList list = new ActionList();

                bool cleanUpFile = false;

                    try
                    {
                        var logSerializer = new XmlSerializer(typeof(ActionList));

                        // Open file for reading.
                        System.IO.FileInfo file = new System.IO.FileInfo(location);
                        if (!file.Exists)
                        {
                            // A missing file is created empty and nothing is deserialized from it.
                            // The stream is closed before the file is reopened for writing.
                            inStream = file.Create();
                        }
                        else
                        {
                            inStream = file.OpenRead();
                            // A malformed or unreadable file throws here, which lands in the catch
                            // below and marks the file for deletion. If deserialization yields
                            // null, both the merge and the write are skipped.
                            list = logSerializer.Deserialize(inStream) as ActionList;
                        }
                        // We need to move the list -> close the stream for deserialization
                        inStream.Close();

                        // Merge lists
                        if(list!=null)
                        { 
                            // Continuing the example, merging [A, B, C] into stored [X, Y] inserts
                            // each at the front, giving [C, B, A, X, Y]. The stored counters grow
                            // only by the new items, and the counters of newActionList are not
                            // used.
                            foreach (ActionItem list2 in newActionList.List)
                            {
                                list.AddListItem(list2);
                            }
                        }

                        // Open file for writing.
                        outStream = file.OpenWrite();

                        // The merged list is written with its counters under the Actions root
                        // element.
                        if (list != null) logSerializer.Serialize(outStream, list);
                    }
                    catch (Exception e)
                    {
                        // Any failure while reading, merging or writing is logged together with
                        // the path, and the file is then marked for deletion in the finally block.
                        var logger = new TaldaVo.Common.ClassLogger(TaldaVo.Common.LoggingLibrary.ConnectLink, "ActionHistory");
                        logger.CreateLogEntry(TaldaVo.Common.ErrorSeverity.Normal, "WriteHistory", e.ToString(), "Error writing to " + location);
                        cleanUpFile = true;
                    }
                    finally
                    {
                        // Both streams are closed here so the file is released before a possible
                        // delete. Closing inStream a second time after the earlier Close does no
                        // harm for a FileStream.
                        if (inStream != null)
                        {
                            inStream.Close();
                        }
                        if (outStream != null)
                        {
                            outStream.Close();
                        }

                        // On failure the whole file is removed, so stored history and counters
                        // from earlier runs are lost along with the partial write. An error while
                        // deleting is logged and not rethrown.
                        if (cleanUpFile)
                        {
                            try
                            {
                                System.IO.File.Delete(location);
                            }
                            catch (Exception e)
                            {
                                var logger = new TaldaVo.Common.ClassLogger(TaldaVo.Common.LoggingLibrary.ConnectLink, "ActionHistory");
                                logger.CreateLogEntry(e,"WriteHistory", e.ToString(), "Error deleting " + location);
                            }
                        }
                    }

            }
        }


         #region Custom Create Routines
        public void CreateExceptionReport(object target, object sourceJobPath)
        {
            // The source path goes into the fourth (source) argument of ActionItem. Only this
            // helper, CreateSplitJobs and CreateMergeJobs fill that slot.
            this.CreateCustomAction(new ActionItem(ActionType.ExceptionReport, ActionPriority.Severe, target, sourceJobPath, null, null));
        }

        public void CreateRepairFailed(object target, object dest)
        {
            this.CreateCustomAction(new ActionItem(ActionType.RepairFailed, ActionPriority.Severe, target, null, dest, null));
        }

        public void CreateRepairSuccess(object target, object dest,object tag)
        {
            // Of the two repair helpers, only this one passes a tag. It records Info priority,
            // whereas RepairFailed records Severe.
            this.CreateCustomAction(new ActionItem(ActionType.RepairSuccess, ActionPriority.Info, target, null, dest, tag));
        }

        public void CreateImport(object target, object dest)
        {
            this.CreateCustomAction(new ActionItem(ActionType.Import, ActionPriority.Normal, target, null, dest, null));
        }

        public void CreateRenameSkip(object target, object dest)
        {
            this.CreateCustomAction(new ActionItem(ActionType.SkipRename, ActionPriority.Warning, target, null, dest, null));
        }


        ///<summary>
        ///Not really an action taken.  Informational messages for user such as warnings.
        ///</summary>
        public void CreateWarning(object text)
        {
            // The text travels in the tag slot, with no target, source or destination.
            this.CreateCustomAction(new ActionItem(ActionType.Info, ActionPriority.Warning, null, null, null, text));
        }

        public void CreateOpen(object target, object dest)
        {
            this.CreateCustomAction(new ActionItem(ActionType.Open, ActionPriority.Normal, target, null, dest, null));
        }

        /// <summary>
        /// Chooses the type and destination from the runtime type of target. A Job records Rename
        /// with its WorkSpace as destination, and a WorkSpace records RenameJobSpace with itself as
        /// destination. Anything else records Rename with no destination.
        /// </summary>
        public void CreateRename(object target, object tag)
        {
            object dest = null;
            ActionType actionType = ActionType.Rename;
            if (target is Job)
            {
                dest = ((Job)target).WorkSpace;  
            }
            else if (target is JobLocation.WorkSpace)
            {
                dest = target;
                actionType = ActionType.RenameJobSpace;
            }
            this.CreateCustomAction(new ActionItem(actionType, ActionPriority.Normal, target, null, dest, tag));
        }

        public void CreateRestore(object target, object dest)
        {
            this.CreateCustomAction(new ActionItem(ActionType.Restore, ActionPriority.Normal, target, null, dest, null));
        }

        public void CreateRecycle(object target,object destination)
        {
            this.CreateCustomAction(new ActionItem(ActionType.Recycle, ActionPriority.Normal, target, null, destination, null));
        }

        public void CreateEmptyRecycle(object target)
        {
            this.CreateCustomAction(new ActionItem(ActionType.EmptyRecycle, ActionPriority.Normal, target, null, null, null));
        }

        public void CreateDeleteJob(object target)
        {
            this.CreateCustomAction(new ActionItem(ActionType.DeleteJob, ActionPriority.Normal, target, null, null, null));
        }

        public void CreateNewJob(object target, object dest)
        {
            this.CreateCustomAction(new ActionItem(ActionType.CreateJob, ActionPriority.Normal, target, null, dest, null));
        }

        public void CreateNewDvdImport(object target, object dest)
        {
            this.CreateCustomAction(new ActionItem(ActionType.CreateDVD, ActionPriority.Normal, target, null, dest, null));
        }

        public void CreateNewJobSpace(object dest)
        {
            this.CreateCustomAction(new ActionItem(ActionType.AddJobSpace, ActionPriority.Normal, null, null, dest, null));
        }

        public void CreateRemoveJobSpace(object dest)
        {
            this.CreateCustomAction(new ActionItem(ActionType.RemoveJobSpace, ActionPriority.Normal, null, null, dest, null));
        }

        /// <summary>
        /// The destination is the WorkSpace of the first job, so the collection must be non-empty:
        /// an empty one throws from the indexer. Any other target type records Split with no
        /// destination.
        /// </summary>
        public void CreateSplitJobs(object target, object source)
        {
            object dest = null;
            if (target is ObservableCollection<Job>)
            {
                dest = ((ObservableCollection<Job>) target)[0].WorkSpace;
            }
            else if (target is ObservableCollection<DatabaseJob>)
            {
                dest = ((ObservableCollection<DatabaseJob>) target)[0].WorkSpace;
            }
            this.CreateCustomAction(new ActionItem(ActionType.Split, ActionPriority.Normal, target, source, dest, null));
        }

        /// <summary>
        /// Only a Job target supplies a destination (its WorkSpace); any other target is recorded
        /// with dest null.
        /// </summary>
        public void CreateMergeJobs(object target, object source)
        {
            object dest = null;
            if ( target is Job )
            {
                dest = ((Job)target).WorkSpace; 
            }
            this.CreateCustomAction(new ActionItem(ActionType.Merge, ActionPriority.Normal, target, source, dest, null));
        }

        /// <summary>
        /// As with merging, only a Job target yields a WorkSpace destination.
        /// </summary>
        public void CreateSaveJob(object target)
        {
            object dest = null;
            if (target is Job)
            {
                dest = ((Job)target).WorkSpace;
            }
            this.CreateCustomAction(new ActionItem(ActionType.Save, ActionPriority.Normal, target, null, dest, null));
        }

        #endregion

        #region Registration
        /// <summary>
        /// The registration helpers carry their text (a user name, item text or server message) in
        /// the tag slot, and any product in the destination slot.
        /// </summary>
        public void CreateRegistrationLogin(string username)
        {
            this.CreateCustomAction(new ActionItem(ActionType.RegistrationLogin, ActionPriority.Normal, null, null, null, username));
        }
        public void CreateRegistrationLogout()
        {
            this.CreateCustomAction(new ActionItem(ActionType.RegistrationLogout, ActionPriority.Normal, null, null, null, null));
        }

        public void CreateFoundNewEquipment(string itemText, Products.Product product)
        {
            this.CreateCustomAction(new ActionItem(ActionType.FoundNewEquipment, ActionPriority.Normal, null, null, product, itemText));
        }
        public void CreateEquipmentAddProduct(string itemText, object product)
        {
            this.CreateCustomAction(new ActionItem(ActionType.RegistrationAddProduct, ActionPriority.Normal, null, null, product, itemText));
        }
        public void CreateEquipmentRemoveProduct(string itemText, object product)
        {
            this.CreateCustomAction(new ActionItem(ActionType.RegistrationRemoveProduct, ActionPriority.Normal, null, null, product, itemText));
        }
        public void CreateEquipmentEditProduct(string itemText, object product)
        {
            this.CreateCustomAction(new ActionItem(ActionType.RegistrationEditProduct, ActionPriority.Normal, null, null, product, itemText));
        }
        public void CreateEquipmentEditUserInfo()
        {
            this.CreateCustomAction(new ActionItem(ActionType.RegistrationEditUserInfo, ActionPriority.Normal, null, null, null, null));
        }
        public void CreateEquipmentError(string serverErrorMessage)
        {
            this.CreateCustomAction(new ActionItem(ActionType.RegistrationError, ActionPriority.Severe, null, null, null, serverErrorMessage));
        }
        public void CreateEquipmentError(string serverErrorMessage, object product)
        {
            this.CreateCustomAction(new ActionItem(ActionType.RegistrationError, ActionPriority.Severe, null, null, product, serverErrorMessage));
        }
        #endregion

        /// <summary>
        /// Off the dispatcher thread, the call re-queues itself with BeginInvoke and returns at
        /// once. The item may therefore not be in History yet when the caller continues.
        /// </summary>
        public void CreateCustomAction(ActionItem item)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => { CreateCustomAction(item); }));
                return;
            }

            // Null items are dropped only after marshaling. Setting ActionHistory gives the item a
            // back-reference to its owner, and front insertion keeps History newest first. Adding
            // an item does not raise ActionPerformed.
            if (item != null)
            {
                item.ActionHistory = this;
                this._history.Insert(0, item);
            }
        }

        /// <summary>
        /// Unlike CreateCustomAction, this does not marshal to the dispatcher, so it runs on the
        /// caller's thread. Only the first equal item is removed, and null is ignored.
        /// </summary>
        public void RemoveActionItem(ActionItem item)
        {
            if (item == null)
            {
                return;
            }
            this._history.Remove(item);
        }


        #region Events
        public delegate void ActionPerformedEventHandler(object sender,ActionItem e);
        /// <summary>
        /// Raised only through RaiseActionEvent; inserting an item with CreateCustomAction never
        /// raises it.
        /// </summary>
        public event ActionPerformedEventHandler ActionPerformed;
        protected void OnActionPerformed(ActionItem e)
        {
            if (this.ActionPerformed != null)
            {
                this.ActionPerformed(this,e);
            }
        }
        public void RaiseActionEvent(ActionItem item)
        {
            this.OnActionPerformed(item);
        }

        #endregion

    }

	#region ActionList
    /// <summary>
    /// Each counter is stored under the element named in its attribute, so renaming an element
    /// changes the file format. An element missing from a stored file leaves that counter at 0
    /// after deserialization.
    /// </summary>
    [XmlRoot("Actions")]
    public class ActionList
    {

        [XmlElement("Moves")]
        public int MoveCount
        {
            get;
            set;
        }
        [XmlElement("Copies")]
        public int CopyCount
        {
            get;
            set;
        }
        [XmlElement("AddJobspace")]
        public int AddSpaceCount
        {
            get;
            set;
        }
        [XmlElement("Burns")]
        public int BurnCount
        {
            get;
            set;
        }
        [XmlElement("CreatedDVD")]
        public int CreateDvdCount
        {
            get;
            set;
        }
        [XmlElement("Created")]
        public int CreateJobCount
        {
            get;
            set;
        }
        [XmlElement("Deletes")]
        public int DeleteJobCount
        {
            get;
            set;
        }
        [XmlElement("Empties")]
        public int EmptyCount
        {
            get;
            set;
        }
        [XmlElement("Exports")]
        public int ExportCount
        {
            get;
            set;
        }
        [XmlElement("Imports")]
        public int ImportCount
        {
            get;
            set;
        }
        [XmlElement("Information")]
        public int InfoCount
        {
            get;
            set;
        }
        [XmlElement("Merges")]
        public int MergeCount
        {
            get;
            set;
        }
        [XmlElement("Opened")]
        public int OpenCount
        {
            get;
            set;
        }
        [XmlElement("Recycled")]
        public int RecycleCount
        {
            get;
            set;
        }
        [XmlElement("RemoveJobspace")]
        public int RemoveSpaceCount
        {
            get;
            set;
        }
        [XmlElement("Renamed")]
        public int RenameCount
        {
            get;
            set;
        }
        [XmlElement("Restores")]
        public int RestoreCount
        {
            get;
            set;
        }
        [XmlElement("Saved")]
        public int SaveCount
        {
            get;
            set;
        }
        [XmlElement("Splits")]
        public int SplitCount
        {
            get;
            set;
        }
        [XmlElement("UpdateAlerts")]
        public int UpdateCount
        {
            get;
            set;
        }
        [XmlElement("ExceptionReport")]
        public int ExceptionReportCount
        {
            get;
            set;
        }

        /// <summary>
        /// Items are written as Action elements inside ActionItems. The initializer gives a usable
        /// empty list before any item is added.
        /// </summary>
        [XmlArray("ActionItems")]
        [XmlArrayItem("Action",typeof(ActionItem))]
		public List<ActionItem> List = new List<ActionItem>();

		/// <summary>
		/// Front insertion keeps the newest item first. Types without a case, such as
		/// RenameJobSpace, SkipRename, RepairFailed and the registration types, are stored in List
		/// but increase no counter. RenameCount therefore counts Rename only.
		/// </summary>
		public void AddListItem(ActionItem item)
		{
			List.Insert(0, item);
			switch (item.LogType)
			{
                case ActionType.Move:
                    this.MoveCount++;
                    break;
                case ActionType.Copy:
					this.CopyCount++;
					break;
                case ActionType.AddJobSpace:
					this.AddSpaceCount++;
					break;
                case ActionType.Burn:
					this.BurnCount++;
					break;
                case ActionType.CreateDVD:
					this.CreateDvdCount++;
					break;
                case ActionType.CreateJob:
					this.CreateJobCount++;
					break;
                case ActionType.DeleteJob:
					this.DeleteJobCount++;
					break;
                case ActionType.EmptyRecycle:
					this.EmptyCount++;
					break;
                case ActionType.Export:
					this.ExportCount++;
					break;
                case ActionType.Import:
					this.ImportCount++;
					break;
                case ActionType.Info:
					this.InfoCount++;
					break;
                case ActionType.Merge:
					this.MergeCount++;
					break;
                case ActionType.Open:
					this.OpenCount++;
					break;
                case ActionType.Recycle:
					this.RecycleCount++;
					break;
                case ActionType.RemoveJobSpace:
					this.RemoveSpaceCount++;
					break;
                case ActionType.Rename:
					this.RenameCount++;
					break;
                case ActionType.Restore:
					this.RestoreCount++;
					break;
                case ActionType.Save:
					this.SaveCount++;
					break;
                case ActionType.Split:
					this.SplitCount++;
					break;
                case ActionType.Update:
					this.UpdateCount++;
					break;
                case ActionType.ExceptionReport:
					this.ExceptionReportCount++;
					break;
			}
		}

	}
	#endregion

}
