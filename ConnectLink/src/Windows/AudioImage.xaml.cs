/*
 * A dialog that shows a preview of an image and records sound through AudioControl from an input
 * device the user picks. The device list copies HardwareManager's AudioInputDevices plus a local
 * None entry, and later hardware changes are mirrored into it on the UI thread until the window
 * closes. None is selected while the window is built, and the first listed device replaces it on
 * load when a real one exists. Every close stops a running recording and copies the recorder's
 * output file into OutputFile unless that file name is empty, which Cancel arranges beforehand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using ConnectLink.Hardware;
using TaldaVo.ConnectLink.Common.Hardware;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Gui.Controls;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for AudioImage.xaml
    /// </summary>
    public partial class AudioImage : Window, INotifyPropertyChanged
    {
		#region members

        private string _imagePath;
        private string _audioPath;
        private ObservableCollection<AudioInputDevice> _audioDevices;
        private AudioInputDevice _currentAudio;

		#endregion

		#region properties

        public string ImagePath { get { return this._imagePath; } }

        public string AudioPath { get { return this._audioPath; } }

        public string OutputFile { get; set; }

        public ObservableCollection<AudioInputDevice> AudioDevices { get { return this._audioDevices; } }

        public bool IsRecording { get { return this.AudioControl.IsRecording; } }

        public AudioInputDevice CurrentAudio
        {
            get { return _currentAudio; }
            set
            {
                _currentAudio = value;
                // The recorder records from the chosen device; the None entry leaves it without one.
                if (AudioControl != null)
                {
                    AudioControl.AudioDevicePath = value != null && value != _audioNone ? value.DevicePath : null;
                }
                OnPropertyChanged("CurrentAudio");
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this entry exists when the
        /// constructor adds it; AudioImage_OnLoaded recognises the placeholder by a DevicePath of
        /// "None" rather than by reference.
        /// </summary>
        private AudioInputDevice _audioNone = new AudioInputDevice("None") { Name = LocaleSelector.GetValue("None") };

		#endregion


		#region ctors
        public AudioImage(Window owner, string imagePath, string audioPath)
		{
            this._audioDevices = new ObservableCollection<AudioInputDevice>();

            foreach(AudioInputDevice dev in ConnectLink.Hardware.HardwareManager.Instance.AudioInputDevices)
            {
                this._audioDevices.Add(dev);
            }
            this._audioDevices.Add(this._audioNone);
            // AudioControl is still null before InitializeComponent, so this only stores the
            // selection; the recorder gets no device path here.
            this.CurrentAudio = this._audioNone;

            // The singleton's event holds a reference to this window until OnClosed unsubscribes.
            ConnectLink.Hardware.HardwareManager.Instance.AudioInputDevices.CollectionChanged += AudioInputDevices_CollectionChanged;

            this.Owner = owner;

            this._imagePath = imagePath;
            this._audioPath = audioPath;

            // Set before InitializeComponent so the XAML bindings resolve against this window's
            // properties as soon as they are created.
            this.DataContext = this;

            InitializeComponent();

            // The recorder's button only asks for a recording; the dialog starts and stops it.
            this.AudioControl.RecordButtonClicked += (sender, device) => this.AudioControl.Record();
		}

		#endregion

		#region methods

        /// <summary>
        /// Calling Record while IsRecording is how this dialog ends a recording, so the check makes
        /// this harmless to call when idle.
        /// </summary>
        public void StopRecording()
        {
            if(this.AudioControl.IsRecording)
            {
                this.AudioControl.Record();
            }
        }


        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.StopRecording();

            // With the file name cleared, OnClosing skips copying it, so OutputFile keeps its
            // earlier value, null if never set.
            this.AudioControl.OutputSoundFile = string.Empty;

            this.Close();
        }

        private void BtnSave_OnClick(object sender, RoutedEventArgs e)
        {
            this.StopRecording();

            this.Close();
        }

        private void AudioImage_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The None entry is always in the list, so more than one entry means at least one real
            // device; with a single microphone the list is [microphone, None] and index 0 selects
            // it.
            if (this.CurrentAudio != null && this.CurrentAudio.DevicePath == "None" && this.AudioDevices != null && this.AudioDevices.Count > 1)
            {
                this.CurrentAudio = this.AudioDevices[0];
            }
        }

        void AudioInputDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The hardware list may change on another thread, and a collection bound to the UI
            // must be edited on the dispatcher thread; the edit is queued asynchronously.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // New devices are appended after the None entry.
                        foreach (AudioInputDevice dev in e.NewItems)
                        {
                            this._audioDevices.Add(dev);
                        }
                        break;

                    case NotifyCollectionChangedAction.Remove:
                        foreach (AudioInputDevice dev in e.OldItems)
                        {
                            // Devices are matched by Name; a recording from the removed device is
                            // stopped before the selection moves to None, which also clears the
                            // recorder's device path.
                            if (dev.Name == this.CurrentAudio.Name && this.AudioControl.IsRecording)
                            {
                                this.AudioControl.Record();
                            }
                            if (this._currentAudio.Name == dev.Name)
                            {
                                this.CurrentAudio = this._audioNone;
                            }
                            this._audioDevices.Remove(dev);
                        }
                        break;

                }
            }));
        }

        /// <summary>
        /// The image element's DataContext is expected to be a file path: null clears the preview,
        /// and an empty or missing path shows a packaged placeholder image. OnLoad reads the whole
        /// file during decoding and IgnoreImageCache skips earlier cached copies, so the latest
        /// file contents are shown and the file is not kept open. Only the first frame is shown,
        /// and a failed decode is only traced, leaving the previous image.
        /// </summary>
        private void image_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
			try
			{
                string source = e.NewValue as string;
                if (source == null)
                {
                    ImagePreview.Source = null;
                }
                else
                {
                    Uri uri;
                    if (source.Length == 0 || !File.Exists(source))
                    {
                        uri = new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/image_unavailable.jpg");
                    }
                    else
                    {
                        uri = new Uri(source);
                    }
                    BitmapDecoder bitmapDecoder = BitmapDecoder.Create(uri, BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
                    ImagePreview.Source = bitmapDecoder.Frames[0];
                }
			}
			catch (Exception ex)
			{
                Trace.WriteLine(ex.Message);
			}
        }

        /// <summary>
        /// Runs for Save, Cancel and the title-bar close alike, so closing from the title bar keeps
        /// the recording as Save does.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (this.AudioControl.IsRecording)
            {
                this.AudioControl.Record();
            }

            if (!string.IsNullOrEmpty(this.AudioControl.OutputSoundFile))
            {
                this.OutputFile = this.AudioControl.OutputSoundFile;
            }

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            ConnectLink.Hardware.HardwareManager.Instance.AudioInputDevices.CollectionChanged -= AudioInputDevices_CollectionChanged;

            base.OnClosed(e);
        }

		#endregion


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by the CurrentAudio setter so the device selector binding follows changes made in
        /// code.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        #endregion
    }
}
