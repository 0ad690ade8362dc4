-- Schema of the database behind TaldaVoConnectedDatabase (SQL Server, T-SQL): the tables and the usp_*
-- procedures that the adapters, readers and writers of TaldaVo.Data call. Parameter names, result columns
-- and their types follow the code: an adapter filters and maps the columns named here, a writer reads the
-- new id from the first column of the first row (SELECT ... AS Id) and, where it asks for one, the RETURN
-- code (0 = success). Times passed as numbers are GeneralUtilities time stamps (BIGINT).
-- Run once in an empty database (Engineering or Engineering_Test).

-- Types and look-up lists. The names of TestItemType, CommandTargetType, ValidityType, AcquisitionType and
-- FirmwareType rows are parsed into the enums of the same meaning (TestItemVariety, TestCommandTargetType,
-- MeasurementValiditySpecification, MeasurementAcquisitionMethod, FirmwareFileType).
CREATE TABLE HardwareType (HardwareTypeId INT IDENTITY PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL);
CREATE TABLE DeviceType (DeviceTypeId INT IDENTITY PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL);
CREATE TABLE Region (RegionId INT IDENTITY PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Abbreviation NVARCHAR(10) NULL);
CREATE TABLE FirmwareType (FirmwareTypeId INT IDENTITY PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL);
CREATE TABLE PicProgrammer (PicProgrammerId INT IDENTITY PRIMARY KEY, Name NVARCHAR(50) NOT NULL);
CREATE TABLE Frequency (FrequencyId INT IDENTITY PRIMARY KEY, Frequency INT NOT NULL);
CREATE TABLE TestItemType (TestItemTypeId INT IDENTITY PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL);
CREATE TABLE CommandTargetType (CommandTargetTypeId INT IDENTITY PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL);
CREATE TABLE DataStorageOption (DataStorageOptionId INT IDENTITY PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL);
CREATE TABLE AcquisitionType (AcquisitionTypeId INT IDENTITY PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL);
CREATE TABLE ValidityType (ValidityTypeId INT IDENTITY PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL);
CREATE TABLE DataClassification (DataClassificationId INT IDENTITY PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL);
CREATE TABLE DataFormat (DataFormatId INT IDENTITY PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL,
    AssemblyName NVARCHAR(255) NULL, DataType NVARCHAR(255) NULL);

INSERT INTO TestItemType (Name) VALUES ('TestSuite'), ('ProgrammingCommand'), ('SuiteStartupCommand'), ('SuiteShutdownCommand'),
    ('TestStep'), ('StepStartupCommand'), ('StepShutdownCommand'), ('Measurement');
INSERT INTO CommandTargetType (Name) VALUES ('System'), ('SystemDevice'), ('DeviceUnderTest'), ('Programmer');
INSERT INTO ValidityType (Name) VALUES ('RangedValidity'), ('MaxValidity'), ('MinValidity'), ('SingleValidity'), ('FixedList'), ('AnyValue');
INSERT INTO AcquisitionType (Name) VALUES ('Single'), ('Averaged');
INSERT INTO FirmwareType (Name) VALUES ('LocatorPicProgrammerCode'), ('LocatorDspCode'), ('LocatorDspBootloaderCode'),
    ('LocatorPicUsbCompatibleCode'), ('CS1000Package'), ('LT1000Package');
INSERT INTO PicProgrammer (Name) VALUES ('ICD');

-- Hardware: systems, devices and boards, their versions and the known (serial-numbered) units.
CREATE TABLE Hardware (HardwareId INT IDENTITY PRIMARY KEY, HardwareTypeId INT NOT NULL REFERENCES HardwareType,
    Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL,
    DeviceTypeId INT NULL REFERENCES DeviceType, RegionId INT NULL REFERENCES Region, SerialNumberPrefix NVARCHAR(20) NULL);
CREATE TABLE HardwareVersion (HardwareVersionId INT IDENTITY PRIMARY KEY, HardwareId INT NOT NULL REFERENCES Hardware,
    VersionNumber INT NOT NULL, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL,
    GoldHardwareVersionId INT NULL REFERENCES HardwareVersion);
CREATE TABLE DeviceBoard (DeviceVersionId INT NOT NULL REFERENCES HardwareVersion, BoardVersionId INT NOT NULL REFERENCES HardwareVersion,
    PRIMARY KEY (DeviceVersionId, BoardVersionId));
CREATE TABLE KnownHardware (KnownHardwareId INT IDENTITY PRIMARY KEY, HardwareVersionId INT NOT NULL REFERENCES HardwareVersion,
    SerialNumber NVARCHAR(50) NOT NULL, ProductionFirmwareVersionId INT NULL, ProductionFirmwareDate BIGINT NULL,
    CurrentFirmwareVersionId INT NULL, CurrentFirmwareDate BIGINT NULL);

-- Firmware and its versions; the Bootloader*/UsbCompatible* columns are set on DSP code versions only.
CREATE TABLE Firmware (FirmwareId INT IDENTITY PRIMARY KEY, FirmwareTypeId INT NOT NULL REFERENCES FirmwareType,
    Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL);
CREATE TABLE FirmwareVersion (FirmwareVersionId INT IDENTITY PRIMARY KEY, FirmwareId INT NOT NULL REFERENCES Firmware,
    VersionNumber INT NOT NULL, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL,
    FileName NVARCHAR(255) NULL, NetworkFolderPath NVARCHAR(255) NULL, HardwareCompatibility NVARCHAR(255) NULL,
    UserManualName NVARCHAR(255) NULL, VersionInfoFilePdf NVARCHAR(255) NULL, VersionInfoFileRtf NVARCHAR(255) NULL,
    Visibility NVARCHAR(100) NULL, [Date] BIGINT NULL,
    BootloaderFirmwareId INT NULL, BootloaderMainVersionId INT NULL,
    UsbCompatiblePicFirmwareId INT NULL, UsbCompatiblePicFirmwareVersionId INT NULL);
CREATE TABLE PicCodeProgrammer (PicCodeFirmwareId INT NOT NULL REFERENCES Firmware, PicProgrammerId INT NOT NULL REFERENCES PicProgrammer);
CREATE TABLE DspProgrammablePicVersion (DspCodeFirmwareVersionId INT NOT NULL REFERENCES FirmwareVersion,
    PicFirmwareVersionId INT NOT NULL REFERENCES FirmwareVersion, PicProgrammerId INT NOT NULL REFERENCES PicProgrammer);
CREATE TABLE ProgrammableItem (ProgrammableItemId INT IDENTITY PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL,
    FirmwareId INT NOT NULL REFERENCES Firmware);
