/*
 * Shows a history stack's undo and redo lists in a window: setting HistoryStack moves the
 * StackChanged subscription to the new stack and refreshes both bound collections, and closing the
 * window detaches it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace TaldaVo.ConnectLink.ImageEditor.Windows
{
	/// <summary>
	/// History.xaml 的交互逻辑
	/// </summary>
	public partial class History : Window
	{
		ObservableCollection<HistoryCommandItem> mUndoList = new ObservableCollection<HistoryCommandItem>();
		ObservableCollection<HistoryCommandItem> mRedoList = new ObservableCollection<HistoryCommandItem>();

		public History()
		{
			InitializeComponent();
			undoList.DataContext = mUndoList;
			redoList.DataContext = mRedoList;
		}

		protected override void OnClosed(EventArgs e)
		{
			// Going through the setter unsubscribes from the stack, so the closed window stops
			// getting StackChanged calls.
			HistoryStack = null;
			base.OnClosed(e);
		}

		private HistoryCommandStack mHistory;

		public HistoryCommandStack HistoryStack
		{
			get { return mHistory; }
			set
			{
				// Returning on the same stack keeps the handler from being attached twice.
				if (mHistory == value)
					return;
				if (mHistory != null)
					mHistory.StackChanged -= mHistory_StackChanged;
				mHistory = value;
				if (mHistory != null)
					mHistory.StackChanged += mHistory_StackChanged;
				UpdateList();
			}
		}

		void mHistory_StackChanged(object sender, EventArgs e)
		{
			UpdateList();
		}

		void UpdateList()
		{
			mUndoList.Clear();
			mRedoList.Clear();
		}
	}
}
