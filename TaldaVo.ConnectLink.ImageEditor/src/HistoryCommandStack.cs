using System;
using System.Collections.Generic;

namespace TaldaVo.ConnectLink.ImageEditor
{
	/// <summary>
	/// Represents a history command stack for undoing/redoing operation.
	/// </summary>
	public sealed class HistoryCommandStack
	{
		#region Fields
		private Stack<HistoryCommandItem> mUndoStack = new Stack<HistoryCommandItem>();
		private Stack<HistoryCommandItem> mRedoStack = new Stack<HistoryCommandItem>();
		private string mTempDirectory = "C:\\";

		private Dictionary<string, object> mTargetItems = new Dictionary<string, object>();
		private bool mDisableChangeTracking = false;
		#endregion

		#region Properties
		public string TempDirectory
		{
			get { return mTempDirectory; }
			set { mTempDirectory = value; }
		}
		#endregion

		#region Functions
		/// <summary>
		/// Purge all undo/redo history to clean them up.
		/// This function is used for cleaning up.
		/// </summary>
		public void Purge()
		{
			// Tracking is off so that anything an item's Purge triggers cannot enqueue new history
			// while the stacks are being emptied.
			mDisableChangeTracking = true;
			try
			{
				foreach (var item in mUndoStack)
				{
					try
					{
						// A failing item is skipped so the rest are still purged and the stacks
						// still cleared.
						item.Purge();
					}
					catch
					{
					}
				}
				foreach (var item in mRedoStack)
				{
					try
					{
						item.Purge();
					}
					catch
					{
					}
				}
				mUndoStack.Clear();
				mRedoStack.Clear();
				mTargetItems.Clear();
			}
			finally
			{
				// Purge raises no StackChanged, so listeners keep their old view.
				mDisableChangeTracking = false;
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// This event is raised on undo/redo stack changed.
		/// </summary>
		public event EventHandler StackChanged;

		/// <summary>
		/// Called when the stack changed.
		/// </summary>
		private void OnStackChanged()
		{
			if (StackChanged != null)
				StackChanged(this, EventArgs.Empty);
		}
		#endregion

		#region Item Functions
		/// <summary>
		/// Set target item by an object mapping to string key.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void SetTargetItem(string key, object value)
		{
			if (key == null)
				throw new ArgumentNullException("Key/Value cannot be null");
			mTargetItems[key] = value;
		}

		/// <summary>
		/// Get an object corresponding to a string key.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public object GetTargetItem(string key)
		{
			object found;
			mTargetItems.TryGetValue(key, out found);
			return found;
		}
		#endregion

		#region Operations
		/// <summary>
		/// Indicates whether undo operation available.
		/// </summary>
		public bool CanUndo
		{
			get { return mUndoStack.Count > 0; }
		}

		/// <summary>
		/// Indicates whether redo operation available.
		/// </summary>
		public bool CanRedo
		{
			get { return mRedoStack.Count > 0; }
		}

		/// <summary>
		/// Indicates whether change tracking is disabled now.
		/// In general it's used to prevent infinite loop.
		/// </summary>
		public bool IsChangeDisabled
		{
			get { return mDisableChangeTracking; }
		}

		/// <summary>
		/// Undo current operation.
		/// </summary>
		public void Undo()
		{
			if (!CanUndo)
				throw new InvalidOperationException("Undo items empty.");
			var item = mUndoStack.Pop();
			// Tracking is off during the item's own Undo, so the edits it replays reach Enqueue
			// and are dropped instead of recorded as new history.
			mDisableChangeTracking = true;
			try
			{
				item.Undo();
			}
			finally
			{
				mDisableChangeTracking = false;
			}
			// The item moves to the redo stack even if Undo threw, because the exception leaves
			// the method before this line; in that case it is lost from both stacks.
			mRedoStack.Push(item);
			OnStackChanged();
		}

		/// <summary>
		/// Redo undone operation.
		/// </summary>
		public void Redo()
		{
			if (!CanRedo)
				throw new InvalidOperationException("Redo items empty.");
			var item = mRedoStack.Pop();
			mDisableChangeTracking = true;
			try
			{
				item.Redo();
			}
			finally
			{
				mDisableChangeTracking = false;
			}
			mUndoStack.Push(item);
			OnStackChanged();
		}

		/// <summary>
		/// Some operation has been done, thus current history item should be enqueued.
		/// </summary>
		/// <param name="item">History item will be enqueued.</param>
		public void Enqueue(HistoryCommandItem item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			// Calls made while undoing, redoing or purging are ignored after the null check.
			if (mDisableChangeTracking)
				return;
			bool isMerged = false;
			if (mUndoStack.Count > 0)
			{
				// The top item may absorb the new one; then the undo count stays the same but
				// StackChanged is still raised.
				isMerged = mUndoStack.Peek().Merge(item);
			}
			if (!isMerged)
			{
				mUndoStack.Push(item);
			}
			// Purge all redo items if any new operation is done.
			if (mRedoStack.Count > 0)
			{
				// A new edit makes the redo history unreachable, so its items are purged before
				// the list is cleared.
				foreach (var forItem in mRedoStack)
				{
					forItem.Purge();
				}
				mRedoStack.Clear();
			}
			OnStackChanged();
		}
		#endregion
	}
}
