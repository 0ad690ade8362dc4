/*
 * Uploads a queue whose files belong to a job on the Connect service, creating that job first when
 * needed. On the first UploadQueueItem call it looks for a job id on the item. With no id,
 * CreateJob builds the job through UpdateJob and SaveJob and stamps the new id on the queue and on
 * every item; with an id, ResumeJob is used. Both paths then create a ConnectUpload that carries
 * this object's user name and password, and each item upload is handed to it. Job creation uses
 * this object's own cached token through the inherited credential logic.
 */
using System;
using System.Threading;
using System.ServiceModel;

using UploadService.Uploading;
using UploadServiceCommon;

namespace UploadService.Services.Galberix
{
    public class ConnectJob : ConnectBase, IServiceJobReport, IServiceUpload
    {
        #region Members
        /// <summary>
        /// The queue being processed. The constructor requires it, and it is shared with the
        /// ConnectUpload created from it.
        /// </summary>
        readonly Queue mQueue;
        /// <summary>
        /// Created by the first UploadQueueItem call and reused for every later item of the same
        /// queue.
        /// </summary>
        ConnectUpload mUpload;
        #endregion

        #region Constructor
        public ConnectJob(Queue queue) 
        {
            if (queue == null) throw new Exception("Queue cannot be null");
            mQueue = queue;
        } // end constructor
        #endregion

        public void GetJobs()
        {
        }

        #region Individual Service Methods
        void CreateJob()
        {
            int? jobId = null; // gets set in Update Job
            DateTime scheduleDate;
            // A missing or unparsable date leaves DateTime.MinValue, and an unparsable ContactId
            // leaves 0. Neither stops the job from being sent.
            DateTime.TryParse((string)mQueue.MetaData["ScheduledDate"], out scheduleDate);
            int scheduleJobId;
            int.TryParse((string)mQueue.MetaData[Queue.Keys.ContactId], out scheduleJobId);
            // jobId goes in as null, so UpdateJob creates a new job and writes its id back through
            // the ref argument.
            UpdateJob(ref jobId, 
                      scheduleDate,
                      (string)mQueue.MetaData[Queue.Keys.Description],
                      (string)mQueue.MetaData[Queue.Keys.ReasonForCall],
                      scheduleJobId,
                      (string)mQueue.MetaData[Queue.Keys.PrivateNotes],
                      (string)mQueue.MetaData[Queue.Keys.JobAddress],
                      (string)mQueue.MetaData[Queue.Keys.JobCity],
                      (string)mQueue.MetaData[Queue.Keys.JobRegion],
                      (string)mQueue.MetaData[Queue.Keys.JobPostalCode]);

            // Only a positive id counts as created. The id is copied onto the queue and every
            // item, so a later upload of this queue takes the ResumeJob path.
            if (jobId.HasValue && jobId > 0)
            {
                mQueue.MetaData[Queue.Keys.ConnectJobId] = jobId.ToString();
                if (mQueue.Items != null)
                {
                    foreach (var item in mQueue.Items)
                    {
                        item.MetaData[QueueItem.Keys.ConnectJobId] = jobId.ToString();
                    }
                }
                mUpload = new ConnectUpload(mQueue);
                mUpload.UserName = UserName;
                mUpload.Password = Password;
                var credCheck = (CheckCredentials(mUpload));
                // Null means the credential check threw, and then the whole queue is paused. A
                // false result leaves the queue status unchanged.
                if (credCheck == null)
                {
                    mQueue.Status = Status.Paused;
                }
            }

        }
        void ResumeJob()
        {
            mUpload = new ConnectUpload(mQueue);
            mUpload.UserName = UserName;
            mUpload.Password = Password;
            var credCheck = (CheckCredentials(mUpload));
            if (credCheck == null)
            {
                mQueue.Status = Status.Paused;
            }
        }
        /// <summary>
        /// Returns true for a null account, the verification result otherwise, and null only when
        /// verification throws. If the first check fails, missing values are copied from this
        /// object and verification is tried once more.
        /// </summary>
        bool? CheckCredentials (IServiceAccount acct)
        {
            if (acct == null) return true;

            try
            {
                bool needsUserName, needsPassword, expired;

                // try the credentials they if they currently exist
                if (acct.TryVerifyCredentials(out needsUserName, out needsPassword, out expired))
                {
                    return true;
                }

                // else copy them up from this
                if (needsUserName) acct.UserName = UserName;
                if (needsPassword) acct.Password = Password;

                return acct.TryVerifyCredentials(out needsUserName, out needsPassword, out expired);
            }
            catch
            {
                return null;
            }
        }
        #endregion

