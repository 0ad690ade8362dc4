namespace TaldaVo.Data.Hardware
{
   using System;
   using System.Xml.Serialization;
   using System.Runtime.Serialization;
   using System.Security.Permissions;

   using TaldaVo.Common;
   using TaldaVo.Data.Base;

   /// <summary>
   /// The Hardware object class represents an item that could be used in the field or in labs.
   /// </summary>
   [Serializable()]
   public class Hardware : Hardware<HardwareVersion>
   {
      #region Create

      /// <summary>
      /// Parameterized constructor.
      /// </summary>
      /// <param name="databaseId">The database id for the hardware object.</param>
      /// <param name="name">The hardware object's name.</param>
      /// <param name="description">The hardware object's description.</param>
      public Hardware(int databaseId, string name, string description)
         : base(databaseId, name, description)
      { 
      }

      /// <summary>
      /// Another parameterized constructor
      /// </summary>
      /// <param name="hardwareInfo">An instance of ItemType.</param>
      public Hardware(ItemType hardwareInfo)
         : this(hardwareInfo.ItemId, hardwareInfo.Name, hardwareInfo.Description)
      {
      }

      #endregion Create

      #region Serialization

      /// <summary>
      /// Initializes a new instance of the <see cref="Hardware"/> class.
      /// </summary>
      /// <param name="info">The serialized data.</param>
      /// <param name="context">The context.</param>
      public Hardware(SerializationInfo info, StreamingContext context)
         : base(info, context)
      {
      }

      #endregion Serialization
   }
}
