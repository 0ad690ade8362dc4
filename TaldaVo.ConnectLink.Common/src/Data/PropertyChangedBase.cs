/*
 * Raises property change notifications for derived types, with SignalChanged reporting a generic
 * "HasChanged" change, and keeps the event out of serialization so subscribers are never
 * persisted.
 */
namespace TaldaVo.ConnectLink.Common.Data
{
    using System;
    using System.ComponentModel;

    [Serializable]
	public abstract class PropertyChangedBase : INotifyPropertyChanged
	{
        public virtual void SignalChanged()
        {
            OnPropertyChanged("HasChanged");
        }

        #region INotifyPropertyChanged Members

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String propertyName)
        {
            // The local copy keeps an unsubscribe between the null check and the call from causing
            // a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
