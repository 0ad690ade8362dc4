/*
 * Keeps the list of known workspaces, along with the selected workspace and the import workspace,
 * and converts them to and from the name/value pairs used by the settings database.
 * SetPropertyValue rebuilds the list one pair at a time, and GetPropertyValues writes the list
 * back out in a fixed order, with the import and selected workspaces as marker entries at the end.
 * The finder methods match workspaces by location string and drive id, using either exact or
 * case-insensitive comparison. New workspaces come from GetExternalWorkspace, GetLocalWorkspace or
 * GetLogWorkspace, and they can join the shared list through AddWorkspace, which runs on the given
 * dispatcher's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaVo.Common;
using System.IO;
using TaldaVo.ConnectLink.Common.Database;
using System.Collections.ObjectModel;
using System.ComponentModel;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Jobs;
using System.Windows.Threading;

namespace TaldaVo.ConnectLink.Common.JobLocation
{
    /// <summary>
    /// Workspace registry that is persisted through IDatabaseSerializable and raises
    /// PropertyChanged only for ImportWorkSpace.
    /// </summary>
    public class WorkSpaceHelper : IDatabaseSerializable,INotifyPropertyChanged
    {  
        private WorkSpace m_selectedWorkspace;
        /// <summary>
        /// Setting this neither raises PropertyChanged nor saves settings, unlike ImportWorkSpace.
        /// When the list is loaded, it is set to the "&amp;last_selected" match or to the first
        /// workspace read.
        /// </summary>
        public WorkSpace SelectedWorkSpace
        {
            get
            {
                return m_selectedWorkspace;
            }
            set
            {
                m_selectedWorkspace = value;
            }
        }

        private WorkSpace m_importWorkspace;
        /// <summary>
        /// Assigning null falls back to the first workspace in the list. Listeners are notified
        /// before the whole helper is saved, so the saved settings include the new import entry.
        /// </summary>
        public WorkSpace ImportWorkSpace
        {
            get
            {
                return m_importWorkspace;
            }
            set
            {
                m_importWorkspace = (value == null ? m_workspaces[0] : value);
                OnPropertyChanged("ImportWorkSpace");
                // Save this.
                SqliteDatabaseConnection.Instance.SaveApplcationSettings(this);   
            }
        }

        //use for jobhelper
        private List<Jobs.Job> m_allJobs = null;

        /// <summary>
        /// This list is shared by every method here. Only AddWorkspace moves to a dispatcher
        /// thread; the other methods change it on whatever thread calls them.
        /// </summary>
        private ObservableCollection<WorkSpace> m_workspaces = new ObservableCollection<WorkSpace>();

        public WorkSpaceHelper()
        { }
        //use for jobhelper
        public WorkSpaceHelper(List<Jobs.Job> joblist)
        {
            // These jobs are passed only to WorkSpace.CreateWorkSpace in SetPropertyValue. With
            // the parameterless constructor this stays null.
            this.m_allJobs = joblist;
        }

        /// <summary>
        /// Returns the collection of workspaces.
        /// </summary>
        public ObservableCollection<WorkSpace> Workspaces
        {
            get
            {
                return m_workspaces;
            }
            set {
                m_workspaces = value;
            }
        }

        public string GroupName
        {
            get
            {
                // As a naming convention, application group elements begin with a capital letter
                return "WorkSpaces";
            }
        }

        /// <summary>
        /// Description: Returns a new external workspace for the location, or null if the location already is a workspace.
        /// </summary>
        public WorkSpace GetExternalWorkspace(DirectoryInfo info)
        {
            string volName = string.Empty;
            string volId = string.Empty;
            // The volume id and label are read from the path root, for example "D:\" for
            // "D:\Data\Jobs". A null or empty result leaves the field as an empty string.
            string tempVolString = Utilities.GetVolumeId(Path.GetPathRoot(info.FullName));
            if (!string.IsNullOrEmpty(tempVolString))
            {
                volId = tempVolString;
            }
            string volLabel = Utilities.GetVolumeName(Path.GetPathRoot(info.FullName));
            if (!string.IsNullOrEmpty(volLabel))
            {
                volName = volLabel;
            }

            
                // The lookup is an exact, case-sensitive match on the full path and volume id. A
                // folder that differs from a listed workspace only in case therefore counts as
                // new.
                if (null == LocationIsWorkspace(info.FullName, volId))
                {
                    return WorkSpace.CreateExternalWorkspace(info, volId, volName);
                }
            return null;
        }

        /// <summary>
        /// Returns localworkspace if it already exists, else it returns workspace.
        /// </summary>
        public WorkSpace GetLocalWorkspace(DirectoryInfo info, string name,string drive)
        {
            // The candidate is built with empty volume id and name. The loop then returns a listed
            // workspace whose location matches case-insensitively and whose DriveId equals the
            // candidate's; otherwise the unlisted candidate is returned.
            WorkSpace NewWorkSpace = WorkSpace.CreateWorkSpace(info, string.Empty, string.Empty);
            foreach(WorkSpace w in m_workspaces)
            {
                if(w.Location.ToLower()==NewWorkSpace.Location.ToLower() && w.DriveId == NewWorkSpace.DriveId)
                {
                    return w;
                }
            }
            return NewWorkSpace;
        }

        public WorkSpace GetLogWorkspace()
        {
            // Only the first DataLog workspace is returned, so any later ones are never reached
            // from here.
            foreach (WorkSpace ws in m_workspaces)
            {
                if (ws.Type == WorkspaceType.DataLog)
                {
                    return ws;
                }
            }

            // If no DataLog workspace is listed, one is created in the application storage folder,
            // and the directory is made on first use.
            DirectoryInfo info = new DirectoryInfo(Path.Combine(Utilities.GetAppStoragePath(), (WorkSpace.DataLogWorkspaceName)));
            if (!Directory.Exists(info.FullName))
            {
                DirectoryEx.CreateDirectory(info.FullName);
            }

            string volName = string.Empty;
            string volId = string.Empty;
            string tempVolString = Utilities.GetVolumeId(Path.GetPathRoot(info.FullName));
            if (!string.IsNullOrEmpty(tempVolString))
            {
                volId = tempVolString;
            }
            string volLabel = Utilities.GetVolumeName(Path.GetPathRoot(info.FullName));
            if (!string.IsNullOrEmpty(volLabel))
            {
                volName = volLabel;
            }
            WorkSpace w = WorkSpace.CreateWorkSpace(info, volId, volName);
            w.Name = LocaleSelector.GetValue("JobLogsWorkspaceName");
            // Adds the workspace directly to the list without going through a dispatcher and
            // without saving settings.
            m_workspaces.Add(w);
            w.Type = WorkspaceType.DataLog;
            return w;
        }

        public void AddWorkspace(WorkSpace wrk, Dispatcher dispatcher)
        {
            // When called off the dispatcher thread, this queues the same call on that thread and
            // returns at once. The list therefore changes, and its collection notifications fire,
            // only on the dispatcher thread.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() =>
                {
                    AddWorkspace(wrk, dispatcher);
                }));
                // Try again later on real dispatcher thread.
                return;
            }

            if (wrk == null)
            {
                return;
            }

            foreach (WorkSpace w in m_workspaces)
            {
                // Duplicates are matched by case-insensitive location plus equal DriveId. A
                // workspace already present is silently dropped.
                if (w.Location.ToLower() == wrk.Location.ToLower() &&  w.DriveId == wrk.DriveId )
                {
                    return;
                }
            }
            m_workspaces.Add(wrk);
        }

        public WorkSpace ParentIsWorkspace(String location)
        {
            // Recursion stops when the path has no parent, so a volume root such as "C:\" is never
            // compared itself.
            DirectoryInfo parentInfo = Directory.GetParent(location);
            if (parentInfo == null)
                return null;

            // The location itself is checked first, then each ancestor in turn. For "C:\a\b" the
            // comparisons are "C:\a\b", then "C:\a", and the search stops before "C:\". Comparison
            // is exact and case-sensitive.
            foreach (WorkSpace ws in Workspaces)
            {
                if (ws.Location == location)
                {
                    return ws;
                }
            }
            return ParentIsWorkspace(parentInfo.FullName);
        }
        
        public WorkSpace ChildIsWorkspace(String location)
        {
            WorkSpace wsChild = null;
            // Throws if the folder does not exist or cannot be listed, and the recursion below can
            // throw for the same reasons on any subfolder.
            String[] children = Directory.GetDirectories(location);

            foreach (String sChild in children)
            {
                if (wsChild != null)
                    break;

                // Search is depth-first: each subfolder is compared against the list before its
                // own children are searched. The first hit ends the search at every level.
                foreach (WorkSpace ws in Workspaces)
                {
                    if (ws.Location == sChild)
                    {
                        wsChild = ws;
                        break;
                    }
                }

                if (wsChild != null)
                    break;

                wsChild = ChildIsWorkspace(sChild);

            }

            return wsChild;
        }

        public WorkSpace LocationIsWorkspace(String location,String driveId)
        {
            WorkSpace wsLocation = null;
            // Both the location and the drive id must match exactly. If several match, the first
            // in list order wins.
            List<WorkSpace> workspaces = Workspaces.Where((ws) => ws.Location == location && ws.DriveId == driveId).ToList();
            if (workspaces.Any())
            {
                wsLocation = workspaces[0];
            }
      
            return wsLocation;
        }


        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            // The stored value is "location?driveId" and the stored name is "name?driveName?type".
            // Empty parts of the value are dropped, so it must hold at least one non-'?' character
            // or indexing [0] throws; the name keeps an empty drive name, so its type stays third.
            string[] dirStrings = propertyValue.Split(new char[] { '?' }, StringSplitOptions.RemoveEmptyEntries);
            string dirString = dirStrings[0];
            string volumeId = string.Empty;
            if (dirStrings.Length > 1)
            {
                volumeId = dirStrings[1];
            }
            // The name is split without removing empty entries, so "Work??Archive" still gives the
            // type at index 2 and an empty drive name.
            string[] nameStrings = propertyName.Split(new char[] { '?' });
            string nameString = nameStrings[0];
            string volumeName = string.Empty;
            if (nameStrings.Length > 1)
            {
                volumeName = nameStrings[1];
            }

            WorkspaceType WrkType = WorkspaceType.Default;
            if (nameStrings.Length > 2)
            {
                try
                {
                    // Enum.Parse also accepts numeric text. Any parse failure leaves the type as
                    // Default.
                    WrkType = (WorkspaceType)Enum.Parse(typeof(WorkspaceType), nameStrings[2]);
                }
                catch
                {
                    WrkType = WorkspaceType.Default;
                }
            }
            else
            {
                String applicationJobsDirectory = Utilities.GetApplicationDirectory("SyviVex", new string[] { "Jobs" });
                String applicationArchiveDirectory = Utilities.GetApplicationDirectory("SyviVex", new string[] { "Archive" });


                // Older entries with no type part get one from their full path: Jobs or Archive
                // when the path equals the application's Jobs or Archive directory, otherwise
                // Default.
                if (new DirectoryInfo(dirString).FullName == applicationJobsDirectory)
                {
                    WrkType = WorkspaceType.Jobs;
                }
                else if (new DirectoryInfo(dirString).FullName == applicationArchiveDirectory)
                {
                    WrkType = WorkspaceType.Archive;
                }
            }

            // Create the workspace
            WorkSpace ws = WorkSpace.CreateWorkSpace(new DirectoryInfo(dirString), volumeId,volumeName, m_allJobs, true, WrkType);

            // For the marker names, the workspace built here is only used to find a listed
            // workspace with the same location; it is never added.
            if ((nameString != "&import_folder") && (nameString != "&last_selected"))
            {
                ws.Name = nameString;
            }

            // Now add it to the list if its not already there
            // Name doesn't matter for uniqueness.
            foreach (WorkSpace w in m_workspaces)
            {
                // The uniqueness check here uses only the case-sensitive location, not the drive
                // id. So the same folder on another volume id is skipped too.
                if (w.Location == ws.Location && (nameString != "&import_folder") && (nameString != "&last_selected"))                    
                {
                    // Skip it, already there.
                    return;
                }
            }

            // This match is found only if the workspace entry was read earlier. When pairs are
            // replayed in the order GetPropertyValues returns them, the markers come last and the
            // match exists. With no match, the import workspace stays unchanged.
            if (nameString == "&import_folder")
            {
                // Try to match it to one in the list so object equality will work.
                foreach (WorkSpace w in m_workspaces)
                {
                    if (w.Location == ws.Location)
                    {
                        m_importWorkspace = w;
                        break;
                    }
                }
            }
            else if (nameString == "&last_selected")
            {
                // Try to match it to one in the list so object equality will work.
                foreach (WorkSpace w in m_workspaces)
                {
                    if (w.Location == ws.Location)
                    {
                        SelectedWorkSpace = w;
                        break;
                    }
                }
            }
            else
            {
                // make sure we can write to this directory, if not mark it as readonly
                if (Directory.Exists(ws.Location))
                {
                    UserFileAccessRights wsRights;
                    try
                    {
                        // If the rights cannot be read, the workspace is treated as unwritable and
                        // marked ReadOnly. Folders that do not exist keep their status.
                        wsRights = new UserFileAccessRights(ws.Location);
                    }
                    catch (Exception)
                    {
                        wsRights = null;
                    }
                    if (wsRights == null || !wsRights.canWrite())
                    {
                        ws.Status = WorkspaceStatus.ReadOnly;

                    }
                }

                m_workspaces.Add(ws);
            }

            // The first entry read becomes the selection when none is set yet. This also applies
            // after a marker with no match, in which case the selection is the unlisted workspace
            // built above.
            if (this.SelectedWorkSpace == null)
            {
                SelectedWorkSpace = ws;
            }
        }

        public List<KeyValuePair<string, string>> GetPropertyValues()
        {
            List<KeyValuePair<string, string>> returnvalues = new List<KeyValuePair<string, string>>();


            // Only the first Jobs workspace is written, and any further Jobs workspaces are
            // dropped. For Location "D:\Jobs", DriveId "1234", Name "Jobs", DriveName "Data" and
            // Type Jobs, the key is "Jobs?Data?Jobs" and the value is "D:\Jobs?1234".
            KeyValuePair<string, string> jobWs = (from space in m_workspaces where space.Type == WorkspaceType.Jobs select new { space, locationString = string.Format("{0}?{1}", space.Location, space.DriveId) }
                                        into a select new { a, nameString = string.Format("{0}?{1}?{2}", a.space.Name, a.space.DriveName, a.space.Type) }
                                            into a select new KeyValuePair<string, string>(a.nameString, a.a.locationString)).FirstOrDefault();
            // When nothing matches, FirstOrDefault on a KeyValuePair returns a default pair with a
            // null key, and that pair is not added.
            if (jobWs.Key != null)
                returnvalues.Add(jobWs);
            // Add the archive workspaces 
            returnvalues.AddRange(from space in m_workspaces where space.Type == WorkspaceType.Archive select new { space, locationString = string.Format("{0}?{1}", space.Location, space.DriveId) }
                                        into a select new { a, nameString = string.Format("{0}?{1}?{2}", a.space.Name, a.space.DriveName, a.space.Type) }
                                            into a select new KeyValuePair<string, string>(a.nameString, a.a.locationString));

            // Add all other workspaces now
            returnvalues.AddRange(from space in m_workspaces where (space.Type != WorkspaceType.Archive) && (space.Type!= WorkspaceType.Jobs) select new { space, locationString = string.Format("{0}?{1}", space.Location, space.DriveId) }
                                        into a select new { a, nameString = string.Format("{0}?{1}?{2}", a.space.Name, a.space.DriveName, a.space.Type) }
                                            into a select new KeyValuePair<string, string>(a.nameString, a.a.locationString));

            if (this.m_importWorkspace != null)
            {
                // Entries are matched on the "location?driveId" value. Comparing against a default
                // pair detects that nothing matched.
                KeyValuePair<string, string> wsMatchingImport = (from con in returnvalues where con.Value == string.Format("{0}?{1}", m_importWorkspace.Location, m_importWorkspace.DriveId) select con).FirstOrDefault();
                if (wsMatchingImport.Equals(new KeyValuePair<string, string>()))
                {
                    // We couldn't find the import workspace, use the first one.
                    if (returnvalues.Count > 0)
                    {
                        KeyValuePair<string, string> wsImportWs = returnvalues[0];
                        // Without a match, the first entry's location (the part before '?') is
                        // used. This is normally the Jobs workspace, because of the write order
                        // above.
                        String[] impVals = wsImportWs.Value.Split(new char[] { '?' });
                        if (impVals.Length > 0)
                        {
                            returnvalues.Add(new KeyValuePair<string, string>("&import_folder", impVals[0]));
                        }
                    }
                }
                else
                {
                    // Marker values hold only the location, with no drive id. SetPropertyValue
                    // then matches them by location alone.
                    returnvalues.Add(new KeyValuePair<string, string>("&import_folder", m_importWorkspace.Location));
                }
            }

            if (m_selectedWorkspace != null)
            {
                // Same lookup and fallback as for the import marker, written under
                // "&last_selected".
                KeyValuePair<string, string> wsMatchingSel = (from con in returnvalues where con.Value == string.Format("{0}?{1}", m_selectedWorkspace.Location, m_selectedWorkspace.DriveId) select con).FirstOrDefault();
                if (wsMatchingSel.Equals(new KeyValuePair<string, string>()))
                {
                    // We couldn't find the selected workspace, use the first one.
                    if (returnvalues.Count > 0)
                    {
                        KeyValuePair<string, string> wsSelectedWs = returnvalues[0];
                        String[] selVals = wsSelectedWs.Value.Split(new char[] { '?' });
                        if (selVals.Length > 0)
                        {
                            returnvalues.Add(new KeyValuePair<string, string>("&last_selected", selVals[0]));
                        }
                    }
                }
                else
                {
                    returnvalues.Add(new KeyValuePair<string, string>("&last_selected", m_selectedWorkspace.Location));
                }
            }

            return returnvalues;
        }

        /// <summary>
        /// The attribute applies to the event's backing delegate field, so subscribers are left out
        /// when the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the delegate is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
