/*
 * Defines one shared set of WPF routed UI commands, so that menus, buttons and key bindings across
 * the program refer to the same command objects. Each command is built once in a static field
 * initializer, with its display text, a name, this class as owner and, for some, default key
 * gestures. The public properties above the fields hand back those same instances. A command does
 * nothing by itself: executing it routes an event through the element tree until it reaches a
 * CommandBinding for that exact instance. If any initializer throws, type initialization fails,
 * and every later access to any member throws TypeInitializationException.
 */
using System.Windows;
using System.Windows.Input;

namespace TaldaVo.ConnectLink.Common
{
	#region Main Menu Commands
	/// <summary>
	/// Holds only static members and no instance state. A property and its field yield the same
	/// object, so a CommandBinding registered through one catches invocations made through the
	/// other, because routing compares command instances by reference.
	/// </summary>
	public class CommandLibrary
	{
		/// <summary>
		/// Reads the static field, and the runtime initializes that field before the read, so this
		/// getter never returns a command that has not been built yet.
		/// </summary>
		public static RoutedUICommand Home
		{
			get { return HomeRoutedCommand; }
		}

		/// <summary>
		/// Backed by a command whose only gesture is a bare F11. Function keys are allowed without
		/// a modifier.
		/// </summary>
		public static RoutedUICommand FullScreen
		{
			get { return FullScreenRoutedCommand; }
		}

		/// <summary>
		/// Returns a command with no default gesture, so it runs only from a command source such as
		/// a menu item, or from an InputBinding added elsewhere.
		/// </summary>
		public static RoutedUICommand RecentJobs
		{
			get { return RecentJobsRoutedCommand; }
		}

		/// <summary>
		/// Returns the F1 command. The gesture only fires where a CommandBinding for this instance
		/// lies on the route of the key event.
		/// </summary>
		public static RoutedUICommand Help
		{
			get { return HelpRoutedCommand; }
		}

		/// <summary>
		/// Returns a command with no gesture; its display text and its name are both "Settings".
		/// </summary>
		public static RoutedUICommand Settings
		{
			get { return SettingsRoutedCommand; }
		}

		public static RoutedUICommand VideoWizard
		{
			get { return VideoWizardRoutedCommand; }
		}

		public static RoutedUICommand VideoConfiguration
		{
			get { return VideoConfigurationRoutedCommand; }
		}

		/// <summary>
		/// The property is spelled DBReset but returns DdResetRoutedCommand, whose text and name
		/// are both "DBReset".
		/// </summary>
		public static RoutedUICommand DBReset
		{
			get { return DdResetRoutedCommand; }
		}

		public static RoutedUICommand ConfigurationTool
		{
			get { return ConfigurationToolRoutedCommand; }
		}

		/// <summary>
		/// Shares the display text "Copy" and the gesture Ctrl+C with CopyFile, yet the two are
		/// separate instances, so a binding for one never handles the other.
		/// </summary>
		public static RoutedUICommand CopyJob
		{
			get { return CopyJobRoutedCommand; }
		}

		/// <summary>
		/// Returns CopyFileRoutedCommand, a different object from CopyJobRoutedCommand even though
		/// both carry the same text and gesture.
		/// </summary>
		public static RoutedUICommand CopyFile
		{
			get { return CopyFileRoutedCommand; }
		}

		public static RoutedUICommand CutJob
		{
			get { return CutJobRoutedCommand; }
		}

		public static RoutedUICommand PasteJob
		{
			get { return PasteJobRoutedCommand; }
		}

		public static RoutedUICommand SelectAll
		{
			get { return SelectAllRoutedCommand; }
		}

		/// <summary>
		/// JobspaceProperties and JobProperties both show "Properties" and have the same name, but
		/// they are distinct instances, so each needs its own CommandBinding.
		/// </summary>
		public static RoutedUICommand JobspaceProperties
		{
			get { return JobspacePropertiesRoutedCommand; }
		}

		public static RoutedUICommand JobProperties
		{
			get { return JobPropertiesRoutedCommand; }
		}

		public static RoutedUICommand MarkOpened
		{
			get { return MarkOpenedRoutedCommand; }
		}

		public static RoutedUICommand MarkUnopened
		{
			get { return MarkUnopenedRoutedCommand; }
		}

		/// <summary>
		/// Returns the Ctrl+F command. StepForwardRoutedCommand also carries Ctrl+F, so a key press
		/// runs whichever of the two has a binding the key event reaches.
		/// </summary>
		public static RoutedUICommand SearchJobs
		{
			get { return SearchJobsRoutedCommand; }
		}

		public static RoutedUICommand AddWorkspace
		{
			get { return AddWorkspaceRoutedCommand; }
		}

		public static RoutedUICommand RemoveWorkspace
		{
			get { return RemoveWorkspaceRoutedCommand; }
		}

		public static RoutedUICommand RenameWorkspace
		{
			get { return RenameWorkspaceRoutedCommand; }
		}

		public static RoutedUICommand ChangeWorkspaceLocation
		{
			get { return ChangeWorkspaceLocationRoutedCommand; }
		}

		public static RoutedUICommand Open
		{
			get { return OpenRoutedCommand; }
		}

		/// <summary>
		/// Returns the command whose gesture is a bare Return key. ToggleVideoRoutedCommand carries
		/// the same gesture.
		/// </summary>
		public static RoutedUICommand Execute
		{
			get { return ExecuteRoutedCommand; }
		}

		/// <summary>
		/// Named CloseAll but backed by CloseRoutedCommand, whose text is "Close All". It is a
		/// different instance from CloseJobRoutedCommand, whose text is "Close".
		/// </summary>
		public static RoutedUICommand CloseAll
		{
			get { return CloseRoutedCommand; }
		}

		/// <summary>
		/// Backed by SaveRoutedCommand, which needs Ctrl+Shift+S. It is separate from SaveJob,
		/// which fires on Ctrl+S.
		/// </summary>
		public static RoutedUICommand SaveAll
		{
			get { return SaveRoutedCommand; }
		}

		public static RoutedUICommand Archive
		{
			get { return ArchiveRoutedCommand; }
		}

		public static RoutedUICommand Delete
		{
			get { return DeleteRoutedCommand; }
		}

		public static RoutedUICommand Import
		{
			get { return ImportRoutedCommand; }
		}