        // on creation check for the job id
        #region IServiceUpload Members
        public Status UploadQueueItem(QueueItem queueItem, ThreadedQueueTask queueTask)
        {
            if (mUpload == null) // don't have a connect job
            {
                // A null item, or one with no parsable non-zero ConnectJobId, leads to CreateJob.
                // Any other item resumes the existing job.
                int connectJobId = 0;
                if (queueItem != null && 
                    !string.IsNullOrEmpty((string)queueItem.MetaData[QueueItem.Keys.ConnectJobId]))
                {
                    int.TryParse((string)queueItem.MetaData[QueueItem.Keys.ConnectJobId], out connectJobId);
                }
                if (connectJobId == 0)
                    CreateJob();
                else
                    ResumeJob();
            }
            // Every item, the first included, is uploaded by the shared ConnectUpload, which saves
            // status and sends progress reports itself.
            return mUpload.UploadQueueItem(queueItem, queueTask);
        }
        #endregion

        #region IServiceJobController
        public void UpdateJob(
            ref int? connectJobId, DateTime startTime, 
            string description, string reasonForCall, int contactId, 
            string privateNotes, string jobStreet, string jobCity, 
            string jobRegion, string jobPostalCode)
        {
            bool needsUserName, needsPassword, expired;
            // A cached token that is still valid skips the login. Otherwise a failed login becomes
            // ExpiredCredentialsException or InvalidCredentialsException, depending on the expired
            // flag.
            if (!CredentialsValid && !TryVerifyCredentials(out needsUserName, out needsPassword, out expired))
            {
                if (expired) throw new ExpiredCredentialsException("Credentials not valid current date and time");
                throw new InvalidCredentialsException("Invalid Credentials");
            }

            // A local copy is needed because the lambda cannot capture a ref parameter. The result
            // is written back after the call.
            int? jobId = connectJobId;
            WcfCall<JobClient>.Use(jc =>
            {
                var sj = new SimpleJob();

                // updating 
                if (jobId != null)
                {
                    // Any existing id ends here with an exception, so only new jobs are ever
                    // created.
                    sj.JobID = jobId.Value;

                    throw new Exception("Not supported.. yet?? Constraint error on server");
                }
                    
                // just setting these up
                sj.JobDate = startTime;
                sj.Description = description;
                sj.ReasonForCall = reasonForCall;
                sj.ContactID = contactId;
                sj.Note = privateNotes;
                sj.Address1 = jobStreet;
                sj.City = jobCity;
                sj.State = jobRegion;
                sj.PostalCode = jobPostalCode;

                // send it to connect, it'll return the same job object with the jobId
                var jobResult = SaveJob(sj, jc);
                // the equals method is overwritten in the proxy so use normal compares
                if (jobResult.ReasonForCall != sj.ReasonForCall ||
                    jobResult.Description != sj.Description ||
                    jobResult.Note != sj.Note)
                {
                    // The saved job must echo the reason, description and note that were sent. Any
                    // difference is treated as a failed save.
                    throw new Exception("Unable to update Connect job");
                }

                jobId = jobResult.JobID;
            });
            // jobId cannot be null here, because the lambda either sets it from the saved job or
            // throws.
            connectJobId = jobId.Value;
        }

        AuthorizationToken Token
        {
            get
            {
                // Throws instead of returning a stale token, so every server call needs a prior
                // successful verification.
                if (!CredentialsValid) 
                    throw new InvalidCredentialsException("Not logged on, or credentials expired.");
                return BaseToken;
            }
        }
        SimpleJob SaveJob(SimpleJob simpleJob, JobClient jc)
        {
            if (simpleJob == null) throw new ArgumentNullException("simpleJob");
            if (jc == null) throw new ArgumentNullException("SimpleJob");

            // Makes up to three attempts, and after each failure re-verifies the credentials. If
            // verification succeeds, the error was not about authentication and is rethrown
            // wrapped. Missing credentials stop at once. Any other failed verification waits three
            // seconds before the next try.
            for (int i = 0; i < 3; i++)	// retry for authentication issue 
            {
                try
                {
                    return jc.Save(simpleJob, Token);
                }
                catch (Exception ex)
                {
                    bool needsUserName, needsPassword, expired;
                    var success = TryVerifyCredentials(out needsUserName, out needsPassword, out expired);
                    if (!success)
                    {
                        if (needsUserName || needsPassword)
                            throw new Exception("Could not authenticate");
                        Thread.Sleep(3000);
                    }
                    else
                    {
                        throw new Exception("Could not create GALBERIXConnect Job", ex);
                    }
                }
            }
            // Reached only after three failed saves whose re-verification also failed each time.
            throw new Exception("Could not create GALBERIXConnect Job");
        }
        #endregion
    } // end class
} // end namespace 
