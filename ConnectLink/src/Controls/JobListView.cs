using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ConnectLink.Controls
{
    /// <summary>
    /// The job list of the job selector's tabs: its rows are DraggableJobListViewItems, and it
    /// keeps the column widths it was loaded with so RestoreColumns can put them back.
    /// </summary>
    public class JobListView : ListView
    {
        private List<double> _defaultWidths;

        public JobListView()
        {
            Loaded += (sender, e) =>
            {
                var view = View as GridView;
                if (_defaultWidths == null && view != null)
                    _defaultWidths = view.Columns.Select(c => c.Width).ToList();
            };
        }

        public void RestoreColumns()
        {
            var view = View as GridView;
            if (view == null || _defaultWidths == null)
                return;
            for (int i = 0; i < view.Columns.Count && i < _defaultWidths.Count; i++)
                view.Columns[i].Width = _defaultWidths[i];
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DraggableJobListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DraggableJobListViewItem;
        }
    }
}
