namespace TaldaVo.Data.Tests
{
   using TaldaVo.Data.Base;

   /// <summary>
   /// The QcFunctionalTestReader class is used to read a QC functional test from the database.
   /// </summary>
   public class QcFunctionalTestReader : ObjectReaderBase<QcFunctionalTest>
   {
      #region Create

      /// <summary>
      /// Parameterized constructor.
      /// </summary>
      /// <param name="connectionString">The connection string to use.</param>
      public QcFunctionalTestReader(string connectionString)
         : base(connectionString)
      {
      }

      #endregion Create

      #region Override Properties

      protected override string CommandText
      {
         get
         {
            return "usp_GetQcFunctionalTest";
         }
      }

      #endregion Override Properties

      #region Protected Methods

      /// <summary>
      /// A new mapper is created per call, so no mapper state is shared between reads.
      /// </summary>
      protected override MapperBase<QcFunctionalTest> GetMapper()
      {
         MapperBase<QcFunctionalTest> mapper = new QcFunctionalTestMapper();

         return mapper;
      }

      #endregion Protected Methods
   }
}
