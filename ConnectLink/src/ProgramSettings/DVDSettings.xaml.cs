/*
 * Backs the DVD settings panel: it binds the template combo to the shared DVD template list and
 * lets the user add or remove templates. It keeps the TV format in sync across its own dependency
 * property, the format combo box and the shared preferences. It also lets the user pick an image
 * and a video, which are converted and copied into media storage. SaveState snapshots the stored
 * preferences so that a later CancelChanges can restore the TV format. Picked images are resized
 * to 720×480 unless resizing is off, and picked videos are copied or transcoded to a DVD NTSC .vob
 * before being saved and registered as media in use.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ConnectLink.Windows;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Data;
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Locale;
using TaldaVo.ConnectLink.Common.Video;
using TaldaVo.ConnectLink.Gui.Windows;

namespace ConnectLink.ProgramSettings
{
    /// <summary>
    /// Interaction logic for the DVD Settings User Control
    /// </summary>
    internal partial class DVDSettings
    {
        /// <summary>
        /// Snapshot of the stored preferences taken by SaveState; it is null until then, and
        /// CancelChanges does nothing while it is null.
        /// </summary>
        private UserPreferences m_savedPreferences;

        public DVDSettings()
        {
            InitializeComponent();

            // When no system data is loaded, the control is left unbound instead of dereferencing
            // null below.
            if (Utilities.SystemData == null)
            {
                return;
            }

            cbCategory.DataContext = Utilities.SystemData.DvdTemplatesActual;

            // Setting the property fires OnDvdTvFormatChanged when the value differs from the NTSC
            // default, which writes the same value back to preferences.
            this.DvdTvFormat = Utilities.SystemData.Preferences.DvdTvFormat;
            this.cbDvdTvFormat.ItemsSource = Enum.GetValues(typeof(DvdTvFormat));
            this.cbDvdTvFormat.SelectedValue = DvdTvFormat;
            this.cbSegmentOverview.ItemsSource = Enum.GetValues(typeof(DVDSegmentOverview));
            this.cbVideoQuality.ItemsSource = Enum.GetValues(typeof (DvdVideoBitRateQuality));
        }

        public void CancelChanges()
        {
            // Restore the DVD standard in case it was changed via the drop down combo here.
            if (m_savedPreferences != null)
            {
                // Writes the snapshot value back to the shared preferences and moves the combo to
                // match; that selection change re-runs cbDvdTvFormat_SelectionChanged, which
                // stores the same value again.
                Utilities.SystemData.Preferences.DvdTvFormat = m_savedPreferences.DvdTvFormat;
                this.cbDvdTvFormat.SelectedValue = Utilities.SystemData.Preferences.DvdTvFormat;
            }
        }

        public void SaveState()
        {
            // Reads the persisted settings from the database rather than copying the in-memory
            // preferences, so the snapshot holds the last saved state, not unsaved edits.
            this.m_savedPreferences = SqliteDatabaseConnection.Instance.GetApplicationSettings<UserPreferences>();
        }

        public void SetSelectedItem(object selectedItem)
        {
            // Any exception from assigning the selection is swallowed, so callers never see a
            // failure here.
            try
            {
                this.cbCategory.SelectedItem = selectedItem;
            }
            catch {}
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            string newcategory = StringEntryWindow.ShowWin(Window.GetWindow(this), LocaleSelector.Instance.Strings["DVDSettings_TemplateName"],LocaleSelector.Instance.Strings["DVDSettings_TemplateTitle"]);
            
            // A cancelled dialog or an empty name adds nothing.
            if (string.IsNullOrEmpty(newcategory))
            {
                return;
            }

            // New templates go to the front of the list with default settings, and index 0 is then
            // selected so the one just created is shown.
            Utilities.SystemData.DvdTemplatesActual.Insert(0, new DVDTemplates(newcategory, new UserDVDSettings()));
            this.cbCategory.SelectedIndex = 0;
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // At least one template is kept: with one or zero templates, removal is refused.
            if (Utilities.SystemData.DvdTemplates.Count <= 1)
            {
                return;
            }

            // The selected item's position in the combo is used as the list index, which relies on
            // the combo showing this same list in order; afterwards the first remaining template
            // is selected.
            Utilities.SystemData.DvdTemplatesActual.RemoveAt(cbCategory.Items.IndexOf(cbCategory.SelectedItem));
            this.cbCategory.SelectedIndex = 0;
        }

        private void cbCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A removal or list change can leave no selection (index -1); selecting the first
            // entry keeps a template shown as long as the list is not empty.
            if (cbCategory.SelectedIndex < 0)
            {
                cbCategory.SelectedIndex = 0;
            }
        }

        private void btnWhatIsTvFormatStd_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from the helper dialog is swallowed.
            try
            {
                var dialog = new DvdTvFormatHelper(DvdTvFormatHelper.DialogType.DvdOutputSettings, DvdTvFormat)
                {
                    Owner = Window.GetWindow(this)
                };

                dialog.ShowDialog();

                // The dialog's choice is applied without checking ShowDialog's result; the
                // property change updates preferences, and the combo is moved to match.
                this.DvdTvFormat = dialog.SelectedFormat;
                this.cbDvdTvFormat.SelectedValue = this.DvdTvFormat;
            }
            catch {}
        }

        private void cbDvdTvFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared; only an actual new value is
            // copied to the property and the shared preferences.
            if (e.AddedItems.Count > 0)
            {
                this.DvdTvFormat = (DvdTvFormat)e.AddedItems[0];
                Utilities.SystemData.Preferences.DvdTvFormat = this.DvdTvFormat;
            }
        }

        private void sliderDuration_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider can raise ValueChanged during InitializeComponent, before labelSlider has
            // been created.
            if (labelSlider == null)
            {
                return;
            }

            // The singular label is used only for exactly 1; for example 1 gives "Second", while 0
            // or 2.5 give "Seconds".
            labelSlider.Content = e.NewValue == 1 ? LocaleSelector.Instance.Strings["Second"] : LocaleSelector.Instance.Strings["Seconds"];
        }

        /// <summary>
        /// Defaults to NTSC; every actual change of value goes through OnDvdTvFormatChanged, which
        /// pushes the new value into the shared preferences.
        /// </summary>
        public static DependencyProperty DvdTvFormatProperty = DependencyProperty.Register("DvdTvFormat", typeof(DvdTvFormat), typeof(GeneralSettings), new FrameworkPropertyMetadata(DvdTvFormat.NTSC, OnDvdTvFormatChanged));
        public DvdTvFormat DvdTvFormat
        {
            get { return (DvdTvFormat)GetValue(DvdTvFormatProperty); }
            set
            {
                SetValue(DvdTvFormatProperty, value);
            }
        }

        private static void OnDvdTvFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)                               
        {                        
            ((DVDSettings)d).OnDvdTvFormatChanged(e);                   
        }

        /// <summary>
        /// Runs for each real change, whether it comes from the constructor, the combo or the
        /// helper dialog, so preferences hold the last chosen format.
        /// </summary>
        protected virtual void OnDvdTvFormatChanged(DependencyPropertyChangedEventArgs e)                      
        {
            Utilities.SystemData.Preferences.DvdTvFormat = (DvdTvFormat)e.NewValue;
        }

        public bool ResizeAspectRatio
        {
            get
            {
                return mResizeAspectRatio;
            }
            set
            {
                mResizeAspectRatio = value;
            }
        }

        /// <summary>
        /// Defaults to true, so a picked image is stretched to 720×480 unless this is turned off.
        /// </summary>
        private bool mResizeAspectRatio = true;

        private void btnImageOpen_Click(object sender, RoutedEventArgs e)
        {

            var fileDialog = new System.Windows.Forms.OpenFileDialog
            {
                AutoUpgradeEnabled = true,
                Filter = "Image files (*.jpg, *.bmp, *.png, *.gif)|*.jpg;*.bmp;*.png;*.gif|All Files (*.*)|*.*"
            };

            var result = fileDialog.ShowDialog();

            if (result != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // The wait message is shown before loading and closed on both the failure path and the
            // success path below.
            var alert = Alert.ButtonlessMessage(Window.GetWindow(this), LocaleSelector.Instance.Strings["Loading_Media"], "Please_Wait");

            if (mResizeAspectRatio)
            {
                // The image is stretched to fill 720×480 without keeping its proportions; for
                // example, a 1000×1000 image becomes 720×480.
                var target = new System.Drawing.Bitmap(720, 480);
                System.Drawing.Bitmap original;
                try
                {
                    original = new System.Drawing.Bitmap(fileDialog.FileName);
                }
                catch (ArgumentException)
                {
                    alert.AlertClose();
                    return;
                }

                btnImageClear.Visibility = Visibility.Visible;

                var g = System.Drawing.Graphics.FromImage(target);
                g.DrawImage(original, 0, 0, 720, 480);
                tbImageSource.Text = Utilities.SaveMedia(Utilities.SaveImageToTempDirectory(target), fileDialog.SafeFileName);
            }
            else
            {
                // Without resizing, the original file is stored as it is, under a name prefixed
                // with "NAspect_".
                tbImageSource.Text = Utilities.SaveMedia(fileDialog.FileName, "NAspect_" + fileDialog.SafeFileName);
            }

            // The stored path is registered as in use, whichever branch produced it.
            Utilities.AddMediaInUse(tbImageSource.Text);
            alert.AlertClose();
        }

        private void btnImageClear_Click(object sender, RoutedEventArgs e)
        {
            tbImageSource.Text = "";
        }
      
        private void btnVideoOpen_Click(object sender, RoutedEventArgs e)
        {

            var fileDialog = new System.Windows.Forms.OpenFileDialog {AutoUpgradeEnabled = true};

            string filter = LocaleSelector.GetValue("VideoImageFileFilters");
            // A result equal to the key in brackets means no localized text exists, so the English
            // filter is used instead.
            if (filter == "[VideoImageFileFilters]")
            {
                filter = LocaleSelector.GetEnglishValue("VideoImageFileFilters");
            }

            fileDialog.Filter = filter;

            var result = fileDialog.ShowDialog();

            if (result != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            var alert = Alert.ButtonlessMessage(Window.GetWindow(this), LocaleSelector.Instance.Strings["Loading_Media"], "Please_Wait");

            var transcoder = new Transcoder(Path.Combine(AppLauncher.Instance.ConnectLinkPath, "VideoTools"),
                Utilities.GetAppTempDirectoryPath());

            // Each pick gets a fresh GUID-named .vob in media storage, so earlier videos are never
            // overwritten.
            var path = Path.Combine(Utilities.GetMediaStoragePath(), Guid.NewGuid() + ".vob");

            var extension = Path.GetExtension(fileDialog.FileName);

            // A file without an extension gives an empty string and falls through to the default
            // transcode branch.
            if (extension != null)
            {
                switch (extension.ToLower())
                {
                    case ".vob":
                        File.Copy(fileDialog.FileName, path);
                        break;
                    
                    case ".jpg":
                    case ".gif":
                    case ".bmp":
                    case ".png":
                        // Still images are turned into a DVD NTSC video.
                        transcoder.CreateVideoFromImage(fileDialog.FileName, path, Transcoder.FormatType.DVD_NTSC, 10);
                        break;
                    
                    default:
                        transcoder.Transcode(fileDialog.FileName, path, Transcoder.FormatType.DVD_NTSC);
                        break;
                }
            }

            // SaveMedia is given the file already written to storage, under its own GUID name.
            tbVideoSource.Text = Utilities.SaveMedia(path, Path.GetFileName(path));
            Utilities.AddMediaInUse(tbVideoSource.Text);
            btnVideoClear.Visibility = Visibility.Visible;
            alert.AlertClose();

            return;
        }

        private void btnVideoClear_Click(object sender, RoutedEventArgs e)
        {
            tbVideoSource.Text = "";
        }
        
    }
}
