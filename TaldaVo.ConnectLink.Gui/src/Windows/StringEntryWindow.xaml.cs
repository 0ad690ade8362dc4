using System;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TaldaVo.ConnectLink.Gui.Windows
    {
    /// <summary>
    /// Basically turns an option from a Save As to an Import.
    /// </summary>
    public partial class StringEntryWindow : Window
        {
        private string m_result;
        private Boolean mMouseCapture = false;
        private Point mLastMousePoint;
        private MouseEventHandler mMouseHandler = null;

        public StringEntryWindow(Window owner, string textMessage)
            {
            this.InitializeComponent();
            this.Owner = owner;
            this.tbMessage.Text = textMessage;
            // Focus is requested before the window is shown, so typing can start in the entry box.
            this.tbEntry.Focus();
            }

        /// <summary>
        /// Utility method for using the Editor's Save As.  This will 
        /// mirror the 'Import' for the entered name.
        /// </summary>
        /// <param name="owner">Specifies the owner window for this message box.</param>
        /// <param name="windowTitle">The window title message.</param>
        /// <param name="message">The prompt message to ask for.</param>
        /// <returns>The result of the file name entered.</returns>
        public static string ShowWin(Window owner, string windowTitle, string message)
            {
            StringEntryWindow sw = new StringEntryWindow(owner, message);
            sw.Title = windowTitle;
            sw.ShowDialog();
            // The result is empty after Cancel or Escape, so an empty entry cannot be told apart
            // from a cancel. It is null if the window closed any other way.
            return sw.Result;
            }

        /// <summary>
        /// Method to store or retrieve the result of the 
        /// string entry window for client logic.
        /// </summary>
        public string Result
            {
            get
                {
                return m_result;
                }
            set
                {
                m_result = value;
                }
            }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
            {
            mLastMousePoint = Mouse.GetPosition(this);
            // Capturing the mouse keeps move events coming when the pointer leaves the window
            // during a fast drag.
            Mouse.Capture(this);
            mMouseCapture = true;
            }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
            {
            mMouseCapture = false;
            Mouse.Capture(this, CaptureMode.None);
            }

        private void Window_MouseMove(object sender, MouseEventArgs e)
            {
            if (mMouseCapture == true)
                {
                Point currentPos = e.GetPosition(this);
                // The pointer is measured relative to the window, which moves with it. Keeping the
                // press point fixed therefore holds the grab point under the cursor.
                Vector offset = Point.Subtract(currentPos, mLastMousePoint);
                this.Left += offset.X;
                this.Top += offset.Y;
                }
            }

        private void Window_Loaded(object sender, RoutedEventArgs e)
            {
            mMouseHandler = new MouseEventHandler(Window_MouseMove);
            Mouse.AddMouseMoveHandler(this, mMouseHandler);
            }

        private void Cancel_Click(object sender, RoutedEventArgs e)
            {
            Result = string.Empty;
            Close();
            }

        private void Select_Click(object sender, RoutedEventArgs e)
            {
            Result = tbEntry.Text;
            Close();
            }

        private void self_KeyDown(object sender, KeyEventArgs e)
            {
            switch (e.Key)
                {
                // Return accepts the text from anywhere in the window, the same as the Import
                // button.
                case Key.Return:
                {
                Result = tbEntry.Text;
                Close();
                }
                break;
                case Key.Escape:
                {
                Result = String.Empty;
                Close();
                }
                break;
                default:
                break;
                }
            }
        }
    }
