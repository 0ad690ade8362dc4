/*
 * Base record for a background task: identity, type, timing, scheduling, status and a free-form
 * property bag. Copy takes over another task's state, and AssignUniqueTaskId gives the task a
 * fresh id. Subclasses set Type in their constructors and override OutputData with a typed backing
 * field.
 */
using System;
using System.Collections.Generic;

namespace TorveZo.Hqx.Service.WebApi.DataModels
{
    public class Task
    {
        /// <summary>
        /// Null here, so a plain Task has a null Type; each subclass declares its own static field
        /// of the same name.
        /// </summary>
        public static string DefaultTypeName;

        public string Id = string.Empty;
        public string Type;
        public Dictionary<string, object> Properties = new Dictionary<string, object>();

        public bool AutoStart = true;
        public bool IsComplete;
        public DateTime CreateDateTime;
        public DateTime StartDateTime;
        public DateTime EndDateTime;

        public TimeSpan TotalRunTime;

        public DateTime Schedule = DateTime.MinValue;
        /// <summary>
        /// MinValue marks both Schedule and Recurrence as not set, and Recurs becomes true only
        /// once Recurrence is set above it.
        /// </summary>
        public TimeSpan Recurrence = TimeSpan.MinValue;

        /// <summary>
        /// Success is value zero, so a new task reports Success until Status is assigned.
        /// </summary>
        public TaskStatusCode Status;

        public bool Recurs { get { return Recurrence > TimeSpan.MinValue; } }

        /// <summary>
        /// Enum.GetName returns null for a value outside the enum.
        /// </summary>
        public string StatusText { get { return Enum.GetName(typeof(TaskStatusCode), Status); } }

        /// <summary>
        /// Copies the base fields one by one. The source's properties overwrite keys of the same
        /// name, while keys found only here remain. OutputData goes through the virtual setter, so
        /// an output type that does not match becomes null. A subclass's StartData is left as it
        /// was.
        /// </summary>
        public void Copy(Task t)
        {
            this.Id = t.Id;
            this.Type = t.Type;
            this.IsComplete = t.IsComplete;
            this.CreateDateTime = t.CreateDateTime;
            this.StartDateTime = t.StartDateTime;
            this.EndDateTime = t.EndDateTime;
            this.TotalRunTime = t.TotalRunTime;
            

            this.AutoStart = t.AutoStart;

            this.OutputData = t.OutputData;
                                
            this.Schedule = t.Schedule;
            this.Recurrence = t.Recurrence;
            this.Status = t.Status;

            foreach (KeyValuePair<string, object> pair in t.Properties)
            {
                this.Properties[pair.Key] = pair.Value;
            }
        }

        public void AssignUniqueTaskId()
        {
            // The default Guid format is 36 characters with hyphens; removing them leaves 32
            // lowercase hex digits.
            Id = Guid.NewGuid().ToString().Replace("{", string.Empty).Replace("}", string.Empty).Replace("-",string.Empty);
        }

        public virtual TaskOutputData OutputData { get; set; }
    }
}
