using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.RecentFileList
{
    /// <summary>
    /// The most recently opened jobs, newest first, kept in the application settings.
    /// </summary>
    public class RecentFiles : IDatabaseSerializable
    {
        public const int MaxCount = 10;

        private readonly ObservableCollection<RecentJobFile> mRecentJobs = new ObservableCollection<RecentJobFile>();

        /// <summary>
        /// Loads the stored list.
        /// </summary>
        public RecentFiles()
        {
            SqliteDatabaseConnection.Instance.SetApplicationSettings(this);
        }

        public ObservableCollection<RecentJobFile> RecentJobs
        {
            get { return mRecentJobs; }
        }

        public string GroupName
        {
            get { return "RecentFiles"; }
        }

        public void AddJobToList(Job job)
        {
            RemoveFolder(job.AbsoluteFolderPath);
            mRecentJobs.Insert(0, new RecentJobFile(job.JobName, job.AbsoluteFolderPath));
            while (mRecentJobs.Count > MaxCount)
                mRecentJobs.RemoveAt(mRecentJobs.Count - 1);
            SqliteDatabaseConnection.Instance.SaveApplcationSettings(this);
        }

        public void RemoveJob(Job job)
        {
            RemoveFolder(job.AbsoluteFolderPath);
            SqliteDatabaseConnection.Instance.SaveApplcationSettings(this);
        }

        /// <summary>
        /// Drops an entry of the list (one whose job folder can no longer be opened).
        /// </summary>
        public void RemoveJob(RecentJobFile job)
        {
            RemoveFolder(job.FolderPath);
            SqliteDatabaseConnection.Instance.SaveApplcationSettings(this);
        }

        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            if (mRecentJobs.Count < MaxCount && mRecentJobs.All(r => r.FolderPath != propertyValue))
                mRecentJobs.Add(new RecentJobFile(propertyName, propertyValue));
        }

        public List<KeyValuePair<string, string>> GetPropertyValues()
        {
            return mRecentJobs.Select(r => new KeyValuePair<string, string>(r.Name, r.FolderPath)).ToList();
        }

        private void RemoveFolder(string folder)
        {
            foreach (RecentJobFile file in mRecentJobs.Where(r => r.FolderPath == folder).ToList())
                mRecentJobs.Remove(file);
        }
    }
}
