/*
 * Window that shows the media file details of a Bookmark placed in its DataContext. It chooses an
 * image or video details control by the bookmark's IsVideoBookmark flag and puts that control in
 * contentToDisplay. Each details control is created on first need and kept, so its button handlers
 * are attached only once. Done on the image control saves the edited image metadata and closes the
 * window, while Cancel on the image control and Done on the video control just close it. The
 * window also declares a bubbling DoneClicked routed event with helpers to raise it, and it moves
 * when its border is dragged.
 */
using System;
using System.Windows;
using System.Windows.Input;

using TaldaVo.Common;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Gui.Controls
{
	/// <summary>
	/// Interaction logic for BookmarkPropertiesWindow.xaml
	/// </summary>
	public partial class BookmarkPropertiesWindow : Window
	{
        #region Fields

        public static readonly RoutedEvent DoneClickedEvent =
            EventManager.RegisterRoutedEvent("DoneClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BookmarkPropertiesWindow));

        ImageInfoDisplay m_imageInfoDisplay;
        VideoInfoDisplay m_videoInfoDisplay;

        #endregion //Fields

        #region Constructor

		public BookmarkPropertiesWindow()
		{
			this.InitializeComponent();

            this.DataContextChanged += this.onDataContextChanged;
		}

        #endregion //Constructor

        #region Event Handlers
        
        private void onDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Bookmark bookmark = this.DataContext as Bookmark;
            // A DataContext that is not a Bookmark is ignored, and the previously shown details
            // stay in place.
            if (bookmark == null)
            {
                return;
            }

            if (bookmark.IsVideoBookmark == false)
            {
                if (m_imageInfoDisplay == null)
                {
                    m_imageInfoDisplay = new ImageInfoDisplay();
                    m_imageInfoDisplay.DoneButtonClicked += new RoutedEventHandler(this.m_imageInfoDisplay_DoneButtonClicked);
                    m_imageInfoDisplay.CancelButtonClicked += new RoutedEventHandler(this.m_imageInfoDisplay_CancelButtonClicked);
                }

                // On reuse only the DataContext is replaced, so the same control shows each new
                // bookmark's file info.
                m_imageInfoDisplay.DataContext = bookmark.MediaFileInfo;
                this.setContent(m_imageInfoDisplay);
            }
            else
            {
                if (m_videoInfoDisplay == null)
                {
                    m_videoInfoDisplay = new VideoInfoDisplay();
                    m_videoInfoDisplay.DoneButtonClicked += new RoutedEventHandler(this.videoInfoDisplay_DoneButtonClicked);
                }

                m_videoInfoDisplay.DataContext = bookmark.MediaFileInfo;
                this.setContent(m_videoInfoDisplay);
            }
        }

        private void m_imageInfoDisplay_CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void videoInfoDisplay_DoneButtonClicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void m_imageInfoDisplay_DoneButtonClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failing cast or metadata update lands in the catch below, where the error is
                // logged. The window still closes afterwards, so the edits may not have been
                // saved.
                ImageFileInfo imageFileInfo = (ImageFileInfo)m_imageInfoDisplay.DataContext;
                Utilities.UpdateImageMetadata(imageFileInfo);
            }
            catch (Exception ex)
            {
                ClassLogger logger = new ClassLogger(LoggingLibrary.ConnectLinkGui, "BookmarkPropertiesWindow");
                logger.CreateLogEntry(ex, "m_imageInfoDisplay_DoneButtonClicked", "Error updating image metadata", string.Empty);
            }

            this.Close();
        }

        #endregion //Event Handlers

        #region Event Declarations

        public event RoutedEventHandler DoneClicked
        {
            add { AddHandler(DoneClickedEvent, value); }
            remove { RemoveHandler(DoneClickedEvent, value); }
        }

        protected RoutedEventArgs RaiseDoneClickedEvent()
        {
            return RaiseDoneClickedEvent(this);
        }

        /// <summary>
        /// Returns null without raising anything when target is null. Otherwise it raises the event
        /// and returns the args, so the caller can inspect them afterwards, for example Handled.
        /// </summary>
        internal static RoutedEventArgs RaiseDoneClickedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs args = new RoutedEventArgs {RoutedEvent = DoneClickedEvent};
            RoutedEventHelper.RaiseEvent(target, args);

            return args;
        }
        #endregion //Event Declarations

        #region Methods

        private void setContent(System.Windows.FrameworkElement content)
        {
            this.contentToDisplay.Content = content;
        }

        #endregion //Methods

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held, which this MouseLeftButtonDown handler ensures,
            // so the window can be moved by dragging its border.
            this.DragMove();
        }
    }
}