CREATE TABLE DeviceProgrammableItem (DeviceVersionId INT NOT NULL REFERENCES HardwareVersion,
    ProgrammableItemId INT NOT NULL REFERENCES ProgrammableItem);

-- Reporting systems: companies, their locations and the systems that report from there.
CREATE TABLE Company (CompanyId INT IDENTITY PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL);
CREATE TABLE Location (LocationId INT IDENTITY PRIMARY KEY, CompanyId INT NOT NULL REFERENCES Company,
    StreetAddress1 NVARCHAR(255) NULL, StreetAddress2 NVARCHAR(255) NULL, City NVARCHAR(100) NULL, State NVARCHAR(100) NULL,
    Country NVARCHAR(100) NULL, Description NVARCHAR(255) NULL);
CREATE TABLE ReportingSystem (ReportingSystemId INT IDENTITY PRIMARY KEY, LocationId INT NOT NULL REFERENCES Location,
    SystemSerial NVARCHAR(50) NOT NULL UNIQUE, CreationDate DATETIME NOT NULL, Description NVARCHAR(255) NULL);
CREATE TABLE WebServicesLogin (Id INT IDENTITY PRIMARY KEY, ReportingSystemId INT NOT NULL REFERENCES ReportingSystem,
    UserName NVARCHAR(100) NOT NULL, Password NVARCHAR(100) NOT NULL, UserType NVARCHAR(50) NOT NULL, AssignedToName NVARCHAR(100) NULL);

-- Locators (a locator and an antenna, both known hardware) and their calibration.
CREATE TABLE KnownLocator (LocatorId INT IDENTITY PRIMARY KEY, HardwareVersionId INT NOT NULL REFERENCES HardwareVersion,
    KnownLocatorId INT NOT NULL REFERENCES KnownHardware, KnownAntennaId INT NOT NULL REFERENCES KnownHardware,
    ReportingSystemId INT NOT NULL REFERENCES ReportingSystem);
CREATE TABLE QringSettings (QringSettingsId INT IDENTITY PRIMARY KEY, ReportingSystemId INT NOT NULL REFERENCES ReportingSystem,
    HardwareVersionId INT NOT NULL REFERENCES HardwareVersion, TestTypeId INT NOT NULL, AntennaSwitchPosition INT NOT NULL,
    FrequencyId INT NOT NULL REFERENCES Frequency, OutputLevel INT NOT NULL);
CREATE TABLE SelfCalResult (SelfCalResultId INT IDENTITY PRIMARY KEY, ReportingSystemId INT NOT NULL REFERENCES ReportingSystem,
    KnownHardwareId INT NOT NULL REFERENCES KnownHardware, TimeStamp BIGINT NOT NULL, AntennaSwitchPosition INT NOT NULL);
CREATE TABLE SelfCalResultData (SelfCalResultId INT NOT NULL REFERENCES SelfCalResult, FrequencyId INT NOT NULL REFERENCES Frequency,
    MeritTarget0 FLOAT NOT NULL, MeritTarget1 FLOAT NOT NULL);
CREATE TABLE LocatorCalibrationResult (LocatorCalibrationResultId INT IDENTITY PRIMARY KEY,
    ReportingSystemId INT NOT NULL REFERENCES ReportingSystem, CalibratorSoftwareVersion NVARCHAR(50) NOT NULL,
    KnownLocatorId INT NOT NULL REFERENCES KnownHardware, TimeStamp BIGINT NOT NULL, Result BIT NOT NULL, AntennaSwitchPosition INT NOT NULL);
CREATE TABLE LocatorCalibrationData (LocatorCalibrationResultId INT NOT NULL REFERENCES LocatorCalibrationResult,
    FrequencyId INT NOT NULL REFERENCES Frequency, Attenuated BIT NOT NULL, ChannelNumber INT NOT NULL, ChannelValue FLOAT NOT NULL);
CREATE TABLE CalibrationCoefficientLimits (Id INT IDENTITY PRIMARY KEY, HardwareVersionId INT NOT NULL REFERENCES HardwareVersion,
    ChannelNumber INT NOT NULL, MinimumRealCoefficient FLOAT NOT NULL, MaximumRealCoefficient FLOAT NOT NULL,
    AttenuatedMinimumRealCoefficient FLOAT NOT NULL, AttenuatedMaximumRealCoefficient FLOAT NOT NULL);
CREATE TABLE CalibrationErrorLimits (Id INT IDENTITY PRIMARY KEY, HardwareVersionId INT NOT NULL REFERENCES HardwareVersion,
    FrequencyId INT NOT NULL REFERENCES Frequency, BackgroundNoise INT NOT NULL, MaximumBallError FLOAT NOT NULL, MaximumGradientError FLOAT NOT NULL);

-- Test suites: versions for device and board versions, steps, commands, measurements and their expected results.
CREATE TABLE TestSuite (TestSuiteId INT IDENTITY PRIMARY KEY, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL,
    TestItemTypeId INT NOT NULL REFERENCES TestItemType);
CREATE TABLE TestSuiteVersion (TestSuiteVersionId INT IDENTITY PRIMARY KEY, TestSuiteId INT NOT NULL REFERENCES TestSuite,
    VersionNumber INT NOT NULL, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL);
CREATE TABLE TestSuiteDevice (TestSuiteVersionId INT NOT NULL REFERENCES TestSuiteVersion, DeviceVersionId INT NOT NULL REFERENCES HardwareVersion);
CREATE TABLE TestSuiteBoard (TestSuiteVersionId INT NOT NULL REFERENCES TestSuiteVersion, BoardVersionId INT NOT NULL REFERENCES HardwareVersion);
CREATE TABLE TestStep (TestStepId INT IDENTITY PRIMARY KEY, TestSuiteVersionId INT NOT NULL REFERENCES TestSuiteVersion,
    StepNumber INT NOT NULL, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL, ContinueOnFail BIT NOT NULL DEFAULT 0,
    TestItemTypeId INT NOT NULL REFERENCES TestItemType);
CREATE TABLE TestCommand (CommandId INT IDENTITY PRIMARY KEY, TestSuiteVersionId INT NOT NULL REFERENCES TestSuiteVersion,
    StepId INT NULL REFERENCES TestStep, CommandNumber INT NOT NULL, Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL,
    TargetName NVARCHAR(100) NULL, TargetCommandName NVARCHAR(100) NULL, ParameterString NVARCHAR(1000) NULL,
    ContinueOnFail BIT NOT NULL DEFAULT 0, ExecuteOnFail BIT NOT NULL DEFAULT 0,
    TestItemTypeId INT NOT NULL REFERENCES TestItemType, CommandTargetTypeId INT NOT NULL REFERENCES CommandTargetType,
    DataStorageOptionId INT NULL REFERENCES DataStorageOption, ProgrammableItemId INT NULL REFERENCES ProgrammableItem,
    AcquisitionTypeId INT NULL REFERENCES AcquisitionType, AveragedNumberOfSamples INT NULL);
