/*
 * Shows a modal loading window whose message text is a dependency property. Each value assigned to
 * DialogMessage first passes through a coerce callback, which swaps a locale key for its
 * translated string. Callers set the message and call ShowProgressMessage, which blocks in
 * ShowDialog until AlertClose or another close ends it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using TaldaVo.ConnectLink.Common.Locale;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Progress Spinner used for loading
    /// </summary>
    public partial class ProgressSpinner
    {
        /// <summary>
        /// The default is an empty string, and each assigned value is coerced before it is stored.
        /// </summary>
        public static readonly DependencyProperty DialogMessageProperty = DependencyProperty.Register(
            "DialogMessage", typeof(string), typeof(ProgressSpinner), new UIPropertyMetadata("", DialogMessageChanged, DialogMessageCoerce));

        public ProgressSpinner(Window owner)
        {
            InitializeComponent();

            Owner = owner;
            Title = "Save Error!";
            // Manual sizing keeps the size declared in XAML instead of fitting the window to its
            // content.
            SizeToContent = SizeToContent.Manual;
            SnapsToDevicePixels = true;
            ShowInTaskbar = true;
            ResizeMode = ResizeMode.NoResize;
        }

        /// <summary>
        /// Without an owner the window is centred on the screen; the owner overload leaves
        /// placement at the window default.
        /// </summary>
        public ProgressSpinner()
        {
            InitializeComponent();
            Title = "Save Error!";
            SizeToContent = SizeToContent.Manual;
            SnapsToDevicePixels = true;
            ShowInTaskbar = true;
            ResizeMode = ResizeMode.NoResize;

            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        #region Properties

        private static void DialogMessageChanged(DependencyObject prop, DependencyPropertyChangedEventArgs args)
        {        
        }

        /// <summary>
        /// A string is treated as a locale key: a found key becomes its translated text, while an
        /// unknown string is traced and kept as given. Null and non-string values pass through
        /// unchanged.
        /// </summary>
        private static object DialogMessageCoerce(DependencyObject prop, object newValue)
        {

            if (newValue != null && newValue is string)
            {
                string stringValue = (string)newValue;

                if (LocaleSelector.Instance.Strings.ContainsKey(stringValue))
                {
                    //use the locale string replacement
                    stringValue = LocaleSelector.Instance.Strings[stringValue];
                }
                else
                {
                    Trace.WriteLine("Unable to find localized string for: " + stringValue);
                }

                return stringValue;
            }

            return newValue;
        }

        public string DialogMessage
        {
            get
            {
                return (string)GetValue(DialogMessageProperty);
            }

            set
            {
                SetValue(DialogMessageProperty, value);
            }
        }

        #endregion

        #region ItemEditorMethods

        /// <summary>
        /// Blocks the caller until the window closes, for example through AlertClose.
        /// </summary>
        public void ShowProgressMessage()
        {
            ShowDialog();
        }

        public void AlertClose()
        {
            Close();
        }        

        #endregion
    }
}