		/// <summary>
		/// Returns the field BrowseImportCommand. That field name has no "Routed" part, unlike most
		/// of the fields below.
		/// </summary>
		public static RoutedUICommand BrowseImport
		{
			get { return BrowseImportCommand; }
		}

		public static RoutedUICommand ImportAll
		{
			get { return ImportAllRoutedCommand; }
		}

		public static RoutedUICommand SetAsJobSpace
		{
			get { return SetAsJobSpaceRoutedCommand; }
		}

		/// <summary>
		/// The property name says Drive, but the command's display text is "Set as Import".
		/// </summary>
		public static RoutedUICommand SetAsDrive
		{
			get { return SetAsDriveRoutedCommand; }
		}

		public static RoutedUICommand RemoveImported
		{
			get { return RemoveImportedRoutedCommand; }
		}

		public static RoutedUICommand RemoveAllImported
		{
			get { return RemoveAllImportedRoutedCommand; }
		}

		public static RoutedUICommand CreateJob
		{
			get { return CreateJobRoutedCommand; }
		}

		public static RoutedUICommand SaveJob
		{
			get { return SaveJobRoutedCommand; }
		}

		public static RoutedUICommand CloseJob
		{
			get { return CloseJobRoutedCommand; }
		}

		public static RoutedUICommand JobInfo
		{
			get { return JobInfoRoutedCommand; }
		}

		public static RoutedUICommand Rename
		{
			get { return RenameRoutedCommand; }
		}

		public static RoutedUICommand RenameMedia
		{
			get { return RenameMediaRoutedCommand; }
		}

		public static RoutedUICommand ExportJobBookmarks
		{
			get { return ExportJobBookmarksRoutedCommand; }
		}

		public static RoutedUICommand IncludeSegment
		{
			get { return IncludeSegmentRoutedCommand; }
		}

		public static RoutedUICommand ExcludeSegment
		{
			get { return ExcludeSegmentRoutedCommand; }
		}

		/// <summary>
		/// Returns SetPrimarySessionCommand. Its text and name are the same camel-case string, so a
		/// menu item that takes its header from the command shows "SetPrimarySession".
		/// </summary>
		public static RoutedUICommand SetPrimarySession
		{
			get { return SetPrimarySessionCommand; }
		}

		public static RoutedUICommand AddSession
		{
			get { return AddSessionCommand; }
		}

		public static RoutedUICommand RemoveSession
		{
			get { return RemoveSessionCommand; }
		}

		/// <summary>
		/// The property is SplitSessionToMany, but the command shows "Split segments".
		/// </summary>
		public static RoutedUICommand SplitSessionToMany
		{
			get { return SplitSessionRoutedCommand; }
		}

		/// <summary>
		/// The property is JoinJobs, but the command shows "Merge Jobs".
		/// </summary>
		public static RoutedUICommand JoinJobs
		{
			get { return JoinJobsRoutedCommand; }
		}

		public static RoutedUICommand SessionInfo
		{
			get { return SessionInfoRoutedCommand; }
		}

		/// <summary>
		/// The property is ToggleShowHide and is backed by ShowHideRoutedCommand, which fires on a
		/// bare F4.
		/// </summary>
		public static RoutedUICommand ToggleShowHide
		{
			get { return ShowHideRoutedCommand; }
		}

		public static RoutedUICommand ToggleShowUnselected
		{
			get { return ToggleShowUnselectedRoutedCommand; }
		}

		public static RoutedUICommand ToggleSelected
		{
			get { return ToggleSelectedRoutedCommand; }
		}

		public static RoutedUICommand ShowBookmarkMenu
		{
			get { return ShowBookmarkMenuRoutedCommand; }
		}

		public static RoutedUICommand SortBookmarks
		{
			get { return SortBookmarksRoutedCommand; }
		}

		public static RoutedUICommand DeleteBookmark
		{
			get { return DeleteBookmarkRoutedCommand; }
		}

		public static RoutedUICommand ToggleBookmarkSelected
		{
			get { return ToggleBookmarkSelectedRoutedCommand; }
		}

		public static RoutedUICommand EmailBookmark
		{
			get { return EmailBookmarkRoutedCommand; }
		}

		/// <summary>
		/// Together with the next four properties, exposes the link and upload commands defined
		/// further down. None of these commands has a gesture.
		/// </summary>
		public static RoutedUICommand CopyYoutubeLink
		{
			get { return CopyYoutubeLinkCommand; }
		}

		public static RoutedUICommand YoutubeBookmark
		{
			get { return YoutubeBookmarkCommand; }
		}

		public static RoutedUICommand YoutubeLink
		{
			get { return YoutubeLinkCommand; }
		}

		public static RoutedUICommand YoutubeUpload
		{
			get { return YoutubeUploadCommand; }
		}

		public static RoutedUICommand RemoveYoutubeLink
		{
			get { return RemoveYoutubeLinkCommand; }
		}

		public static RoutedUICommand ShowBookmarkProperties
		{
			get { return ShowBookmarkPropertiesRoutedCommand; }
		}

		public static RoutedUICommand ExportBookmark
		{
			get { return ExportBookmarkRoutedCommand; }
		}

		public static RoutedUICommand CreateClip
		{
			get { return CreateClipRoutedCommand; }
		}

		/// <summary>
		/// Covers the first of three DVD commands (burn, refresh, preview). Their fields are
		/// declared without readonly, and each getter reads whatever the field holds at the moment
		/// of the call.
		/// </summary>
		public static RoutedUICommand DVDBurn
		{
			get { return DVDBurnRoutedCommand; }
		}

		public static RoutedUICommand DVDRefresh
		{
			get { return DVDRefreshRoutedCommand; }
		}

		public static RoutedUICommand DVDPreview
		{
			get { return DVDPreviewRoutedCommand; }
		}

		public static RoutedUICommand Print
		{
			get { return PrintRoutedCommand; }
		}

		/// <summary>
		/// Named Email but backed by SendRoutedCommand, which fires on a bare F5.
		/// </summary>
		public static RoutedUICommand Email
		{
			get { return SendRoutedCommand; }
		}

		public static RoutedUICommand CreateUpload
		{
			get { return CreateUploadRoutedCommand; }
		}