CREATE TABLE ParameterValidity (ValidityId INT IDENTITY PRIMARY KEY, ValidityTypeId INT NOT NULL REFERENCES ValidityType,
    RangedValidityMin REAL NULL, RangedValidityMax REAL NULL, SingleValidityValue NVARCHAR(255) NULL, FixedListValidityValue NVARCHAR(1000) NULL);
CREATE TABLE ExpectedResult (ExpectedResultId INT IDENTITY PRIMARY KEY, CommandId INT NOT NULL REFERENCES TestCommand,
    Name NVARCHAR(100) NOT NULL, Description NVARCHAR(255) NULL, ListNumberOfValues INT NOT NULL DEFAULT 1,
    ListNumberOfValuesExact BIT NOT NULL DEFAULT 1, ValidityId INT NOT NULL REFERENCES ParameterValidity,
    DataClassificationId INT NOT NULL REFERENCES DataClassification, DataFormatId INT NOT NULL REFERENCES DataFormat);

-- Test results.
CREATE TABLE TestSuiteResult (TestSuiteResultsId INT IDENTITY PRIMARY KEY, TestSuiteVersionId INT NOT NULL REFERENCES TestSuiteVersion,
    KnownHardwareSerialNumber NVARCHAR(50) NOT NULL, ReportingSystemId INT NOT NULL REFERENCES ReportingSystem,
    TestApplicationVersionId INT NOT NULL, TestResult NVARCHAR(50) NOT NULL, StartTime DATETIME NOT NULL, EndTime DATETIME NOT NULL,
    Message NVARCHAR(MAX) NULL);
CREATE TABLE CommandResult (TestCommandResultsId INT IDENTITY PRIMARY KEY, TestSuiteResultsId INT NOT NULL REFERENCES TestSuiteResult,
    TestCommandId INT NOT NULL REFERENCES TestCommand, TestResult NVARCHAR(50) NOT NULL, StartTime DATETIME NOT NULL, EndTime DATETIME NOT NULL,
    Message NVARCHAR(MAX) NULL);
CREATE TABLE SingleListResult (ListValueResultsId INT IDENTITY PRIMARY KEY, TestCommandResultsId INT NOT NULL REFERENCES CommandResult,
    ExpectedResultsId INT NOT NULL REFERENCES ExpectedResult, Value NVARCHAR(255) NULL, ItemNumber INT NOT NULL);
CREATE TABLE ResultTitle (ResultTitleId INT IDENTITY PRIMARY KEY, ListValueResultsId INT NOT NULL REFERENCES SingleListResult,
    Title NVARCHAR(255) NOT NULL);

-- QC functional tests of locators.
CREATE TABLE QcFunctionalTestSuite (Id INT IDENTITY PRIMARY KEY, Inspector NVARCHAR(100) NOT NULL, LocatorSerial NVARCHAR(50) NOT NULL,
    TestDate DATETIME NOT NULL DEFAULT GETDATE(), Notes NVARCHAR(MAX) NULL);
CREATE TABLE QcFunctionalTest (Id INT IDENTITY PRIMARY KEY, QcFunctionalTestSuiteId INT NOT NULL REFERENCES QcFunctionalTestSuite,
    DepthMin_mm INT NULL, DepthMax_mm INT NULL, RotationalVariance_mm INT NULL, SignalStrength INT NULL, Frequency NVARCHAR(50) NULL,
    DepthCheckFailed INT NULL, RotationalVarCheckFailed INT NULL, SignalStrCheckFailed INT NULL);
GO

-- Splits a comma list into its items, numbered from 1 in order.
CREATE FUNCTION dbo.ufn_SplitList (@List NVARCHAR(MAX))
RETURNS @Items TABLE (Position INT PRIMARY KEY, Value NVARCHAR(100))
AS
BEGIN
    DECLARE @Position INT = 1, @Start INT = 1, @Comma INT = CHARINDEX(',', @List);
    WHILE LEN(@List) > 0 AND @Start <= LEN(@List) + 1
    BEGIN
        IF @Comma = 0 SET @Comma = LEN(@List) + 1;
        INSERT INTO @Items VALUES (@Position, LTRIM(RTRIM(SUBSTRING(@List, @Start, @Comma - @Start))));
        SELECT @Position = @Position + 1, @Start = @Comma + 1, @Comma = CHARINDEX(',', @List, @Comma + 1);
    END
    RETURN;
END
GO

-- Hardware --------------------------------------------------------------------------------------------------
CREATE PROCEDURE usp_GetHardwareTypes AS
    SELECT HardwareTypeId, Name AS HardwareTypeName, Description AS HardwareTypeDescription FROM HardwareType;
GO
CREATE PROCEDURE usp_GetHardware AS
    SELECT h.HardwareId, h.Name AS HardwareName, h.Description AS HardwareDescription,
           t.HardwareTypeId, t.Name AS HardwareTypeName, t.Description AS HardwareTypeDescription
    FROM Hardware h JOIN HardwareType t ON t.HardwareTypeId = h.HardwareTypeId;
GO
CREATE PROCEDURE usp_CreateHardware @HardwareTypeId INT, @Name NVARCHAR(100), @Description NVARCHAR(255) AS
    INSERT INTO Hardware (HardwareTypeId, Name, Description) VALUES (@HardwareTypeId, @Name, @Description);
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
GO
CREATE PROCEDURE usp_GetHardwareVersions AS
    SELECT v.HardwareId, v.HardwareVersionId, v.Name AS HardwareVersionName, v.Description AS HardwareVersionDescription,
           v.VersionNumber AS HardwareVersionNumber
    FROM HardwareVersion v;
GO
CREATE PROCEDURE usp_CreateHardwareVersion @HardwareId INT, @VersionNumber INT, @Name NVARCHAR(100), @Description NVARCHAR(255) AS
    INSERT INTO HardwareVersion (HardwareId, VersionNumber, Name, Description) VALUES (@HardwareId, @VersionNumber, @Name, @Description);
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
GO
-- Devices with each of their versions (one row per version).
CREATE PROCEDURE usp_GetDeviceVersions AS
    SELECT h.HardwareId, h.Name AS HardwareName, h.Description AS HardwareDescription, h.SerialNumberPrefix,
           t.HardwareTypeId, t.Name AS HardwareTypeName, t.Description AS HardwareTypeDescription,
           d.DeviceTypeId, d.Name AS DeviceTypeName, d.Description AS DeviceTypeDescription,
           r.RegionId, r.Name AS RegionName, r.Abbreviation AS RegionAbbreviation,
           v.HardwareVersionId, v.Name AS HardwareVersionName, v.Description AS HardwareVersionDescription,
           v.VersionNumber AS HardwareVersionNumber
    FROM Hardware h JOIN HardwareType t ON t.HardwareTypeId = h.HardwareTypeId
         JOIN DeviceType d ON d.DeviceTypeId = h.DeviceTypeId
         LEFT JOIN Region r ON r.RegionId = h.RegionId
         LEFT JOIN HardwareVersion v ON v.HardwareId = h.HardwareId;
