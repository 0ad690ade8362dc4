using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace TaldaVo.ConnectLink.Common.DispatchingCollection
{
    //Note: you can use this on a WPF ObservableCollection as-is to get any events being
    //      raised on the same thread as the Dispatcher passed in
    //Note: this does not help you use the collection as databinding source.  Rather
    //      it just provides the means to raise any events on the right thread.
    public class DispatchingCollection<TCollection, TItem> : ICollection<TItem>, INotifyCollectionChanged
        where TCollection : ICollection<TItem>, INotifyCollectionChanged
    {
        private readonly Dispatcher m_dispatcher;
        private readonly TCollection m_collection;

        /// <summary>
        /// Use this to "break glass" and get at the underlying object --- you better know what
        /// you are doing if you use it
        /// </summary>
        protected TCollection ActualCollection
        {
            get { return m_collection; }
        }

        #region ICollection<TItem> Members

        public Dispatcher Dispatcher
        {
            // NOTE: we do not allow the passed-in Dispatcher to be changed...
            get { return m_dispatcher; }
        }

        public int Count
        {
            get { return m_collection.Count; }
        }

        public bool IsReadOnly
        {
            get
            {
                return m_collection.IsReadOnly;
            }
        }

        #endregion

        /// <summary>
        /// The dispatcher cannot be replaced later, so all events from this wrapper target the
        /// thread that owns this dispatcher.
        /// </summary>
        public DispatchingCollection(TCollection underlyingCollection, Dispatcher dispatcher)
        {
            m_collection = underlyingCollection;
            m_dispatcher = dispatcher;
            // Every change raised by the underlying collection is re-raised from this wrapper, so
            // subscribers see this object as the sender rather than the inner collection.
            m_collection.CollectionChanged += (sender, e) => OnCollectionChanged(e);
        }

        #region ICollection<TItem> Members

        private delegate void AddDelegate(TItem item);
        public void Add(TItem item)
        {
            // On a foreign thread the call is re-entered on the dispatcher thread and blocks until
            // it returns, so the item is in the collection before Add returns.
            if (Dispatcher.CheckAccess())
            {
                m_collection.Add(item);
            }
            else
            {
                // Send is the highest dispatcher priority, so the marshalled call runs ahead of
                // queued input and rendering work.
                Dispatcher.Invoke
                (
                    DispatcherPriority.Send,
                    new AddDelegate(Add),
                    item
                );
            }
        }

        private delegate void ClearDelegate();
        public void Clear()
        {
            if (Dispatcher.CheckAccess())
            {
                m_collection.Clear();
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Send, new ClearDelegate(Clear));
            }
        }

        private delegate bool RemoveDelegate(TItem item);
        public bool Remove(TItem item)
        {
            // Only mutations are marshalled; Contains, CopyTo, Count and enumeration read the
            // underlying collection directly on whatever thread calls them.
            if (Dispatcher.CheckAccess())
            {
                return m_collection.Remove(item);
            }
            else
            {
                // Invoke returns the delegate's result boxed as object, so the cast recovers the
                // bool from the inner Remove call.
                return (bool)Dispatcher.Invoke(DispatcherPriority.Send, new RemoveDelegate(Remove), item);
            }
        }

        public bool Contains(TItem item)
        {
            return m_collection.Contains(item);
        }

        public void CopyTo(TItem[] array, int arrayIndex)
        {
            m_collection.CopyTo(array, arrayIndex);
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            return m_collection.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The cast resolves to the non-generic IEnumerable enumerator, since ICollection
            // derives from it.
            return ((System.Collections.ICollection)m_collection).GetEnumerator();
        }

        #endregion

        #region INotifyCollectionChanged Members

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region EventHandlers

        private delegate void OnCollectionChangedDelegate(NotifyCollectionChangedEventArgs e);
        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // A change raised off the dispatcher thread is re-posted synchronously, so
            // CollectionChanged handlers always run on the dispatcher's thread.
            if (m_dispatcher.CheckAccess())
            {
                // The handler goes through the Delegate overload because CollectionChanged is not
                // an EventHandler type.
                EventHelper.Raise(CollectionChanged, this, e); // underlying collection type may inherit from INotifyCollectionChanged
            }
            else
            {
                m_dispatcher.Invoke(DispatcherPriority.Send, new OnCollectionChangedDelegate(OnCollectionChanged), e); 
            }
        }

        private void dp(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnCollectionChanged(e);
        }

        #endregion
    }
}
