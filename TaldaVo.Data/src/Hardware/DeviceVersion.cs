using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using TaldaVo.Common;
using TaldaVo.Data.Base;

namespace TaldaVo.Data.Hardware
{    
    /// <summary>
    /// Represents a device version.
    /// </summary>
    [Serializable]
    public class DeviceVersion : HardwareVersion
    {
        #region Constants

        /// <summary>
        /// Written under the "DeviceVersionVersion" key so this layer's stored layout can be told
        /// apart.
        /// </summary>
        private const int VERSION = 1;
        
        #endregion

        #region Fields

        /// <summary>Boards for this device version.</summary>
        private readonly Dictionary<Int32, Board> m_boards;

        /// <summary>Programmable items for this device version.</summary>
        private readonly Dictionary<String, ProgrammableItem> m_programmableItems;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs the class.
        /// </summary>
        /// <param name="databaseId"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="versionNumber"></param>
        public DeviceVersion(Int32 databaseId, String name, String description, Int32 versionNumber)
            : base(databaseId, name, description, versionNumber)
        {
            ClassName = "DeviceVersion";

            // Boards are keyed by item id and programmable items by name, which is why the
            // duplicate checks differ.
            this.m_boards = new Dictionary<Int32, Board>();
            this.m_programmableItems = new Dictionary<String, ProgrammableItem>();
        }