GO
-- The boards (and board versions) of every version of a device.
CREATE PROCEDURE usp_GetDeviceBoards @DeviceId INT AS
    SELECT db.DeviceVersionId, b.HardwareId, b.Name AS HardwareName, b.Description AS HardwareDescription,
           t.HardwareTypeId, t.Name AS HardwareTypeName, t.Description AS HardwareTypeDescription,
           bv.HardwareVersionId, bv.Name AS HardwareVersionName, bv.Description AS HardwareVersionDescription,
           bv.VersionNumber AS HardwareVersionNumber
    FROM DeviceBoard db JOIN HardwareVersion dv ON dv.HardwareVersionId = db.DeviceVersionId
         JOIN HardwareVersion bv ON bv.HardwareVersionId = db.BoardVersionId
         JOIN Hardware b ON b.HardwareId = bv.HardwareId
         JOIN HardwareType t ON t.HardwareTypeId = b.HardwareTypeId
    WHERE dv.HardwareId = @DeviceId;
GO
CREATE PROCEDURE usp_GetBoardVersionDevices @BoardVersionId INT AS
    SELECT DeviceVersionId FROM DeviceBoard WHERE BoardVersionId = @BoardVersionId;
GO
-- The programmable items (with their firmware) of every version of a device.
CREATE PROCEDURE usp_GetDeviceProgrammableItems @DeviceId INT AS
    SELECT dp.DeviceVersionId, p.ProgrammableItemId, p.Name AS ProgrammableItemName, p.Description AS ProgrammableItemDescription,
           f.FirmwareId, f.Name AS FirmwareName, f.Description AS FirmwareDescription,
           ft.FirmwareTypeId, ft.Name AS FirmwareTypeName, ft.Description AS FirmwareTypeDescription
    FROM DeviceProgrammableItem dp JOIN HardwareVersion dv ON dv.HardwareVersionId = dp.DeviceVersionId
         JOIN ProgrammableItem p ON p.ProgrammableItemId = dp.ProgrammableItemId
         JOIN Firmware f ON f.FirmwareId = p.FirmwareId
         JOIN FirmwareType ft ON ft.FirmwareTypeId = f.FirmwareTypeId
    WHERE dv.HardwareId = @DeviceId;
GO
-- -1 (or NULL for the serial) leaves a filter out.
CREATE PROCEDURE usp_GetKnownHardware @KnownHardwareId INT, @HardwareVersionId INT, @SerialNumber NVARCHAR(50) AS
    SELECT KnownHardwareId AS Id, HardwareVersionId, SerialNumber FROM KnownHardware
    WHERE (@KnownHardwareId = -1 OR KnownHardwareId = @KnownHardwareId)
      AND (@HardwareVersionId = -1 OR HardwareVersionId = @HardwareVersionId)
      AND (@SerialNumber IS NULL OR SerialNumber = @SerialNumber);
GO
-- Returns the id of the unit with this serial and version, adding it when it is new.
CREATE PROCEDURE usp_CreateKnownHardware @HardwareVersionId INT, @SerialNumber NVARCHAR(50) AS
    DECLARE @Id INT = (SELECT TOP 1 KnownHardwareId FROM KnownHardware
                       WHERE SerialNumber = @SerialNumber AND HardwareVersionId = @HardwareVersionId);
    IF @Id IS NULL
    BEGIN
        INSERT INTO KnownHardware (HardwareVersionId, SerialNumber) VALUES (@HardwareVersionId, @SerialNumber);
        SET @Id = CAST(SCOPE_IDENTITY() AS INT);
    END
    SELECT @Id AS Id;
GO
CREATE PROCEDURE usp_UpdateKnownHardwareFirmwareVersion @KnownHardwareId INT, @ProductionFirmwareVersionId INT,
    @ProductionFirmwareDate BIGINT, @CurrentFirmwareVersionId INT, @CurrentFirmwareDate BIGINT AS
    UPDATE KnownHardware SET ProductionFirmwareVersionId = @ProductionFirmwareVersionId, ProductionFirmwareDate = @ProductionFirmwareDate,
           CurrentFirmwareVersionId = @CurrentFirmwareVersionId, CurrentFirmwareDate = @CurrentFirmwareDate
    WHERE KnownHardwareId = @KnownHardwareId;
    SELECT @KnownHardwareId AS Id;
GO

-- Firmware --------------------------------------------------------------------------------------------------
-- Every firmware with each of its versions (one row per version).
CREATE PROCEDURE usp_GetFirmwareVersions AS
    SELECT f.FirmwareId, f.Name AS FirmwareName, f.Description AS FirmwareDescription,
           t.FirmwareTypeId, t.Name AS FirmwareTypeName, t.Description AS FirmwareTypeDescription,
           v.FirmwareVersionId, v.Name AS FirmwareVersionName, v.Description AS FirmwareVersionDescription,
           v.VersionNumber AS FirmwareVersionNumber, v.FileName, v.NetworkFolderPath, v.HardwareCompatibility,
           v.UserManualName, v.VersionInfoFilePdf, v.VersionInfoFileRtf, v.Visibility, v.[Date]
    FROM Firmware f JOIN FirmwareType t ON t.FirmwareTypeId = f.FirmwareTypeId
         JOIN FirmwareVersion v ON v.FirmwareId = f.FirmwareId;
