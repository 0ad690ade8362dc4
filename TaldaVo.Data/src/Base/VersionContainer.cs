using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using TaldaVo.Common;

namespace TaldaVo.Data.Base
{
    /// <summary>
    /// Base class for items that contain versions.
    /// </summary>
    [Serializable]
    public abstract class VersionContainer<T> : ItemType where T : VersionedItem
    {
        #region Constants

        /// <summary>
        /// Written under the "VersionContainerVersion" key so the serialization constructor can
        /// tell which layout a stream holds.
        /// </summary>
        private const int VERSION = 1;

        #endregion

        #region Fields

        /// <summary>
        /// Dictionary holding the individual versions.
        /// </summary>
        private readonly Dictionary<Int32, T> m_versions;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize the class.
        /// </summary>
        /// <param name="databaseId"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        protected VersionContainer
            (Int32 databaseId, String name, String description)
            : base(databaseId, name, description)
        {
            // Keyed by version number, so two versions with the same number cannot be stored
            // together.
            this.m_versions = new Dictionary<Int32, T>();
        }

        /// <summary>
        /// Initialize the class.
        /// </summary>
        /// <param name="info"></param>
        protected VersionContainer(ItemType info)
            : this(info.ItemId, info.Name, info.Description)
        {}

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected VersionContainer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Set before any derived constructor body runs, so a derived class that sets ClassName
            // afterwards, as Firmware does, replaces this value.
            ClassName = "Hardware";

            Int32 version = info.GetInt32("VersionContainerVersion");

            this.m_versions = (Dictionary<Int32, T>)info.GetValue("Versions", typeof(Dictionary<Int32, T>));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get all of the versions from this container.
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<T> Versions
        {
            get
            {
                // Returns a snapshot copy, so later changes to the container do not show up in an
                // earlier result, and callers cannot change the container through it.
                List<T> tempVersions = new List<T>(this.m_versions.Values);

                return tempVersions.AsReadOnly();
            }
        }

