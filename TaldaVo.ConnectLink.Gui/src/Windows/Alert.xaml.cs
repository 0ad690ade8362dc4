using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TaldaVo.ConnectLink.Common.Locale;
using System.Windows.Threading;

namespace TaldaVo.ConnectLink.Gui.Windows
    {
    /// <summary>
    /// Interaction logic for Alert.xaml
    /// </summary>
    public partial class Alert : Window
        {
        private DispatcherTimer m_timer = null;
        private string m_titleMessage = null;
        private int m_count = 0;
        private int mButtonCount = 0;

        public static readonly DependencyProperty DialogMessageProperty =
               DependencyProperty.Register("DialogMessage", typeof(string),
               typeof(Alert), new UIPropertyMetadata(String.Empty,
               new PropertyChangedCallback(DialogMessageChanged),
               new CoerceValueCallback(DialogMessageCoerce)));

        private int mResult = -1;
        private bool mCheckResult = false;
        private int mDefaultButton = -1;
        private int mCancelButton = -1;

        /// <summary>
        /// Gets the result of a button the user might click.
        /// </summary>
        public int ButtonResult
            {
            get
                {
                    return mResult;
                }
            }

        /// <summary>
        /// Gets the result status for the provided Do not ask again button.
        /// </summary>
        public bool CheckResult
            {
            get { return mCheckResult; }
            }

        /// <summary>
        /// Property that places the default focus during loading.
        /// </summary>
        public int DefaultButton
            {
            get
                {
                    return mDefaultButton;
                }
            set
                {
                    mDefaultButton = value;
                }
            }

        /// <summary>
        /// Property that specifies which button responds to the key.
        /// </summary>
        public int CancelButton
            {
            get
                {
                    return mCancelButton;
                }
            set
                {
                    mCancelButton = value;
                }
            }

        /// <summary>
        /// Gets and Sets the total buttons available for this window.
        /// </summary>
        public Int32 TotalButtons { get; set; }

        /// <summary>
        /// The constructor for the Alert Panel.  This sets the owner of the window, and
        /// makes it a border layout window.
        /// </summary>
        /// <param name="owner">The owner Window.</param>
        public Alert(Window owner)
            {
            // Factory methods overwrite this default title. The window has no system caption
            // (WindowStyle None), so the title shows only in the bound title bar and the taskbar.
            this.InitializeComponent();
            this.Owner = owner;
            this.Title = "Save Error!";
            this.SnapsToDevicePixels = true;
            this.ShowInTaskbar = true;
            this.ResizeMode = ResizeMode.NoResize;
            }

        /// <summary>
        /// Method to close the window from an external source.
        /// </summary>
        public void AlertClose()
            {
            Close();
            }

        /// <summary>
        /// Add a button to the alert.
        /// </summary>
        /// <param name="buttonName">The string shown within the new button.</param>
        /// <returns>A zero based integer of which index this button is.</returns>
        public int AddButton(string buttonName)
            {
            // A name found in the locale table is shown translated. Any other name is shown as
            // given.
            string locale = buttonName;
            if (LocaleSelector.Instance.Strings.ContainsKey(buttonName))
                locale = LocaleSelector.Instance.Strings[buttonName];

            Button b = new Button
            {
                Content = locale,
                MinWidth = 40,
                Margin = new Thickness(2, 0, 4, 0)
            };

            b.Click += new RoutedEventHandler(button_Clicked);
            // The Tag holds the button's zero-based index, and button_Clicked copies it into
            // ButtonResult. Buttons are numbered in the order they are added.
            b.Tag = mButtonCount;
            b.IsTabStop = true;

            //Setup default flag
            if ((mDefaultButton == -1) && (mButtonCount == 0))
                {
                b.IsDefault = true;
                }
            else if (mDefaultButton == mButtonCount)
                {
                b.IsDefault = true;
                }

            //Setup Cancel flag
            if ((mCancelButton == -1) && (mButtonCount == this.TotalButtons - 1))
                {
                b.IsCancel = true;
                }
            else if (mCancelButton == mButtonCount)
                {
                b.IsCancel = true;
                }

            ButtonHolder.Children.Add(b);
            mButtonCount++;
            return mButtonCount - 1;
            }

        /// <summary>
        /// Sets the Alert window's title from the saved locales.
        /// </summary>
        /// <param name="localeKey">The resource key for the desired title.</param>
        public void SetLocalizedTitle(string localeKey)
            {
            if (!String.IsNullOrEmpty(localeKey))
                {
                Title = LocaleSelector.Instance.Strings.ContainsKey(localeKey) ? LocaleSelector.Instance.Strings[localeKey] : localeKey;
                }
            else
                {
                Title = String.Empty;
                }
            }

        /// <summary>
        /// Turns this Alert into a checkbox alert.
        /// </summary>
        public static Alert CheckboxAlert(Window owner, string title, string msg, string checkboxMessage)
            {
            // The title is used as given, while DialogMessage is translated by
            // DialogMessageCoerce. The window always gets a single OK button and the red warning
            // bar.
            Alert alert = new Alert(owner)
            {
                Title = title,
                DialogMessage = msg,
                TotalButtons = 1
            };
            alert.AddButton(LocaleSelector.Instance.Strings["OK"]);
            alert.cbCheckMessage.Visibility = Visibility.Visible;
            alert.cbCheckMessage.Content = checkboxMessage;

            LinearGradientBrush lgb = new LinearGradientBrush();
            lgb.GradientStops.Add(new GradientStop(Colors.Red, 0.0));
            lgb.GradientStops.Add(new GradientStop(Colors.Black, 1.0));

            alert.borderTitle.Background = lgb;
            alert.textTitle.Foreground = Brushes.White;

            return alert;
            }

        public static Alert CheckboxAlert(Window owner, string title, string msg, string checkboxMessage, string hyperLinkText, string hyperLink)
            {
            Alert alert = new Alert(owner)
            {
                Title = title,
                DialogMessage = msg,
                TotalButtons = 1
            };
            alert.AddButton(LocaleSelector.Instance.Strings["OK"]);
            alert.cbCheckMessage.Visibility = Visibility.Visible;

            // The link row stays collapsed unless hyperLinkText has text. When it is shown,
            // hyperLink must be an absolute URI, because the Uri constructor throws on anything
            // else.
            if (!String.IsNullOrEmpty(hyperLinkText))
                {
                alert.tbHyperLink.Text = hyperLinkText;
                alert.hlLink.NavigateUri = new Uri(hyperLink);
                alert.tbLink.Visibility = Visibility.Visible;
                // Navigation mode Once gives the link a single tab stop, so it can be reached from
                // the keyboard next to the checkbox and the button.
                KeyboardNavigation.SetDirectionalNavigation(alert.tbLink, KeyboardNavigationMode.Once);
                KeyboardNavigation.SetControlTabNavigation(alert.tbLink, KeyboardNavigationMode.Once);
                alert.hlLink.Focusable = true;
                }

            alert.cbCheckMessage.Content = checkboxMessage;

            LinearGradientBrush lgb = new LinearGradientBrush();
            lgb.GradientStops.Add(new GradientStop(Colors.Red, 0.0));
            lgb.GradientStops.Add(new GradientStop(Colors.Black, 1.0));

            alert.borderTitle.Background = lgb;
            alert.textTitle.Foreground = Brushes.White;

            return alert;
            }

        /// <summary>
        /// A timed message that will send message when all seconds have passed.
        /// </summary>
        /// <param name="owner">The owner of the message pop-up.</param>
        /// <param name="title">Title to display in the message.</param>
        /// <param name="errorMsg">Body text of the message.</param>
        /// <param name="buttonNames">The text for the various buttons to apply to the message.</param>
        /// <param name="seconds">Total seconds to keep timer.</param>
        /// <returns>An instance to close or modify the message.</returns>
        public static Alert TimedMessage(Window owner, string title, string errorMsg, string[] buttonNames, int seconds)
            {
            string locale = title;
            if (LocaleSelector.Instance.Strings.ContainsKey(locale))
                locale = LocaleSelector.Instance.Strings[locale];

            Alert alert = new Alert(owner)
            {
                Title = locale,
                DialogMessage = errorMsg
            };
            LinearGradientBrush lgb = new LinearGradientBrush();
            lgb.GradientStops.Add(new GradientStop(Colors.Red, 0.0));
            lgb.GradientStops.Add(new GradientStop(Colors.Black, 1.0));

            alert.borderTitle.Background = lgb;
            alert.textTitle.Foreground = Brushes.White;
            alert.TotalButtons = buttonNames.Count();
            foreach (string bName in buttonNames)
                {
                alert.AddButton(bName);
                }

            // The untouched localized title is kept so each tick rebuilds the title from it. This
            // stops the countdown suffixes from piling up.
            alert.m_titleMessage = locale;
            alert.m_count = seconds;
            // This DispatcherTimer constructor starts the timer at once, so the countdown runs
            // from creation, not from when the window is shown.
            alert.m_timer = new DispatcherTimer(new TimeSpan(0, 0, 0, 1), DispatcherPriority.Normal, alert.TimerUpdate, alert.Dispatcher);

            return alert;
            }

        public static Alert TimedMessage(Window owner, string title, string errorMsg, string[] buttonNames, int seconds, int defaultButton, int cancelButton, bool alertColor)
            {
            string locale = title;
            if (LocaleSelector.Instance.Strings.ContainsKey(locale))
                locale = LocaleSelector.Instance.Strings[locale];

            Alert alert = new Alert(owner)
            {
                Title = locale,
                DialogMessage = errorMsg,
                DefaultButton = defaultButton,
                CancelButton = cancelButton
            };

            if (alertColor)
                {
                LinearGradientBrush lgb = new LinearGradientBrush();
                lgb.GradientStops.Add(new GradientStop(Colors.Red, 0.0));
                lgb.GradientStops.Add(new GradientStop(Colors.Black, 1.0));

                alert.borderTitle.Background = lgb;
                alert.textTitle.Foreground = Brushes.White;
                }

            alert.TotalButtons = buttonNames.Count();
            foreach (string bName in buttonNames)
                {
                alert.AddButton(bName);
                }

            // The countdown works as in the overload above. When it reaches zero, the
            // defaultButton passed in becomes ButtonResult.
            alert.m_titleMessage = locale;
            alert.m_count = seconds;
            alert.m_timer = new DispatcherTimer(new TimeSpan(0, 0, 0, 1), DispatcherPriority.Normal, alert.TimerUpdate, alert.Dispatcher);

            return alert;
            }

        /// <summary>
        /// A buttonless message that is merely an advisory.
        /// </summary>
        /// <param name="owner">The owner of the message pop-up.</param>
        /// <param name="title">Title to display in the message.</param>
        /// <param name="errorMsg">Body text of the message.</param>
        /// <returns>An instance to close or modify the message.</returns>
        public static Alert ButtonlessMessage(Window owner, string title, string errorMsg)
            {
            // The window is shown modeless and returned at once. It has no buttons, so the caller
            // must close it with AlertClose.
            Alert alert = new Alert(owner)
            {
                Title = title,
                DialogMessage = errorMsg
            };
            alert.Show();

            return alert;
            }

        /// <summary>
        /// A static way to generate a simple dialog with just an OK button.
        /// </summary>
        /// <param name="owner">The owner of this particular message window.</param>
        /// <param name="title">The title of the message.</param>
        /// <param name="errorMsg">The error message or body text of the message window.</param>
        public static int ShowMessage(Window owner, string title, string errorMsg)
            {
            return ShowMessage(owner, title, errorMsg, new string[] { "OK" });
            }

        /// <summary>
        /// A static way to generate a window based on common parameters.
        /// </summary>
        /// <param name="owner">The owner of this Alert window.</param>
        /// <param name="titleKey">The key to use for the title of the Window.</param>
        /// <param name="errorMsg">The error message or body text of the message to present.</param>
        /// <param name="buttonNames">An array of the buttons desired for use in the message window.</param>
        /// <returns>The result which button is the desired response.</returns>
        public static int ShowMessage(Window owner, string titleKey, string errorMsg, params string[] buttonNames)
            {
            // Button names go through AddButton, so each may be a locale key or literal text. The
            // return value is the clicked button's index, or -1 if the window closed without a
            // button.
            Alert alert = new Alert(owner) { DialogMessage = errorMsg };
            alert.SetLocalizedTitle(titleKey);  //Allow for blank/no title
            alert.TotalButtons = buttonNames.Count();
            foreach (string bName in buttonNames)
                {
                alert.AddButton(bName);
                }

            alert.ShowDialog();
            return alert.mResult;
            }

        /// <summary>
        /// Same as ShowMessage, but the title bar is painted with the red-to-black warning
        /// gradient.
        /// </summary>
        public static int ShowSevereMessage(Window owner, string titleKey, string errorMsg, params string[] buttonNames)
            {
            Alert alert = new Alert(owner) { DialogMessage = errorMsg };
            alert.SetLocalizedTitle(titleKey);  //Allow for blank/no title
            alert.TotalButtons = buttonNames.Count();
            foreach (string bName in buttonNames)
                {
                alert.AddButton(bName);
                }

            LinearGradientBrush lgb = new LinearGradientBrush();
            lgb.GradientStops.Add(new GradientStop(Colors.Red, 0.0));
            lgb.GradientStops.Add(new GradientStop(Colors.Black, 1.0));

            alert.borderTitle.Background = lgb;
            alert.textTitle.Foreground = Brushes.White;

            alert.ShowDialog();
            return alert.mResult;
            }

        private void Window_Loaded(object sender, RoutedEventArgs e)
            {
            // Without a system caption, dragging the title border is the only way to move the
            // window.
            borderTitle.MouseLeftButtonDown += new MouseButtonEventHandler(borderTitle_MouseLeftButtonDown);
            if (ButtonHolder.Children.Count > 0)
                {
                if (DefaultButton != -1)
                    {
                    // A DefaultButton index past the last button falls back to focusing the first
                    // button. Example: 2 buttons with DefaultButton 5 focus index 0.
                    if (ButtonHolder.Children.Count - 1 >= DefaultButton)
                        {
                        FocusManager.SetFocusedElement(this, ButtonHolder.Children[DefaultButton]);
                        Keyboard.Focus(ButtonHolder.Children[DefaultButton]);
                        }
                    else
                        {
                        Keyboard.Focus(ButtonHolder.Children[0]);
                        FocusManager.SetFocusedElement(this, ButtonHolder.Children[0]);
                        }
                    }
                else
                    {
                    Keyboard.Focus(ButtonHolder.Children[0]);
                    FocusManager.SetFocusedElement(this, ButtonHolder.Children[0]);
                    }

                }
            }

        private void self_Closed(object sender, EventArgs e)
            {
            // Stopping the timer here keeps later ticks from changing the title or calling Close
            // on a window that is already closed.
            if (m_timer != null)
                {
                m_timer.Stop();
                }
            }

        void TimerUpdate(object sender, EventArgs e)
            {
            // With seconds = 5, the title shows "(4)" after the first tick, and the window closes
            // on the fifth tick showing "(0)". Before the first tick, the title carries no count.
            m_count--;
            this.Title = String.Format(m_titleMessage + " ({0})", m_count);
            if (m_count <= 0)
                {
                m_timer.Stop();
                // The result is DefaultButton itself, which stays -1 when no default was given,
                // even though the first button was marked IsDefault.
                mResult = mDefaultButton;
                Close();
                }
            }

        private void button_Clicked(object sender, RoutedEventArgs e)
            {
            mResult = (int)((Button)sender).Tag;
            Close();
            }

        private void cbCheckMessage_Checked(object sender, RoutedEventArgs e)
            {
            // Setting IsChecked here is needed because Select raises Checked and Unchecked as bare
            // events. Raising those events does not toggle the box by itself.
            cbCheckMessage.IsChecked = true;
            mCheckResult = cbCheckMessage.IsChecked.Value;
            }

        private void cbCheckMessage_Unchecked(object sender, RoutedEventArgs e)
            {
            cbCheckMessage.IsChecked = false;
            mCheckResult = cbCheckMessage.IsChecked.Value;
            }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
            {
            Hyperlink hLink = sender as Hyperlink;
            if (hLink != null)
                {
                if (hLink.NavigateUri != null)
                    {
                    // The URI is handed to the shell, which opens it with the default handler for
                    // its scheme.
                    System.Diagnostics.Process.Start(hLink.NavigateUri.ToString());
                    }
                }
            }

        /// <summary>
        /// Notification of a changing dialog message.
        /// </summary>
        /// <param name="prop">dependency protery notification of a changed property.</param>
        /// <param name="args">Arguments for the property changed.</param>
        private static void DialogMessageChanged(DependencyObject prop, DependencyPropertyChangedEventArgs args)
            {
            }

        /// <summary>
        /// Translate a label string to it's localized counterpart for message display.
        /// </summary>
        /// <param name="prop">DependencyObject that enables notification: not specifically used currently.</param>
        /// <param name="newValue">The item of which will be translated to the localized string.</param>
        private static object DialogMessageCoerce(DependencyObject prop, object newValue)
            {
            //Method exists purely for translation of a string member that is used in the XAML pieces.
            if (newValue is string)
                {
                string key = (string)newValue;
                if (LocaleSelector.Instance.Strings.ContainsKey(key))
                    {
                    key = LocaleSelector.Instance.Strings[key];
                    }
                else
                    {
                    Trace.WriteLine("Unable to find localized string for: " + key);
                    }

                return key;
                }

            return newValue;
            }

        /// <summary>
        /// Gets or Sets the dialog message associated with the passed in message for this instance of the alert.
        /// </summary>
        public string DialogMessage
            {
            get { return (string)GetValue(DialogMessageProperty); }
            set { SetValue(DialogMessageProperty, value); }
            }

        /// <summary>
        /// Handler for the title borders mouse event.
        /// </summary>
        /// <param name="sender">borderTitle is the only sender to this event.</param>
        /// <param name="e">Arguments for the clicking of the mouse.</param>
        private void borderTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
            this.DragMove();
            }

        public void Traverse(TraversalRequest request)
            {
            // When nothing has focus, the first button gets focus instead of moving. This assumes
            // the alert has at least one button.
            UIElement element = FocusManager.GetFocusedElement(this) as UIElement;
            if (element == null)
                {
                FocusManager.SetFocusedElement(this, ButtonHolder.Children[0]);
                return;
                }

            element.MoveFocus(request);
            }

        /// <summary>
        /// Activates the focused element from outside input. A button click goes through
        /// button_Clicked, which records the result and closes. A checkbox is flipped from its
        /// current state.
        /// </summary>
        public void Select()
            {
            UIElement element = FocusManager.GetFocusedElement(this) as UIElement;
            if (element == null)
                {
                return;
                }

            IInputElement fo = FocusManager.GetFocusedElement(this);
            if (fo is Button)
                {
                fo.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            else if (fo is CheckBox)
                {
                var foCheckbox = fo as CheckBox;
                // An unchecked box (false) raises Checked, and a checked box raises Unchecked.
                if ((!foCheckbox.IsChecked).Value)
                    {
                    fo.RaiseEvent(new RoutedEventArgs(CheckBox.CheckedEvent));
                    }
                else if (foCheckbox.IsChecked == true)
                    {
                    fo.RaiseEvent(new RoutedEventArgs(CheckBox.UncheckedEvent));
                    }
                }
            }
        }
    }