		public static RoutedUICommand LiveView
		{
			get { return LiveViewRoutedCommand; }
		}

		/// <summary>
		/// CreateReportTab returns SetReportTabRoutedCommand, which fires on Ctrl+R.
		/// </summary>
		public static RoutedUICommand CreateReportTab
		{
			get { return SetReportTabRoutedCommand; }
		}

		/// <summary>
		/// EditJobTab returns SetEditTabRoutedCommand, which fires on Ctrl+E.
		/// </summary>
		public static RoutedUICommand EditJobTab
		{
			get { return SetEditTabRoutedCommand; }
		}

		/// <summary>
		/// Refresh returns the field RefreshJobTabs, which has no gesture.
		/// </summary>
		public static RoutedUICommand Refresh
		{
			get { return RefreshJobTabs; }
		}

		public static RoutedUICommand ViewEdit
		{
			get { return ViewEditRoutedCommand; }
		}

		public static RoutedUICommand SortType
		{
			get { return SortTypeRoutedCommand; }
		}

		/// <summary>
		/// LiveTakeSnapshot and the two Live video properties below return commands whose first
		/// constructor argument, the text shown in menus, is the camel-case string. The spaced
		/// phrase is passed as the name.
		/// </summary>
		public static RoutedUICommand LiveTakeSnapshot
		{
			get { return LiveTakeSnapshotCommand; }
		}

		public static RoutedUICommand LiveUserVideo
		{
			get { return LiveUserVideoCommand; }
		}

		public static RoutedUICommand LiveAutologVideo
		{
			get { return LiveAutologVideoCommand; }
		}

		public static RoutedUICommand PrintReport
		{
			get { return PrintReportCommand; }
		}

		public static RoutedUICommand SaveReport
		{
			get { return SaveReportCommand; }
		}

		public static RoutedUICommand ExportReport
		{
			get { return ExportReportCommand; }
		}

		public static RoutedUICommand EmailReport
		{
			get { return EmailReportCommand; }
		}

		public static RoutedUICommand CreateDVD
		{
			get { return CreateDVDCommand; }
		}

		public static RoutedUICommand ConnectUpload
		{
			get { return ConnectUploadRoutedCommand; }
		}

		public static RoutedUICommand Restore
		{
			get { return RestoreRoutedCommand; }
		}

		/// <summary>
		/// Empty returns EmptyRecycleRoutedCommand; its text and name are both "Empty".
		/// </summary>
		public static RoutedUICommand Empty
		{
			get { return EmptyRecycleRoutedCommand; }
		}

		public static RoutedUICommand ShowContacts
		{
			get { return ShowContactsRoutedCommand; }
		}

		/// <summary>
		/// SetDefault returns the field SetDefaultInspector, whose display text is "Set as
		/// Default".
		/// </summary>
		public static RoutedUICommand SetDefault
		{
			get { return SetDefaultInspector; }
		}

		public static RoutedUICommand AddContact
		{
			get { return AddContactCommand; }
		}

		public static RoutedUICommand RemoveContact
		{
			get { return RemoveContactCommand; }
		}

		public static RoutedUICommand EditContact
		{
			get { return EditContactCommand; }
		}

		public static RoutedUICommand ViewContact
		{
			get { return ViewContactCommand; }
		}

		public static RoutedUICommand ImportContacts
		{
			get { return ImportContactsCommand; }
		}

		public static RoutedUICommand ExportContacts
		{
			get { return ExportContactsCommand; }
		}

		/// <summary>
		/// Returns a command whose shown text is "View/Edit Issue Tag" while its name stays
		/// "EditFaultCodes".
		/// </summary>
		public static RoutedUICommand EditFaultCodes
		{
			get { return EditFaultCodesRoutedCommand; }
		}

		public static RoutedUICommand EditImage
		{
			get { return EditImageRoutedCommand; }
		}

		public static RoutedUICommand CreateAudioImage
		{
			get { return CreateAudioImageCommand; }
		}

		public static RoutedUICommand EditNote
		{
			get { return EditNoteCommand; }
		}

		public static RoutedUICommand EditPrivateNote
		{
			get { return EditPrivateNoteCommand; }
		}

		public static RoutedUICommand RestoreColumns
		{
			get { return RestoreColumnsRoutedCommand; }
		}

		public static RoutedUICommand Eject
		{
			get { return EjectRoutedCommand; }
		}

		public static RoutedUICommand ReportHeaderImage
		{
			get { return ReportHeaderImageCommand; }
		}

		public static RoutedUICommand ReportAlignment
		{
			get { return ReportAlignmentCommand; }
		}

		public static RoutedUICommand GroupEdit
		{
			get { return GroupEditCommand; }
		}

		/// <summary>
		/// Returns a command shown as "Repair/Convert Video" and named "RepairVideo".
		/// </summary>
		public static RoutedUICommand RepairVideo
		{
			get { return RepairVideoRoutedCommand; }
		}

		public static RoutedUICommand RecoverMedia
		{
			get { return RecoverMediaRoutedCommand; }
		}

		public static RoutedUICommand InstructionDone
		{
			get { return InstructionDoneRoutedCommand; }
		}

		public static RoutedUICommand ManualUpdate
		{
			get { return ManualUpdateRoutedCommand; }
		}

		/// <summary>
		/// The property is CancelUpdate, but it returns CancelUploadRoutedCommand, whose text is
		/// "Cancel Upload".
		/// </summary>
		public static RoutedUICommand CancelUpdate
		{
			get { return CancelUploadRoutedCommand; }
		}

		/// <summary>
		/// Starts the run of account and equipment properties. Each returns a gesture-free command
		/// from the Equipment fields.
		/// </summary>
		public static RoutedUICommand EquipmentSignup
		{
			get { return EquipmentSignupRoutedCommand; }
		}

		public static RoutedUICommand EquipmentAccount
		{
			get { return EquipmentAccountRoutedCommand; }
		}

		public static RoutedUICommand EquipmentAccountInfo
		{
			get { return EquipmentAccountInfoRoutedCommand; }
		}

		public static RoutedUICommand EquipmentLogin
		{
			get { return EquipmentLoginRoutedCommand; }
		}

		public static RoutedUICommand EquipmentCreate
		{
			get { return EquipmentCreateRoutedCommand; }
		}