GO
-- Adds the version, or updates it when @FirmwareVersionId names an existing one; the firmware's type is set too.
CREATE PROCEDURE usp_CreateFirmwareVersion @FirmwareVersionId INT, @FirmwareId INT, @FirmwareTypeId INT, @VersionNumber INT,
    @Name NVARCHAR(100), @FileName NVARCHAR(255), @NetworkFolderPath NVARCHAR(255), @UserManualName NVARCHAR(255),
    @VersionInfoFilePdf NVARCHAR(255), @VersionInfoFileRtf NVARCHAR(255), @Visibility NVARCHAR(100), @Date BIGINT AS
    UPDATE Firmware SET FirmwareTypeId = @FirmwareTypeId WHERE FirmwareId = @FirmwareId;
    IF EXISTS (SELECT 1 FROM FirmwareVersion WHERE FirmwareVersionId = @FirmwareVersionId)
    BEGIN
        UPDATE FirmwareVersion SET FirmwareId = @FirmwareId, VersionNumber = @VersionNumber, Name = @Name, FileName = @FileName,
               NetworkFolderPath = @NetworkFolderPath, UserManualName = @UserManualName, VersionInfoFilePdf = @VersionInfoFilePdf,
               VersionInfoFileRtf = @VersionInfoFileRtf, Visibility = @Visibility, [Date] = @Date
        WHERE FirmwareVersionId = @FirmwareVersionId;
        SELECT @FirmwareVersionId AS Id;
    END
    ELSE
    BEGIN
        INSERT INTO FirmwareVersion (FirmwareId, VersionNumber, Name, FileName, NetworkFolderPath, UserManualName,
               VersionInfoFilePdf, VersionInfoFileRtf, Visibility, [Date])
        VALUES (@FirmwareId, @VersionNumber, @Name, @FileName, @NetworkFolderPath, @UserManualName,
               @VersionInfoFilePdf, @VersionInfoFileRtf, @Visibility, @Date);
        SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
    END
GO
CREATE PROCEDURE usp_GetLocatorDspCodeVersions @DspCodeFirmwareId INT AS
    SELECT v.FirmwareVersionId, v.Name AS FirmwareVersionName, v.Description AS FirmwareVersionDescription,
           v.VersionNumber AS FirmwareVersionNumber, v.FileName, v.NetworkFolderPath, v.HardwareCompatibility,
           v.UserManualName, v.VersionInfoFilePdf, v.VersionInfoFileRtf, v.Visibility, v.[Date],
           v.BootloaderFirmwareId, v.BootloaderMainVersionId, v.UsbCompatiblePicFirmwareId, v.UsbCompatiblePicFirmwareVersionId
    FROM FirmwareVersion v WHERE v.FirmwareId = @DspCodeFirmwareId;
GO
CREATE PROCEDURE usp_GetDspProgrammablePicVersions @DspCodeFirmwareVersionId INT AS
    SELECT d.DspCodeFirmwareVersionId AS FirmwareVersionId, v.FirmwareId AS PicFirmwareId, d.PicFirmwareVersionId, p.Name AS PicProgrammerName
    FROM DspProgrammablePicVersion d JOIN PicProgrammer p ON p.PicProgrammerId = d.PicProgrammerId
    JOIN FirmwareVersion v ON v.FirmwareVersionId = d.PicFirmwareVersionId
    WHERE d.DspCodeFirmwareVersionId = @DspCodeFirmwareVersionId;
GO
CREATE PROCEDURE usp_GetPicCodeProgrammers @PicCodeFirmwareId INT AS
    SELECT p.Name AS PicProgrammerName
    FROM PicCodeProgrammer c JOIN PicProgrammer p ON p.PicProgrammerId = c.PicProgrammerId
    WHERE c.PicCodeFirmwareId = @PicCodeFirmwareId;
GO

-- Reporting systems -----------------------------------------------------------------------------------------
CREATE PROCEDURE usp_GetCompanies AS
    SELECT CompanyId, Name AS CompanyName, Description AS CompanyDescription FROM Company;
GO
CREATE PROCEDURE usp_CreateCompany @Name NVARCHAR(100), @Description NVARCHAR(255) AS
    INSERT INTO Company (Name, Description) VALUES (@Name, @Description);
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
GO
CREATE PROCEDURE usp_GetLocations AS
    SELECT l.LocationId, l.Description AS LocationDescription, l.StreetAddress1, l.StreetAddress2, l.City, l.State, l.Country,
           c.CompanyId, c.Name AS CompanyName, c.Description AS CompanyDescription
    FROM Location l JOIN Company c ON c.CompanyId = l.CompanyId;
GO
CREATE PROCEDURE usp_CreateLocation @CompanyId INT, @StreetAddress1 NVARCHAR(255), @StreetAddress2 NVARCHAR(255), @City NVARCHAR(100),
    @State NVARCHAR(100), @Country NVARCHAR(100), @Description NVARCHAR(255) AS
    INSERT INTO Location (CompanyId, StreetAddress1, StreetAddress2, City, State, Country, Description)
    VALUES (@CompanyId, @StreetAddress1, @StreetAddress2, @City, @State, @Country, @Description);
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
GO
CREATE PROCEDURE usp_GetReportingSystems AS
    SELECT r.ReportingSystemId, r.SystemSerial, r.CreationDate, r.Description,
           l.LocationId, l.Description AS LocationDescription, l.StreetAddress1, l.StreetAddress2, l.City, l.State, l.Country,
           c.CompanyId, c.Name AS CompanyName, c.Description AS CompanyDescription
    FROM ReportingSystem r JOIN Location l ON l.LocationId = r.LocationId JOIN Company c ON c.CompanyId = l.CompanyId;
GO
CREATE PROCEDURE usp_GetReportingSystem @SystemSerial NVARCHAR(50) AS
    SELECT r.ReportingSystemId, r.SystemSerial, r.CreationDate, r.Description,
           l.LocationId, l.Description AS LocationDescription, l.StreetAddress1, l.StreetAddress2, l.City, l.State, l.Country,
           c.CompanyId, c.Name AS CompanyName, c.Description AS CompanyDescription
    FROM ReportingSystem r JOIN Location l ON l.LocationId = r.LocationId JOIN Company c ON c.CompanyId = l.CompanyId
    WHERE r.SystemSerial = @SystemSerial;
GO
CREATE PROCEDURE usp_CreateReportingSystem @LocationId INT, @SystemSerial NVARCHAR(50), @CreationDate DATETIME, @Description NVARCHAR(255) AS
    INSERT INTO ReportingSystem (LocationId, SystemSerial, CreationDate, Description) VALUES (@LocationId, @SystemSerial, @CreationDate, @Description);
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
GO
CREATE PROCEDURE usp_GetWebServicesLogins AS
    SELECT Id, ReportingSystemId, UserName, Password, UserType, AssignedToName FROM WebServicesLogin;
GO
CREATE PROCEDURE usp_GetRegions AS
    SELECT RegionId, Name AS RegionName, Abbreviation AS RegionAbbreviation FROM Region;
GO

