/*
 * Collects the ValidationErrors found for one named object, with an optional descriptor. An object
 * counts as invalid as soon as it holds any error, and IsInvalid and ValidationResults both derive
 * that from the error count. Errors are added singly or in bulk, skipping nulls. The static
 * CombineResults copies one result's errors into another and logs and throws on null arguments,
 * using its own static logger because it has no instance. ToString joins each error's user or
 * developer message according to the global display mode.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

#endregion

namespace TaldaVo.Common {
    [Serializable]
    public class ValidationResult : LoggingClassBase, ISerializable {
        #region Fields

        private const int VERSION = 1;
        /// <summary>
        /// Only ever appended to; nothing here removes errors, and Errors hands out a read-only
        /// wrapper.
        /// </summary>
        private readonly List<ValidationError> m_errors;

        private readonly string m_objectName;
        private string m_objectDescriptor;

        #endregion

        #region Constructors

        public ValidationResult(string objectName)
            : this(objectName, GeneralUtilities.InvalidString) {}

        /// <summary>
        /// The descriptor is stored as given here, unlike the ObjectDescriptor setter, which passes
        /// it through GetStringValue.
        /// </summary>
        public ValidationResult(string objectName, string objectDescriptor) 
            : base(LoggingLibrary.Common, "ValidationResult") {
            m_errors = new List<ValidationError>();
            m_objectName = GeneralUtilities.GetStringValue(objectName);
            m_objectDescriptor = objectDescriptor;
        }

        protected ValidationResult(SerializationInfo info, StreamingContext context) : base(info, context) {
            int version = info.GetInt32("ValidationResultVersion");

            // Read back as one object, so it must have been written as a List<ValidationError>, as
            // GetObjectData does.
            m_errors = (List<ValidationError>)info.GetValue("ValidationResultErrors", typeof(List<ValidationError>));
            m_objectName = info.GetString("ValidationObjectName");
            m_objectDescriptor = info.GetString("ValidationObjectDescriptor");
        }

        #endregion

        #region Properties

        public ReadOnlyCollection<ValidationError> Errors {
            // Wraps the live list, so the view shows errors added later but cannot be used to
            // change them.
            get { return new ReadOnlyCollection<ValidationError>(m_errors); }
        }

        /// <summary>
        /// Example: adding one error makes this true. Adding null does nothing, so the result stays
        /// false.
        /// </summary>
        public bool IsInvalid {
            get { return (m_errors.Count > 0); }
        }

        /// <summary>
        /// The same test as IsInvalid, given as a ValidationStatus: NotValid when any error exists,
        /// and Valid otherwise, including right after construction.
        /// </summary>
        public ValidationStatus ValidationResults {
            get {
                ValidationStatus validationResults;

                if(m_errors.Count > 0) {
                    validationResults = ValidationStatus.NotValid;
                }
                else {
                    validationResults = ValidationStatus.Valid;
                }

                return validationResults;
            }
        }

        public string ObjectDescriptor {
            get { return m_objectDescriptor; }
            set { m_objectDescriptor = GeneralUtilities.GetStringValue(value); }
        }

        public string ObjectName {
            get { return m_objectName; }
        }

        #endregion

        #region Methods

        public void AddError(ValidationError error) {
            if(error != null) {
                m_errors.Add(error);
            }
        }

        /// <summary>
        /// A null list is ignored, as are null items within it; the order of the rest is kept.
        /// </summary>
        public void AddErrors(IList<ValidationError> errorsToAdd) {
            if(errorsToAdd != null) {
                foreach(ValidationError error in errorsToAdd) {
                    if(error != null) {
                        m_errors.Add(error);
                    }
                }
            }
        }

        /// <summary>
        /// Example: a target with 1 error and a source with 2 leaves the target with 3 and the
        /// source unchanged. A valid source adds nothing.
        /// </summary>
        public static void CombineResults(ValidationResult targetResults, ValidationResult sourceResults) {
            if(targetResults != null) {
                if(sourceResults != null) {
                    if(sourceResults.IsInvalid) {
                        // The target receives the same ValidationError objects, not copies of
                        // them.
                        targetResults.AddErrors(sourceResults.Errors);
                    }
                }
                else {
                    // The source is checked only after the target is known to be non-null, so a
                    // call with both null reports targetResults.
                    var exception = new ArgumentNullException("sourceResults", "The sourceResults parameter cannot be null.");
                    CreateLogEntry("CombineResults", ErrorSeverity.Error, "The sourceResults parameter cannot be null.", GeneralUtilities.GetLocalizedProgrammingError());
                    throw exception;
                }
            }
            else {
                var exception = new ArgumentNullException("targetResults", "The targetResults parameter cannot be null.");
                CreateLogEntry("CombineResults", ErrorSeverity.Error, "The targetResults parameter cannot be null.", GeneralUtilities.GetLocalizedProgrammingError());
                throw exception;
            }
        }

        /// <summary>
        /// Static because CombineResults has no instance logger. It uses the same library and class
        /// name as the instance logger. Putting the method name first in the parameter list keeps
        /// it apart from the inherited CreateLogEntry overloads.
        /// </summary>
        private static void CreateLogEntry(string methodName, ErrorSeverity severity, string developerMessage, string userMessage) {
            var logger = Logger.GetLogger();

            var messageInfo = new LoggedMessageInfo(LoggingLibrary.Common, "ValidationResult", methodName);
            messageInfo.Configure(severity, developerMessage, userMessage);
            logger.CreateLogEntry(messageInfo);
        }

        /// <summary>
        /// Each message is followed by "\n", so two errors give two lines with a trailing newline,
        /// and no errors give an empty string. Any display mode other than User selects developer
        /// messages.
        /// </summary>
        public override string ToString() {
            string results = string.Empty;
            ErrorMessageDisplayMode displayMode = GeneralUtilities.ErrorMessageDisplayMode;

            foreach(ValidationError error in m_errors) {
                if(displayMode == ErrorMessageDisplayMode.User) {
                    results += error.UserMessage;
                }
                else {
                    results += error.DeveloperMessage;
                }

                results += "\n";
            }

            return results;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("ValidationResultVersion", VERSION);
            info.AddValue("ValidationResultErrors", m_errors);
            info.AddValue("ValidationObjectName", m_objectName);
            info.AddValue("ValidationObjectDescriptor", m_objectDescriptor);
            // Called last so the logging library and class name are added too; the serialization
            // constructor reads them back through base(info, context).
            base.GetObjectData(info, context);
        }

        #endregion
    }
}
