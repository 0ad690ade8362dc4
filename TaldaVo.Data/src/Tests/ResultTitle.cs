namespace TaldaVo.Data.Tests
{
   using System.Text;

   using TaldaVo.Data.Base;
   using TaldaVo.Common;
   using System.Runtime.Serialization;
   using System.Security.Permissions;

   /// <summary>
   /// The ResultTitle class describes the title of a list of results, such as Estimated Values and Calculated Values.
   /// </summary>
   [System.Serializable]
   public class ResultTitle : DatabaseItem
   {
      #region Constants

      private const int VERSION = 1;            // The current version of this class

      #endregion Constants
      
      #region Private Fields

      private readonly int m_listValueResultsId;

      private readonly string m_title;   // The title; i.e., Estimated Values or Calculated Values

      #endregion Private Fields

      #region Create

      /// <summary>
      /// The full parameterized constructor for setting all the public properties.
      /// </summary>
      /// <param name="databaseId">The database id.</param>
      /// <param name="listValueResultsId">The list value results id (i.e., Estimated Values or Calculated Values).</param>
      /// <param name="title">The title to use for the result.</param>
      public ResultTitle(int databaseId, int listValueResultsId, string title)
         : base(databaseId)
      {
         m_listValueResultsId = listValueResultsId;

         // The title is stored as given with no null check or validation; Title can therefore
         // return null.
         m_title = title;       
      }

      #endregion Create

      #region Serialization

      /// <summary>
      /// Initializes a new instance of the <see cref="ResultTitle"/> class.
      /// </summary>
      /// <param name="info">The serialized data.</param>
      /// <param name="context">The context.</param>
      protected ResultTitle(SerializationInfo info, StreamingContext context)
         : base(info, context)
      {
         // The version is read but not used; a stream without this key throws.
         int version = info.GetInt32("ResultTitleVersion");

         m_listValueResultsId = info.GetInt32("ListValueResultsId");

         m_title = info.GetString("Title");         
      }

      #endregion Serialization

      #region Public Properties

      /// <summary>
      /// This getter retrieves the Id of the list value results as represented (matches) by the Title; IE:  "Estimated Values" or "Calculated Values".
      /// </summary>
      public int ListValueResultsId
      {
         get
         {
            return m_listValueResultsId;
         }
      }

      /// <summary>
      /// This getter retrieves the title for the result.
      /// </summary>
      public string Title
      {
         get
         {
            return m_title;
         }
      }
      #endregion Public Properties

      #region ISerializable Members

      /// <summary>
      /// Serializes the data in this object.
      /// </summary>
      /// <param name="info">The serialized data.</param>
      /// <param name="context">The context.</param>
      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         info.AddValue("ResultTitleVersion", VERSION);

         info.AddValue("ListValueResultsId", m_listValueResultsId);

         // A null title is written as null and read back as null by GetString.
         info.AddValue("Title", m_title);                  

         base.GetObjectData(info, context);
      }
      #endregion ISerializable Members

      #region Public Methods

      /// <summary>
      /// The Copy method is used to create a deep copy (clone) of the class.
      /// </summary>
      /// <returns>A deep copy of the current instance of the class.</returns>
      public ResultTitle Copy()
      {
         return GeneralUtilities.GetCopy<ResultTitle>(this);
      }
      #endregion Public Methods
   }
}
