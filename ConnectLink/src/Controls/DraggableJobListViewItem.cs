using System.Windows.Controls;
using System.Windows.Input;

namespace ConnectLink.Controls
{
    public class DraggableJobListViewItem : ListViewItem
    {
        private bool isHold;

        /// <summary>
        /// Pressing the left button on an item that is already selected does not change the selection, so that several selected items can be dragged together. The click is passed on when the button is released instead.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!this.isHold)
            {
                base.OnMouseLeftButtonDown(e);
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Preview runs before the button-down handler, so this captures whether the item was
            // selected before the press could change it.
            isHold = this.IsSelected;
            base.OnPreviewMouseDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Runs the skipped press handling on release instead, so the click still updates the
            // selection once no drag has begun.
            if (this.isHold)
                base.OnMouseLeftButtonDown(e);
        }
    }
}
