using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Security.Permissions;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Encapsulates a specification for retrieval of information from the 
    /// database.
    /// </summary>
    [Serializable()]
    public class TestSuiteDownloadSpecification : DatabaseItem
    {
        private readonly DownloadType m_downloadType;
        private readonly List<float> m_versions;

        /// <summary>
        /// Constructs and initializes a new instance of the 
        /// <see cref="TestSuiteDownloadSpecification"/> with the specified
        /// database identifier and download type.
        /// </summary>
        /// <param name="id">specifies the database identifier</param>
        /// <param name="downloadType">specifies the download classification 
        /// (by device or by suite)</param>
        public TestSuiteDownloadSpecification(int id, DownloadType downloadType)
            : base(id)
        {
            // The download type is fixed at construction; the version list starts empty and is
            // filled through AddVersion.
            m_downloadType = downloadType;
            m_versions = new List<float>();
        }

        /// <summary>
        /// Constructs and initializes a new instance of the 
        /// <see cref="TestSuiteDownloadSpecification"/> class from the
        /// supplied serialization information.
        /// </summary>
        /// <param name="info">specifies the serialization information used to
        /// rehydrate the specification from a serialization stream.</param>
        /// <param name="context">specifies the context of the serialization.</param>
        protected TestSuiteDownloadSpecification(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
            m_downloadType = (DownloadType)info.GetValue("DownloadType",
                typeof(DownloadType));
            m_versions = (List<float>)info.GetValue("Versions", typeof(List<float>));
        }

        /// <summary>
        /// Specifies the types of downloads.
        /// </summary>
        public enum DownloadType
        {
            Device = 0,
            Suite = 1
        }

        /// <summary>
        /// Gets the type of suite download type.  The type of suite 
        /// download (e.g Device or Suite)
        /// </summary>
        public DownloadType SuiteDownloadType
        {
            get { return m_downloadType; }
        }

        /// <summary>
        /// Gets an identifier that defines the key for the item.
        /// </summary>
        public override string Key
        {
            // The key is the database id as text, so two specifications with the same id have the
            // same key whatever their versions.
            get { return ItemId.ToString(); }
        }

        /// <summary>
        /// Gets a collection of test suite versions for the specified suite
        /// identifier.
        /// </summary>
        public ReadOnlyCollection<float> Versions
        {
            get { return new ReadOnlyCollection<float>(m_versions); }
        }

        /// <summary>
        /// Populates the information contained in the current instance into
        /// the supplied serialization information object - picked up when 
        /// the object is actually serialized.
        /// </summary> 
        /// <param name="info">specifies the serialization information that
        /// that is to contain the information contained in the current
        /// instance.</param>
        /// <param name="context">specifies the current streaming context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("DownloadType", m_downloadType);
            info.AddValue("Versions", m_versions);
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Performs the mechanism of adding a specific test suite version to
        /// the current suite specification.
        /// </summary>
        /// <param name="versionNumber">specifies the version number to add
        /// if it is not already present.</param>
        public void AddVersion (float versionNumber)
        {
            // Duplicates are dropped by exact float equality, so 1.1 and 1.10000002 would both be
            // kept as separate versions.
            if (!m_versions.Contains(versionNumber))
            {
                m_versions.Add(versionNumber);
            }
        }

        protected override ValidationResult ValidateInternal()
        {
            // Always valid; no fields are checked.
            return new ValidationResult("TestSuiteDownloadSpecification",
                "Specifies the information about a test suite to retrieve "
                + "from the database.");
        }
    }
}