-- Locators and calibration ----------------------------------------------------------------------------------
CREATE PROCEDURE usp_GetKnownLocatorBySerial @LocatorSerial NVARCHAR(50) AS
    SELECT TOP 1 k.LocatorId, k.HardwareVersionId, v.Name AS HardwareVersionName, ISNULL(v.GoldHardwareVersionId, -1) AS GoldHardwareVersionId,
           k.KnownLocatorId, l.HardwareVersionId AS LocatorVersionId, l.SerialNumber AS LocatorSerial,
           k.KnownAntennaId, a.HardwareVersionId AS AntennaVersionId, a.SerialNumber AS AntennaSerial, k.ReportingSystemId
    FROM KnownLocator k JOIN HardwareVersion v ON v.HardwareVersionId = k.HardwareVersionId
         JOIN KnownHardware l ON l.KnownHardwareId = k.KnownLocatorId
         JOIN KnownHardware a ON a.KnownHardwareId = k.KnownAntennaId
    WHERE l.SerialNumber = @LocatorSerial
    ORDER BY k.LocatorId DESC;
GO
CREATE PROCEDURE usp_CreateKnownLocator @HardwareVersionId INT, @KnownLocatorId INT, @KnownAntennaId INT, @ReportingSystemId INT AS
    INSERT INTO KnownLocator (HardwareVersionId, KnownLocatorId, KnownAntennaId, ReportingSystemId)
    VALUES (@HardwareVersionId, @KnownLocatorId, @KnownAntennaId, @ReportingSystemId);
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
GO
CREATE PROCEDURE usp_GetQringSettings @ReportingSystemId INT, @HardwareVersionId INT, @TestTypeId INT, @AntennaSwitchPosition INT AS
    SELECT q.QringSettingsId, q.ReportingSystemId, q.HardwareVersionId, q.TestTypeId, q.FrequencyId, f.Frequency, q.OutputLevel
    FROM QringSettings q JOIN Frequency f ON f.FrequencyId = q.FrequencyId
    WHERE q.ReportingSystemId = @ReportingSystemId AND q.HardwareVersionId = @HardwareVersionId
      AND q.TestTypeId = @TestTypeId AND q.AntennaSwitchPosition = @AntennaSwitchPosition;
GO
-- The latest self-calibration at this reporting system and switch position of a unit of the gold version, one
-- row per frequency.
CREATE PROCEDURE usp_GetLastSelfCalMeritValues @ReportingSystemId INT, @GoldHardwareVersionId INT, @AntennaSwitchPosition INT AS
    DECLARE @Id INT = (SELECT TOP 1 s.SelfCalResultId FROM SelfCalResult s JOIN KnownHardware k ON k.KnownHardwareId = s.KnownHardwareId
                       WHERE s.ReportingSystemId = @ReportingSystemId AND k.HardwareVersionId = @GoldHardwareVersionId
                         AND s.AntennaSwitchPosition = @AntennaSwitchPosition
                       ORDER BY s.TimeStamp DESC, s.SelfCalResultId DESC);
    SELECT s.SelfCalResultId, s.ReportingSystemId, s.KnownHardwareId, k.HardwareVersionId AS GoldHardwareVersionId, k.SerialNumber,
           s.TimeStamp, s.AntennaSwitchPosition, d.FrequencyId, f.Frequency, d.MeritTarget0, d.MeritTarget1
    FROM SelfCalResult s JOIN KnownHardware k ON k.KnownHardwareId = s.KnownHardwareId
         JOIN SelfCalResultData d ON d.SelfCalResultId = s.SelfCalResultId
         JOIN Frequency f ON f.FrequencyId = d.FrequencyId
    WHERE s.SelfCalResultId = @Id;
GO
-- @SelfCalDataList holds "frequency id,merit target 0,merit target 1" triples. RETURN 1: the list is not whole triples.
CREATE PROCEDURE usp_CreateSelfCalResult @ReportingSystemId INT, @KnownHardwareId INT, @TimeStamp BIGINT, @AntennaSwitchPosition INT,
    @SelfCalDataList NVARCHAR(MAX) AS
    DECLARE @Items TABLE (Position INT PRIMARY KEY, Value NVARCHAR(100));
    INSERT INTO @Items SELECT Position, Value FROM dbo.ufn_SplitList(@SelfCalDataList);
    IF (SELECT COUNT(*) FROM @Items) % 3 <> 0 RETURN 1;
    INSERT INTO SelfCalResult (ReportingSystemId, KnownHardwareId, TimeStamp, AntennaSwitchPosition)
    VALUES (@ReportingSystemId, @KnownHardwareId, @TimeStamp, @AntennaSwitchPosition);
    DECLARE @Id INT = CAST(SCOPE_IDENTITY() AS INT);
    INSERT INTO SelfCalResultData (SelfCalResultId, FrequencyId, MeritTarget0, MeritTarget1)
    SELECT @Id, CAST(f.Value AS INT), CAST(m0.Value AS FLOAT), CAST(m1.Value AS FLOAT)
    FROM @Items f JOIN @Items m0 ON m0.Position = f.Position + 1 JOIN @Items m1 ON m1.Position = f.Position + 2
    WHERE f.Position % 3 = 1;
    SELECT @Id AS Id;
    RETURN 0;
GO
-- @CalDataList holds "frequency id,attenuated (True/False),channel number,channel value" quadruples.
-- RETURN 1: the list is not whole quadruples.
CREATE PROCEDURE usp_CreateCalibrationResult @ReportingSystemId INT, @CalibratorSoftwareVersion NVARCHAR(50), @KnownLocatorId INT,
    @TimeStamp BIGINT, @Result BIT, @AntennaSwitchPosition INT, @CalDataList NVARCHAR(MAX) AS
    DECLARE @Items TABLE (Position INT PRIMARY KEY, Value NVARCHAR(100));
    INSERT INTO @Items SELECT Position, Value FROM dbo.ufn_SplitList(@CalDataList);
    IF (SELECT COUNT(*) FROM @Items) % 4 <> 0 RETURN 1;
    INSERT INTO LocatorCalibrationResult (ReportingSystemId, CalibratorSoftwareVersion, KnownLocatorId, TimeStamp, Result, AntennaSwitchPosition)
    VALUES (@ReportingSystemId, @CalibratorSoftwareVersion, @KnownLocatorId, @TimeStamp, @Result, @AntennaSwitchPosition);
    DECLARE @Id INT = CAST(SCOPE_IDENTITY() AS INT);
    INSERT INTO LocatorCalibrationData (LocatorCalibrationResultId, FrequencyId, Attenuated, ChannelNumber, ChannelValue)
    SELECT @Id, CAST(f.Value AS INT), CASE WHEN a.Value = 'True' THEN 1 ELSE 0 END, CAST(c.Value AS INT), CAST(v.Value AS FLOAT)
    FROM @Items f JOIN @Items a ON a.Position = f.Position + 1 JOIN @Items c ON c.Position = f.Position + 2
         JOIN @Items v ON v.Position = f.Position + 3
    WHERE f.Position % 4 = 1;
    SELECT @Id AS Id;
    RETURN 0;
