using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace TaldaVo.ConnectLink.Gui.Controls
{
    /// <summary>
    /// The system print dialog with the settings PrintDialog keeps between prints. ShowDialog
    /// returns 1 for Print and 0 for Cancel (the results of the native print dialog).
    /// </summary>
    public class NativePrintDialog
    {
        public PrintTicket PrintTicket { get; set; }
        public PrintQueue PrintQueue { get; set; }
        public uint MinPage { get; set; }
        public uint MaxPage { get; set; }
        public bool PageRangeEnabled { get; set; }
        public PageRange PageRange { get; set; }
        public PageRangeSelection PageRangeSelection { get; set; }

        public uint ShowDialog(Window owner)
        {
            var dialog = new System.Windows.Controls.PrintDialog
            {
                MinPage = MinPage,
                MaxPage = MaxPage,
                UserPageRangeEnabled = PageRangeEnabled,
                PageRange = PageRange,
                PageRangeSelection = PageRangeSelection
            };
            if (PrintQueue != null)
                dialog.PrintQueue = PrintQueue;
            if (PrintTicket != null)
                dialog.PrintTicket = PrintTicket;

            if (dialog.ShowDialog() != true)
                return 0;

            PrintQueue = dialog.PrintQueue;
            PrintTicket = dialog.PrintTicket;
            PageRange = dialog.PageRange;
            PageRangeSelection = dialog.PageRangeSelection;
            return 1;
        }
    }
}
