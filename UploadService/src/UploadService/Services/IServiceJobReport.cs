/*
 * Declares one operation that takes a job's start time, text fields, contact id and address.
 */
using System;

namespace UploadService.Services
{
    public interface IServiceJobReport
    {
        /// <summary>
        /// jobId is a nullable ref, so an implementation can hand a value back to the caller.
        /// </summary>
        void UpdateJob(ref int? jobId, DateTime startTime, string description,
                       string reasonForCall, int contactId, string privateNotes,
                       string jobStreet, string jobCity, string jobRegion, string jobPostalCode);
    }
}
