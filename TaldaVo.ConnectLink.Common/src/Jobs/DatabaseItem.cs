using System;
using System.ComponentModel;
using TaldaVo.ConnectLink.Common.Data;

namespace TaldaVo.ConnectLink.Common.Jobs
{
    /// <summary>
    /// Base of every stored job item: the row id in its database (InvalidId until first saved),
    /// a unique id that follows the item across databases, and change notification.
    /// </summary>
    public class DatabaseItem : IDatabaseItem, INotifyPropertyChanged
    {
        public const long InvalidId = -1;
        public static readonly Guid InvalidGuid = Guid.Empty;

        private long mItemId;
        private Guid mUniqueId;

        public DatabaseItem(long itemId, Guid uniqueId)
        {
            mItemId = itemId;
            mUniqueId = uniqueId;
        }

        public long ItemId
        {
            get { return mItemId; }
            set
            {
                if (mItemId == value)
                    return;
                mItemId = value;
                OnPropertyChanged("ItemId");
            }
        }

        public Guid UniqueId
        {
            get { return mUniqueId; }
            set
            {
                if (mUniqueId == value)
                    return;
                mUniqueId = value;
                OnPropertyChanged("UniqueId");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the field and raises a notification for each name, only when the value differs.
        /// Returns whether it changed.
        /// </summary>
        protected virtual bool UpdateProperty(ref bool property, bool value, params string[] propertyNames)
        {
            return SetField(ref property, value, propertyNames);
        }

        protected virtual bool UpdateProperty(ref DateTime property, DateTime value, params string[] propertyNames)
        {
            return SetField(ref property, value, propertyNames);
        }

        protected virtual bool UpdateProperty(ref String property, String value, params string[] propertyNames)
        {
            return SetField(ref property, value, propertyNames);
        }

        protected virtual bool UpdateProperty(ref JobGroup group, JobGroup value, params string[] propertyNames)
        {
            return SetField(ref group, value, propertyNames);
        }

        private bool SetField<T>(ref T field, T value, string[] propertyNames)
        {
            if (Equals(field, value))
                return false;
            field = value;
            foreach (string name in propertyNames)
                OnPropertyChanged(name);
            return true;
        }

        /// <summary>
        /// Reads a typed value kept in the item's metadata, or the default when it is missing.
        /// </summary>
        protected T GetValue<T>(MetaData metaData, string key, T defaultValue)
        {
            return metaData == null ? defaultValue : metaData.GetValue(key, defaultValue);
        }

        /// <summary>
        /// Stores a value in the item's metadata and raises a notification under the key's name.
        /// </summary>
        protected void UpdateDataItemValue<T>(MetaData metaData, string key, T value)
        {
            if (metaData == null)
                return;
            object current = metaData[key];
            if (current is T && Equals(current, value))
                return;
            metaData[key] = value;
            OnPropertyChanged(key);
        }
    }
}
