using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// A ListView whose items can be dragged off together: pressing on an item that is already part of a
    /// multiple selection keeps the selection (so the DragOff of its items carries all of them); the plain
    /// click selection is applied on release when no drag took place.
    /// </summary>
    public class DraggableListView : ListView
    {
        private ListViewItem mPendingItem;
        private List<object> mKeptSelection;

        public DraggableListView()
        {
            // The item selects itself on the press and marks it handled; the kept selection is put
            // back after that. The press is not stopped, so the items' own drag handlers still see it.
            AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(ItemPressed), true);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            mPendingItem = null;
            mKeptSelection = null;
            var item = ItemFromSource(e.OriginalSource as DependencyObject);
            if (item != null && item.IsSelected && SelectedItems.Count > 1 && Keyboard.Modifiers == ModifierKeys.None)
            {
                mPendingItem = item;
                mKeptSelection = SelectedItems.Cast<object>().ToList();
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        private void ItemPressed(object sender, MouseButtonEventArgs e)
        {
            if (mKeptSelection == null)
                return;
            foreach (object selected in mKeptSelection.Where(s => !SelectedItems.Contains(s)))
                SelectedItems.Add(selected);
            mKeptSelection = null;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (mPendingItem != null && ItemFromSource(e.OriginalSource as DependencyObject) == mPendingItem)
            {
                SelectedItems.Clear();
                mPendingItem.IsSelected = true;
            }
            mPendingItem = null;
            base.OnPreviewMouseLeftButtonUp(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // The mouse left while pressed: a drag, so the selection stays.
            mPendingItem = null;
            base.OnMouseLeave(e);
        }

        private ListViewItem ItemFromSource(DependencyObject source)
        {
            while (source != null && source != this)
            {
                var item = source as ListViewItem;
                if (item != null)
                {
                    return item;
                }
                source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            }
            return null;
        }
    }
}
