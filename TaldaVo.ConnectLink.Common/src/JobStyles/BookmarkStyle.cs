/*
 * Holds the display settings for a bookmark entry: layout style, date format, horizontal alignment
 * and text style. Every setter raises PropertyChanged so that bound views refresh. The note style
 * list starts as a copy of the application-wide Utilities.SystemData.NoteStyles, because the
 * constructor copies the shared items and subscribes LocalStyleList_CollectionChanged to mirror
 * later adds and removals. Only Style, BookmarkDateStyle, HorAlignStyle and BookmarkTextStyle are
 * written to XML, so after loading, the note styles come from the constructor again.
 */
using TaldaVo.ConnectLink.Common.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

namespace TaldaVo.ConnectLink.Common.JobStyles
{
    public class BookmarkStyle : INotifyPropertyChanged
    {
        /// <summary>
        /// The attribute keeps the delegate backing field out of binary serialization, so
        /// subscribers such as views are not serialized along with the style.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause a NullReferenceException.
            var handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private BookmarkDisplayStyle mStyle;
        public BookmarkDisplayStyle Style
        {
            get { return mStyle; }
            // Raises the notification on every assignment, even when the new value equals the old
            // one; the other setters here behave the same way.
            set
            {
                mStyle = value;
                OnPropertyChanged("Style");
            }
        }

        private DateTextStyle mBookmarkDateStyle;
        public DateTextStyle BookmarkDateStyle
        {
            get { return mBookmarkDateStyle; }
            set
            {
                mBookmarkDateStyle = value;
                OnPropertyChanged("BookmarkDateStyle");
            }
        }
        private HorizontalAlignment mHorAlignStyle;
        public HorizontalAlignment HorAlignStyle
        {
            get { return mHorAlignStyle; }
            set
            {
                mHorAlignStyle = value;
                OnPropertyChanged("HorAlignStyle");
            }
        }

        private GenericTextStyle mBookmarkTextStyle;
        public GenericTextStyle BookmarkTextStyle
        {
            get { return mBookmarkTextStyle; }
            set
            {
                mBookmarkTextStyle = value;
                OnPropertyChanged("BookmarkTextStyle");
            }
        }

        /// <summary>
        /// Excluded from XML and has no change notification, so bound views will not see updates to
        /// it.
        /// </summary>
        [XmlIgnore]
        public string HiddenText { get; set; }

        private ObservableCollection<NoteStyle> mNoteStyles;
        /// <summary>
        /// Excluded from XML, so after deserialization this holds whatever the constructor copied
        /// from the shared list.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<NoteStyle> NoteStyles
        {
            get { return mNoteStyles; }
            set
            {
                mNoteStyles = value;
                OnPropertyChanged("NoteStyles");
            }
        }

        public BookmarkStyle()
        {
            mStyle = BookmarkDisplayStyle.Normal;
            mBookmarkDateStyle = DateTextStyle.MonthDayYear;
            mHorAlignStyle = HorizontalAlignment.Left;
            mBookmarkTextStyle = GenericTextStyle.Normal;
            mNoteStyles = new ObservableCollection<NoteStyle>();
            // When SystemData is null the list stays empty and no subscription is made, so later
            // changes to the shared list are not mirrored.
            if (Utilities.SystemData != null)
            {
                // Here mStyle is the loop's note style, which hides the field of the same name;
                // the Style field keeps its Normal default.
                foreach (var mStyle in Utilities.SystemData.NoteStyles)
                {
                    mNoteStyles.Add(mStyle);
                }
                // Through this handler the shared collection keeps a reference to this instance
                // for as long as the subscription exists.
                Utilities.SystemData.NoteStyles.CollectionChanged += LocalStyleList_CollectionChanged;
            }

        }

        /// <summary>
        /// Mirrors adds and removals of the shared list into NoteStyles. It writes through the
        /// property, so if NoteStyles has been replaced, the new collection receives the changes. A
        /// Replace event adds the new item and then removes the old one. A Reset event carries
        /// neither list, so the local copy is left as it is.
        /// </summary>
        void LocalStyleList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is NoteStyle)
                    {
                        var iStyle = item as NoteStyle;
                        NoteStyles.Add(iStyle);
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    if (item is NoteStyle)
                    {
                        // Removes only items the local copy holds, so removals of styles that were
                        // never copied are ignored.
                        if (NoteStyles.Contains((NoteStyle)item))
                        {
                            var iStyle = item as NoteStyle;
                            NoteStyles.Remove(iStyle);
                        }
                    }
                }
            }
        }
    }
}
