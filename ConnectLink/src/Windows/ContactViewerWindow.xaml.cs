using System;
using System.Windows;
using System.Windows.Navigation;
using System.Diagnostics;
using TaldaVo.ConnectLink.Common.Jobs;
using TaldaVo.ConnectLink.Common;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for ContactViewerWindow.xaml
    /// </summary>
    public partial class ContactViewerWindow : Window
    {
        /// <summary>
        /// Static backing field shared by all instances; the constructor resets it to null.
        /// </summary>
        public Contact ViewContact { get { return mContact; } set { mContact = value; } }
        static Contact mContact;

        public ContactViewerWindow()
        {
            mContact = null;
            InitializeComponent();
        }
        /// <summary>
        /// View a specific contact
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="contact"></param>
        /// <returns></returns>
        public static Contact ShowWindow(Window owner, Contact contact)
        {
            ContactViewerWindow win = new ContactViewerWindow() { Owner = owner, ViewContact = contact };
            // The whole window binds to the contact, so ViewContact must be set before this line.
            win.DataContext = win.ViewContact;
            win.ShowDialog();
            // Always returns the contact that was passed in, since nothing in this window clears
            // it.
            return mContact;
        }
        /// <summary>
        /// When window is launched, map it to the Contact's address
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Throws if the contact has no Address; the map is switched on and set before the
            // location is assigned.
            ViewContact.Address.Map.ShowMap = true;
            ViewContact.Address.Map.Type = MapType.RoadMap;
            ViewContact.Address.Map.Location = ViewContact.AddressString;
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Uri.OriginalString))
            {
                string uri = e.Uri.OriginalString;
                string lowerCase = e.Uri.OriginalString.ToLower();
                try
                {
                    if (lowerCase.StartsWith("http://") || lowerCase.StartsWith("https://") || lowerCase.StartsWith("www") || lowerCase.StartsWith("ftp://") || lowerCase.StartsWith(@"\"))
                    {   // if we have http in front, then assume url
                        Process.Start(new ProcessStartInfo(uri));
                    }
                    else
                    {   // else we need to add http to open it correctly
                        Process.Start(new ProcessStartInfo("http://" + uri));
                    }
                }
                catch (Exception)
                {   // if an exception occurs, it just means the user has an invalid destination url.  Sorry, we tried...
                }
            }
        }
        private void Email_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The link text is taken as a bare address and "mailto:" is put in front of it.
                Process.Start(new ProcessStartInfo("mailto:" + e.Uri.OriginalString));
            }
            catch (Exception)
            {
            }
        }
    }
}
