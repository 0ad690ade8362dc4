using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Common.JobLocation
{
    /// <summary>
    ///   Handles job searches
    /// </summary>
    public class JobSearch
    {
        /// <summary>
        ///   Holds the unfiltered list of jobs to search from
        /// </summary>
        private static ObservableCollection<Job> m_jobList;        // set by BasicSearch method
        private static string m_searchData;
        private static string m_searchField;

        /// <summary>
        ///   Creates a new instance of the JobSearch class
        /// </summary>
        public JobSearch()
        {
            // This constructor replaces the shared static list, which affects any search that is
            // still using it.
            m_jobList = new ObservableCollection<Job>();
        }

        /// <summary>
        ///   Searches the provided list of jobs with the provided filter string (that string gets compared to all string properties names of the various job and job child classes)
        /// </summary>
        /// <param name="jobList">List of jobs to filter/search</param>
        /// <param name="data">Data to search each job for (along the lines of a test filter)</param>
        /// <returns>Filtered/searched list of jobs</returns>
        public static ObservableCollection<Job> BasicSearch(ObservableCollection<Job> jobList, string data)
        {
            // The search state is held in static fields and shared by every caller, so two
            // searches running at once on different threads can overwrite each other's field, data
            // and list.
            m_searchField = string.Empty;
            m_jobList = jobList;
            m_searchData = data;

            return FilterJobs();
        }

        /// <summary>
        ///   Searches the provided list of jobs for a particular field (as specified by the 'Field' parameter)
        ///   by looking for a match between the provided data string and the string called passed in via the 'Field'
        ///   parameter.  For example, passing "Text_PrimaryTech" to the Field parameter will search each string that
        ///   corresponds to a job's "PrimaryTech" property for a match with the 'Data' parameter (assuming that the job
        ///   has a member (property) called 'PrimaryTech').
        /// </summary>
        /// <param name="jobList">List of jobs to filter/search</param>
        /// <param name="field">Job property name to compare data against</param>
        /// <param name="data">Data value to search/compare field data against</param>
        /// <returns>Filtered/Searched list of jobs</returns>
        public static ObservableCollection<Job> FieldSearch(ObservableCollection<Job> jobList, string field, string data)
        {
            m_jobList = jobList;
            m_searchField = field;
            m_searchData = data;

            return FilterJobs();
        }

        /// <summary>
        /// Filters the jobs based on the provided filter values contained in m_searchField and m_searchData
        /// </summary>
        /// <returns>Filtered list of jobs</returns>
        private static ObservableCollection<Job> FilterJobs()
        {
            // A new collection is built, so the caller's list is never modified and the jobs keep
            // their original order.
            var filteredJobs = new ObservableCollection<Job>();
            foreach (var tmpJob in m_jobList)
            {
                // A non-empty field name selects the exact-match field search; otherwise the
                // free-text search runs. BasicSearch clears the field first so a previous
                // FieldSearch does not carry over.
                if (!string.IsNullOrEmpty(m_searchField))  // we have a field to compare against
                {
                    if (FilterField(tmpJob))  // this job is a match
                        filteredJobs.Add(tmpJob);
                }
                else if (FilterAdvanced(tmpJob))
                {
                    filteredJobs.Add(tmpJob);
                }
            }
            return filteredJobs;
        }

        /// <summary>
        /// Searches the passed job, first finding all its string (trimmed and lower case) properties
        /// (as reported by .NET Reflection) and returns true if any of them match the m_searchData.
        /// Also, if any of the job's children (e.g. location) are first class SQL objects
        /// (which should implement the IRecognizable interface), then the values of those child classes
        /// are also searched for a match with m_searchData.  In the event of a match, true is returned.
        /// </summary>
        /// <param name="obj">Object to examine</param>
        ///<returns>True if there is a string match, false otherwise</returns>
        private static bool FilterField(Object obj)
        {
            Type type = obj.GetType();
            // get all the string type properties found in each Job field
            var properties = new List<PropertyInfo>(type.GetProperties());
            foreach (var tmp in properties)
            {
                // Any exception from reading or comparing a property is swallowed and that
                // property is skipped, so a failing getter cannot abort the whole search.
                try
                {
                    if (!tmp.CanRead) continue;
                    //an overloaded property with parameters
                    if (tmp.GetIndexParameters().Length != 0) continue;

                    var value = tmp.GetValue(obj, null);
                    if (value == null) continue;
                    if (value is string)
                    {
                        // Only a property whose name equals m_searchField exactly (case-sensitive)
                        // is compared; other string properties on this object are skipped.
                        if (tmp.Name != m_searchField) continue;
                        var filter = GetTrimmedLowerCaseString(m_searchData);
                        // The filter is trimmed and lower-cased, but the property value is only
                        // lower-cased, so a value with leading or trailing spaces never matches.
                        // When m_searchData is null or empty the filter is null and no non-null
                        // value equals it, so an empty field search returns no jobs.
                        if (filter == value.ToString().ToLowerInvariant()) // we have a match on names
                            return true; // we have a match on filter data
                    }
                    else if (tmp.Name == "Workspace" || tmp.Name == "Segments" || tmp.Name == "Bookmarks" ||
                        tmp.Name == "Customer" || tmp.Name == "Inspector" || tmp.Name == "Location")
                    {
                        if (FilterField(value))
                            return true;
                    }
                }
                catch
                {
                }

            }
            return false;   //doesn't have a string property that matched

        }

        /// <summary>
        /// Looks into the value passed in to see if it is in the job metadata, bookmarks, or segment metadata
        /// for a comparison and returns true or false
        /// </summary>
        /// <param name="Job">Job object to compare the current data against</param>
        /// <returns>True if data matches, false otherwise</returns>
        private static bool FilterAdvanced(Job Job)
        {
            // Normalised once per job. For example "  Pump " becomes "pump", which then matches
            // "Pump Station" because each compared field is lower-cased before Contains.
            var normalizedSearchData = GetTrimmedLowerCaseString(m_searchData);
            // If there is no search data, everything passes the filter
            if (string.IsNullOrEmpty(normalizedSearchData))
            {
                return true;
            }

            // Reason For Call
            if (CompareSearchStrings(normalizedSearchData, Job.ReasonForCall))
            {
                return true;
            }

            // Job Name
            if (CompareSearchStrings(normalizedSearchData, Job.JobName))
            {
                return true;
            }

            // Job Description
            if (CompareSearchStrings(normalizedSearchData, Job.Description))
            {
                return true;
            }

            // Job Private Note
            if (CompareSearchStrings(normalizedSearchData, Job.PrivateNote))
            {
                return true;
            }

            // Job Customer
            if (CompareSearchStrings(normalizedSearchData, Job.Customer.ToString()))
            {
                return true;
            }

            // Job Inspector
            if (CompareSearchStrings(normalizedSearchData, Job.Inspector.ToString()))
            {
                return true;
            }

            // Job Location
            if (CompareSearchStrings(normalizedSearchData, Job.Location.ToString()))
            {
                return true;
            }

            // Job Customer Company
            if (CompareSearchStrings(normalizedSearchData, Job.Customer.Company))
            {
                return true;
            }

            // Job Inspector Company
            if (CompareSearchStrings(normalizedSearchData, Job.Inspector.Company))
            {
                return true;
            }

            // Job Serial
            if (CompareSearchStrings(normalizedSearchData, Job.Serial.ToString()))
            {
                return true;
            }

            // Get Segments from Job
            foreach (Segment segment in Job.Segments)
            {
                // Segment Title
                if (CompareSearchStrings(normalizedSearchData, segment.SegmentTitle))
                {
                    return true;
                }

                // Segment Summary
                if (CompareSearchStrings(normalizedSearchData, segment.SegmentSummary))
                {
                    return true;
                }

                // Segment Recommended Action
                if (CompareSearchStrings(normalizedSearchData, segment.SegmentRecommendedAction))
                {
                    return true;
                }

                // Segment Quote
                if (CompareSearchStrings(normalizedSearchData, segment.SegmentQuote))
                {
                    return true;
                }

                // Segment Purpose
                if (CompareSearchStrings(normalizedSearchData, segment.SegmentPurpose))
                {
                    return true;
                }

                // Get Bookmarks from Segment
                foreach (var bookmark in segment.Bookmarks)
                {
                    // Bookmark Note
                    if (CompareSearchStrings(normalizedSearchData, bookmark.Note))
                    {
                        return true;
                    }

                    // Bookmark Private Note
                    if (CompareSearchStrings(normalizedSearchData, bookmark.PrivateNote))
                    {
                        return true;
                    }

                }

            }

            // No match found, filter this job
            return false;

        }

        /// <summary>
        /// Checks a data item from a job for a comparison to see if it contains the search data
        /// </summary>
        /// <param name="data">Search string to look for.</param>
        /// <param name="dataItem">Data item in job to search.</param>
        /// <returns>True if search string was found, false otherwise.</returns>
        private static bool CompareSearchStrings(string data, string dataItem)
        {
            // A null field never matches. data is already lower-cased, so this is a
            // case-insensitive substring test using invariant culture.
            return dataItem != null && dataItem.ToLowerInvariant().Contains(data);
        }

        /// <summary>
        /// Returns a trimmed, lower case version of the string passed in
        /// </summary>
        /// <param name="startValue">String to trim and make lower case</param>
        /// <returns>Trimmed, lower case version of startValue passed in</returns>
        private static string GetTrimmedLowerCaseString(string startValue)
        {
            if (string.IsNullOrEmpty(startValue))
            {
                // Null is returned rather than an empty string. A string of only spaces trims to
                // an empty string, which is not null.
                return null;
            }
            else
            {
                return startValue.ToLowerInvariant().Trim();
            }
        }

    }
}
