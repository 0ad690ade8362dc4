/*
 * Reads test suites and their versions from a single result table. Rows are selected by
 * TestSuiteId or TestSuiteVersionId, and a suite's own fields are read from the same rows as its
 * versions. TestSuiteMapper reads suite fields and TestSuiteVersionMapper reads version fields;
 * the methods differ only in which rows they gather and which versions they attach. A lookup that
 * finds nothing writes a log entry and returns TestSuite.Empty or TestSuiteVersion.Empty instead
 * of throwing. GetRowsForTestSuite is the shared filter on TestSuiteId.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
    public class TestSuiteVersionAdapter : ObjectAdapterBase
    {
        #region Lifetime management

        /// <summary>
        /// Both mappers are created once per adapter and reused on every call.
        /// </summary>
        private readonly TestSuiteMapper m_suiteMapper;
        private readonly TestSuiteVersionMapper m_versionMapper;

        public TestSuiteVersionAdapter(String connectionString)
            : base(connectionString)
        {
            m_suiteMapper = new TestSuiteMapper();
            m_versionMapper = new TestSuiteVersionMapper();
        }

        #endregion

        #region Public methods

        protected override string CommandText
        {
            get
            {
                return "usp_GetTestSuiteVersions";
            }
        }

        /// <summary>
        /// Only suite fields are read, from the first matching row, and no versions are attached;
        /// for example, three rows for suite 7 give one suite with no versions.
        /// </summary>
        public TestSuite GetTestSuiteInformation(Int32 testSuiteId)
        {
            DataRow[] foundRows;
            TestSuite suite = TestSuite.Empty;
            
            foundRows = GetRowsForTestSuite(testSuiteId);
            if ( (foundRows != null) && (foundRows.Length > 0) )
            {
                suite = m_suiteMapper.Read(foundRows[0]);
            }
            else
            {
                String message = "Requested download of a test suite that was not found in the database.  Id = " + 
                    testSuiteId;
                // Logged at Error severity, unlike the download-specification lookup, which logs
                // misses as Information.
                CreateLogEntry(ErrorSeverity.Error, "GetTestSuiteInformation", message, message);
            }

            return suite;
        }

        public TestSuiteVersion GetTestSuiteVersionInformation(Int32 testSuiteVersionId)
        {
            DataRow[] foundRows;
            TestSuiteVersion suiteVersion = TestSuiteVersion.Empty;
            DataTable resultstable = ResultsTable;

            // When several rows share the id, only the first one is mapped.
            foundRows = resultstable.Select("TestSuiteVersionId = " + testSuiteVersionId);

            if ((foundRows != null) && (foundRows.Length > 0))
            {
                suiteVersion = m_versionMapper.Read(foundRows[0]);
            }
            else
            {
                String message = "Requested download of a test suite version that was not found in the database.  Id = " +
                    testSuiteVersionId;
                CreateLogEntry(ErrorSeverity.Error, "GetTestSuiteVersionInformation", message, message);
            }

            return suiteVersion;
        }

        public ReadOnlyCollection<TestSuite> GetTestSuiteDescriptions()
        {
            List<TestSuite> suites;
            DataRow[] suiteRows, versionRows;
            DataTable resultsTable = ResultsTable;

            suites = new List<TestSuite>();

            // Get list of test suite id's
            suiteRows = ObjectAdapterBase.GetDistinctRows<Int32>(resultsTable.Select(), "TestSuiteId");

            // An empty table leaves the list empty, so callers receive an empty collection, not
            // Empty.
            if (suiteRows != null && suiteRows.Length > 0)
            {
                foreach (DataRow suiteRow in suiteRows)
                {
                    TestSuite suite = m_suiteMapper.Read(suiteRow);
                    int suiteId = suite.ItemId;
                    // Every row with this suite id becomes a version, so a suite with three rows
                    // gets three versions.
                    versionRows = GetRowsForTestSuite(suiteId);

                    foreach (DataRow versionRow in versionRows)
                    {
                        TestSuiteVersion version = m_versionMapper.Read(versionRow);
                        suite.AddVersion(version);
                    }

                    suites.Add(suite);
                }
            }

            return new ReadOnlyCollection<TestSuite>(suites);
        }

        /// <summary>
        /// Search the version records to find only those specified by the download specification.
        /// </summary>
        /// <param name="downloadSpecification"></param>
        /// <returns></returns>
        public TestSuite GetTestSuiteDescriptionFromSuiteDownloadSpec(TestSuiteDownloadSpecification downloadSpecification)
        {
            // If the suite is not found, this Empty value is returned after the log entry.
            TestSuite testSuite = TestSuite.Empty;

            Int32 suiteId = downloadSpecification.ItemId;
            DataRow[] suiteRows = GetRowsForTestSuite(suiteId);

            if (suiteRows != null && suiteRows.Length > 0)
            {
                testSuite = m_suiteMapper.Read(suiteRows[0]);

                ReadOnlyCollection<Single> versions = downloadSpecification.Versions;
                // Each requested version number is looked up on its own; a version is attached
                // only when exactly one row matches, so the suite returned may hold fewer versions
                // than requested, each miss leaving a log entry.
                foreach (Single version in versions)
                {
                    Single feature = (Single)version;
                    // This filter matches on TestSuiteId, as the lookup above does. The float is
                    // formatted with the invariant culture, so the decimal separator is always a
                    // period in the filter text.
                    String filter = String.Format(CultureInfo.InvariantCulture, "TestSuiteId = {0} AND VersionNumber = {1}", suiteId, feature);
                    DataRow[] foundRows = ResultsTable.Select(filter);

                    // For example, a request for 1.0 and 2.5 where only 1.0 exists gives a suite
                    // with one version and one "not found" entry.
                    if ((foundRows != null) && (foundRows.Length == 1))
                    {
                        TestSuiteVersion versionInfo = m_versionMapper.Read(foundRows[0]);

                        testSuite.AddVersion(versionInfo);
                    }
                    else if ((foundRows == null) || (foundRows.Length == 0))
                    {
                        String message = String.Format("Requested download of a test suite version that was not found in the database.  SuiteId = {0} VersionNumber = {1}",
                            suiteId, feature);
                        CreateLogEntry(ErrorSeverity.Information, "GetTestSuiteDescriptionFromDownloadSpec", message, message);
                    }
                    else
                    {
                        String message = String.Format("Request for test suite version returned multiple rows.  SuiteId = {0} VersionNumber = {1}",
                            suiteId, feature);
                        CreateLogEntry(ErrorSeverity.Information, "GetTestSuiteDescriptionFromDownloadSpec", message, message);
                    }
                }
            }
            else // Should never happen.
            {
                String message = "Requested download of a test suite that was not found in the database.  Id = " + suiteId;
                CreateLogEntry(ErrorSeverity.Information, "GetTestSuiteDescriptionFromDownloadSpec", message, message);
            }
            
            return testSuite;
        }

        /// <summary>
        /// Shared by the single-suite, all-suites and download-specification lookups; the id is
        /// appended to the filter text as written.
        /// </summary>
        private DataRow[] GetRowsForTestSuite(int suiteId)
        {
            DataTable resultsTable = ResultsTable;
            DataRow[] foundRows = resultsTable.Select("TestSuiteId = " + suiteId);

            return foundRows;
        }

        #endregion
    }
}