        /// <summary>
        /// Get a listing of version numbers contained in this container.
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<Int32> VersionNumbers
        {
            get
            {
                List<Int32> versionNumbers = new List<Int32>();

                foreach (KeyValuePair<Int32, T> version in this.m_versions)
                {
                    // Each version number appears once in the result, in dictionary order.
                    if ( ! versionNumbers.Contains( version.Value.VersionNumber))
                    {
                        versionNumbers.Add(version.Value.VersionNumber);
                    }
                }
                                
                return new ReadOnlyCollection<Int32>(versionNumbers);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add a version to the container.
        /// </summary>
        /// <param name="version"></param>
        public void AddVersion(T version)
        {
            // A null version is rejected here, before its properties are read.
            GeneralUtilities.VerifyNotNull(version, "version", LoggingLibrary.Development);

            //If version doesn't exist
            if (!ContainsVersion(version.VersionNumber))
            {
                //Add version
                this.m_versions.Add(version.VersionNumber, version);

                //Set container id in version
                version.ContainerId = ItemId;
            }
            else
            {
                InvalidOperationException except;

                //Build exception description
                String description = String.Format( "Attempted to add duplicate version {0} to item {1}.", version.VersionNumber, Name );

                //Construct exception
                except = new InvalidOperationException(description);

                // The duplicate is logged before the throw so the error is recorded even if a
                // caller catches the exception.
                CreateLogEntry(ErrorSeverity.Development, "AddVersion", description, description);

                throw except;
            }
        }

        /// <summary>
        /// Determine whether the hardware type contains the specified version number.
        /// </summary>
        /// <param name="versionNumber"></param>
        /// <returns></returns>
        public Boolean ContainsVersion( Int32 versionNumber )
        {
            // Looks up by version number, the dictionary key; ContainsVersionById searches by
            // database id instead.
            return this.m_versions.ContainsKey( versionNumber );
        }

        /// <summary>
        /// Determine whether the hardware type contains the specified version Id.
        /// </summary>
        /// <param name="versionId"></param>
        /// <returns></returns>
        public Boolean ContainsVersionById(Int32 versionId)
        {
            Boolean containsVersion = false;

            ItemType versionKey;

            //For each version
            foreach (KeyValuePair<Int32, T> version in this.m_versions)
            {
                // Scanning every entry makes this linear in the number of versions, because the
                // dictionary is not keyed by id.
                versionKey = version.Value;

                //If ids match
                if (versionKey.ItemId == versionId)
                {
                    //Indcate that it was found.
                    containsVersion = true;
                    
                    //Quit looking
                    break;
                }
            }

            return containsVersion;
        }

        /// <summary>
        /// Get the version of the hardware type associated with this version number.
        /// </summary>
        /// <param name="versionNumber"></param>
        /// <returns></returns>
        public T GetVersion( Int32 versionNumber )
        {
            //Declarations
            T version;

            //If version doesn't exist
            if (!this.m_versions.TryGetValue(versionNumber, out version))
            {
                InvalidOperationException except;

                //Build exception description
                String description = String.Format("Attempted to retrieve unknown version {0} from hardware {1}.", versionNumber, Name);

                //Construct exception
                except = new InvalidOperationException(description);

                // Logged before the throw, with the same text for the log and the exception.
                CreateLogEntry(ErrorSeverity.Development, "GetVersion", description, description);

                throw except;                
            }

            return version;
        }

        /// <summary>
        /// Get the version of the hardware type associated with this version id.
        /// </summary>
        /// <param name="versionId"></param>
        /// <returns></returns>
        /// <remarks>
        /// Throws an invalid operation exception if an attempt is made to retrieve
        /// an unknown Id.
        /// </remarks>
        public T GetVersionById(Int32 versionId)
        {
            Boolean getSucceeded = false;

            T version;

            // Shares its search with TryGetVersionById, so both methods agree on which id matches.
            getSucceeded = TryGetVersionById(versionId, out version);

            if (!getSucceeded)
            {
                //Build exception description
                String description = String.Format("Attempted to retrieve unknown version Id {0} from hardware {1}.", versionId, Name);

                //Construct exception
                InvalidOperationException except = new InvalidOperationException(description);

                CreateLogEntry(ErrorSeverity.Development, "GetVersion", description, description);

                throw except;
            }

            return version;
        }

        /// <summary>
        /// Attempt to get the version of the hardware type associated with this version number.
        /// </summary>
        /// <param name="versionNumber"></param>
        /// <param name="version"></param>
        /// <returns>True if the version number exists, otherwise false.</returns>
        public Boolean TryGetVersion(Int32 versionNumber, out T version)
        {
            return this.m_versions.TryGetValue(versionNumber, out version);
        }

        /// <summary>
        /// Attempt to get the version of the hardware type associated with this version id.
        /// </summary>
        /// <param name="versionId"></param>
        /// <param name="version"></param>
        /// <returns>True if the version number exists, otherwise false.</returns>
        public Boolean TryGetVersionById(Int32 versionId, out T version)
        {
            Boolean getSucceeded = false;
            // The out value is null whenever the method returns false.
            version = null;

            //For each version
            foreach (KeyValuePair<Int32, T> existingVersion in this.m_versions)
            {
                if (existingVersion.Value.ItemId == versionId)
                {
                    version = existingVersion.Value;
                    getSucceeded = true;
                    break;
                }
            }

            return getSucceeded;
        }

        /// <summary>
        /// Validate this object.
        /// </summary>
        /// <returns></returns>
        protected override ValidationResult 
            ValidateInternal()
        {
            //Define results
            ValidationResult results = new ValidationResult(@"VersionContainer", @"An item that contains versions.");

            // The item's own checks are run first, and their errors are merged before each
            // version's errors.
            ValidationResult currentResults = base.ValidateInternal();

            if ( currentResults.IsInvalid )
            {
                ValidationResult.CombineResults( results, currentResults );
            }

            foreach (KeyValuePair<Int32, T> existingVersion in this.m_versions)
            {
                // Every contained version is validated, so one bad version makes the whole
                // container invalid.
                currentResults = existingVersion.Value.Validate();

                if ( currentResults.IsInvalid )
                {
                    ValidationResult.CombineResults( results, currentResults );
                }
            }

            return results;
        }

#region Private Methods

        /// <summary>
        /// Determine if the specified version exists in the container.
        /// </summary>
        /// <param name="versionId"></param>
        /// <returns></returns>
        private Boolean VersionExists(Int32 versionId)
        {
            Boolean versionFound = false;

            ItemType version;

            //For each version
            foreach ( KeyValuePair<Int32, T> existingVersion in this.m_versions )
            {
                version = existingVersion.Value;

                //If ids match
                if (version.ItemId == versionId)
                {
                    //Indcate that it was found.
                    versionFound = true;

                    //Quit looking
                    break;
                }            
            }

            return versionFound;
        }

#endregion

        #region ISerialiazable Members

        /// <summary>
        /// Exposes special object serialization information.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes this layer's version and versions, then hands off to the base so every layer
            // adds its own keys.
            info.AddValue("VersionContainerVersion", VERSION);

            info.AddValue("Versions", this.m_versions);

            //Send base class information
            base.GetObjectData(info, context);
        }

        #endregion

        #endregion
    }
}
