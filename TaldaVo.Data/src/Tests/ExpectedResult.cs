using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using TaldaVo.Data.Base;
using TaldaVo.Common;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Contains information about expected results without regard for the name or description fields.
    /// </summary>
    [Serializable]
    public class ExpectedResult : ItemType
    {
        #region Constants

        /// <summary>
        /// Written under the "ExpectedResultVersion" key so the serialization constructor can tell
        /// which layout of this class a stream holds.
        /// </summary>
        private const int VERSION = 1;

        #endregion

        #region Fields 

        /// <summary>Data classification represented in this object.</summary>
        private DataClassification m_dataClassification;
        /// <summary>Data format represented in this object.</summary>
        private DataFormat m_dataFormat;
        
        /// <summary>Number of values represented in this object.</summary>
        /// <remarks>Initialized to invalid int, ensuring that the expected result can not be used to make any assertions.</remarks>
        private int m_listNumberOfItems;
        /// <summary>True iff the number of values represented in this object is the only acceptable number of values in the result.</summary>
        private bool m_numberOfItemsExact;

        /// <summary>Units for all of the values represented in this object.</summary>
        private string m_units;

        /// <summary>Contains titles for each item in the result.</summary>
        private readonly Dictionary<Int32, String> m_titles;

        /// <summary>
        /// Validity information for each item in the result.
        /// </summary>
        private readonly Dictionary<Int32, ParameterValidity> m_parameterValidities;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="databaseId"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        public ExpectedResult(Int32 databaseId, String name, String description)
            : base(databaseId, name, description)
        {
            //Note: Default to invalid results to ensure that an expected result that hasn't been properly set will not test positive.
            this.m_dataClassification = DataClassification.Empty;
            // Empty format and classification, together with the invalid count below, mean a
            // result that was never set up cannot pass a comparison.
            this.m_dataFormat = DataFormat.Empty;
            // Units start at the invalid string rather than null, the same value the Units setter
            // falls back to.
            this.m_units = GeneralUtilities.InvalidString;
            // With an invalid count, InitializeResults and GetErrorMessage run their 1..N loops
            // for as many passes as this value allows, so the count must be set before either is
            // used.
            this.m_listNumberOfItems = GeneralUtilities.InvalidInt;
            this.m_numberOfItemsExact = false;

            // Both dictionaries are keyed by item number starting at 1, matching the loops in
            // InitializeResults and GetErrorMessage.
            this.m_titles = new Dictionary<Int32, String>();
            this.m_parameterValidities = new Dictionary<Int32, ParameterValidity>();
        }

        /// <summary>
        /// Construct from an instance of item type.
        /// </summary>
        /// <param name="itemType"></param>
        public ExpectedResult(ItemType itemType)
            : this(itemType.ItemId, itemType.Name, itemType.Description)
        { }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected ExpectedResult(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The stored layout version is read so a later layout can branch on it; only one
            // layout exists, so it is not used yet.
            Int32 version = info.GetInt32("ExpectedResultVersion");

            // Keys must match the names written in GetObjectData exactly, or deserialization
            // throws.
            this.m_dataClassification = (DataClassification) info.GetValue("DataClassification", typeof(DataClassification));
            this.m_dataFormat = (DataFormat) info.GetValue("DataFormat", typeof(DataFormat));
            this.m_listNumberOfItems = info.GetInt32("ListNumberOfItems");
            this.m_numberOfItemsExact = info.GetBoolean("NumberOfItemsExact");
            this.m_units = info.GetString("Units");

            // The dictionaries come back as whole instances from the stream, which is why they are
            // assigned here and not built in the field initialisers.
            this.m_titles = (Dictionary<Int32, String>) info.GetValue("Titles", typeof(Dictionary<Int32, String>));
            this.m_parameterValidities = (Dictionary<Int32, ParameterValidity>)info.GetValue("ParameterValidities", typeof(Dictionary<Int32, ParameterValidity>));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get the number of items expected.
        /// </summary>
        public Int32 ListNumberOfItems
        {
            get { return this.m_listNumberOfItems; }
            // The count is not checked here; the 1..N dictionary entries are only rebuilt when
            // InitializeResults is called.
            set { this.m_listNumberOfItems = value; }
        }

        /// <summary>
        /// Get or set if the number of items returned should be exact 
        /// or if any number larger than this will be considered a pass.
        /// </summary>
        public Boolean NumberOfItemsExact
        {
            get { return this.m_numberOfItemsExact; }
            set { this.m_numberOfItemsExact = value; }
        }

        /// <summary>
        /// Get or set the data classification.
        /// </summary>
        /// <remarks>If the value is invalid, it is set to empty.</remarks>
        public DataClassification DataClassification
        {
            get { return this.m_dataClassification; }
            set
            {
                // A null classification is stored as the Empty instance, so the getter never
                // returns null after a set.
                if (value != null)
                {
                    this.m_dataClassification = value;
                }
                else
                {
                    this.m_dataClassification = DataClassification.Empty;
                }
            }
        }

        /// <summary>
        /// Get or set the data format.
        /// </summary>
        /// <remarks>If the value is invalid, it is set to empty.</remarks>
        public DataFormat DataFormat
        {
            get { return this.m_dataFormat; }
            set
            {
                // A null format is stored as the Empty instance, so the getter never returns null
                // after a set.
                if (value != null)
                {
                    this.m_dataFormat = value; 
                }
                else
                {
                    this.m_dataFormat = DataFormat.Empty;
                }
            }
        }

        /// <summary>
        /// Get or set the units for all of the data contained in this result.
        /// </summary>
        /// <remarks>If the value is invalid, it is set to empty.</remarks>
        public String Units
        {
            get { return this.m_units; }
            set 
            {
                // Both null and "" are stored as the invalid string, so callers see one value for
                // "no units".
                if (!String.IsNullOrEmpty(value))
                {
                    this.m_units = value; 
                }
                else
                {
                    this.m_units = GeneralUtilities.InvalidString;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Set the current result value for the specified index.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="itemNumber"></param>
        public void SetCurrentValue(String value, Int32 itemNumber)
        {
            // The item number must already be a key, normally created by InitializeResults; an
            // unknown number throws KeyNotFoundException.
            this.m_parameterValidities[itemNumber].SetCurrentValue(value);
        }

        /// <summary>
        /// Set the title known for a result value at the specified index.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="itemNumber"></param>
        public void SetTitle(String title, Int32 itemNumber)
        {
            // The indexer adds a new title or replaces an existing one, so an item number outside
            // 1..N still gets stored.
            this.m_titles[itemNumber] = title;
        }

        /// <summary>
        /// Get the current result value specified by the index.
        /// </summary>
        /// <param name="itemNumber"></param>
        /// <returns></returns>
        public String GetCurrentValue(Int32 itemNumber)
        {
            // Throws KeyNotFoundException when the item number has no validity entry.
            return this.m_parameterValidities[itemNumber].CurrentValueString;
        }

        /// <summary>
        /// Get the title associated with a result value specified by the index.
        /// </summary>
        /// <param name="itemNumber"></param>
        /// <returns></returns>
        public String GetTitle(Int32 itemNumber)
        {
            // Throws KeyNotFoundException when the item number has no title entry.
            return this.m_titles[itemNumber];
        }

        /// <summary>
        /// Set a complete validity of the results for the specified index.
        /// </summary>
        /// <param name="validity"></param>
        /// <param name="itemNumber"></param>
        public void SetValidity(ParameterValidity validity, Int32 itemNumber)
        {
            // Replaces any existing validity or adds a new key, so it can be used without calling
            // InitializeResults first.
            this.m_parameterValidities[itemNumber] = validity;
        }
        
        /// <summary>
        /// Determine if the current values for all of the results are valid.
        /// </summary>
        /// <returns></returns>
        public Boolean CurrentValuesAreValid()
        {
            // With no entries at all the loop never runs and the result is true.
            Boolean currentValuesAreValid = true;

            foreach (KeyValuePair<Int32, ParameterValidity> validities in this.m_parameterValidities)
            {
                if (!validities.Value.CurrentValueIsValid())
                {
                    currentValuesAreValid = false;
                    // The first invalid value decides the answer, so later entries are not
                    // checked.
                    break;
                }
            }

            return currentValuesAreValid;
        }

        /// <summary>
        /// Get the error message (if one exists) associated with the current results.
        /// </summary>
        /// <returns></returns>
        public String GetErrorMessage()
        {
            // Returns an empty string when no item carries a message.
            String errorMessage = String.Empty;            

            // Loops over the declared count, not the dictionary, so every number from 1 to
            // ListNumberOfItems must have a validity entry or the lookup throws.
            for (Int32 i = 1; i <= m_listNumberOfItems; i++)
            {
                String currentErrorMessage = this.m_parameterValidities[i].ErrorMessage;

                // Skips empty messages and the invalid-string marker, so only real messages are
                // joined. For two messages "A" and "B" the result is " A B", with a leading space.
                if ((currentErrorMessage.Length > 0) && (currentErrorMessage != GeneralUtilities.InvalidString))
                {
                    errorMessage += " " + currentErrorMessage;
                } 
            }
            
            return errorMessage;
        }

        /// <summary>
        /// Arrange to not have any current values available for any of the results.
        /// </summary>
        public void InitializeResults()
        {
            // Clearing first drops any entries from an earlier count, so the dictionaries hold
            // exactly keys 1..ListNumberOfItems afterwards.
            this.m_parameterValidities.Clear();
            this.m_titles.Clear();

            for ( Int32 i = 1; i <= this.m_listNumberOfItems; i++ )
            {
                // Each number gets its own ParameterValidity.Empty from the static getter.
                this.m_parameterValidities.Add(i, ParameterValidity.Empty);
                this.m_titles.Add( i, String.Empty );
            }
        }

        /// <summary>
        /// Copy the information in this object to a new instance.
        /// </summary>
        /// <returns></returns>
        public ExpectedResult Copy()
        {
            // The copy comes from the GeneralUtilities helper, which works on this serializable
            // type.
            return GeneralUtilities.GetCopy<ExpectedResult>(this);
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
            // The version key must stay in step with the one read in the serialization
            // constructor.
            info.AddValue("ExpectedResultVersion", VERSION);

            info.AddValue("DataClassification", this.m_dataClassification);
            info.AddValue("DataFormat", this.m_dataFormat);
            info.AddValue("Units", this.m_units);
            info.AddValue("ListNumberOfItems", this.m_listNumberOfItems);
            info.AddValue("NumberOfItemsExact", this.m_numberOfItemsExact);

            info.AddValue("Titles", this.m_titles);
            info.AddValue("ParameterValidities", m_parameterValidities);
            
            //Send base class information
            base.GetObjectData(info, context);
        }

        #endregion

        #region Static

        /// <summary>
        /// Construct an expected result in an invalid state.
        /// </summary>
        public static ExpectedResult Empty
        {
            // Builds a new instance on every call, so changes made to the returned object never
            // affect another caller.
            get { return new ExpectedResult(GeneralUtilities.InvalidInt, GeneralUtilities.InvalidString, GeneralUtilities.InvalidString); }
        }

        #endregion
    }
}