GO
-- The channel values of the latest passing calibration of the locator at this frequency.
CREATE PROCEDURE usp_GetLocatorCalibrationMatrix @SerialNumber NVARCHAR(50), @Frequency INT AS
    SELECT f.Frequency, d.ChannelNumber, d.ChannelValue
    FROM LocatorCalibrationData d JOIN Frequency f ON f.FrequencyId = d.FrequencyId
    WHERE f.Frequency = @Frequency AND d.LocatorCalibrationResultId =
        (SELECT TOP 1 r.LocatorCalibrationResultId FROM LocatorCalibrationResult r JOIN KnownHardware k ON k.KnownHardwareId = r.KnownLocatorId
         WHERE k.SerialNumber = @SerialNumber AND r.Result = 1 ORDER BY r.TimeStamp DESC, r.LocatorCalibrationResultId DESC)
    ORDER BY d.ChannelNumber;
GO
CREATE PROCEDURE usp_GetLocatorCalibrationCertificate @SerialNumber NVARCHAR(50) AS
    SELECT TOP 1 r.LocatorCalibrationResultId, r.ReportingSystemId, k.SerialNumber, v.Name, r.CalibratorSoftwareVersion, r.TimeStamp, r.Result
    FROM LocatorCalibrationResult r JOIN KnownHardware k ON k.KnownHardwareId = r.KnownLocatorId
         JOIN HardwareVersion v ON v.HardwareVersionId = k.HardwareVersionId
    WHERE k.SerialNumber = @SerialNumber
    ORDER BY r.TimeStamp DESC, r.LocatorCalibrationResultId DESC;
GO
CREATE PROCEDURE usp_GetLocatorCalibrationCoefficientLimits @HardwareVersionId INT AS
    SELECT Id, ChannelNumber, MinimumRealCoefficient, MaximumRealCoefficient, AttenuatedMinimumRealCoefficient, AttenuatedMaximumRealCoefficient
    FROM CalibrationCoefficientLimits WHERE HardwareVersionId = @HardwareVersionId;
GO
CREATE PROCEDURE usp_GetLocatorCalibrationErrorLimits @HardwareVersionId INT AS
    SELECT Id, FrequencyId, BackgroundNoise, MaximumBallError, MaximumGradientError
    FROM CalibrationErrorLimits WHERE HardwareVersionId = @HardwareVersionId;
GO

-- Test suites -----------------------------------------------------------------------------------------------
CREATE PROCEDURE usp_GetTestSuiteVersions AS
    SELECT s.TestSuiteId, s.TestSuiteId AS TestItemId, s.Name AS TestSuiteName, s.Description AS TestSuiteDescription,
           t.TestItemTypeId, t.Name AS TestItemTypeName, t.Description AS TestItemTypeDescription,
           v.TestSuiteVersionId, v.Name AS TestSuiteVersionName, v.Description AS TestSuiteVersionDescription,
           v.VersionNumber AS TestSuiteVersionNumber, v.VersionNumber
    FROM TestSuite s JOIN TestItemType t ON t.TestItemTypeId = s.TestItemTypeId
         JOIN TestSuiteVersion v ON v.TestSuiteId = s.TestSuiteId;
GO
CREATE PROCEDURE usp_GetTestSuiteDevices AS
    SELECT d.DeviceVersionId, s.TestSuiteId, s.Name AS TestSuiteName, s.Description AS TestSuiteDescription,
           t.TestItemTypeId, t.Name AS TestItemTypeName, t.Description AS TestItemTypeDescription,
           v.TestSuiteVersionId, v.Name AS TestSuiteVersionName, v.Description AS TestSuiteVersionDescription,
           v.VersionNumber AS TestSuiteVersionNumber
    FROM TestSuiteDevice d JOIN TestSuiteVersion v ON v.TestSuiteVersionId = d.TestSuiteVersionId
         JOIN TestSuite s ON s.TestSuiteId = v.TestSuiteId JOIN TestItemType t ON t.TestItemTypeId = s.TestItemTypeId;
GO
CREATE PROCEDURE usp_GetTestSuiteBoards AS
    SELECT TestSuiteVersionId, BoardVersionId FROM TestSuiteBoard;
GO
CREATE PROCEDURE usp_GetTestSteps @TestSuiteVersionId INT AS
    SELECT s.TestStepId, s.Name AS TestStepName, s.Description AS TestStepDescription, s.StepNumber, s.ContinueOnFail,
           t.TestItemTypeId, t.Name AS TestItemTypeName, t.Description AS TestItemTypeDescription
    FROM TestStep s JOIN TestItemType t ON t.TestItemTypeId = s.TestItemTypeId
    WHERE s.TestSuiteVersionId = @TestSuiteVersionId
    ORDER BY s.StepNumber;
GO
CREATE PROCEDURE usp_GetTestSuiteCommands @TestSuiteVersionId INT AS
    SELECT c.CommandId, c.Name AS CommandName, c.Description AS CommandDescription, c.CommandNumber, c.TargetName,
           c.TargetCommandName, c.ParameterString, c.ContinueOnFail,
           t.TestItemTypeId, t.Name AS TestItemTypeName, t.Description AS TestItemTypeDescription,
           ct.CommandTargetTypeId, ct.Name AS CommandTargetTypeName, ct.Description AS CommandTargetTypeDescription,
           ds.DataStorageOptionId, ds.Name AS DataStorageOptionName, ds.Description AS DataStorageOptionDescription
    FROM TestCommand c JOIN TestItemType t ON t.TestItemTypeId = c.TestItemTypeId
         JOIN CommandTargetType ct ON ct.CommandTargetTypeId = c.CommandTargetTypeId
         LEFT JOIN DataStorageOption ds ON ds.DataStorageOptionId = c.DataStorageOptionId
    WHERE c.TestSuiteVersionId = @TestSuiteVersionId
    ORDER BY c.CommandNumber;
GO
CREATE PROCEDURE usp_GetProgrammerCommands AS
    SELECT c.CommandId, p.ProgrammableItemId, p.Name AS ProgrammableItemName, p.Description AS ProgrammableItemDescription
    FROM TestCommand c JOIN ProgrammableItem p ON p.ProgrammableItemId = c.ProgrammableItemId;
GO
CREATE PROCEDURE usp_GetTestShutdownCommands AS
    SELECT c.CommandId, c.ExecuteOnFail
    FROM TestCommand c JOIN TestItemType t ON t.TestItemTypeId = c.TestItemTypeId
    WHERE t.Name IN ('SuiteShutdownCommand', 'StepShutdownCommand');
