/*
 * Code-behind for a toolbar with no logic of its own beyond loading its markup.
 */
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Jobs;

namespace ConnectLink.Toolbars
{
    public partial class ContactsToolbar : ToolBar
    {
        public ContactsToolbar()
        {
            InitializeComponent();
        }
    }
}
