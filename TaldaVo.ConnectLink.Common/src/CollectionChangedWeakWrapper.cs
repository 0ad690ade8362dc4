/*
 * Forwards collection-change events from one or more sources to a target held only through a weak
 * reference, so the sources' handler lists keep this wrapper alive but not the target. Once the
 * target has been collected, the next event from a source detaches the wrapper from that source.
 */
using System;
using System.Collections.Specialized;

namespace TaldaVo.ConnectLink.Common {

    public class CollectionChangedWeakWrapper {

        public interface ICollectedChanged {

            void CollectionChanged( INotifyCollectionChanged sender, NotifyCollectionChangedEventArgs e, CollectionChangedWeakWrapper wrapper );
        }

        /// <summary>
        /// Set to null once the target is found collected, so every later event also takes the
        /// detach path.
        /// </summary>
        private WeakReference mTarget;

        public CollectionChangedWeakWrapper( ICollectedChanged target ) {
            if( target == null ) {
                throw new ArgumentNullException( "Target cannot be null" );
            }

            mTarget = new WeakReference( target );
        }
        ~CollectionChangedWeakWrapper( ) {
        }

        public void Subscribe(INotifyCollectionChanged source)
        {
            source.CollectionChanged += new NotifyCollectionChangedEventHandler(source_CollectionChanged);
        }

        public void Unsubscribe(INotifyCollectionChanged source)
        {
            // A new delegate over the same instance and method compares equal, so this removes the
            // handler that Subscribe added.
            source.CollectionChanged -= new NotifyCollectionChangedEventHandler(source_CollectionChanged);
        }

        void source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ICollectedChanged target = null;
            if ( mTarget != null ) {
                target = mTarget.Target as ICollectedChanged;
            }

            if ( target == null ) {
                //sender is dead
                mTarget = null;

                ((INotifyCollectionChanged)sender).CollectionChanged -= new NotifyCollectionChangedEventHandler(source_CollectionChanged);
            }
            else {
                target.CollectionChanged( (INotifyCollectionChanged)sender, e, this );
            }
        }
    }
}
