using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using TaldaVo.Common;
using TaldaVo.Data.Calibration;
using TaldaVo.Data.Hardware;
using TaldaVo.Data.Tests;
using Xunit;

namespace TaldaVo.Data.UnitTests
{
    public class MapperTests
    {
        /// <summary>A row as the stored procedures return it, with the given column values in order.</summary>
        private static DataRow Row(params object[] columnsAndValues)
        {
            DataTable table = new DataTable();
            for (int i = 0; i < columnsAndValues.Length; i += 2)
            {
                object value = columnsAndValues[i + 1];
                table.Columns.Add((string)columnsAndValues[i], value == DBNull.Value ? typeof(string) : value.GetType());
            }
            return table.Rows.Add(Enumerable.Range(0, columnsAndValues.Length / 2).Select(i => columnsAndValues[2 * i + 1]).ToArray());
        }

        [Theory]
        [InlineData("RangedValidity", "4.5", true, "No error")]
        [InlineData("MaxValidity", "6", false, "greater than the maximum")]
        [InlineData("MinValidity", "0.5", false, "less than the minimum")]
        [InlineData("SingleValidity", "OK", true, "No error")]
        [InlineData("FixedList", "C", false, "")]
        [InlineData("AnyValue", "anything", true, "")]
        public void ExpectedResultRowsJudgeValuesByTheirValidityType(string validityType, string value, bool valid, string message)
        {
            DataRow row = Row("ExpectedResultId", 11, "ExpectedResultName", "Depth", "ExpectedResultDescription", "Depth in mm",
                "ListNumberOfValues", 2, "ListNumberOfValuesExact", true,
                "ValidityId", 5, "ValidityTypeId", 3, "ValidityTypeName", validityType, "ValidityTypeDescription", DBNull.Value,
                "RangedValidityMin", 1f, "RangedValidityMax", 5f, "SingleValidityValue", "OK", "FixedListValidityValue", "A, B",
                "DataClassificationId", 1, "DataClassificationName", "Result", "DataClassificationDescription", DBNull.Value,
                "DataFormatId", 2, "DataFormatName", "Float", "DataFormatDescription", DBNull.Value,
                "DataFormatAssembly", "mscorlib", "DataFormatDataType", "System.Single");

            ExpectedResult result = new ExpectedResultMapper().Read(row);
            result.SetCurrentValue(value, 1);
            result.SetCurrentValue(value, 2);

            Assert.Equal(valid, result.CurrentValuesAreValid());
            Assert.Contains(message, result.GetErrorMessage());
            Assert.Equal("System.Single", result.DataFormat.DataType);
        }

        [Fact]
        public void FirmwareRowsMapToAFirmwareAndItsVersion()
        {
            DataRow row = Row("FirmwareId", 7, "FirmwareName", "LT1000", "FirmwareDescription", DBNull.Value,
                "FirmwareTypeId", 2, "FirmwareTypeName", "Package", "FirmwareTypeDescription", DBNull.Value,
                "FirmwareVersionId", 31, "FirmwareVersionName", "LT1000 3", "FirmwareVersionDescription", DBNull.Value,
                "FirmwareVersionNumber", 3, "FileName", "lt1000-3.pkg", "NetworkFolderPath", DBNull.Value,
                "HardwareCompatibility", DBNull.Value, "UserManualName", "manual.pdf", "VersionInfoFileRtf", DBNull.Value,
                "VersionInfoFilePdf", DBNull.Value, "Visibility", "public", "Date", 636000000000000000L);

            Firmware firmware = new FirmwareMapper().Read(row);
            FirmwareVersion version = new FirmwareVersionMapper().Read(row);
            firmware.AddVersion(version);

            Assert.Equal("Package", firmware.FirmwareTypeName);
            Assert.Same(version, firmware.GetVersion(3));
            Assert.Equal(31, version.ItemId);
            Assert.Equal("lt1000-3.pkg", version.FileName);
            Assert.Equal("public", version.Visibility);
            Assert.Equal(636000000000000000L, version.TimeStamp);
        }

        [Fact]
        public void NewVersionsWithoutDatabaseIdsCanBothBeAdded()
        {
            Firmware firmware = new Firmware(7, "LT1000", "Locator firmware");
            firmware.AddVersion(new FirmwareVersion(GeneralUtilities.InvalidInt, "LT1000 4", "", 4, "lt1000-4.pkg", ""));
            firmware.AddVersion(new FirmwareVersion(GeneralUtilities.InvalidInt, "LT1000 5", "", 5, "lt1000-5.pkg", ""));

            Assert.Equal(new[] { 4, 5 }, firmware.VersionNumbers.OrderBy(n => n));
        }

        [Fact]
        public void FirmwareCollectionFindsAVersionByItsIdAndByItsNumber()
        {
            Firmware firmware = new Firmware(7, "LT1000", "Locator firmware");
            firmware.AddVersion(new FirmwareVersion(31, "LT1000 3", "", 3, "lt1000-3.pkg", ""));
            FirmwareCollection collection = new FirmwareCollection { firmware };

            Assert.True(collection.ContainsFirmwareVersionById(7, 31));
            Assert.False(collection.ContainsFirmwareVersionById(7, 3));
            Assert.True(collection.ContainsFirmwareVersion(7, 3));
            Assert.False(collection.ContainsFirmwareVersion(7, 31));
        }

        [Fact]
        public void DspVersionsGetThePicVersionsOfTheirProgrammers()
        {
            DataRow row = Row("FirmwareVersionId", 31, "PicFirmwareId", 12, "PicFirmwareVersionId", 40, "PicProgrammerName", "ICD");
            var version = new LocatorDspFirmwareVersion(31, "DSP 3", "", 3, "dsp-3.bin", "");
            using (var adapter = new LocatorDspPicProgramFilesAdapter("Server=127.0.0.1;Database=TaldaVoConnected", 31))
            {
                // The table the stored procedure would return, put where Execute puts it.
                typeof(TaldaVo.Data.Base.ObjectAdapterBase).GetField("m_resultTable", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(adapter, row.Table);
                adapter.AddPicCodeVersions(version);
            }

            Assert.Equal(12, version.GetPicProgrammableFirmwareId(PicProgrammerType.ICD));
            Assert.Equal(40, version.GetPicProgrammableFirmwareVersionId(PicProgrammerType.ICD));
        }

        [Fact]
        public void ResultTitlesCanBeCopied()
        {
            ResultTitle copy = new ResultTitle(3, 12, "Estimated Values").Copy();

            Assert.Equal(12, copy.ListValueResultsId);
            Assert.Equal("Estimated Values", copy.Title);
        }

        /// <summary>The writer's own parameters for one record, as it hands them to its stored procedure.</summary>
        private class SelfCalParameters : SelfCalMeritRecordWriter
        {
            public SelfCalParameters() : base("Server=127.0.0.1;Database=TaldaVoConnected") { }

            public object Value(SelfCalMeritRecord record, string name)
            {
                return GetParameters(new SqlCommand(), record).Single(p => p.ParameterName == name).Value;
            }
        }

        [Fact]
        public void SelfCalMeritListKeepsPeriodsOnACommaDecimalMachine()
        {
            var data = new Dictionary<int, SelfCalMeritData> { { 7, new SelfCalMeritData(7, 8192, 0.5, 1.25) } };
            var record = new SelfCalMeritRecord(GeneralUtilities.InvalidInt, 2, 40, DateTime.UtcNow, 1, 9, "G100", data);
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("7,0.5,1.25", new SelfCalParameters().Value(record, "SelfCalDataList"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
