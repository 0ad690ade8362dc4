/*
 * Reads one data row into a LocatorDspFirmwareVersion, adding DSP-specific file, compatibility,
 * documentation and linked-firmware columns to the common version fields. Every column here is
 * checked against DBNull first, and a null is replaced by GeneralUtilities.InvalidString or
 * GeneralUtilities.InvalidInt, so a database null becomes a sentinel value instead of failing the
 * cast. The shared fields come from the base class's MapVersionData. File name and folder path go
 * to the constructor, and the remaining values are set through an object initializer.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;

using TaldaVo.Common;

namespace TaldaVo.Data.Hardware
{
    /// <summary>
    ///     Encapsulates behavior to read a <see cref="LocatorDspFirmwareVersion" /> object from a data row.
    /// </summary>
    public class LocatorDspFirmwareVersionMapper : FirmwareVersionMapper
    {
        /// <summary>
        ///     Creates a <see cref="Firmware" /> object using the specified data row returned.
        /// </summary>
        /// <param name="row">
        ///     The <see cref="DataRow" /> that contains the data that is used to construct the
        ///     <see cref="LocatorDspFirmwareVersion" /> object.
        /// </param>
        /// <returns>
        ///     The <see cref="LocatorDspFirmwareVersion" /> object that was constructed using the specified <see cref="DataRow" />.
        /// </returns>
        public override FirmwareVersion Read(DataRow row)
        {
            LocatorDspFirmwareVersion firmware;

            // A null FileName becomes InvalidString rather than null, so callers should compare
            // against that sentinel.
            string fileName = row[ "FileName" ] == DBNull.Value
                                  ? GeneralUtilities.InvalidString
                                  : ( string ) row[ "FileName" ];

            string networkFolderPath = row[ "NetworkFolderPath" ] == DBNull.Value
                                           ? GeneralUtilities.InvalidString
                                           : ( string ) row[ "NetworkFolderPath" ];

            // These four ids are declared without initial values because each one is always
            // assigned by a conditional below before it is used.
            int picProgFirmwareId, picProgFirmwareVersionId, bootloaderFirmwareId, bootloaderMainVersionId;
            string compatibleHardware = row[ "HardwareCompatibility" ] == DBNull.Value
                                            ? GeneralUtilities.InvalidString
                                            : ( string ) row[ "HardwareCompatibility" ];

            string userManualName = row[ "UserManualName" ] == DBNull.Value
                                        ? GeneralUtilities.InvalidString
                                        : ( string ) row[ "UserManualName" ];

            // The USB-compatible PIC id and version id are read separately, so either one can be
            // InvalidInt while the other holds a real id.
            picProgFirmwareId = row[ "UsbCompatiblePicFirmwareId" ] == DBNull.Value
                                    ? GeneralUtilities.InvalidInt
                                    : ( int ) row[ "UsbCompatiblePicFirmwareId" ];

            picProgFirmwareVersionId = row[ "UsbCompatiblePicFirmwareVersionId" ] == DBNull.Value
                                           ? GeneralUtilities.InvalidInt
                                           : ( int ) row[ "UsbCompatiblePicFirmwareVersionId" ];

            // The bootloader id pair works the same way, with each column defaulting to InvalidInt
            // on its own.
            bootloaderFirmwareId = row[ "BootloaderFirmwareId" ] == DBNull.Value
                                       ? GeneralUtilities.InvalidInt
                                       : ( int ) row[ "BootloaderFirmwareId" ];

            bootloaderMainVersionId = row[ "BootloaderMainVersionId" ] == DBNull.Value
                                          ? GeneralUtilities.InvalidInt
                                          : ( int ) row[ "BootloaderMainVersionId" ];

            string versionInfoFileRtf = row[ "VersionInfoFileRtf" ] == DBNull.Value
                                            ? GeneralUtilities.InvalidString
                                            : ( string ) row[ "VersionInfoFileRtf" ];

            string versionInfoFilePdf = row[ "VersionInfoFilePdf" ] == DBNull.Value
                                            ? GeneralUtilities.InvalidString
                                            : ( string ) row[ "VersionInfoFilePdf" ];

            // The initializer assignments run after the constructor, so they take precedence over
            // anything the constructor set for these properties.
            firmware = new LocatorDspFirmwareVersion( MapVersionData( row ), fileName, networkFolderPath ) {
                UsbCompatiblePicFirmwareId = picProgFirmwareId,
                UsbCompatiblePicFirmwareVersionId = picProgFirmwareVersionId,
                BootloaderMainFirmwareId = bootloaderFirmwareId,
                BootloaderMainFirmwareVersionId = bootloaderMainVersionId,
                CompatibleHardware = compatibleHardware,
                UserManualName = userManualName,
                VersionInfoFilePdf = versionInfoFilePdf,
                VersionInfoFileRtf = versionInfoFileRtf
            };

            // The declared return type is the base FirmwareVersion so that this method overrides
            // FirmwareVersionMapper.Read, and callers that need the DSP-specific properties must
            // cast the result.
            return firmware;
        }
    }
}
