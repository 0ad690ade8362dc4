/*
 * Holds the title, details and status of one update stage shown in a list. Every setter raises
 * PropertyChanged, so a bound view refreshes when UpdateCCU changes the last entry's status or
 * details.
 */
using System.ComponentModel;
using TaldaVo.ConnectLink.Common;

namespace ConnectLink.DeviceUpdates
{
    /// <summary>
    /// Object for a single update item that sits in a list view
    /// </summary>
    public class UpdateItem : INotifyPropertyChanged
    {
        #region Members

        private string mTitle;
        private string mDetails;
        private UpdateItemStatus mStatus;
        #endregion

        #region Properties

        public string Title
        {
            get { return mTitle; }
            // Raises the notification even when the new value equals the old one.
            set
            {
                mTitle = value;
                OnPropertyChanged("Title");
            }
        }

        public string Details
        {
            get { return mDetails; }
            set
            {
                mDetails = value;
                OnPropertyChanged("Details");
            }
        }

        public UpdateItemStatus Status
        {
            get { return mStatus; }
            set
            {
                mStatus = value;
                OnPropertyChanged("Status");
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Assigns through the setters, so notifications fire, though no handler can be attached
        /// yet.
        /// </summary>
        public UpdateItem(string title, string details, UpdateItemStatus status)
        {
            Title = title;
            Details = details;
            Status = status;
        }
        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // leave a null handler.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
