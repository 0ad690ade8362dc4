/*
 * Turns one result row into an ExpectedResult. The id, name and description columns are read
 * through MapItemData, then the list-size and exactness columns are read, and three further
 * mappers each read their own columns from the same row. The parameter validity read from the row
 * is handed to every expected item, each item getting its own GetCopy of it. Data errors are
 * logged and rethrown as a mapping exception; every other exception passes through unchanged.
 */
using System;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;
using System.Data;

namespace TaldaVo.Data.Tests
{
    public class ExpectedResultMapper : ItemTypeMapper<ExpectedResult>
    {
        #region ObjectMapperBase<ExpectedResult> Members

        /// <summary>
        /// These names are the columns that MapItemData in ItemTypeMapper looks up, so they must
        /// match the result set's column names exactly.
        /// </summary>
        protected override string IdColumnName
        {
            get { return "ExpectedResultId"; }
        }

        protected override string DescriptionColumnName
        {
            get { return "ExpectedResultDescription"; }
        }

        protected override string NameColumnName
        {
            get { return "ExpectedResultName"; }
        }

        protected override string MappedClassName
        {
            get { return "ExpectedResult"; }
        }

        public override ExpectedResult Read(DataRow row)
        {
            try
            {
                ExpectedResult expectedResult = new ExpectedResult(MapItemData(row));

                // A null ListNumberOfValues becomes InvalidInt; the validity loop below runs only
                // when this count is at least 1.
                int expectedNumberOfItems = (DBNull.Value == row["ListNumberOfValues"]) ? GeneralUtilities.InvalidInt : (int)row["ListNumberOfValues"];

                // A null exactness flag reads as false instead of failing the bool cast.
                bool numberOfItemsExact = (DBNull.Value != row["ListNumberOfValuesExact"] && (bool)row["ListNumberOfValuesExact"]);

                expectedResult.ListNumberOfItems = expectedNumberOfItems;

                // InitializeResults runs after the count is assigned and before any SetValidity
                // call below.
                expectedResult.InitializeResults();

                expectedResult.NumberOfItemsExact = numberOfItemsExact;


                ParameterValidityMapper parameterValidityMapper = new ParameterValidityMapper();
                // Positions are numbered from 1 up to the count, e.g. a count of 3 gives
                // SetValidity calls for items 1, 2 and 3.
                ParameterValidity parameterValidity = parameterValidityMapper.Read(row);

                //apply the same validity to each item in the expected results.
                for (int i = 1; i <= expectedNumberOfItems; i++)
                {
                    //need copies
                    expectedResult.SetValidity(GeneralUtilities.GetCopy(parameterValidity), i);
                }

                // Classification and format also come from this same row, each through a freshly
                // created mapper.
                DataClassificationMapper dataClassificationMapper = new DataClassificationMapper();
                DataClassification dataClassification = dataClassificationMapper.Read(row);
                expectedResult.DataClassification = dataClassification;

                DataFormatMapper dataFormatMapper = new DataFormatMapper();
                DataFormat dataFormat = dataFormatMapper.Read(row);
                expectedResult.DataFormat = dataFormat;


                return expectedResult;
            }
            //catch data exceptions and map them to mapping exceptions.  log.
            catch (DataException ex)
            {
                // log the exception
                DatabaseMappingException exception = DataUtilities.CreateMappingException("ExpectedResult", "ExpectedResultMapper", ex);

                // The log's developer text is the original exception message, while the user text
                // is the shared mapping-error resource; the thrown mapping exception is built from
                // the original exception.
                CreateLogEntry(ErrorSeverity.Exception, "Read", ex.Message, TaldaVo.Data.Properties.Resources.MappingError);

                //toss it up the pile.
                throw exception;
            }
            //allow other exceptions to pass through
        }
        #endregion
    }
}
