/*
 * Shows a modal, read-only window of terms text downloaded as RTF from a caller-given location. If
 * the download or the RTF parsing throws, a fallback document is shown instead, with a localized
 * problem message and a hyperlink that is opened through the shell when clicked. The print button
 * copies the current document into a new FlowDocument through XAML serialization. It then sends
 * that copy to a printer the user picks, with page padding widened to the printer's printable
 * area.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Printing;
using TaldaVo.ConnectLink.Common.Locale;
using System.Diagnostics;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for RegistrationTerms.xaml
    /// </summary>
    public partial class RegistrationTerms : Window
    {
        /// <summary>
        /// Blocks until the user closes the terms window.
        /// </summary>
        public static void ShowWindow(Window owner, string textLocation)
        {
            RegistrationTerms rTerms = new RegistrationTerms(owner, textLocation);
            rTerms.ShowDialog();
        }

        public RegistrationTerms(Window owner, string textLocation)
        {
            Owner = owner;
            InitializeComponent();
            // IsDocumentEnabled lets hyperlinks inside the read-only document respond to clicks.
            rtbTerms.IsDocumentEnabled = true;
            rtbTerms.IsReadOnly = true;
            LoadText(textLocation);
        }

        private void LoadText(string location)
        {
            try
            {
                var textRange = new TextRange(rtbTerms.Document.ContentStart, rtbTerms.Document.ContentEnd);
                var fileContent = new WebClient();
                // The whole response is read into memory synchronously, so the constructor waits
                // for the download to finish.
                var lStream = new MemoryStream(fileContent.DownloadData(location));
                textRange.Load(lStream, DataFormats.Rtf);
                lStream.Close();
            }
            catch (Exception)
            {
                // Any exception, from the download or from loading the RTF, leads here, and the
                // failed location survives only as the link's tooltip.
                LoadDefaultText(location);
            }
        }

        private void LoadDefaultText(string location)
        {
            FlowDocument flowDoc = new FlowDocument();
            flowDoc.Blocks.Add(new Paragraph(new Run(LocaleSelector.GetValue("Terms_ProblemLoading"))));
            Hyperlink link = new Hyperlink(new Run(LocaleSelector.GetValue("Registration_Terms")))
            {
                NavigateUri = new Uri("http://dev.example/hqu/"),
                ToolTip = location
            };
            link.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(Link_requestNavigate);
            flowDoc.Blocks.Add(new Paragraph(link));
            // Replaces the whole document, discarding anything partly loaded.
            rtbTerms.Document = flowDoc;
        }

        private void PrintPage()
        {
            TextRange range = new System.Windows.Documents.TextRange(rtbTerms.Document.ContentStart,
                rtbTerms.Document.ContentEnd);

            MemoryStream stream = new MemoryStream();
            // Round-tripping through XAML yields a separate copy, so the padding and column
            // changes below never alter the document shown on screen.
            range.Save(stream, DataFormats.Xaml);
            stream.Position = 0;

            FlowDocument documentToPrint = new FlowDocument();
            TextRange range2 = new TextRange(documentToPrint.ContentStart, documentToPrint.ContentEnd);
            range2.Load(stream, DataFormats.Xaml);
            PrintDocumentImageableArea imageableArea = null;
            // Opens the print dialog; a null writer or area means no printer was chosen, so
            // nothing is printed.
            var docWriter = PrintQueue.CreateXpsDocumentWriter(ref imageableArea);
            if (docWriter == null || imageableArea == null)
                return;

            var paginatorSource = ((IDocumentPaginatorSource)documentToPrint);
            var paginator = paginatorSource.DocumentPaginator;
            paginator.PageSize = new Size(imageableArea.MediaSizeWidth, imageableArea.MediaSizeHeight);
            Thickness t = documentToPrint.PagePadding;
            // Each side takes the larger of the printer's unprintable margin and the document's
            // own padding; for example, a width of 816 with origin 48 and extent 720 gives a right
            // margin of 816 - (48 + 720) = 48.
            documentToPrint.PagePadding = new Thickness(
                            Math.Max(imageableArea.OriginWidth, t.Left),
                            Math.Max(imageableArea.OriginHeight, t.Top),
                            Math.Max(imageableArea.MediaSizeWidth -
                                     (imageableArea.OriginWidth + imageableArea.ExtentWidth), t.Right),
                            Math.Max(imageableArea.MediaSizeHeight -
                                     (imageableArea.OriginHeight + imageableArea.ExtentHeight), t.Bottom));
            // An infinite column width keeps the text in one column per page instead of splitting
            // it into several.
            documentToPrint.ColumnWidth = double.PositiveInfinity;
            docWriter.Write(paginator);
        }

        private void Link_requestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Uri.OriginalString)) return;
            var path = e.Uri.OriginalString;
            // The lowercase copy is used only for the prefix checks, while the original string is
            // what gets launched.
            var pathLow = e.Uri.OriginalString.ToLower();
            try
            {
                if (pathLow.StartsWith("http://") || pathLow.StartsWith("https://") || pathLow.StartsWith("www") || pathLow.StartsWith("ftp://") || pathLow.StartsWith(@"\"))
                {
                    Process.Start(new ProcessStartInfo(path));
                }
                else
                {
                    // Launch errors are ignored and the click then does nothing.
                    Process.Start(new ProcessStartInfo(@"http://" + path));
                }
            }
            catch (Exception)
            {
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintPage();
        }
    }
}