		public static RoutedUICommand EquipmentAdd
		{
			get { return EquipmentAddRoutedCommand; }
		}

		public static RoutedUICommand EquipmentRemove
		{
			get { return EquipmentRemoveRoutedCommand; }
		}

		public static RoutedUICommand EquipmentUpdate
		{
			get { return EquipmentUpdateRoutedCommand; }
		}

		public static RoutedUICommand EquipmentGetLatestVersion
		{
			get { return EquipmentGetLatestVersionRoutedCommand; }
		}

		/// <summary>
		/// SupportWebsite and SupportEmail drop the Equipment prefix of the fields they return.
		/// </summary>
		public static RoutedUICommand SupportWebsite
		{
			get { return EquipmentSupportWebsiteRoutedCommand; }
		}

		public static RoutedUICommand SupportEmail
		{
			get { return EquipmentSupportEmailRoutedCommand; }
		}

		public static RoutedUICommand EquipmentJobSearch
		{
			get { return EquipmentJobSearchRoutedCommand; }
		}

        public static RoutedUICommand EquipmentBeta
        {
            get { return EquipmentBetaRoutedCommand; }
        }

        /// <summary>
        /// Returns the command that also uses the bare Return gesture, the same gesture as Execute.
        /// </summary>
        public static RoutedUICommand ToggleVideo
		{
			get { return ToggleVideoRoutedCommand; }
		}

		public static RoutedUICommand CaptureImage
		{
			get { return CaptureImageRoutedCommand; }
		}

		/// <summary>
		/// Returns the Ctrl+F step command, the same gesture as the search command.
		/// </summary>
		public static RoutedUICommand StepForward
		{
			get { return StepForwardRoutedCommand; }
		}

		/// <summary>
		/// Returns the Ctrl+B step command. It is not triggered by Ctrl+Shift+B, which belongs to
		/// the address book command.
		/// </summary>
		public static RoutedUICommand StepBack
		{
			get { return StepBackRoutedCommand; }
		}

		#endregion Main Menu Commands

		#region Public Command Library
		
