/*
 * Picks the implementation for each queue type. Connect and ConnectJob queues share ConnectBase
 * for account checks. A Connect queue uploads through ConnectUpload and a ConnectJob queue through
 * ConnectJob, while job reports for both go through ConnectJob. Ftp queues have an account and an
 * uploader but no job report, so GetServiceJobReport throws for them, just as the factory methods
 * throw for any type they do not list.
 */
using System;
using UploadServiceCommon;
using UploadService.Services.Galberix;
using UploadService.Services.Ftp;

namespace UploadService.Services
{
    static public class ServiceMapper
    {
        static public IServiceAccount GetServiceAccount(QueueType type)
        {
            switch (type)
            {
                case QueueType.ConnectJob:
                case QueueType.Connect:
                    // A bare account object, since verifying credentials needs no queue.
                    return new ConnectBase();
                case QueueType.NullService: 
                    return new NullService();
                case QueueType.Ftp:
                    return new FtpBase();
            }
            throw new Exception("Unknown service type");
        }
        static public IServiceUpload GetServiceUpload(Queue queue)
        {
            if (queue.QueueType == QueueType.Connect)
            {
                return new ConnectUpload(queue);
            }
            else if (queue.QueueType == QueueType.ConnectJob)
            {
                return new ConnectJob(queue);
            }
            else if (queue.QueueType == QueueType.NullService)
            {
                return new NullService(queue);
            }
            else if (queue.QueueType == QueueType.Ftp)
            {
                return new FtpUpload(queue);
            }
            throw new Exception("Unknown service type");
        }
        static public IServiceJobReport GetServiceJobReport(Queue queue)
        {
            if (queue.QueueType == QueueType.Connect ||
                queue.QueueType == QueueType.ConnectJob)
            {
                return new ConnectJob(queue);
            }
            else if (queue.QueueType == QueueType.NullService)
            {
                return new NullService(queue);
            }
            throw new Exception("Unknown service type");
        }
        /// <summary>
        /// Accepts the same four types as GetServiceAccount and GetServiceUpload. Any other type
        /// returns false instead of throwing.
        /// </summary>
        static public bool IsServiceValid(QueueType type)
        {
            switch (type)
            {
                case QueueType.NullService:
                case QueueType.ConnectJob:
                case QueueType.Connect:
                case QueueType.Ftp:
                    return true;
                default:
                    return false;
            }
        }
    }
}
