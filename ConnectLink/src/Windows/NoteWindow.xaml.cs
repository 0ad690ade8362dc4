/*
 * Lets the user edit either the public or the private note of one bookmark, and manage the shared
 * list of reusable note styles. The constructor copies SystemData.NoteStyles into a per-window
 * LocalStyleList for binding. It also subscribes to the shared collection's changes so that
 * additions and removals are mirrored into that copy. Choosing a style overwrites the bookmark's
 * note, and saving a template or deleting one changes the shared list. Cancel restores the text
 * captured at construction, while Save simply closes and leaves the bookmark as it stands.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common.Locale;
using static TaldaVo.ConnectLink.Common.Utilities;
using TaldaVo.ConnectLink.Gui.Windows;
using JetBrains.Annotations;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for NoteWindow.xaml
    /// </summary>
    public partial class NoteWindow : INotifyPropertyChanged
    {
        #region private variables
        private readonly Bookmark _bookmark;
        private readonly bool _privateNote;
        private readonly bool _showThumb;
        /// <summary>
        /// Note text captured when the window opens, so that cancelling can write it back to the
        /// bookmark.
        /// </summary>
        private string _originalText;
        /// <summary>
        /// Per-window copy of SystemData.NoteStyles, kept in step by
        /// LocalStyleList_CollectionChanged.
        /// </summary>
        private ObservableCollection<NoteStyle> _localStyleList;
        #endregion

        #region public properties

        public Bookmark Bookmark
        {
            get { return _bookmark; }
        }

        public bool PrivateNote
        {
            get { return _privateNote; }
        }

        public bool ShowThumbnail
        {
            get { return _showThumb; }
        }
        public ObservableCollection<NoteStyle> LocalStyleList
        {
            get { return _localStyleList; }
            // Raises PropertyChanged so bindings follow a replaced collection instance, as
            // btnNoteSaveTemplate_Click does.
            set { _localStyleList = value; OnPropertyChanged("LocalStyleList"); }
        }
        #endregion

        private readonly ClassLogger _logger = new ClassLogger(LoggingLibrary.siNOTE_WINDOW, "NoteWindow");

        #region constructor
        public NoteWindow(Window owner, Bookmark bookmark, bool showThumb, bool privateNote)
        {
            _localStyleList = new ObservableCollection<NoteStyle>();
            foreach (var style in SystemData.NoteStyles)
            {
                LocalStyleList.Add(style);
            }

            _bookmark = bookmark;
            _privateNote = privateNote;
            _showThumb = showThumb;
            this.Owner = owner;

            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this window from the start.
            DataContext = this;
            InitializeComponent();

            // _privateNote decides which text box gets focus and which bookmark field is captured
            // for cancel.
            if (_privateNote)
            {
                this.Title = LocaleSelector.GetValue("PrivateNoteWindow");
                this.TextBoxPrivateNote.Focus();
                _originalText = bookmark.PrivateNote;
            }
            else
            {
                this.TextBoxNote.Focus();
                _originalText = bookmark.Note;
            }
            // The lambda on Closed detaches the handler when the window closes, so the shared
            // collection stops calling into a closed window.
            SystemData.NoteStyles.CollectionChanged += LocalStyleList_CollectionChanged;
            Closed += (s, e) => SystemData.NoteStyles.CollectionChanged -= LocalStyleList_CollectionChanged;
        }
        #endregion
            
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int retVal = Alert.ShowMessage(this, LocaleSelector.GetValue("Style_Delete"), LocaleSelector.GetValue("Style_DeleteText"),new[] {"Yes", "No"});
            // Index 0 is the first button, "Yes", and any other result leaves the style list
            // unchanged.
            if (retVal != 0)
            {
                return;
            }
            try
            {
                var element = sender as FrameworkElement;
                if (element != null && element.DataContext is NoteStyle)
                {
                    var style = (NoteStyle)element.DataContext;
                    // The style is removed only from the shared list, and the local copy drops it
                    // through LocalStyleList_CollectionChanged.
                    if (SystemData.NoteStyles.Contains(style))
                    {
                        this.Dispatcher.Invoke(() => { SystemData.NoteStyles.Remove(style); });
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ErrorSeverity.siERROR, 
                    "Note list invoke error", ex.Message, "There was an error removing a note");
            }
            e.Handled = true;
        }

        private void cbNoteStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing SelectedItem below fires this handler again with no added items, and this
            // check makes that second call do nothing.
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is NoteStyle)
            {
                var item = (NoteStyle)e.AddedItems[0];
                if (PrivateNote)
                {
                    Bookmark.PrivateNote = item.Note;
                }
                else
                {
                    Bookmark.Note = item.Note;
                }
                // Resetting the selection lets the same style be picked again later to reapply its
                // text.
                CbNoteStyle.SelectedItem = null;
            }
        }

        private void btnNoteSaveTemplate_Click(object sender, RoutedEventArgs e)
        {
            string returnText = StringEntryWindow.ShowWin(this, LocaleSelector.GetValue("Create_NoteStyle"), LocaleSelector.GetValue("Note_NameEntry"));
            // A null or empty name from the entry window counts as a cancel, and no style is
            // created.
            if (string.IsNullOrEmpty(returnText))
            {
                return;
            }

            // The template is taken from whichever text box this window is editing.
            var note = PrivateNote ? TextBoxPrivateNote.Text : TextBoxNote.Text;
            var newStyle = new NoteStyle()
                {
                    StyleName = returnText,
                    Note=note
                };
            try
            {
                this.Dispatcher.Invoke(()=>{SystemData.NoteStyles.Add(newStyle);});
                // The local list is rebuilt from the shared collection and assigned through the
                // property, which raises change notification for bindings.
                LocalStyleList = new ObservableCollection<NoteStyle>();
                foreach(var style in SystemData.NoteStyles)
                {
                    LocalStyleList.Add(style);
                }

            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ErrorSeverity.siERROR,
                    "Note list invoke error", ex.Message, "There was an error saving a note");
            }
        }

        private void BtnSave_OnClick(object sender, RoutedEventArgs e)
        {
            // Saving only closes the window, leaving whatever text the bookmark now holds.
            Close();
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Restores the captured text to the same field the window edited, undoing both typed
            // edits and any applied style.
            if (_privateNote)
            {
                Bookmark.PrivateNote = _originalText;
            }
            else
            {
                Bookmark.Note = _originalText;
            }
            Close();
        }

        /// <summary>
        /// Mirrors adds and removes on the shared NoteStyles into LocalStyleList. Each change is
        /// marshalled through the window's Dispatcher, and errors are logged rather than thrown.
        /// </summary>
        private void LocalStyleList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                    {
                        if (item is NoteStyle)
                        {
                            this.Dispatcher.Invoke(()=>{
                                LocalStyleList.Add((NoteStyle)item);
                            });
                        }
                    }
                }
                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems)
                    {
                        // The Contains check skips styles that are no longer in the local copy.
                        if (item is NoteStyle && LocalStyleList.Contains((NoteStyle)item))
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                LocalStyleList.Remove((NoteStyle)item);
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.CreateLogEntry(ErrorSeverity.siERROR,
                    "Note list invoke error", ex.Message, "There was an error saving or removing a note");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged(string propertyName)
        {
            // The null check avoids invoking the event when nothing is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
