using TaldaVo.ConnectLink.Gui.Controls;
using Xunit;

namespace TaldaVoConnectLinkGui.Tests
{
    /// <summary>
    /// The check tree's items (CheckboxTreeView): a parent shows the common state of its children.
    /// </summary>
    public class CheckedTreeViewItemTests
    {
        [Fact]
        public void CheckingOneOfTwoChildrenMakesTheShownParentMixed()
        {
            var job = new CheckedTreeViewItem("Job");
            var first = new CheckedTreeViewItem("Session 1");
            var second = new CheckedTreeViewItem("Session 2");
            job.Children.Add(first);
            job.Children.Add(second);

            // The tree reads the parent's state when it shows it.
            Assert.False(job.IsChecked);

            first.IsChecked = true;
            Assert.Null(job.IsChecked);

            second.IsChecked = true;
            Assert.True(job.IsChecked);
        }
    }
}