        /// <summary>
        /// Constructs the device version.
        /// </summary>
        /// <param name="versionedItem"></param>
        public DeviceVersion(VersionedItem versionedItem)
            : this(versionedItem.ItemId, versionedItem.Name, versionedItem.Description, versionedItem.VersionNumber)
        { }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public DeviceVersion(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Set after the base constructors have run, so it replaces any class name they set.
            ClassName = "DeviceVersion";

            Int32 version = info.GetInt32("DeviceVersionVersion");

            // Both dictionaries come back as whole instances from the stream.
            this.m_boards = (Dictionary<Int32, Board>)info.GetValue("Boards", typeof(Dictionary<Int32, Board>));            
            this.m_programmableItems = (Dictionary<String, ProgrammableItem>)info.GetValue(@"ProgrammableItems", typeof(Dictionary<string, ProgrammableItem>)); 
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get the boards for this device version.
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<Board> Boards
        {
            get
            {
                // Returns a snapshot copy, so callers cannot change the stored boards through it.
                List<Board> tempBoards = new List<Board>(this.m_boards.Values);

                return tempBoards.AsReadOnly();
            }
        }

        /// <summary>
        /// Get the programmable items for this device version.
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<ProgrammableItem> ProgrammableItems
        {
            get
            {
                List<ProgrammableItem> tempProgrammableItems = new List<ProgrammableItem>(this.m_programmableItems.Values);

                return tempProgrammableItems.AsReadOnly();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add a board to the container.
        /// </summary>
        /// <param name="board"></param>
        public void AddBoard(Board board)
        {
            // A null board is rejected before its ItemId is used as a key.
            GeneralUtilities.VerifyNotNull(board, "board", LoggingLibrary.Development);

            //If board doesn't exist
            if (!this.m_boards.ContainsKey(board.ItemId))
            {
                //Add board
                this.m_boards.Add(board.ItemId, board);
            }
            else
            {
                InvalidOperationException except;

                //Build exception description
                String description = String.Format(@"Attempted to add duplicate board {0} to device version id {1} version number {2}.", board.ItemId, ItemId, VersionNumber);

                //Construct exception
                except = new InvalidOperationException(description);

                // Logged before the throw so the duplicate is recorded even if a caller catches
                // the exception.
                CreateLogEntry(ErrorSeverity.Development, "AddBoard", description, description);

                throw except;
            }
        }

        /// <summary>
        /// Add boards to the container.
        /// </summary>
        /// <param name="boards"></param>
        public void AddBoards(IEnumerable<Board> boards)
        {
            GeneralUtilities.VerifyNotNull(boards, "boards", LoggingLibrary.Development);

            // Adds one board at a time, so a duplicate partway through throws and leaves the
            // boards added before it in place.
            foreach (Board board in boards)
            {
                AddBoard(board);
            }
        }

        /// <summary>
        /// Add a programmable item to the container.
        /// </summary>
        /// <param name="programmableItem"></param>
        public void AddProgrammableItem(ProgrammableItem programmableItem)
        {
            GeneralUtilities.VerifyNotNull(programmableItem, "programmableItem", LoggingLibrary.Development);

            //If programmable item doesn't exist
            if (!this.m_programmableItems.ContainsKey(programmableItem.Name))
            {
                //Add item
                this.m_programmableItems.Add(programmableItem.Name, programmableItem);
            }
            else
            {
                InvalidOperationException except;

                //Build exception description
                String description = String.Format(@"Attempted to add duplicate programmable item {0} to device version id {1} version number {2}.", programmableItem.Name, ItemId, VersionNumber);

                //Construct exception
                except = new InvalidOperationException(description);

                CreateLogEntry(ErrorSeverity.Development, "AddProgrammableItem", description, description);

                throw except;
            }
        }

        /// <summary>
        /// Add programmable items to the container.
        /// </summary>
        /// <param name="programmableItems"></param>
        public void AddProgrammableItems(IEnumerable<ProgrammableItem> programmableItems)
        {
            GeneralUtilities.VerifyNotNull(programmableItems, "programmableItems", LoggingLibrary.Development);

            // A duplicate throws partway through and leaves the items added before it in place.
            foreach (ProgrammableItem programmableItem in programmableItems)
            {
                AddProgrammableItem(programmableItem);
            }
        }

        /// <summary>
        /// Get a collection of unique firmware ids for this version.
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<Int32> GetFirmwareIds()
        {
            //Declarations 
            List<Int32> ids = new List<Int32>();
            Int32 currentFirmwareId;

            //For each programmable item
            foreach (KeyValuePair<String, ProgrammableItem> programmableItem in this.m_programmableItems)
            {
                currentFirmwareId = programmableItem.Value.FirmwareId;

                //If programmable item's firmware id is not invalid and it doesn't exist in the list
                if (
                    (currentFirmwareId != GeneralUtilities.InvalidInt) &&
                    (!ids.Contains(currentFirmwareId))
                    )
                {
                    //Add it
                    ids.Add( currentFirmwareId );
                }
            }

            return new ReadOnlyCollection<Int32>(ids);
        }

        /// <summary>
        /// Get the firmware id of a programmable item.
        /// </summary>
        /// <param name="programmableItemId"></param>
        /// <returns></returns>
        public Int32 GetFirmwareId(Int32 programmableItemId)
        {
            // The invalid int is returned when no programmable item has this id or the matching
            // item has no firmware.
            Int32 firmwareId = GeneralUtilities.InvalidInt;

            // Searches by item id, which means scanning every entry because the dictionary is
            // keyed by name.
            foreach (ProgrammableItem programmableItem in this.m_programmableItems.Values)
            {
                if (programmableItem.ItemId == programmableItemId)
                {
                    firmwareId = programmableItem.FirmwareId;

                    break;
                }
            }

            return firmwareId;
        }
                
        /// <summary>
        /// Copy the information in this object to a new instance.
        /// </summary>
        /// <returns></returns>
        public DeviceVersion Copy()
        {
            // The copy comes from the GeneralUtilities helper, so the boards and programmable
            // items are carried along with it.
            return GeneralUtilities.GetCopy<DeviceVersion>(this);
        }

        #endregion

        #region ISerialiazable Members

        /// <summary>
        /// Exposes special object serialization information.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("DeviceVersionVersion", VERSION);

            info.AddValue("Boards", m_boards);
            info.AddValue("ProgrammableItems", m_programmableItems);

            //Send base class information
            base.GetObjectData(info, context);
        }

        #endregion 
    }
}
