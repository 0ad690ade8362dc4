/*
 * A window that shows a downscaled image preview next to two note text boxes and slides open the
 * group box of whichever box has focus while closing the other. Callers load the image with
 * SetData, can drive the window without a mouse through Traverse and Select, and read Saved after
 * it closes to tell a save from a cancel. PrivateNote and PublicNote raise PropertyChanged on each
 * assignment.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.FaultCodes;


namespace ConnectLink.Windows
{
    public partial class NotePreview : Window, INotifyPropertyChanged
    {
        private Storyboard mOpenStoryboard, mCloseStoryboard;

        public NotePreview()
        {
            InitializeComponent();

            // Both storyboards are looked up once and shared by the two GotFocus handlers;
            // FindResource throws if either key is missing, so a bad resource fails at
            // construction.
            mOpenStoryboard = (Storyboard)this.FindResource("FadeRight");
            mCloseStoryboard = (Storyboard)this.FindResource("FadeLeft");
        }

        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the note focus scope on tbNote, so Traverse and Select have a focused element
            // from the first call.
            FocusManager.SetFocusedElement(noteFocusScope, tbNote);
        }

        public FaultSubCode SelectedFaultCode
        {
            get { return null; }
        }

        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        private string mPrivateNote = "";
        public string PrivateNote
        {
            get { return mPrivateNote; }
            set { mPrivateNote = value; OnPropertyChanged("PrivateNote"); }
        }

        private string mPublicNote = "";
        public string PublicNote
        {
            get { return mPublicNote; }
            set { mPublicNote = value; OnPropertyChanged("PublicNote"); }
        }

        public bool Saved { get; set; }

        public void SetData(string imageFilePath, DateTime timeStamp)
        {
            // Set Image
            BitmapImage bitmapImage = new BitmapImage();
            // The Uri constructor throws on a relative path, so imageFilePath must be absolute.
            Uri uri = new Uri(imageFilePath);
            bitmapImage.BeginInit();
            // Only the width is set, so the image decodes at 300 pixels wide with its height
            // scaled to keep the aspect ratio.
            bitmapImage.DecodePixelWidth = 300;
            // OnLoad reads the whole file during EndInit so the file is not held open, and
            // IgnoreImageCache forces a fresh read when the same path was loaded earlier.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitmapImage.UriSource = uri;
            bitmapImage.EndInit();
            imagePreview.Source = bitmapImage;
        }

        private void self_Unloaded(object sender, RoutedEventArgs e)
        {
            imagePreview.Source = null;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveClose();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void Traverse(TraversalRequest request)
        {
            request.Wrapped = true;
            UIElement focusedElement = FocusManager.GetFocusedElement(noteFocusScope) as UIElement;

            // When nothing in the scope has focus, the first call only places focus on tbNote and
            // does not apply the request.
            if (focusedElement == null)
            {
                FocusManager.SetFocusedElement(noteFocusScope, tbNote);
                return;
            }

            focusedElement.MoveFocus(request);
        }

        public void Select()
        {
            if (!(FocusManager.GetFocusedElement(noteFocusScope) is UIElement)) { return; }

            IInputElement inputElement = FocusManager.GetFocusedElement(noteFocusScope);

            // A three-state toggle whose IsChecked is null stays null, because negating a null
            // bool? gives null.
            if (inputElement is ToggleButton)
            {
                ((ToggleButton)inputElement).IsChecked = !((ToggleButton)inputElement).IsChecked;
            }
            else if (inputElement is Button)
            {
                inputElement.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        public void SaveClose()
        {
            // Saved is set before Close so code reading it after the window closes sees true; the
            // cancel path never sets it.
            Saved = true;
            Close();
        }

        private void tbNote_GotFocus(object sender, RoutedEventArgs e)
        {
            gbPrivateNote.BeginStoryboard(mCloseStoryboard);
            gbNote.BeginStoryboard(mOpenStoryboard);
        }

        private void tbPrivateNote_GotFocus(object sender, RoutedEventArgs e)
        {
            gbPrivateNote.BeginStoryboard(mOpenStoryboard);
            gbNote.BeginStoryboard(mCloseStoryboard);
        }

        private void btnPrivate_Click(object sender, RoutedEventArgs e)
        {
            // This only moves focus; tbPrivateNote_GotFocus then runs the open and close
            // animations.
            tbPrivateNote.Focus();
        }

        private void btnNote_Click(object sender, RoutedEventArgs e)
        {
            tbNote.Focus();
        }
    }
}