		/// <summary>
		/// The constructor arguments are the display text, the name, the owner type and the default
		/// gestures. A MenuItem with this command and no header of its own shows the text, and
		/// takes its gesture caption from the first KeyGesture, here "Ctrl+H".
		/// </summary>
		public static readonly RoutedUICommand							HomeRoutedCommand = 
			new RoutedUICommand("Home", "Home", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.H, ModifierKeys.Control)
				});

		/// <summary>
		/// A bare F11 passes KeyGesture validation, which rejects only letters and digits that have
		/// no Ctrl, Alt or Windows modifier. A bare Key.H would throw NotSupportedException and
		/// fail initialization of the whole class.
		/// </summary>
		public static readonly RoutedUICommand							FullScreenRoutedCommand =
			new RoutedUICommand("FullScreen", "FullScreen", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.F11) 
				});

		/// <summary>
		/// Omitting the gesture collection leaves InputGestures empty, so no key press reaches this
		/// command unless an InputBinding is added for it.
		/// </summary>
		public static readonly RoutedUICommand							RecentJobsRoutedCommand = 
			new RoutedUICommand("Recent Jobs", "Recent Jobs", typeof(CommandLibrary));

		/// <summary>
		/// F1 is a function key, so it is valid with no modifier.
		/// </summary>
		public static readonly RoutedUICommand							HelpRoutedCommand = 
			new RoutedUICommand("Help", "Help", typeof(CommandLibrary), 
			new InputGestureCollection
				{
					new KeyGesture(Key.F1)
				});

		public static readonly RoutedUICommand							SettingsRoutedCommand =
			new RoutedUICommand("Settings", "Settings", typeof(CommandLibrary));

		public static readonly RoutedUICommand							VideoWizardRoutedCommand =
			new RoutedUICommand("VideoWizard", "VideoWizard", typeof(CommandLibrary));

		public static readonly RoutedUICommand							VideoConfigurationRoutedCommand =
			new RoutedUICommand("VideoConfiguration", "VideoConfiguration", typeof(CommandLibrary));

		/// <summary>
		/// The field name is DdReset, while the text and name are both "DBReset".
		/// </summary>
		public static readonly RoutedUICommand							DdResetRoutedCommand =
			new RoutedUICommand("DBReset", "DBReset", typeof(CommandLibrary));

		public static readonly RoutedUICommand							ConfigurationToolRoutedCommand =
			new RoutedUICommand("ConfigurationTool", "ConfigurationTool", typeof(CommandLibrary));

		/// <summary>
		/// The text "Copy" is what menus show, and "Copy Job" is only the name. As a result,
		/// CopyJob and CopyFile look identical in a menu.
		/// </summary>
		public static readonly RoutedUICommand							CopyJobRoutedCommand = 
			new RoutedUICommand("Copy", "Copy Job", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.C, ModifierKeys.Control)
				});

		/// <summary>
		/// Ctrl+C here and on CopyJobRoutedCommand: a gesture stored on a routed command is matched
		/// only while a CommandBinding for that command is on the key event's route, so each view
		/// fires the copy command it binds.
		/// </summary>
		public static readonly RoutedUICommand							CopyFileRoutedCommand =
			new RoutedUICommand("Copy", "Copy File", typeof(CommandLibrary),
			new InputGestureCollection
			{
				new KeyGesture(Key.C, ModifierKeys.Control)
			});

        /// <summary>
        /// Ctrl+X is the only gesture on this command.
        /// </summary>
        public static readonly RoutedUICommand                          CutJobRoutedCommand = 
			new RoutedUICommand("Cut", "Cut Job", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.X, ModifierKeys.Control)
				});

		/// <summary>
		/// Ctrl+V; shown in menus as "Paste", with the name "Paste Job".
		/// </summary>
		public static readonly RoutedUICommand							PasteJobRoutedCommand = 
			new RoutedUICommand("Paste", "Paste Job", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.V, ModifierKeys.Control)
				});

        /// <summary>
        /// Ctrl+A; the text and name are both "Select All".
        /// </summary>
        public static readonly RoutedUICommand                          SelectAllRoutedCommand =
			new RoutedUICommand("Select All", "Select All", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.A, ModifierKeys.Control)
				});

		/// <summary>
		/// Same text and name as the next field, but a separate instance.
		/// </summary>
		public static readonly RoutedUICommand							JobspacePropertiesRoutedCommand = 
			new RoutedUICommand("Properties", "Properties", typeof(CommandLibrary));

		public static readonly RoutedUICommand							JobPropertiesRoutedCommand = 
			new RoutedUICommand("Properties", "Properties", typeof(CommandLibrary));

		public static readonly RoutedUICommand							MarkOpenedRoutedCommand = 
			new RoutedUICommand("Mark Opened", "Mark Opened", typeof(CommandLibrary));

		public static readonly RoutedUICommand							MarkUnopenedRoutedCommand =
			new RoutedUICommand("Mark Unopened", "Mark Unopened", typeof(CommandLibrary));

		/// <summary>
		/// Ctrl+F, which StepForwardRoutedCommand also uses.
		/// </summary>
		public static readonly RoutedUICommand							SearchJobsRoutedCommand = 
			new RoutedUICommand("Search", "Search", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.F, ModifierKeys.Control)
				});

		/// <summary>
		/// The three Job Space commands and Change Location that follow have no gestures, so they
		/// need a command source or an added InputBinding.
		/// </summary>
		public static readonly RoutedUICommand							AddWorkspaceRoutedCommand = 
			new RoutedUICommand("Add Job Space", "Add Job Space", typeof(CommandLibrary));

		public static readonly RoutedUICommand							RemoveWorkspaceRoutedCommand = 
			new RoutedUICommand("Remove Job Space", "Remove Job Space", typeof(CommandLibrary));

		public static readonly RoutedUICommand							RenameWorkspaceRoutedCommand =
			new RoutedUICommand("Rename Job Space", "Rename Job Space", typeof(CommandLibrary));

		public static readonly RoutedUICommand							ChangeWorkspaceLocationRoutedCommand =
			new RoutedUICommand("Change Location", "Change Location", typeof(CommandLibrary));

		/// <summary>
		/// Ctrl+O, with the text and name "Open".
		/// </summary>
		public static readonly RoutedUICommand							OpenRoutedCommand = 
			new RoutedUICommand("Open", "Open", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.O, ModifierKeys.Control)
				});

		//Do not add a ctrl-e hotkey, we want that for jobbar expo in specific areas
		public static readonly RoutedUICommand							ExecuteRoutedCommand = 
			new RoutedUICommand("Execute", "Execute", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.Return)
				});

        /// <summary>
        /// KeyGesture matches the modifiers exactly, so Ctrl+Shift+C fires only this command. A
        /// plain Ctrl+C press does not match it, and this chord does not match the Ctrl+C copy
        /// commands.
        /// </summary>
        public static readonly RoutedUICommand                          CloseRoutedCommand = 
			new RoutedUICommand("Close All", "Close All", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.C, ModifierKeys.Control | ModifierKeys.Shift)
				});

		/// <summary>
		/// Ctrl+Shift+S. Exact modifier matching keeps it apart from the Ctrl+S save command.
		/// </summary>
		public static readonly RoutedUICommand							SaveRoutedCommand = 
			new RoutedUICommand("Save All", "Save All", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift)
				});

		public static readonly RoutedUICommand							ArchiveRoutedCommand = 
			new RoutedUICommand("Archive", "Archive", typeof(CommandLibrary));

		/// <summary>
		/// A bare Delete key is allowed because it is neither a letter nor a digit.
		/// </summary>
		public static readonly RoutedUICommand							DeleteRoutedCommand = 
			new RoutedUICommand("Delete", "Delete", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.Delete)
				});

		public static readonly RoutedUICommand							ImportRoutedCommand =
			new RoutedUICommand("Import", "Import", typeof(CommandLibrary));


		public static readonly RoutedUICommand							BrowseImportCommand =
			new RoutedUICommand("Browse Import", "Browse Import", typeof(CommandLibrary));

		public static readonly RoutedUICommand							ImportAllRoutedCommand =
			new RoutedUICommand("Import All", "Import All", typeof(CommandLibrary));

		public static readonly RoutedUICommand							SetAsJobSpaceRoutedCommand = 
			new RoutedUICommand("Set as Job Space", "Set as Job Space", typeof(CommandLibrary));

		/// <summary>
		/// Shown as "Set as Import", although the field is named SetAsDrive.
		/// </summary>
		public static readonly RoutedUICommand							SetAsDriveRoutedCommand = 
			new RoutedUICommand("Set as Import", "Set as Import", typeof(CommandLibrary));

		public static readonly RoutedUICommand							RemoveImportedRoutedCommand = 
			new RoutedUICommand("Remove Imported", "Remove Imported", typeof(CommandLibrary));

		public static readonly RoutedUICommand							RemoveAllImportedRoutedCommand = 
			new RoutedUICommand("Remove All Imported", "Remove All Imported", typeof(CommandLibrary));

		/// <summary>
		/// Ctrl+N creates a job.
		/// </summary>
		public static readonly RoutedUICommand							CreateJobRoutedCommand =
			new RoutedUICommand("Create Job", "Create Job", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.N, ModifierKeys.Control)
				});

		/// <summary>
		/// Ctrl+S alone; holding Shift as well matches SaveRoutedCommand instead.
		/// </summary>
		public static readonly RoutedUICommand							SaveJobRoutedCommand = 
			new RoutedUICommand("Save", "Save", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.S, ModifierKeys.Control)
				});

        /// <summary>
        /// No gesture, and the text "Close" differs from the Close All command.
        /// </summary>
        public static readonly RoutedUICommand                          CloseJobRoutedCommand = 
			new RoutedUICommand("Close", "Close", typeof(CommandLibrary));

		/// <summary>
		/// Ctrl+J for job information, and Ctrl+Shift+J for session information below.
		/// </summary>
		public static readonly RoutedUICommand							JobInfoRoutedCommand = 
			new RoutedUICommand("Job Information", "Job Information", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.J, ModifierKeys.Control)
				});

		public static readonly RoutedUICommand							RenameRoutedCommand = 
			new RoutedUICommand("Rename", "Rename", typeof(CommandLibrary));

		public static readonly RoutedUICommand							RenameMediaRoutedCommand = 
			new RoutedUICommand("Rename Media", "Rename Media", typeof(CommandLibrary));

		/// <summary>
		/// The text has spaces, while the name "ExportJobBookmarks" does not. Only the text appears
		/// in a menu header taken from the command.
		/// </summary>
		public static readonly RoutedUICommand							ExportJobBookmarksRoutedCommand = 
			new RoutedUICommand("Export Job Bookmarks", "ExportJobBookmarks", typeof(CommandLibrary));

		public static readonly RoutedUICommand							IncludeSegmentRoutedCommand = 
			new RoutedUICommand("Include Segment", "Include Segment", typeof(CommandLibrary));

		public static readonly RoutedUICommand							ExcludeSegmentRoutedCommand = 
			new RoutedUICommand("Exclude Segment", "Exclude Segment", typeof(CommandLibrary));

		/// <summary>
		/// Text and name are the same camel-case string for this command and the next two session
		/// commands.
		/// </summary>
		public static readonly RoutedUICommand							SetPrimarySessionCommand = 
			new RoutedUICommand("SetPrimarySession", "SetPrimarySession", typeof(CommandLibrary));

		public static readonly RoutedUICommand							AddSessionCommand = 
			new RoutedUICommand("AddSession", "AddSession", typeof(CommandLibrary));

		public static readonly RoutedUICommand							RemoveSessionCommand = 
			new RoutedUICommand("RemoveSession", "RemoveSession", typeof(CommandLibrary));

		public static readonly RoutedUICommand							SplitSessionRoutedCommand = 
			new RoutedUICommand("Split segments", "Split segments", typeof(CommandLibrary));

		public static readonly RoutedUICommand							JoinJobsRoutedCommand = 
			new RoutedUICommand("Merge Jobs", "Merge Jobs", typeof(CommandLibrary));

		/// <summary>
		/// Ctrl+Shift+J; exact matching separates it from the Ctrl+J job command.
		/// </summary>
		public static readonly RoutedUICommand							SessionInfoRoutedCommand = 
			new RoutedUICommand("Session Information", "Session Information", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.J, ModifierKeys.Control | ModifierKeys.Shift)
				});

		/// <summary>
		/// A bare F4 toggles show and hide.
		/// </summary>
		public static readonly RoutedUICommand							ShowHideRoutedCommand = 
			new RoutedUICommand("Toggle Show Hide", "Toggle Show Hide", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.F4)
				});

		public static readonly RoutedUICommand							ToggleShowUnselectedRoutedCommand = 
			new RoutedUICommand("Toggle Unselected", "Toggle Unselected", typeof(CommandLibrary));

		public static readonly RoutedUICommand							ToggleSelectedRoutedCommand = 
			new RoutedUICommand("Toggle Selected", "Toggle Selected", typeof(CommandLibrary));

		public static readonly RoutedUICommand							ShowBookmarkMenuRoutedCommand = 
			new RoutedUICommand("ShowBookmarkMenu", "ShowBookmarkMenu", typeof(CommandLibrary));

		/// <summary>
		/// Its name is the field-style string "SortBookmarksRoutedCommand", and its text is "Sort
		/// Bookmarks".
		/// </summary>
		public static readonly RoutedUICommand							SortBookmarksRoutedCommand = 
			new RoutedUICommand("Sort Bookmarks", "SortBookmarksRoutedCommand", typeof(CommandLibrary));

		public static readonly RoutedUICommand							DeleteBookmarkRoutedCommand = 
			new RoutedUICommand("Delete Bookmark", "DeleteBookmark", typeof(CommandLibrary));

		public static readonly RoutedUICommand							ToggleBookmarkSelectedRoutedCommand = 
			new RoutedUICommand("Toggle Bookmark Selected", "ToggleBookmarkSelected", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EmailBookmarkRoutedCommand = 
			new RoutedUICommand("Email Bookmark", "EmailBookmark", typeof(CommandLibrary));

		/// <summary>
		/// Together with the four fields after it, these are the link and upload commands. Each has
		/// spaced text and a compact name.
		/// </summary>
		public static readonly RoutedUICommand							CopyYoutubeLinkCommand = 
			new RoutedUICommand("Copy YouTube Link", "CopyYouTubeLink", typeof(CommandLibrary));

		public static readonly RoutedUICommand							YoutubeBookmarkCommand = 
			new RoutedUICommand("Upload Bookmark", "UploadBookmark", typeof(CommandLibrary));

		public static readonly RoutedUICommand							YoutubeLinkCommand = 
			new RoutedUICommand("YouTube Link", "YouTubeLink", typeof(CommandLibrary));

		public static readonly RoutedUICommand							YoutubeUploadCommand = 
			new RoutedUICommand("YouTube Upload", "YouTubeUpload", typeof(CommandLibrary));

		public static readonly RoutedUICommand							RemoveYoutubeLinkCommand = 
			new RoutedUICommand("Remove YouTube Link", "RemoveYouTubeLink", typeof(CommandLibrary));

		public static readonly RoutedUICommand							ShowBookmarkPropertiesRoutedCommand = 
			new RoutedUICommand("Show Bookmark Properties", "ShowBookmarkProperties", typeof(CommandLibrary));

		public static readonly RoutedUICommand							ExportBookmarkRoutedCommand = 
			new RoutedUICommand("Export Bookmark", "ExportBookmark", typeof(CommandLibrary));

		public static readonly RoutedUICommand							CreateClipRoutedCommand = 
			new RoutedUICommand("Create Clip", "CreateClip", typeof(CommandLibrary));

		/// <summary>
		/// The DVD commands have no gestures. Each getter returns the current value of its field.
		/// </summary>
		public static RoutedUICommand									DVDBurnRoutedCommand = 
			new RoutedUICommand("DVDBurn", "DVDBurn", typeof(CommandLibrary));

		public static RoutedUICommand									DVDRefreshRoutedCommand = 
			new RoutedUICommand("DVDRefresh", "DVDRefresh", typeof(CommandLibrary));

		public static RoutedUICommand									DVDPreviewRoutedCommand = 
			new RoutedUICommand("DVDPreview", "DVDPreview", typeof(CommandLibrary));

        /// <summary>
        /// Ctrl+P prints.
        /// </summary>
        public static readonly RoutedUICommand                          PrintRoutedCommand =
			new RoutedUICommand("Print", "Print", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.P, ModifierKeys.Control)
				});

		/// <summary>
		/// The field is named Send, but the text is "Email", and it fires on a bare F5.
		/// </summary>
		public static readonly RoutedUICommand							SendRoutedCommand = 
			new RoutedUICommand("Email", "Email", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.F5)
				});

		/// <summary>
		/// The first argument is the visible text and "CreateUpload" the name. Menus that take
		/// their header from the command show the first string.
		/// </summary>
		public static readonly RoutedUICommand							CreateUploadRoutedCommand = 
			new RoutedUICommand("GALBERIXConnect", "CreateUpload", typeof(CommandLibrary));

		/// <summary>
		/// Ctrl+L opens the live view command.
		/// </summary>
		public static readonly RoutedUICommand							LiveViewRoutedCommand =
			new RoutedUICommand("Drarario Live", "Drarario Live", typeof(CommandLibrary),
				new InputGestureCollection
				{
					new KeyGesture(Key.L, ModifierKeys.Control)
				});

        /// <summary>
        /// Ctrl+R; shown as "Create Report".
        /// </summary>
        public static readonly RoutedUICommand                          SetReportTabRoutedCommand =
			new RoutedUICommand("Create Report", "Create Report", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.R, ModifierKeys.Control)
				});

		/// <summary>
		/// Ctrl+E; shown as "Edit Job".
		/// </summary>
		public static readonly RoutedUICommand							SetEditTabRoutedCommand = 
			new RoutedUICommand("Edit Job", "Edit Job", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.E, ModifierKeys.Control)
				});

		public static readonly RoutedUICommand							RefreshJobTabs = 
			new RoutedUICommand("Refresh", "Refresh", typeof(CommandLibrary));

		public static readonly RoutedUICommand							ViewEditRoutedCommand = 
			new RoutedUICommand("Edit Information", "Edit Information", typeof(CommandLibrary));

		public static readonly RoutedUICommand							SortTypeRoutedCommand = 
			new RoutedUICommand("Change Sort Type", "Change Sort Type", typeof(CommandLibrary));

		/// <summary>
		/// The arguments are in the opposite order from the usual pattern: "LiveTakeSnapshot" is
		/// the text menus would show, and "Take Snapshot" is the name.
		/// </summary>
		public static readonly RoutedUICommand							LiveTakeSnapshotCommand = 
			new RoutedUICommand("LiveTakeSnapshot", "Take Snapshot", typeof(CommandLibrary));

		public static readonly RoutedUICommand							LiveUserVideoCommand = 
			new RoutedUICommand("LiveUserVideo", "Record User Video", typeof(CommandLibrary));

		public static readonly RoutedUICommand							LiveAutologVideoCommand = 
			new RoutedUICommand("LiveAutologVideo", "Record Autolog Video", typeof(CommandLibrary));

		public static readonly RoutedUICommand							PrintReportCommand =
			new RoutedUICommand("PrintReport", "Print Report", typeof(CommandLibrary));

		public static readonly RoutedUICommand							SaveReportCommand = 
			new RoutedUICommand("SaveReport", "Save Report", typeof(CommandLibrary));

		/// <summary>
		/// Ctrl+W; the text "ExportReport" is camel-case, like the other report commands here.
		/// </summary>
		public static readonly RoutedUICommand							ExportReportCommand = 
			new RoutedUICommand("ExportReport", "Export Report", typeof(CommandLibrary),
				new InputGestureCollection
				{
					new KeyGesture(Key.W, ModifierKeys.Control)
				});

		public static readonly RoutedUICommand							EmailReportCommand = 
			new RoutedUICommand("EmailReport", "Email Report", typeof(CommandLibrary));

		/// <summary>
		/// Ctrl+D creates a DVD.
		/// </summary>
		public static readonly RoutedUICommand							CreateDVDCommand = 
			new RoutedUICommand("Create DVD", "Create DVD", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.D, ModifierKeys.Control)
				});

		/// <summary>
		/// Ctrl+U uploads.
		/// </summary>
		public static readonly RoutedUICommand							ConnectUploadRoutedCommand = 
			new RoutedUICommand("Upload", "Upload", typeof(CommandLibrary),
			new InputGestureCollection
				{
					new KeyGesture(Key.U, ModifierKeys.Control)
				});

		public static readonly RoutedUICommand							RestoreRoutedCommand = 
			new RoutedUICommand("Restore", "Restore", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EmptyRecycleRoutedCommand = 
			new RoutedUICommand("Empty", "Empty", typeof(CommandLibrary));

		/// <summary>
		/// Ctrl+Shift+B. Exact matching keeps it apart from StepBackRoutedCommand's Ctrl+B.
		/// </summary>
		public static readonly RoutedUICommand							ShowContactsRoutedCommand = 
			new RoutedUICommand("Address Book", "Address Book", typeof(CommandLibrary),
				new InputGestureCollection
				{
					new KeyGesture(Key.B, ModifierKeys.Control|ModifierKeys.Shift)
				}); 

		public static readonly RoutedUICommand							SetDefaultInspector =  
			new RoutedUICommand("Set as Default", "Set as Default", typeof(CommandLibrary));

		public static readonly RoutedUICommand							AddContactCommand = 
			new RoutedUICommand("Add Contact", "Add Contact", typeof(CommandLibrary));

		public static readonly RoutedUICommand							RemoveContactCommand = 
			new RoutedUICommand("Remove Contact", "Remove Contact", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EditContactCommand = 
			new RoutedUICommand("Edit Contact", "Edit Contact", typeof(CommandLibrary));

		public static readonly RoutedUICommand							ViewContactCommand = 
			new RoutedUICommand("View Contact", "View Contact", typeof(CommandLibrary));

		public static readonly RoutedUICommand							ImportContactsCommand = 
			new RoutedUICommand("Import Contacts", "Import Contacts", typeof(CommandLibrary));

		public static readonly RoutedUICommand							ExportContactsCommand = 
			new RoutedUICommand("Export Contacts", "Export Contacts", typeof(CommandLibrary));
		
		/// <summary>
		/// Shown as "View/Edit Issue Tag", while the name keeps "EditFaultCodes".
		/// </summary>
		public static readonly RoutedUICommand							EditFaultCodesRoutedCommand = 
			new RoutedUICommand("View/Edit Issue Tag", "EditFaultCodes", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EditImageRoutedCommand = 
			new RoutedUICommand("Edit Image", "EditImage", typeof(CommandLibrary));
		
		public static readonly RoutedUICommand							CreateAudioImageCommand = 
			new RoutedUICommand("Create Audio Image", "CreateAudioImage", typeof(CommandLibrary));
		
		public static readonly RoutedUICommand							EditNoteCommand = 
			new RoutedUICommand("Edit Note", "EditNote", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EditPrivateNoteCommand =
			new RoutedUICommand("Edit Private Note", "EditPrivateNote", typeof(CommandLibrary));

		public static readonly RoutedUICommand							RestoreColumnsRoutedCommand = 
			new RoutedUICommand("Restore Column Headers", "Restore Column Headers", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EjectRoutedCommand = 
			new RoutedUICommand("Eject", "Eject", typeof(CommandLibrary));
		
		/// <summary>
		/// Shown as "Change Image", although the field speaks of a report header image.
		/// </summary>
		public static readonly RoutedUICommand							ReportHeaderImageCommand = 
			new RoutedUICommand("Change Image", "ChangeImage", typeof(CommandLibrary));

		public static readonly RoutedUICommand							ReportAlignmentCommand = 
			new RoutedUICommand("Align All", "AlignAll", typeof(CommandLibrary));

		/// <summary>
		/// Shown as "Edit Categories", although the field is named GroupEdit.
		/// </summary>
		public static readonly RoutedUICommand							GroupEditCommand = 
			new RoutedUICommand("Edit Categories", "EditCategories", typeof(CommandLibrary));

		public static readonly RoutedUICommand							RepairVideoRoutedCommand = 
			new RoutedUICommand("Repair/Convert Video", "RepairVideo", typeof(CommandLibrary));

		public static readonly RoutedUICommand							RecoverMediaRoutedCommand = 
			new RoutedUICommand("Recover Job Media", "RecoverMedia", typeof(CommandLibrary));

		/// <summary>
		/// Shown just as "Done", and named "InstructionDone".
		/// </summary>
		public static readonly RoutedUICommand							InstructionDoneRoutedCommand = 
			new RoutedUICommand("Done", "InstructionDone", typeof(CommandLibrary));

		public static readonly RoutedUICommand							ManualUpdateRoutedCommand =
			new RoutedUICommand("Update", "Update", typeof(CommandLibrary));

		public static readonly RoutedUICommand							CancelUploadRoutedCommand =
			new RoutedUICommand("Cancel Upload", "Cancel Upload", typeof(CommandLibrary));

		/// <summary>
		/// The first of the account and equipment commands; none of them has a gesture.
		/// </summary>
		public static readonly RoutedUICommand							EquipmentSignupRoutedCommand =
			new RoutedUICommand("Create Account", "CreateAccount", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EquipmentAccountRoutedCommand = 
			new RoutedUICommand("Edit Account", "EditAccount", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EquipmentAccountInfoRoutedCommand = 
			new RoutedUICommand("Account Info", "AccountInfo", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EquipmentLoginRoutedCommand = 
			new RoutedUICommand("Login", "Login", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EquipmentCreateRoutedCommand = 
			new RoutedUICommand("Create Equipment", "CreateEquipment", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EquipmentAddRoutedCommand = 
			new RoutedUICommand("Add Equipment", "AddEquipment", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EquipmentRemoveRoutedCommand = 
			new RoutedUICommand("Remove Equipment", "RemoveEquipment", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EquipmentUpdateRoutedCommand = 
			new RoutedUICommand("Update Equipment", "UpdateEquipment", typeof(CommandLibrary));

		/// <summary>
		/// Has the longest display text in the set; its name is "GetLatestVersionEquipment".
		/// </summary>
		public static readonly RoutedUICommand							EquipmentGetLatestVersionRoutedCommand = 
			new RoutedUICommand("Get Latest Equipment Version", "GetLatestVersionEquipment", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EquipmentSupportWebsiteRoutedCommand = 
			new RoutedUICommand("Support Website", "SupportWebsite", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EquipmentSupportEmailRoutedCommand = 
			new RoutedUICommand("Support Email", "SupportEmail", typeof(CommandLibrary));

		public static readonly RoutedUICommand							EquipmentJobSearchRoutedCommand =
			new RoutedUICommand("Update Job Search", "EquipmentJobSearch", typeof(CommandLibrary));

        /// <summary>
        /// Shown as "Beta Registration", with no gesture.
        /// </summary>
        public static readonly RoutedUICommand                          EquipmentBetaRoutedCommand =
            new RoutedUICommand("Beta Registration", "BetaRegistration", typeof(CommandLibrary));

        /// <summary>
        /// A bare Return is allowed; it is also ExecuteRoutedCommand's gesture, so the key runs
        /// whichever of the two is bound along the key event's route.
        /// </summary>
        public static readonly RoutedUICommand							ToggleVideoRoutedCommand = 
			new RoutedUICommand("Toggle Video", "Toggle Video", typeof(CommandLibrary),				
				new InputGestureCollection
				{
					new KeyGesture(Key.Return)
				});

		public static readonly RoutedUICommand							CaptureImageRoutedCommand = 
			new RoutedUICommand("Capture Image", "Capture Image", typeof(CommandLibrary),
		        new InputGestureCollection
                    {
                        new KeyGesture(Key.I, ModifierKeys.Control)
                    });

		/// <summary>
		/// Ctrl+F, as on SearchJobsRoutedCommand; only a command bound on the key event's route
		/// reacts.
		/// </summary>
		public static readonly RoutedUICommand							StepForwardRoutedCommand = 
			new RoutedUICommand("Step Forward", "Step Forward", typeof(CommandLibrary),
                new InputGestureCollection
                    {
                        new KeyGesture(Key.F, ModifierKeys.Control)
                    });

		/// <summary>
		/// Ctrl+B with no Shift; pressing Ctrl+Shift+B matches ShowContactsRoutedCommand instead.
		/// </summary>
		public static readonly RoutedUICommand							StepBackRoutedCommand = 
			new RoutedUICommand("Step Back", "Step Back", typeof(CommandLibrary),
                new InputGestureCollection
                    {
                        new KeyGesture(Key.B, ModifierKeys.Control)
                    });

		#endregion Public Command Library
	}
}