GO
CREATE PROCEDURE usp_GetTestStepCommands AS
    SELECT CommandId, StepId FROM TestCommand WHERE StepId IS NOT NULL;
GO
-- One row per expected result of each measurement command.
CREATE PROCEDURE usp_GetTestMeasurements AS
    SELECT c.CommandId, c.StepId, c.AveragedNumberOfSamples,
           a.AcquisitionTypeId, a.Name AS AcquisitionTypeName, a.Description AS AcquisitionTypeDescription,
           e.ExpectedResultId, e.Name AS ExpectedResultName, e.Description AS ExpectedResultDescription,
           e.ListNumberOfValues, e.ListNumberOfValuesExact,
           p.ValidityId, vt.ValidityTypeId, vt.Name AS ValidityTypeName, vt.Description AS ValidityTypeDescription,
           p.RangedValidityMin, p.RangedValidityMax, p.SingleValidityValue, p.FixedListValidityValue,
           dc.DataClassificationId, dc.Name AS DataClassificationName, dc.Description AS DataClassificationDescription,
           df.DataFormatId, df.Name AS DataFormatName, df.Description AS DataFormatDescription,
           df.AssemblyName AS DataFormatAssembly, df.DataType AS DataFormatDataType
    FROM TestCommand c JOIN AcquisitionType a ON a.AcquisitionTypeId = c.AcquisitionTypeId
         JOIN ExpectedResult e ON e.CommandId = c.CommandId
         JOIN ParameterValidity p ON p.ValidityId = e.ValidityId
         JOIN ValidityType vt ON vt.ValidityTypeId = p.ValidityTypeId
         JOIN DataClassification dc ON dc.DataClassificationId = e.DataClassificationId
         JOIN DataFormat df ON df.DataFormatId = e.DataFormatId;
GO

-- Test results ----------------------------------------------------------------------------------------------
-- @KnownHardwareId carries the unit's serial number.
CREATE PROCEDURE usp_CreateTestSuiteResult @TestSuiteVersionId INT, @KnownHardwareId NVARCHAR(50), @ReportingSystemId INT,
    @TestApplicationVersionId INT, @TestResult NVARCHAR(50), @StartTime DATETIME, @EndTime DATETIME, @Message NVARCHAR(MAX) AS
    INSERT INTO TestSuiteResult (TestSuiteVersionId, KnownHardwareSerialNumber, ReportingSystemId, TestApplicationVersionId,
           TestResult, StartTime, EndTime, Message)
    VALUES (@TestSuiteVersionId, @KnownHardwareId, @ReportingSystemId, @TestApplicationVersionId, @TestResult, @StartTime, @EndTime, @Message);
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
GO
CREATE PROCEDURE usp_CreateCommandResult @TestSuiteResultsId INT, @TestCommandId INT, @TestResult NVARCHAR(50), @StartTime DATETIME,
    @EndTime DATETIME, @Message NVARCHAR(MAX) AS
    INSERT INTO CommandResult (TestSuiteResultsId, TestCommandId, TestResult, StartTime, EndTime, Message)
    VALUES (@TestSuiteResultsId, @TestCommandId, @TestResult, @StartTime, @EndTime, @Message);
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
GO
CREATE PROCEDURE usp_CreateSingleListResult @TestCommandResultsId INT, @ExpectedResultsId INT, @Value NVARCHAR(255), @ItemNumber INT AS
    INSERT INTO SingleListResult (TestCommandResultsId, ExpectedResultsId, Value, ItemNumber)
    VALUES (@TestCommandResultsId, @ExpectedResultsId, @Value, @ItemNumber);
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
GO
CREATE PROCEDURE usp_CreateResultTitle @ListValueResultsId INT, @Title NVARCHAR(255) AS
    INSERT INTO ResultTitle (ListValueResultsId, Title) VALUES (@ListValueResultsId, @Title);
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
GO

-- QC functional tests ---------------------------------------------------------------------------------------
-- Adds the suite, or sets the notes of the suite that @QcFunctionalTestSuiteId names.
CREATE PROCEDURE usp_CreateQcFunctionalTestSuite @QcFunctionalTestSuiteId INT, @QcInspectorName NVARCHAR(100),
    @LocatorSerialNumber NVARCHAR(50), @Notes NVARCHAR(MAX) AS
    IF EXISTS (SELECT 1 FROM QcFunctionalTestSuite WHERE Id = @QcFunctionalTestSuiteId)
    BEGIN
        UPDATE QcFunctionalTestSuite SET Notes = @Notes WHERE Id = @QcFunctionalTestSuiteId;
        SELECT @QcFunctionalTestSuiteId AS Id;
    END
    ELSE
    BEGIN
        INSERT INTO QcFunctionalTestSuite (Inspector, LocatorSerial, Notes) VALUES (@QcInspectorName, @LocatorSerialNumber, @Notes);
        SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
    END
GO
CREATE PROCEDURE usp_GetQcFunctionalTestSuite @FunctionalTestSuiteId INT AS
    SELECT Id, Inspector, LocatorSerial, TestDate, Notes FROM QcFunctionalTestSuite WHERE Id = @FunctionalTestSuiteId;
GO
-- Without @FunctionalTestId, every test.
CREATE PROCEDURE usp_GetQcFunctionalTest @FunctionalTestId INT = NULL AS
    SELECT Id, QcFunctionalTestSuiteId, DepthMin_mm, DepthMax_mm, RotationalVariance_mm, SignalStrength, Frequency,
           DepthCheckFailed, RotationalVarCheckFailed, SignalStrCheckFailed
    FROM QcFunctionalTest WHERE @FunctionalTestId IS NULL OR Id = @FunctionalTestId;
GO
CREATE PROCEDURE usp_CreateQcFunctionalTest @QcFunctionalTestSuiteId INT, @DepthMin INT, @DepthMax INT, @RotationalVar INT,
    @SignalStrength INT, @Frequency NVARCHAR(50), @DepthCheckFailed INT, @RotVarCheckFailed INT, @SigStrCheckFailed INT AS
    INSERT INTO QcFunctionalTest (QcFunctionalTestSuiteId, DepthMin_mm, DepthMax_mm, RotationalVariance_mm, SignalStrength, Frequency,
           DepthCheckFailed, RotationalVarCheckFailed, SignalStrCheckFailed)
    VALUES (@QcFunctionalTestSuiteId, @DepthMin, @DepthMax, @RotationalVar, @SignalStrength, @Frequency,
           @DepthCheckFailed, @RotVarCheckFailed, @SigStrCheckFailed);
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS Id;
GO
