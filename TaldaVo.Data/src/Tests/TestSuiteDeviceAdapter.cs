/*
 * Answers queries over the rows the adapter base holds for the usp_GetTestSuiteDevices procedure,
 * linking test-suite versions and device versions. One method lists the device version ids for a
 * suite version. The other rebuilds distinct test suites with their versions for a device version,
 * running the suite and suite-version mappers over the same rows.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Tests
{
	public class TestSuiteDeviceAdapter : ObjectAdapterBase
	{
		public TestSuiteDeviceAdapter(string connectionString): base(connectionString)
		{
		}

		public ReadOnlyCollection<int> GetDeviceVersionIdsForTestSuiteVersion(int testSuiteVersionId)
		{
			List<int> toReturn;
			
			DataRow[] rows;

			int deviceVersionId;

			toReturn = new List<int>();

			// The id is concatenated into a DataTable filter expression. Each matching row adds
			// one id, so duplicates are kept and a NULL becomes InvalidInt.
			rows = ResultsTable.Select("TestSuiteVersionId = " + testSuiteVersionId);

			foreach (DataRow row in rows)
			{
				deviceVersionId = (row["DeviceVersionId"] == System.DBNull.Value) ?
								GeneralUtilities.InvalidInt :
								(int) row["DeviceVersionId"];

				toReturn.Add(deviceVersionId);
			}

			return new ReadOnlyCollection<int>(toReturn);
		}

		public ReadOnlyCollection<TestSuite> GetTestSuitesForDeviceVersion(int deviceVersionId)
		{
			DataRow[] rows;
			DataTable table;

			table = ResultsTable;
			
			rows = table.Select("DeviceVersionId = " + deviceVersionId);

			Dictionary<int, TestSuite> found;
            TestSuiteMapper testSuiteMapper;
            TestSuiteVersionMapper testSuiteVersionMapper;

		    int testSuiteId;
            TestSuiteVersion testSuiteVersion;
            TestSuite testSuite;
            int testSuiteVersionNumber;
            TestSuite selected;

            TestSuite[] results;

			found = new Dictionary<int, TestSuite>();

            testSuiteMapper = new TestSuiteMapper();

            testSuiteVersionMapper = new TestSuiteVersionMapper();

			// Rows are grouped by TestSuiteId: the first row for a suite builds the suite and its
			// version, and later rows add a version only if its number is new. Rows (5, v1), (5,
			// v2), (5, v1) yield one suite with versions 1 and 2.
			foreach (DataRow row in rows)
			{
				// A NULL TestSuiteId fails the int cast.
				testSuiteId = (int)row["TestSuiteId"];

				if (!found.ContainsKey(testSuiteId))
				{
				    testSuite = testSuiteMapper.Read(row);
                    testSuiteVersion = testSuiteVersionMapper.Read(row);

                    testSuite.AddVersion(testSuiteVersion);

                    found.Add(testSuiteId, testSuite);
				}
                else
                {
                    testSuiteVersionNumber = (int)row["TestSuiteVersionNumber"];

                    selected = found[testSuiteId];

                    if (!selected.ContainsVersion(testSuiteVersionNumber))
                    {
                        testSuiteVersion = testSuiteVersionMapper.Read(row);
                        selected.AddVersion(testSuiteVersion);
                    }
                }
			}

			results = new TestSuite[found.Count];

			found.Values.CopyTo(results, 0);

			return new ReadOnlyCollection<TestSuite>(results);
		}


		protected override string CommandText
		{
			get { return "usp_GetTestSuiteDevices";}
		}
	}
}
