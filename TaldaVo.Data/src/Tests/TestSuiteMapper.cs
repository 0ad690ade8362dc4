using System.Data;
using TaldaVo.Common;
using TaldaVo.Common.Exceptions;
using TaldaVo.Data.Base;
using TaldaVo.Data.Properties;

namespace TaldaVo.Data.Tests
{
    /// <summary>
    /// Encapsulates the information necessary to create instances of 
    /// <see cref="TestSuite"/> from rows contained in a database table.
    /// </summary>
    public class TestSuiteMapper : ItemTypeMapper<TestSuite>
    {
        /// <summary>
        /// Gets the name of the column that corresponds to the database
        /// identifier within the mapper.
        /// </summary>
        protected override string IdColumnName
        {
            get { return "TestSuiteId"; }
        }
        /// <summary>
        /// Gets the name of the column that corresponds to the description within 
        /// the database table.
        /// </summary>
        protected override string DescriptionColumnName
        {
            get { return "TestSuiteDescription"; }
        }
        /// <summary>
        /// Gets the name of the column that corresponds to the name within the database
        /// table.
        /// </summary>
        protected override string NameColumnName
        {
            get { return "TestSuiteName"; }
        }
        /// <summary>
        /// Gets the name of the class that is being mapped.
        /// </summary>
        protected override string MappedClassName
        {
            get { return "TestSuite"; }
        }

        /// <summary>
        /// Reads the data from the supplied data row and creates an instance of
        /// a <see cref="TestSuite"/> object.
        /// </summary>
        /// <param name="row">specifies the current <see cref="DataRow"/>
        /// that is to be used as a source for producing an instance of the 
        /// mapped type.</param>
        /// <returns>
        /// an instance of the mapped type <see cref="TestSuite"/> 
        /// </returns>
        public override TestSuite Read(DataRow row)
        {
            try
            {
                // The same row supplies both the item data and the test item type, so the query
                // must return the columns both mappers read.
                TestSuite suite = new TestSuite(MapItemData(row));
                TestItemTypeMapper typeMapper = new TestItemTypeMapper();
                TestItemType type = typeMapper.Read(row);
                suite.SetTestItemType(type);
                return suite;
            }
            catch (DataException exception)
            {
                // Data errors are logged and rethrown as a mapping exception so callers handle a
                // single exception type; other exceptions pass through unchanged.
                DatabaseMappingException mappingException =
                    DataUtilities.CreateMappingException("TestSuite", "TestSuiteMapper",
                    exception);
                CreateLogEntry(ErrorSeverity.Development, "Read", 
                    exception.Message, Resources.MappingError );               
                throw mappingException;              
            }
        }
    }
}
