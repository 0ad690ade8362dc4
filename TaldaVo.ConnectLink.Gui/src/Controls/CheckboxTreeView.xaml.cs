/*
 * Models a tri-state checkbox tree. Checking or unchecking a node pushes the value down to every
 * descendant. Each change also makes the parent recompute its state from its children, climbing
 * toward the root. Parent links are set from the Children lists whenever IsChecked is read.
 * CheckboxTreeView only exposes its markup TreeView.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    public class CheckedTreeViewItem : INotifyPropertyChanged
    {
        private CheckedTreeViewItem
            _parent;
        /// <summary>
        /// Null means the children disagree; a new item starts unchecked.
        /// </summary>
        private bool?
            _isChecked = false;
        public CheckedTreeViewItem(string name)
        {
            Name = name;
            Children = new List<CheckedTreeViewItem>();
        }

        /// <summary>
        /// Walks the whole subtree on each call, so children added to the public list after
        /// construction get their parent link once an ancestor's IsChecked is read.
        /// </summary>
        private void Initialize()
        {
            foreach (var child in Children)
            {
                child._parent = this;
                child.Initialize();
            }
        }

        public List<CheckedTreeViewItem> Children { get; private set; }
        public bool IsInitiallySelected { get; private set; }
        public string Name { get; private set; }
        public object Data { get; set; }

        public bool? IsChecked
        {
            get { Initialize(); return _isChecked; }
            set { SetIsChecked(value, true, true); }
        }

        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // Returning on an unchanged value ends the recursion and avoids a redundant change
            // notification.
            if (value == _isChecked)
                return;

            _isChecked = value;

            // Children are told not to update their parent, because this node already holds the
            // value; a null value is not pushed down.
            if (updateChildren && _isChecked.HasValue)
                Children.ForEach(c => c.SetIsChecked(_isChecked, true, false));

            if (updateParent && _parent != null)
                _parent.VerifyCheckState();

            OnPropertyChanged("IsChecked");
        }

        private void VerifyCheckState()
        {
            bool? state = null;
            // If all children match, their shared value is used; any mismatch gives null, and so
            // do no children. Children true and true give true, while true and false give null.
            for (int i = 0; i < Children.Count; ++i)
            {
                bool? current = Children[i].IsChecked;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            // Passing updateParent as true lets the recomputed state continue up to the
            // grandparent.
            SetIsChecked(state, false, true);
        }

        #region INotifyPropertyChanged Members

        void OnPropertyChanged(string prop)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }

    /// <summary>
    /// Interaction logic for CheckboxTreeView.xaml
    /// </summary>
    public partial class CheckboxTreeView : UserControl
    {
        public CheckboxTreeView()
        {
            InitializeComponent();
        }

        public TreeView Tree { get { return tree; } }

    }
}
