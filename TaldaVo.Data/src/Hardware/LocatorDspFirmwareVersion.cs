/*
 * Describes a locator DSP firmware version together with the companion firmware and version ids
 * that go with it. These are one pair per PIC programmer type, a USB-compatible PIC pair and a
 * bootloader main pair. Each id starts as GeneralUtilities.InvalidInt until a setter or
 * AddPicProgrammableFirmware fills it, and lookups return that same sentinel for programmer types
 * never added. Serialization runs through GetObjectData and a matching protected constructor, so
 * the key strings in the two must stay identical.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TaldaVo.Common;
using TaldaVo.Data.Base;
namespace TaldaVo.Data.Hardware
{
    [Serializable]
    public class LocatorDspFirmwareVersion : FirmwareVersion
    {
        /// <summary>
        /// Each value is a two-element array indexed by FirmwareId and VersionId below. For
        /// example, adding type T with ids 12 and 34 stores [12, 34].
        /// </summary>
        private readonly Dictionary<PicProgrammerType, int[]> m_programmablePicVersions;
        /// <summary>
        /// These are positions within each array of m_programmablePicVersions, not database ids.
        /// </summary>
        private const Int32 FirmwareId = 0;
        private const Int32 VersionId = 1;
        /// <summary>
        /// Format number written under the DspFirmwareVersionVersion key when serializing.
        /// </summary>
        private const int VERSION = 1;
        private int m_bootloaderMainFirmwareId;
        private int m_bootloaderMainVersionId;
        private int m_usbCompatiblePicFirmwareId;
        private int m_usbCompatiblePicVersionId;

        public LocatorDspFirmwareVersion(int databaseId, string name, string description, int versionNumber,
                                         string fileName, string networkFolder) : base(databaseId, name, description, versionNumber, fileName, networkFolder)
        {
            // The dictionary starts empty and all four ids start at InvalidInt, so a new instance
            // has no companion firmware until values are assigned.
            m_programmablePicVersions = new Dictionary<PicProgrammerType, int[]>();
            m_usbCompatiblePicFirmwareId = GeneralUtilities.InvalidInt;
            m_usbCompatiblePicVersionId = GeneralUtilities.InvalidInt;
            m_bootloaderMainFirmwareId = GeneralUtilities.InvalidInt;
            m_bootloaderMainVersionId = GeneralUtilities.InvalidInt;
        }

        /// <summary>
        /// Takes id, name, description and version number from an existing VersionedItem; file name
        /// and network folder are supplied separately.
        /// </summary>
        public LocatorDspFirmwareVersion(VersionedItem versionInfo, string fileName, string networkFolder)
            : this(versionInfo.ItemId, versionInfo.Name, versionInfo.Description, versionInfo.VersionNumber, fileName, networkFolder)
        {
        }

        protected LocatorDspFirmwareVersion(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            int version = info.GetInt32("DspFirmwareVersionVersion");
            // The public constructor does not run on this path, so every field, including the
            // dictionary, comes from the stored entries. A missing key makes SerializationInfo
            // throw.
            m_programmablePicVersions = (Dictionary<PicProgrammerType, int[]>)info.GetValue("ProgrammablePicVersions", typeof(Dictionary<PicProgrammerType, int[]>));
            m_usbCompatiblePicFirmwareId = info.GetInt32("UsbCompatiblePicFirmwareId");
            m_usbCompatiblePicVersionId = info.GetInt32("UsbCompatiblePicVersionId");
            // The stored keys are BootloaderFirmwareId and BootloaderVersionId, which differ from
            // the property names, so GetObjectData must write the same keys.
            m_bootloaderMainFirmwareId = info.GetInt32("BootloaderFirmwareId");
            m_bootloaderMainVersionId = info.GetInt32("BootloaderVersionId");
        }

        /// <summary>
        /// Gets or sets the bootloader main firmware ID.
        /// </summary>
        /// <value>The bootloader main firmware ID.</value>
        public int BootloaderMainFirmwareId
        {
            get { return m_bootloaderMainFirmwareId; }
            set { m_bootloaderMainFirmwareId = value; }
        }

        public int BootloaderMainFirmwareVersionId
        {
            get { return m_bootloaderMainVersionId; }
            set { m_bootloaderMainVersionId = value; }
        }

        public int UsbCompatiblePicFirmwareId
        {
            get { return m_usbCompatiblePicFirmwareId; }
            set { m_usbCompatiblePicFirmwareId = value; }
        }

        public int UsbCompatiblePicFirmwareVersionId
        {
            get { return m_usbCompatiblePicVersionId; }
            set { m_usbCompatiblePicVersionId = value; }
        }

        /// <summary>
        /// Called to add a firmware.
        /// </summary>
        /// <param name="programmerType">The programmer type.</param>
        /// <param name="picProgrammerFirmwareId">The pic programmer firmware Id.</param>
        /// <param name="picProgrammerFirmwareVersionId">The pic programmer firmware version Id.</param>
        public void AddPicProgrammableFirmware(PicProgrammerType programmerType, int picProgrammerFirmwareId, int picProgrammerFirmwareVersionId)
        {
            // A second add for the same programmer type is rejected rather than overwriting, so
            // each type keeps the first pair it was given.
            if (!m_programmablePicVersions.ContainsKey(programmerType))
            {
                int[] versions = new int[2];
                versions[FirmwareId] = picProgrammerFirmwareId;
                versions[VersionId] = picProgrammerFirmwareVersionId;
                m_programmablePicVersions.Add(programmerType, versions);
            }
            else
            {
                string message = "Attempted to add duplicate firmware for pic programmer type " + programmerType;
                InvalidOperationException exception = new InvalidOperationException(message);
                // The same text is logged as both messages before the InvalidOperationException is
                // thrown.
                CreateLogEntry(ErrorSeverity.Exception, "AddPicProgrammableFirmware", message, message);
                throw exception;
            }
        }

        /// <summary>
        /// Gets the programmable firmware ID.
        /// </summary>
        public int GetPicProgrammableFirmwareId(PicProgrammerType programmerType)
        {
            int picFirmwareId;
            // Types never added yield GeneralUtilities.InvalidInt. With [12, 34] stored for type
            // T, this returns 12.
            if (m_programmablePicVersions.ContainsKey(programmerType))
            {
                int[] versions = m_programmablePicVersions[programmerType];
                picFirmwareId = versions[FirmwareId];
            }
            else
            {
                picFirmwareId = GeneralUtilities.InvalidInt;
            }
            return picFirmwareId;
        }

        /// <summary>
        /// Gets the programmable firmware version ID.
        /// </summary>
        public int GetPicProgrammableFirmwareVersionId(PicProgrammerType programmerType)
        {
            int picFirmwareVersionId;
            // Same lookup as GetPicProgrammableFirmwareId but reads the VersionId slot, so type T
            // with [12, 34] gives 34.
            if (m_programmablePicVersions.ContainsKey(programmerType))
            {
                int[] versions = m_programmablePicVersions[programmerType];
                picFirmwareVersionId = versions[VersionId];
            }
            else
            {
                picFirmwareVersionId = GeneralUtilities.InvalidInt;
            }
            return picFirmwareVersionId;
        }

        /// <summary>
        /// Adds this class's entries and then hands the inherited fields to the base; these keys
        /// are the ones the protected constructor reads back.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("DspFirmwareVersionVersion", VERSION);
            info.AddValue("ProgrammablePicVersions", m_programmablePicVersions);
            info.AddValue("UsbCompatiblePicFirmwareId", m_usbCompatiblePicFirmwareId);
            info.AddValue("UsbCompatiblePicVersionId", m_usbCompatiblePicVersionId);
            info.AddValue("BootloaderFirmwareId", m_bootloaderMainFirmwareId);
            info.AddValue("BootloaderVersionId", m_bootloaderMainVersionId);
            base.GetObjectData(info, context);
        }
    }
}
