/*
 * Lets the user edit a private copy of an image and, on apply, writes the result as a new JPEG
 * file in the same directory as that copy. The constructor copies the source into the app temp
 * directory, points ImageView at the copy and then restores saved window settings. Replace encodes
 * the finalized bitmap and moves _imagePath to the new file only after a successful write.
 * OnClosing asks about unsaved changes and uses that path change to tell whether saving worked,
 * while the change handler keeps an asterisk in the title. Width and Height persist through
 * IDatabaseSerializable as invariant-culture text.
 */
#region

using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Gui.Windows;
using TaldaVo.ConnectLink.ImageEditor.Controls;

#endregion

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for ImageEditor.xaml
    /// </summary>
    public partial class ImageEditor : IDatabaseSerializable
    {
        /// <summary>
        /// The temp copy made by the constructor, then the new file once Replace succeeds.
        /// </summary>
        private string _imagePath;

        /// <summary>
        /// After a successful Replace this returns the newly written JPEG path; otherwise it
        /// returns the temp copy.
        /// </summary>
        public string ImagePath
        {
            get
            {
                return _imagePath;
            }
            set
            {
                _imagePath = value;
            }
        }

        /// <summary>
        /// Satisfies the new() constraint of SetApplicationSettings; the editor itself is always
        /// opened with an image.
        /// </summary>
        public ImageEditor()
        {
            InitializeComponent();
        }

        public ImageEditor(Window owner, string imagePath)
        {
            InitializeComponent();

            Owner = owner;

            // GetFileName gives an empty string when imagePath ends in a separator, as in
            // "C:\pics\", so a GUID name is used instead.
            var tempFile = Path.GetFileName(imagePath);
            var fileExtension = Path.GetExtension(imagePath);

            if (string.IsNullOrEmpty(tempFile))
            {
                tempFile = Guid.NewGuid() + fileExtension;
            }

            string newFile = Path.Combine(Utilities.GetAppTempDirectoryPath(), tempFile);

            // Later writes therefore go to the temp directory rather than next to the source file.
            FileEx.Copy(imagePath, newFile);

            ImageView.SourceImagePath = newFile;
            ImageView.TempDirectory = Utilities.GetAppTempDirectoryPath();

            _imagePath = newFile;

            // These are margins around the image: an 800x600 image gives an 820x700 window, before
            // the stored settings applied below may override it.
            Width = ImageView.ImageWidth + 20;
            Height = ImageView.ImageHeight + 100;

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Sets the initial title from the copy's name; null arguments are fine because the
            // handler reads neither.
            imageView_IsChangedUpdated(null, null);

            // Runs last so that saved Width and Height replace the image-based size.
            SqliteDatabaseConnection.Instance.SetApplicationSettings(this);
        }

        /// <summary>
        /// On any failure the message is shown and _imagePath is left unchanged, which OnClosing
        /// relies on to detect a failed save.
        /// </summary>
        private void Replace()
        {
            // With no edits, no file is written and DialogResult is not set.
            if (!ImageView.IsChanged)
            {
                return;
            }

            try
            {
                BitmapSource img = ImageView.FinalizeImage();

                string directory = Path.GetDirectoryName(_imagePath);

                // GetDirectoryName returns null or empty for a bare file name or a root path, so
                // the temp directory is used instead.
                if (string.IsNullOrEmpty(directory))
                {
                    directory = Utilities.GetAppTempDirectoryPath();
                }

                string fileName = Utilities.GetCopyFileName(_imagePath, null);
                string destFileName = Path.Combine(directory, fileName);

                // Encodes a single frame as JPEG at the highest quality level.
                var encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(img));
                encoder.QualityLevel = 100;

                // CreateNew throws IOException if destFileName already exists, so an existing file
                // is never overwritten; the catch below reports it.
                using (var stream = new FileStream(destFileName, FileMode.CreateNew, FileAccess.Write))
                {
                    encoder.Save(stream);
                }

                _imagePath = destFileName;

                // Setting DialogResult closes a window shown with ShowDialog and hands true to its
                // caller.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                Alert.ShowMessage(this, "Error", ex.Message);
            }
        }

        /// <summary>
        /// Yes saves and cancels the close if the save failed, No discards, and any other answer
        /// keeps the window open. Settings are saved on every closing attempt, including cancelled
        /// ones.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (ImageView.IsChanged)
            {
                int result = Alert.ShowMessage(this, "ItemModified", "Save_Now",
                                               new[] { "Yes", "No", "Cancel" });

                // This is an index into the button array: 0 is Yes, 1 is No, and anything else
                // keeps the window open.
                if (result == 0)
                {
                    // save changes
                    string previousPath = _imagePath;
                    Replace();

                    // Replace only moves _imagePath after the new file is written; keep the
                    // window open when that did not happen.
                    if (_imagePath == previousPath)
                    {
                        e.Cancel = true;
                    }
                }
                else if (result == 1)
                {
                    //negate any changes
                    ImageView.SourceImagePath = null;
                }
                else
                {
                    e.Cancel = true;
                }
            }

            SqliteDatabaseConnection.Instance.SaveApplcationSettings(this);

            base.OnClosing(e);
        }

        /// <summary>
        /// The constructor also calls this once; an edited "photo.jpg" shows as "photo.jpg*".
        /// </summary>
        private void imageView_IsChangedUpdated(object sender, RoutedEventArgs e)
        {
            Title = Path.GetFileName(_imagePath);

            if (ImageView.IsChanged)
            {
                Title += "*";
            }
        }

        #region Commands

        private void ApplyChanges_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ImageView.IsChanged;
            // Handled stops the query from routing further up the element tree.
            e.Handled = true;
        }

        private void DiscardChanges_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// With no edits, Replace returns at once and the window simply closes.
        /// </summary>
        private void ApplyChanges_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Replace();
            Close();
        }

        private void DiscardChanges_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ImageView.SourceImagePath = null;
            Close();
        }

        #endregion Commands

        #region settings

        /// <summary>
        /// This is the fixed key under which every instance's settings are stored.
        /// </summary>
        public string GroupName
        {
            get
            {
                return "ConnectLink.Windows.ImageEditor";
            }
        }

        /// <summary>
        /// Only Width and Height are restored, and other names are ignored. Values are parsed with
        /// the invariant culture, so "1024.5" reads the same in any locale; malformed text throws
        /// FormatException.
        /// </summary>
        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            if (propertyName == "Width")
            {
                Width = double.Parse(propertyValue, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (propertyName == "Height")
            {
                Height = double.Parse(propertyValue, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Stores the rendered size, so a window the user resized reopens at that size.
        /// </summary>
        public System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> GetPropertyValues()
        {
            var result = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();

            result.Add(new System.Collections.Generic.KeyValuePair<string, string>("Width", ActualWidth.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            result.Add(new System.Collections.Generic.KeyValuePair<string, string>("Height", ActualHeight.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            result.Add(new System.Collections.Generic.KeyValuePair<string, string>("Zoom", ImageView.Zoom.ToString()));

            return result;
        }

        #endregion
    }
}
