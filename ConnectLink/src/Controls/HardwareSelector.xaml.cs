/*
 * Lets the user pick a video capture device and an audio input device, and keeps that pair
 * consistent with the hardware list and with the other job windows. The constructor copies
 * HardwareManager's device lists into local collections, each ending with a "None" entry, and
 * Loaded keeps them in step with later additions and removals. Each selection path (combo boxes,
 * the device overloads of SetControl, SetControlNone, SetAudioNone, SetControlSquid) runs through
 * the private SetControl(bool). That method validates the pair, resolves the LT1000 pairing and
 * Squid, syncs the combo boxes, updates the preview image and raises ControlChanged.
 * mSelectionChanging is set for the whole of that pass so the combo box handlers ignore the
 * selection changes it makes itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ConnectLink.Windows;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Hardware;
using TaldaVo.Common;
using TaldaVo.ConnectLink.Common.Locale;

using static TaldaVo.ConnectLink.Common.Utilities;
using TaldaVo.Squid;
using ConnectLink.Hardware;
using System.Windows.Threading;

namespace ConnectLink.Controls
{
    /// <summary>
    /// Interaction logic for HardwareSelector.xaml
    /// </summary>
    public partial class HardwareSelector : UserControl, IDisposable
    {
        /// <summary>
        /// Raise a Camera clicked event when the user clicks on the Live preview box.
        /// </summary>
        public static readonly RoutedEvent CameraClickedEvent =
            EventManager.RegisterRoutedEvent("CameraClicked", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(HardwareSelector));

        /// <summary>
        /// Raised at the end of each SetControl(bool) pass with a ControlOperationEventArgs that
        /// carries the chosen video device, audio device and Squid.
        /// </summary>
        public static readonly RoutedEvent ControlChangedEvent =
            EventManager.RegisterRoutedEvent("ControlChanged", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(HardwareSelector));

        /// <summary>
        /// Live preview presenter; it is placed into live_preview_panel only while the HQ live
        /// expander is open.
        /// </summary>
        public ContentPresenter cameras;

        /// <summary>
        /// Delays adding the preview presenter after the expander opens in non-D3dImage display
        /// modes.
        /// </summary>
        private DispatcherTimer m_timer = null;
        /// <summary>
        /// Local copies of HardwareManager's device lists plus the "None" entry; the XAML binds to
        /// them through the public properties.
        /// </summary>
        private ObservableCollection<VideoCaptureDevice> m_videoDevices;
        private ObservableCollection<AudioInputDevice> m_audioDevices;
        /// <summary>
        /// "None" sentinels; the code compares against these exact instances, while SetImage
        /// matches the video one by its localized Name.
        /// </summary>
        public VideoCaptureDevice videoNone = new VideoCaptureDevice("None") { Name = LocaleSelector.GetValue("None") };
        public AudioInputDevice audioNone = new AudioInputDevice("None") { Name = LocaleSelector.GetValue("None") };
        /// <summary>
        /// Current selection; either one may be null until the first SetControl pass fills it in.
        /// </summary>
        private VideoCaptureDevice mCurrentVideo;
        private AudioInputDevice mCurrentAudio;
        /// <summary>
        /// Set by SetSquid to the first Squid only when the LT1000 camera is selected, otherwise
        /// null.
        /// </summary>
        private Squid mCurrentSquid;

        /// <summary>
        /// Preview backgrounds for the LT1000 camera, no video and an ordinary webcam, loaded from
        /// resources in the constructor.
        /// </summary>
        private ImageBrush m_squidImageBrush, m_noImageBrush, m_camImageBrush;

        public object CameraContent { get { return cameras.Content; } set { cameras.Content = value; } }
        public ObservableCollection<VideoCaptureDevice> VideoDevices
        {
            get { return m_videoDevices; }
        }
        public ObservableCollection<AudioInputDevice> AudioDevices
        {
            get { return m_audioDevices; }
        }

        /// <summary>
        /// Setting this does not validate the device or raise ControlChanged; those happen only
        /// through SetControl.
        /// </summary>
        public VideoCaptureDevice CurrentVideo
        {
            get { return mCurrentVideo; }
            set { mCurrentVideo = value; }
        }
        
        public AudioInputDevice CurrentAudio
        {
            get { return mCurrentAudio; }
            set { mCurrentAudio = value; }
        }
        public Squid CurrentSquid
        {
            get { return mCurrentSquid; }
            set { mCurrentSquid = value; }
        }
        /// <summary>
        /// Returns the localized "HardwareSelector" string, so any list that shows this control as
        /// text shows that name.
        /// </summary>
        public override string ToString()
        {
            return TaldaVo.ConnectLink.Common.Locale.LocaleSelector.Instance.Strings["HardwareSelector"];
        }
        /// <summary>
        /// True while the selection is being set in code, so cbControl_SelectionChanged and
        /// cbAudio_SelectionChanged skip the SelectedItem changes made by SetControl(bool).
        /// </summary>
        private bool mSelectionChanging = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareSelector"/> class.
        /// </summary>
        public HardwareSelector()
        {
            // A single 450 ms tick adds the preview presenter; timer_Tick stops the timer after
            // the first add.
            m_timer = new DispatcherTimer(DispatcherPriority.Normal);
            m_timer.Interval = new TimeSpan(0, 0, 0, 0, 450);
            m_timer.Tick += new EventHandler(timer_Tick);
            cameras = new ContentPresenter();
            cameras.Height = 158;
            // Clicking the preview raises CameraClicked through RaiseLiveEvent.
            cameras.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(button_LivePreview_Click);
            cameras.Margin = new Thickness(0, 0, 0, 0);
            cameras.Focusable = true;

            // XAML bindings resolve against this control's own properties, such as VideoDevices
            // and AudioDevices.
            DataContext = this;

            // The lists are built before InitializeComponent, so they already exist when the XAML
            // loads and binds.
            m_videoDevices = new ObservableCollection<VideoCaptureDevice>();
            foreach (VideoCaptureDevice vid in HardwareManager.Instance.VideoCaptureDevices)
            {
                m_videoDevices.Add(vid);
            }
            // "None" is added after every device found, so index 0 is a real device whenever one
            // exists; SetControlSquid relies on this for its fallback.
            m_videoDevices.Add(videoNone);

            m_audioDevices = new ObservableCollection<AudioInputDevice>();
            foreach (AudioInputDevice aud in HardwareManager.Instance.AudioInputDevices)
            {
                m_audioDevices.Add(aud);
            }
            m_audioDevices.Add(audioNone);
            
            // The named elements used below (tbTitle, cbAudio, cbCameras, live_preview_panel and
            // the others) exist only after this call.
            InitializeComponent(); //Load XAML

            // FindResource throws if a key is missing; "as" gives null if the resource is not an
            // ImageBrush.
            m_squidImageBrush = FindResource("squid") as ImageBrush;

            m_noImageBrush = FindResource("novideo") as ImageBrush;

            m_camImageBrush = FindResource("webcam") as ImageBrush;
        }

        /// <summary>
        /// Handles the Loaded event of the UserControl element.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Device hot-plug changes reach the local lists only after the control has loaded;
            // Dispose removes these handlers.
            HardwareManager.Instance.VideoCaptureDevices.CollectionChanged += CaptureDevices_CollectionChanged;
            HardwareManager.Instance.AudioInputDevices.CollectionChanged += AudioDevices_CollectionChanged;
            // SetImage does nothing while either current device is still null.
            SetImage();
        }

        /// <summary>
        /// Handles the Click event of the ButtonLivePreview element.
        /// </summary>
        private void button_LivePreview_Click(object sender, RoutedEventArgs e)
        {
            RaiseLiveEvent();
        }

        /// <summary>
        /// The count text is only visible while the LT1000 camera is selected (see SetImage); a
        /// null count leaves the old text unchanged.
        /// </summary>
        public void SetCountText(string count)
        {
            if (tbTitle==null || count==null)
                return;
            tbTitle.Text = count;
        }

        /// <summary>
        /// Marks this selector as the selected one and moves keyboard focus to the preview
        /// presenter.
        /// </summary>
        public void SetBorderBlue()
        {
            selectedBorder.BorderBrush = SystemColors.HighlightBrush;
            cameras.Focus();
        }

        public void SetBorderGray()
        {
            selectedBorder.BorderBrush = FindResource("clearBrush") as Brush;
        }
        /// <summary>
        /// Collapsing always works, but the expander is opened only when the preview content is an
        /// HQLiveDetails.
        /// </summary>
        public void SetLiveExpanded(bool isExpanded)
        {
            if (!isExpanded)
                HQLiveExpander.IsExpanded = false;
            else if (cameras.Content is HQLiveDetails)
                HQLiveExpander.IsExpanded = true;
        }

        /// <summary>
        /// Handles the CollectionChanged event of the CaptureDevices element.
        /// </summary>
        private void CaptureDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The update is posted asynchronously to this control's dispatcher, so the bound
            // collection changes on the UI thread whatever thread raised the event. Actions other
            // than Add and Remove are ignored.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // New devices are appended, so they end up after the "None" entry.
                        foreach (VideoCaptureDevice vid in e.NewItems)
                        {
                            m_videoDevices.Add(vid);
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        foreach (VideoCaptureDevice vid in e.OldItems)
                        {
                            m_videoDevices.Remove(vid);
                        }
                        break;
                }
            }));
        }

        /// <summary>
        /// Handles the CollectionChanged event of the AudioDevices element.
        /// </summary>
        private void AudioDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Same marshalling as for video; only Add and Remove are mirrored.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (AudioInputDevice aud in e.NewItems)
                        {
                            m_audioDevices.Add(aud);
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        foreach (AudioInputDevice aud in e.OldItems)
                        {
                            m_audioDevices.Remove(aud);
                        }
                        break;
                }
            }));
        }

        /// <summary>
        /// Adds a new event handler for when a camera is clicked.
        /// </summary>
        public event RoutedEventHandler CameraClicked
        {
            add { AddHandler(CameraClickedEvent, value); }
            remove { RemoveHandler(CameraClickedEvent, value); }
        }

        /// <summary>
        /// Raises the camera clicked event.
        /// </summary>
        public void RaiseLiveEvent()
        {
            // Bubbles CameraClicked up from this control, with this control as the source.
            RaiseEvent(new RoutedEventArgs(CameraClickedEvent, this));
        }

        /// <summary>
        /// Adds a new event handler for when a control changes.
        /// </summary>
        public event RoutedEventHandler ControlChanged
        {
            add { AddHandler(ControlChangedEvent, value); }
            remove { RemoveHandler(ControlChangedEvent, value); }
    }
    #region UserControl Events

    /// <summary>
    /// Sets the control.
    /// </summary>
    /// <param name="device">The device.</param>
    public void SetControl(VideoCaptureDevice device)
        {
            // The flag is cleared by SetControl(false) or by the else branch at the end, depending
            // on whether the video changes.
            mSelectionChanging = true;
            // Picking the LT1000 camera selects the whole LT1000 camera and microphone pair
            // instead.
            if (device.Name == "LT1000 Video Camera")
            {
                SetControlSquid();
                return;
            }

            // Matches by Name rather than by reference, taking the first local device with that
            // name, or "None" if there is none.
            VideoCaptureDevice vid = VideoDevices.Where(d => d.Name == device.Name).ToArray().Length > 0 ?
                    VideoDevices.Where(d => d.Name == device.Name).ToArray()[0] : videoNone;

            // The audio side is simply the first real audio device in the list, not the current
            // audio device.
            AudioInputDevice aud = (AudioDevices.Where(d => d != audioNone)).ToArray().Length > 0 ? (AudioDevices.Where(d => d != audioNone)).ToArray()[0] : audioNone;

            // When CheckOpenControls rejects the pair, each side is chosen on its own: the first
            // video device accepted with no audio, and the first audio device accepted with no
            // video.
            if (vid != videoNone && aud != audioNone)
            {
                if (!AppLauncher.Instance.CheckOpenControls((Window.GetWindow(this) as JobWindow), vid, aud, false))
                {
                    // Each rejected device resets vid to "None", so vid is "None" unless some
                    // device passes. Example: for [A, B, None], if A fails and B passes, vid
                    // becomes B.
                    foreach (VideoCaptureDevice v in VideoDevices)
                    {
                        if (AppLauncher.Instance.CheckOpenControls((Window.GetWindow(this) as JobWindow), v, audioNone, false))
                        {
                            vid = v;
                            break;
                        }
                        vid = videoNone;
                    }
                    foreach (AudioInputDevice a in AudioDevices)
                    {
                        if (AppLauncher.Instance.CheckOpenControls((Window.GetWindow(this) as JobWindow), videoNone, a, false))
                        {
                            aud = a;
                            break;
                        }
                        aud = audioNone;
                    }
                }
            }

            // The pair is applied only when the video actually changes; otherwise the audio chosen
            // above is discarded and the flag is just cleared.
            if (mCurrentVideo != vid)
            {
                mCurrentVideo = vid;
                mCurrentAudio = aud;
                SetControl(false);
            }
            else
                mSelectionChanging = false;
        }

        /// <summary>
        /// Sets the control.
        /// </summary>
        /// <param name="device">The device.</param>
        public void SetControl(AudioInputDevice device)
        {
            // Mirror of the video overload, with audio as the device asked for and the first real
            // video device as its partner.
            mSelectionChanging = true;

            // The LT1000 microphone also leads to the full LT1000 pair.
            if (device.Name == "LT1000 Microphone")
            {
                SetControlSquid();
                return;
            }

            AudioInputDevice aud = (AudioDevices.Where(d => d.Name == device.Name)).ToArray().Length > 0 ?
                    (AudioDevices.Where(d => d.Name == device.Name)).ToArray()[0] : audioNone;

            VideoCaptureDevice vid = VideoDevices.Where(v => v != videoNone).ToArray().Length > 0 ?
                VideoDevices.Where(v => v != videoNone).ToArray()[0] : videoNone;

            if (aud != audioNone && vid != videoNone)
            {

                if (!AppLauncher.Instance.CheckOpenControls((Window.GetWindow(this) as JobWindow), vid, aud, false))
                {
                    foreach (VideoCaptureDevice v in VideoDevices)
                    {
                        if (AppLauncher.Instance.CheckOpenControls((Window.GetWindow(this) as JobWindow), v, audioNone, false))
                        {
                            vid = v;
                            break;
                        }
                        vid = videoNone;
                    }
                    foreach (AudioInputDevice a in AudioDevices)
                    {
                        if (AppLauncher.Instance.CheckOpenControls((Window.GetWindow(this) as JobWindow), videoNone, a, false))
                        {
                            aud = a;
                            break;
                        }
                        aud = audioNone;
                    }
                }
            }

            // Applied only when the audio changes; if it is already current, nothing else is
            // updated.
            if (mCurrentAudio != aud)
            {
                mCurrentVideo = vid;
                mCurrentAudio = aud;
                SetControl(false);
            }
            else
                mSelectionChanging = false;
        }

        /// <summary>
        /// Clears both devices; SetControl(false) still runs the checks and raises ControlChanged
        /// with the two "None" entries.
        /// </summary>
        public void SetControlNone()
        {
            mSelectionChanging = true;
            mCurrentVideo = videoNone;
            mCurrentAudio = audioNone;
            SetControl(false);
            SetImage();
        }

        /// <summary>
        /// Keeps the current video and clears only the audio before re-running the checks.
        /// </summary>
        public void SetAudioNone()
        {
            mSelectionChanging = true;
            mCurrentAudio = audioNone;
            SetControl(false);
            SetImage();
        }


        /// <summary>
        /// Sets the control squid.
        /// </summary>
        public void SetControlSquid()
        {
            try
            {
                mSelectionChanging = true;

                // Falls back to the first list entry when no LT1000 device is present: a real
                // device if any exist, otherwise "None".
                VideoCaptureDevice vid = (VideoDevices.Where(d => d.Name == "LT1000 Video Camera")).ToArray().Length > 0 ?
                        (VideoDevices.Where(d => d.Name == "LT1000 Video Camera")).ToArray()[0] : VideoDevices[0];

                AudioInputDevice aud = (AudioDevices.Where(d => d.Name == "LT1000 Microphone")).ToArray().Length > 0 ?
                        (AudioDevices.Where(d => d.Name == "LT1000 Microphone")).ToArray()[0] : AudioDevices[0];

                // Same separate fallback as in the device overloads, but only when both sides are
                // real and rejected as a pair.
                if (vid != videoNone && aud != audioNone && !AppLauncher.Instance.CheckOpenControls((Window.GetWindow(this) as JobWindow), vid, aud, false))
                {
                    foreach (VideoCaptureDevice v in VideoDevices)
                    {
                        if (AppLauncher.Instance.CheckOpenControls((Window.GetWindow(this) as JobWindow), v, audioNone, false))
                        {
                            vid = v;
                            break;
                        }
                        vid = videoNone;
                    }
                    foreach (AudioInputDevice a in AudioDevices)
                    {
                        if (AppLauncher.Instance.CheckOpenControls((Window.GetWindow(this) as JobWindow), videoNone, a, false))
                        {
                            aud = a;
                            break;
                        }
                        aud = audioNone;
                    }
                }

                // Unlike the device overloads, the result is applied even if it matches the
                // current selection.
                mCurrentVideo = vid;
                mCurrentAudio = aud;
                SetControl(false);
            }
            catch (Exception ex)
            {
                // Any exception is logged and not rethrown; the selection is left as it was when
                // the exception happened.
                ClassLogger logger = new ClassLogger(TaldaVo.Common.LoggingLibrary.CoreApplication, "HardwareSelector");
                logger.CreateLogEntry(TaldaVo.Common.ErrorSeverity.Error, "SetControlSquid", ex.Message, "Error setting control to LT1000");
            }
        }

        /// <summary>
        /// Sets the control.
        /// </summary>
        /// <param name="promptChange">If set to <c>true</c>, prompt change.</param>
        private void SetControl(bool promptChange)
        {
            // Central pass that every selection path ends in; promptChange is passed on to
            // CheckOpenControls.
            mSelectionChanging = true;

            // if some objects are null, get the first items instead
            if (mCurrentAudio == null)
            {
                // Null devices fall back to the first non-"None" entry, or to "None" when the list
                // has only the sentinel.
                AudioInputDevice aud = (AudioDevices.Where(d => d != audioNone)).ToArray().Length > 0 ? (AudioDevices.Where(d => d != audioNone)).ToArray()[0] : audioNone;
                mCurrentAudio = aud;
            }
            if (mCurrentVideo == null)
            {
                VideoCaptureDevice vid = (VideoDevices.Where(d => d != videoNone)).ToArray().Length > 0 ? VideoDevices.Where(d => d != videoNone).ToArray()[0] : videoNone;
                mCurrentVideo = vid;
            }
            // if the current audio is not none, check to see if its item in the list
            if (mCurrentAudio != audioNone)
            {
                // Checks by reference that the current device is still in HardwareManager's live
                // list, since it may have been unplugged since it was chosen.
                AudioInputDevice aud = (HardwareManager.Instance.AudioInputDevices.Where(a => a == mCurrentAudio)).ToArray().Length > 0 ?
                    (HardwareManager.Instance.AudioInputDevices.Where(a => a == mCurrentAudio)).ToArray()[0] : null;
                if (aud == null)
                {
                    if (HardwareManager.Instance.AudioInputDevices.Count > 0) 
                    {
                        // A device that has gone is replaced by the first hardware device only
                        // when exactly one job window is open. Example: with two windows open it
                        // becomes "None" instead.
                        mCurrentAudio = AppLauncher.Instance.JobWindows.Count == 1 ? HardwareManager.Instance.AudioInputDevices[0] : audioNone;
                    }
                    else
                    {
                        mCurrentAudio = audioNone;
                    }
                }
                else
                {
                    mCurrentAudio = aud;
                }
            }
            if (mCurrentVideo != videoNone)
            {
                VideoCaptureDevice v = (HardwareManager.Instance.VideoCaptureDevices.Where(pred => { return pred == mCurrentVideo; })).ToArray().Length > 0 ?
                    (HardwareManager.Instance.VideoCaptureDevices.Where(pred => { return pred == mCurrentVideo; })).ToArray()[0] : null;
                if (v == null)
                {
                    if (HardwareManager.Instance.VideoCaptureDevices.Count > 0)
                    {
                        mCurrentVideo = AppLauncher.Instance.JobWindows.Count == 1 ? HardwareManager.Instance.VideoCaptureDevices[0] : videoNone;
                    }
                    else
                    {
                        mCurrentVideo = videoNone;
                    }
                }
                else
                {
                    mCurrentVideo = v;
                }
            }

            // the LT1000 microphone only pairs with the LT1000 camera
            if (mCurrentAudio.Name == "LT1000 Microphone" && mCurrentVideo.Name != "LT1000 Video Camera")
            {
                bool isAudChanged = false;
                foreach (AudioInputDevice ad in m_audioDevices)
                {
                    if (ad.Name != "LT1000 Microphone" && ad != audioNone && this.cbAudio.Items.Contains(ad))
                    {
                        mCurrentAudio = ad;
                        isAudChanged = true;
                        break;
                    }
                }
                if (!isAudChanged)
                    mCurrentAudio = audioNone;
            }

            // If the final pair is refused, with a prompt when promptChange is true, both sides
            // are cleared to "None".
            if (!AppLauncher.Instance.CheckOpenControls((Window.GetWindow(this) as JobWindow), mCurrentVideo, mCurrentAudio, promptChange))
            {
                mCurrentVideo = videoNone;
                mCurrentAudio = audioNone;
            }

            // Must run after the video is final, because the Squid depends on whether the LT1000
            // camera ended up selected.
            SetSquid();

            // Setting SelectedItem raises SelectionChanged, which the handlers ignore because
            // mSelectionChanging is still true.
            if (this.cbAudio != null)
            {
                this.cbAudio.SelectedItem = mCurrentAudio;
            }
            if (this.cbCameras != null)
            {
                this.cbCameras.SelectedItem = mCurrentVideo;
            }

            SetImage();

            // Listeners receive the resolved pair and Squid after all the fallbacks above.
            ControlOperationEventArgs controlArg = new ControlOperationEventArgs(mCurrentVideo, mCurrentAudio, mCurrentSquid);
            controlArg.RoutedEvent = ControlChangedEvent;
            this.RaiseEvent(controlArg);

            // The flag is cleared here, or by the device overloads of SetControl when the device
            // asked for is already current.
            mSelectionChanging = false;
        }

        /// <summary>
        /// Setssquid.
        /// </summary>
        private void SetSquid()
        {
            // If the LT1000 camera is selected but no Squids exist, mCurrentSquid keeps its
            // previous value.
            if (mCurrentVideo.Name == "LT1000 Video Camera")
            {
                if (HardwareManager.Instance.Squids.Count > 0)
                {
                    // Takes only the first Squid the enumeration yields.
                    foreach (Squid squid in AppLauncher.Instance.HardwareManager.Squids)
                    {
                        mCurrentSquid = squid;
                        break;
                    }
                }
            }
            else
            {
                mCurrentSquid = null;
            }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the ControlDropDown element.
        /// </summary>
        private void cbControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips changes made in code during a SetControl pass.
            if (mSelectionChanging)
                return;

            // Selecting the LT1000 camera goes through the device overload, which selects the full
            // LT1000 pair; any other choice re-validates the current pair with prompting.
            if (e.AddedItems.Count > 0 && ((VideoCaptureDevice)e.AddedItems[0]).Name == "LT1000 Video Camera")
            {
                SetControl((VideoCaptureDevice)e.AddedItems[0]);
            }
            else
            {
                SetControl(true);
            }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the cbAudio element.
        /// </summary>
        private void cbAudio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips changes made in code; any user change re-validates with prompting enabled.
            if (mSelectionChanging)
                return;

            SetControl(true);
        }

        #endregion

        /// <summary>
        /// Sets the image box.
        /// </summary>
        private void SetImage()
        {
            // Nothing changes until both devices are set. The title (count text) is shown only for
            // the LT1000 camera; "None" is recognised by its localized name.
            if (mCurrentVideo == null || mCurrentAudio == null)
                return;
            else if (mCurrentVideo.Name == "LT1000 Video Camera")
            {
                tbTitle.Visibility = Visibility.Visible;
                live_preview_panel.Background = m_squidImageBrush;
            }
            else if (mCurrentVideo.Name == LocaleSelector.GetValue("None"))
            {
                tbTitle.Visibility = Visibility.Hidden;
                live_preview_panel.Background = m_noImageBrush;
            }
            else
            {
                tbTitle.Visibility = Visibility.Hidden;
                live_preview_panel.Background = m_camImageBrush;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            // Only the hardware list subscriptions are released; the timer and the preview
            // presenter are left as they are.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Exceptions while unsubscribing are swallowed, so Dispose never throws from
                    // here.
                    HardwareManager.Instance.VideoCaptureDevices.CollectionChanged -= CaptureDevices_CollectionChanged;
                    HardwareManager.Instance.AudioInputDevices.CollectionChanged -= AudioDevices_CollectionChanged;
                }
                catch
                { }
            }
        }

        /// <summary>
        /// In D3dImage mode the preview is added at once, and only if the panel has no children
        /// yet, so it is not added twice. In other modes it is added when the timer ticks.
        /// </summary>
        private void HQLiveExpander_Expanded(object sender, RoutedEventArgs e)
        {
            if (SystemData.Preferences.MediaDisplayMode != MediaDisplayMode.D3dImage)
                m_timer.Start();
            else
            {
                if (live_preview_panel.Children.Count <= 0)
                    live_preview_panel.Children.Add(cameras);
            }
        }

        private void HQLiveExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            // The preview stays in the panel in D3dImage mode; stopping the timer stops a pending
            // add after the expander has collapsed.
            if(SystemData.Preferences.MediaDisplayMode != MediaDisplayMode.D3dImage)
                live_preview_panel.Children.Remove(cameras);
            m_timer.Stop();
        }

        /// <summary>
        /// Adds the preview once, then stops the timer so it is not added again.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            live_preview_panel.Children.Add(cameras);
            m_timer.Stop();
        }
    }
}
