/*
 * Wraps a native print dialog and keeps the chosen print queue, ticket, page range and range
 * selection between uses. Missing queue and ticket are filled lazily from the local default
 * printer when the properties or the printable area are read. ShowDialog hands the current state
 * to the native dialog and copies its choices back. The printable area comes from printer
 * capabilities, else the ticket's media size, else letter size, and is swapped for landscape.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Xps.Serialization;
using System.Windows.Xps.Packaging;
using System.Printing;
using System.Windows.Documents.Serialization;
using System.Drawing.Printing;
using Native = System.Printing;

// Use to manage the native Wininit Print Dialog. 

namespace TaldaVo.ConnectLink.Gui.Controls
{
	public class PrintDialog
	{
		// Native print dialog values. 
		private double mPrintableHeight;
		private double mPrintableWidth;
		/// <summary>
		/// These two flags track which printable-area getter last recomputed. A height and width
		/// pair read in either order calls UpdateArea once; reading the same getter twice
		/// recomputes each time.
		/// </summary>
		private bool mHeightUpdated;
		private bool mWidthUpdated;
		private PrintQueue mPrintQueue;
		private PrintTicket mPrintTicket;
		private PageRangeSelection mPageRangeSelection;
		private PageRange mPageRange;

		/// <summary>
		/// Handler for the XPS ticket-writing event. It replaces only the fixed-document-sequence
		/// ticket with the stored one and leaves document and page level tickets unchanged.
		/// </summary>
		private class TicketEventHandler
		{
			private PrintTicket mPrintTicket;
			public TicketEventHandler(PrintTicket printTicket)
			{
				mPrintTicket = printTicket;
			}
			public void SetPrintTicket(
				object sender, WritingPrintTicketRequiredEventArgs args)
			{
				if (args.CurrentPrintTicketLevel
					== PrintTicketLevel.FixedDocumentSequencePrintTicket)
				{
					args.CurrentPrintTicket = mPrintTicket;
				}
			}
		}

		// Make sure we have a valid print queue and ticket. 
		private void VerifyPrintSettings()
		{
			if (mPrintQueue == null)
			{
				mPrintQueue = DefaultPrintQueue();
			}
			if (mPrintTicket == null)
			{
				mPrintTicket = DefaultPrintTicket();
			}
		}

		private PrintQueue DefaultPrintQueue()
		{
			// The printing permission is asserted only for the lookup; RevertAssert in finally
			// removes it even when the lookup throws.
			new PrintingPermission(
				PrintingPermissionLevel.DefaultPrinting).Assert();

			PrintQueue result = null;
			try
			{
				var server = new LocalPrintServer();
				result = server.DefaultPrintQueue;
			}
			catch (PrintSystemException)
			{
				result = null; // No default printer.
			}
			finally
			{
				System.Security.CodeAccessPermission.RevertAssert();
			}
			return result;
		}


		private PrintTicket DefaultPrintTicket()
		{
			new PrintingPermission(
				PrintingPermissionLevel.DefaultPrinting).Assert();

			PrintTicket ticket = null;
			try
			{
				// The queue's user ticket is preferred over its default. With no queue, or on a
				// print-system error, the fallback below applies.
				if (mPrintQueue != null)
				{
					ticket = mPrintQueue.UserPrintTicket;
					if (ticket == null)
					{
						ticket = mPrintQueue.DefaultPrintTicket;
					}
				}
			}
			catch (PrintSystemException)
			{
				ticket = null; // Either no printer driver or no default printer.
			}
			finally
			{
				System.Security.CodeAccessPermission.RevertAssert();
			}

			// The result is never null, so after VerifyPrintSettings the ticket is set even though
			// the queue may still be null.
			if (ticket == null)
			{
				ticket = new PrintTicket();
			}
			return ticket;
		}

		private void UpdateArea()
		{
			VerifyPrintSettings();

			PrintCapabilities pc = null;
			if (mPrintQueue != null)
			{
				pc = mPrintQueue.GetPrintCapabilities(mPrintTicket);
			}

			// Oriented capability sizes already account for orientation, so the landscape swap
			// below is skipped on this path.
			if (pc != null && pc.OrientedPageMediaWidth.HasValue && pc.OrientedPageMediaHeight.HasValue)
			{
				mPrintableWidth = pc.OrientedPageMediaWidth.Value;
				mPrintableHeight = pc.OrientedPageMediaHeight.Value;
				return;
			}

			// Use capabilities if available, else use pageMediaSize
			// Default = 8 1/2 by 11
			mPrintableWidth = 8.5 * 96;    // 96 dpi/inch
			mPrintableHeight = 11 * 96;   // 96 dpi/inch
			if (mPrintTicket.PageMediaSize != null &&
				mPrintTicket.PageMediaSize.Width != null &&
				mPrintTicket.PageMediaSize.Height != null)
			{
				mPrintableWidth = (double)mPrintTicket.PageMediaSize.Width;
				mPrintableHeight = (double)mPrintTicket.PageMediaSize.Height;
			}
			// On the fallback path, landscape swaps letter's 816 x 1056 to 1056 x 816.
			if (mPrintTicket.PageOrientation != null &&
				(mPrintTicket.PageOrientation.Value == PageOrientation.Landscape ||
				 mPrintTicket.PageOrientation.Value == PageOrientation.ReverseLandscape))
			{
				// Swap
				var temp = mPrintableWidth;
				mPrintableWidth = mPrintableHeight;
				mPrintableHeight = temp;
			}
		}

		public bool ShowDialog(Window window)
		{
			var dialog = new NativePrintDialog();

			// Queue and ticket are passed as stored, without VerifyPrintSettings, so they are null
			// here unless set or read earlier.
			dialog.PrintTicket = mPrintTicket;
			dialog.PrintQueue = mPrintQueue;
			dialog.MinPage = 1;
			dialog.MaxPage = 200;
			dialog.PageRangeEnabled = false;
			// The range is clamped into 1..200. For example, a default range of (0,0) becomes
			// (1,1), and (150,500) becomes (150,200).
			dialog.PageRange = new PageRange(
				Math.Min(200, Math.Max(1, mPageRange.PageFrom)),
				Math.Max(1, Math.Min(200, mPageRange.PageTo)));
			dialog.PageRangeSelection = mPageRangeSelection;

			var result = dialog.ShowDialog(window);

			// Results 1 and 2 both keep the dialog's choices, but only 1 is reported as success.
			if (result == 1 || result == 2)
			{
				mPrintQueue = dialog.PrintQueue;
				mPrintTicket = dialog.PrintTicket;
				mPageRange = dialog.PageRange;
				mPageRangeSelection = dialog.PageRangeSelection;
			}
			return (result == 1); // OK
		}

		public PageRange PageRange
		{
			get
			{
				return this.mPageRange;
			}
			set
			{
				// Non-positive bounds throw. A reversed range such as (5,2) is stored as (2,5),
				// and only the stored copy is changed.
				if (value.PageTo <= 0 || value.PageFrom <= 0)
				{
					throw new ArgumentException("PageRange is not valid.", "PageRange");
				}
				this.mPageRange = value;
				if (this.mPageRange.PageFrom > this.mPageRange.PageTo)
				{
					var temp = this.mPageRange.PageFrom;
					this.mPageRange.PageFrom = this.mPageRange.PageTo;
					this.mPageRange.PageTo = temp;
				}
			}
		}

		public PageRangeSelection PageRangeSelection
		{
			get
			{
				return mPageRangeSelection;
			}
			set
			{
				mPageRangeSelection = value;
			}
		}

		public System.Double PrintableAreaHeight
		{
			get
			{

				if ((!this.mWidthUpdated && !this.mHeightUpdated)
					|| (!this.mWidthUpdated && this.mHeightUpdated))
				{
					this.mWidthUpdated = false;
					this.mHeightUpdated = true;
					this.UpdateArea();
				}
				return this.mPrintableHeight;
			}
		}

		public System.Double PrintableAreaWidth
		{
			get
			{
				if ((!this.mWidthUpdated && !this.mHeightUpdated)
					|| (this.mWidthUpdated && !this.mHeightUpdated))
				{
					this.mWidthUpdated = true;
					this.mHeightUpdated = false;
					this.UpdateArea();
				}
				return this.mPrintableWidth;
			}
		}

		public System.Printing.PrintQueue PrintQueue
		{
			get
			{
				// This read fills in the defaults when they are missing. Setting null is allowed,
				// and the next read fills the default again.
				this.VerifyPrintSettings();
				return mPrintQueue;
			}
			set
			{
				mPrintQueue = value;
			}
		}

		public System.Printing.PrintTicket PrintTicket
		{
			get
			{
				this.VerifyPrintSettings();
				return mPrintTicket;
			}
			set
			{
				this.mPrintTicket = value;
			}
		}
	}
}
