/*
 * A WPF control that shows video by hosting a Windows Forms Panel inside a WindowsFormsHost, which
 * is its one and only visual child. Once SetMediaPlayer is called, the player's hosted-window
 * renderer draws into that panel. Layout sizes the panel to the largest rectangle with the video's
 * aspect ratio that fits the available space. A still image can be laid over the panel with
 * DisplayImage and removed with ClearImage.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Media;

using TaldaVo.ConnectLink.MediaPlayer.Players;
using TaldaVo.Common;

namespace TaldaVo.ConnectLink.MediaPlayer.Controls
{
    public class HostedMediaElement : System.Windows.Controls.Control, IDirectShowMediaControl
    {
        // fields
        private WindowsFormsHost m_host;
        /// <summary>
        /// Created once in initializeVideo and never replaced, so the player and the picture box
        /// can keep referring to it.
        /// </summary>
        private Panel m_displayControl;
        PictureBox m_pictureBox;
        /// <summary>
        /// Null until SetMediaPlayer or setMediaPlayerOverride runs; the natural-size properties,
        /// snapshots and grabs need it to be set.
        /// </summary>
        TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase m_mediaPlayer;
        bool m_enableRendering;
        private readonly ClassLogger m_logger;

        // constructor
        public HostedMediaElement()
        {
            // Must come before initializeVideo, which logs through it.
            m_logger = new ClassLogger(LoggingLibrary.MediaPlayer, "HostedMediaElement");
            initializeVideo();
        }

        #region Public properties

        // IsRenderingEnabled
        public bool IsRenderingEnabled { get { return m_enableRendering; } set { m_enableRendering = value; } }

        // NaturalVideoHeight
        public int NaturalVideoHeight { get { return m_mediaPlayer.NaturalVideoHeight; } }

        // NaturalVideoWidth
        public int NaturalVideoWidth { get { return m_mediaPlayer.NaturalVideoWidth; } }

        #endregion

        #region Public methods

        // AddMediaPlayerEvents
        public void AddMediaPlayerEvents(TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase mediaPlayer)
        {
        }

        // Close
        public void Close()
        {
        }

        // ConfigureForNoVideo
        public void ConfigureForNoVideo()
        {
        }

        protected Panel DisplayControl { get { return m_displayControl; } }
        protected ClassLogger Logger { get { return m_logger; } }

        /// <summary>
        /// Stores the player without giving it the display panel, so a derived class can connect
        /// the renderer itself.
        /// </summary>
        protected void setMediaPlayerOverride( TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase mediaPlayer)
        {
            m_mediaPlayer = mediaPlayer;
        }

        

        // SetMediaPlayer
        public virtual void SetMediaPlayer(TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase mediaPlayer)
        {
            m_mediaPlayer = mediaPlayer;
            // The player's render implementation must be a HostedWindowRenderImplementation; if it
            // is any other type, impl is null and the next call throws.
            HostedWindowRenderImplementation impl = m_mediaPlayer.RenderImplementation as HostedWindowRenderImplementation;
            // Tell the MediaPlayer where to draw
            impl.SetDisplayControl(m_displayControl);
        }

        // DisplayImage
        public void DisplayImage(string filePath)
        {
            // remove the old picture box
            if (m_pictureBox != null && m_displayControl.Controls.Contains(m_pictureBox))
            {
                // The box is reused, so it is removed first to keep the panel from holding it
                // twice.
                m_displayControl.Controls.Remove(m_pictureBox);
            }

            // create a new one if needed
            if (m_pictureBox == null)
            {
                m_pictureBox = new PictureBox();
            }
            
            // Image.FromFile keeps the file locked while the image is alive. The previous image is
            // disposed once it has been replaced.
            System.Drawing.Image img = System.Drawing.Image.FromFile(filePath);
            // The new image is set before the old one is disposed, so the box never points at a
            // disposed image. Disposing also releases the lock that FromFile holds on the earlier
            // file.
            System.Drawing.Image oldImg = m_pictureBox.Image;
            m_pictureBox.Image = img;
            if (oldImg != null)
            {
                oldImg.Dispose();
            }
            m_pictureBox.Dock = DockStyle.Fill;
            m_pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            m_pictureBox.BackColor = System.Drawing.Color.Black;
            // The box is docked to fill the panel and stretched, so the image takes on the panel's
            // aspect-ratio size.
            m_displayControl.Controls.Add(m_pictureBox);
            m_displayControl.Refresh();
           
        }

        // ClearImage
        public void ClearImage()
        {
            // dispose of the old picture box
            if (m_pictureBox != null)
            {
                m_displayControl.Controls.Remove(m_pictureBox);
                // The image is detached and disposed, and then the box itself is disposed, which
                // releases the file lock. The next DisplayImage call builds a new box.
                System.Drawing.Image oldImg = m_pictureBox.Image;
                m_pictureBox.Image = null;
                if (oldImg != null)
                {
                    oldImg.Dispose();
                }
                m_pictureBox.Dispose();
                m_pictureBox = null;
            }
        }

        // GetSnapshot
        public void GetSnapshot()
        {
            m_mediaPlayer.RenderImplementation.GetSnapshot(m_mediaPlayer);
        }

        // VideoGrab
        public ImageInfo VideoGrab()
        {
            return m_mediaPlayer.RenderImplementation.VideoGrab(m_mediaPlayer);
        }

        // RemoveMediaPlayerEvents
        public void RemoveMediaPlayerEvents(TaldaVo.ConnectLink.MediaPlayer.Players.MediaPlayerBase mediaPlayer)
        {
        }

        // UpdateDisplaySize
        public void UpdateDisplaySize(Size windowSize)
        {
            Size videoSize = getVideoSize(windowSize);
            // Fractional sizes are truncated, because WinForms sizes are whole pixels.
            m_displayControl.Size = new System.Drawing.Size((int)videoSize.Width, (int)videoSize.Height);
        }
        #endregion


        private void initializeVideo()
        {
            m_logger.CreateLogEntry(ErrorSeverity.Informational, "CreateMediaPlayer", "creating windows host and display control for video display", "creating windows host and display control for video display");
            
            m_host = new System.Windows.Forms.Integration.WindowsFormsHost();

            m_displayControl = new Panel();
            // Black fills the part of the host that the aspect-fitted panel does not cover.
            m_host.Background = System.Windows.Media.Brushes.Black;
            m_host.Child = m_displayControl;
            m_displayControl.Click += displayControl_Click;

            // Registers the host as a visual child, matching VisualChildrenCount and
            // GetVisualChild.
            AddVisualChild(m_host);
        }

        public event EventHandler<EventArgs> Click;
        /// <summary>
        /// Clicks land on the hosted WinForms panel, so they are raised again here with this
        /// control as the sender.
        /// </summary>
        private void displayControl_Click(object sender, EventArgs e)
        {
            EventHandler<EventArgs> handler = Click;
            if (handler != null)
            {
                handler(this, e);
            }
        }


        #region Layout methods

        // MeasureOverride
        protected override Size MeasureOverride(Size availableSize)
        {
            // An unbounded width gives no box to fit a ratio into, so the control falls back to a
            // fixed 100 by 100 size, as it also does when there is no player.
            if (m_mediaPlayer != null && availableSize.Width < double.PositiveInfinity)
            {
                return getVideoSize(availableSize);
            }

            return new Size(100, 100);
        }

        // ArrangeOverride
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The host takes the full final rectangle, while UpdateDisplaySize shrinks only the
            // inner panel.
            m_host.Arrange(new System.Windows.Rect(finalSize));
            UpdateDisplaySize(finalSize);
            return finalSize;
        }

        private Size getVideoSize(Size inputSize)
        {
            double width;
            double height;

            // Both ratios are rounded to one decimal place, so 16:9 (1.777...) becomes 1.8. Sizes
            // whose ratios round to the same value fill the whole input.
            double aspectRatioContainerAppliedToAvailableSize = Math.Round((inputSize.Width / inputSize.Height), 1);

            double aspectRatioContainer;
            if (m_mediaPlayer != null && m_mediaPlayer.NaturalVideoHeight > 0)
            {
                aspectRatioContainer = Math.Round(((double)m_mediaPlayer.NaturalVideoWidth / (double)m_mediaPlayer.NaturalVideoHeight), 1);
            }
            else
            {
                // default
                aspectRatioContainer = 1.5;
            }
            // availablespace too wide
            if (aspectRatioContainerAppliedToAvailableSize > aspectRatioContainer)
            {
                // For example, a 720x480 video gives a ratio of 1.5, and an 800x400 input gives
                // 2.0. The input is too wide, so the result is 600x400.
                height = inputSize.Height;
                width = aspectRatioContainer * height;
            }
            // availablespace too high
            else if (aspectRatioContainerAppliedToAvailableSize < aspectRatioContainer)
            {
                // For example, with the same 1.5 video, a 600x800 input gives 0.8, so the result
                // is 600x400.
                width = inputSize.Width;
                height = width / aspectRatioContainer;
            }
            // available space == ideal space, use all, no layout-padding needed!
            else
            {
                width = inputSize.Width;
                height = inputSize.Height;
            }

            return new Size(width, height);
        }
        #endregion

        #region Visual Layout Methods

        // VisualChildrenCount
        protected override int VisualChildrenCount { get { return 1; } }

        // Visual Children
        protected override System.Windows.Media.Visual GetVisualChild(int index)
        {
            // Only index 0 is valid; any index not above 0 returns the host.
            if (index > 0)
                throw new IndexOutOfRangeException();

            return m_host;
        }
        #endregion




    }
}
