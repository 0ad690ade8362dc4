using System;
using System.Collections.Generic;

namespace TaldaVo.ConnectLink.Common.JobTabs
{
    /// <summary>
    ///     View wrapper for an object for representation in the JobBrowser. Holds refresh logic to
    ///     refresh a piece of data with a cached value is the value need is read only and doesn't
    ///     need updated in real time.
    /// </summary>
    public class JobTabView : JobTab
    {
        private bool mCanFocus = true;

        private bool mIsExpanded;

        private bool mIsSelected;

        /// <summary>
        ///     We use a weak reference to any property needed for read only, not expecting to
        ///     change. This way we do not create a memory leak if we have a very long memory life
        ///     for say our About tab.
        /// </summary>
        private readonly Dictionary<string, WeakReference> propertyList = new Dictionary<string, WeakReference>();

        /// <summary>
        /// Parent is set last through a weak reference; passing null leaves Parent unset.
        /// </summary>
        public JobTabView(string internalTitle, object parent, TabType type, object contentData)
        {
            InternalTitle = internalTitle;
            Type = type;
            ContentData = contentData;
            Parent = parent;
        }

        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                // Selecting or expanding a child expands its parent, which in turn expands its own
                // parent, so the node becomes visible all the way up the tree.
                if (value)
                {
                    ExpandParent();
                }
                mIsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsExpanded
        {
            get { return mIsExpanded; }
            set
            {
                if (value)
                {
                    ExpandParent();
                }
                mIsExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public bool CanFocus
        {
            get { return mCanFocus; }
            set
            {
                mCanFocus = value;
                OnPropertyChanged("CanFocus");
            }
        }

        /// <summary>
        /// Tab ordering follows the numeric value of the TabType enum.
        /// </summary>
        public int Priority
        {
            get { return (int)Type; }
        }

        /// <summary>
        /// Held weakly, so Parent returns null once the parent object has been collected.
        /// </summary>
        public object Parent
        {
            get { return GetReferenceProperty<object>("ItemsSource"); }
            set { SetReferenceProperty("ItemsSource", value); }
        }

        private void ExpandParent()
        {
            if (Parent is JobTabView)
            {
                ((JobTabView)Parent).IsExpanded = true;
            }
        }

        private T GetReferenceProperty<T>(string propName) where T : class
        {
            WeakReference val;
            propertyList.TryGetValue(propName, out val);
            if (val != null && val.IsAlive)
            {
                return val.Target as T;
            }

            return null;
        }

        /// <summary>
        /// Null is ignored, so an existing reference cannot be cleared by assigning null.
        /// </summary>
        private void SetReferenceProperty<T>(string propName, T property) where T : class
        {
            if (property != null)
            {
                propertyList[propName] = new WeakReference(property);
            }
        }
    }
}
