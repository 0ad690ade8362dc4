/*
 * Defines the undo/redo entries kept by a HistoryCommandStack: a tool-mode change, a
 * rotate/scale/move of a tool's content, a text edit, an ink stroke change, and a swap of the
 * edited image file. Entries hold the stack and their targets through weak references and look
 * tools up by name through the stack's GetTargetItem when they replay, so an entry whose stack,
 * tool or view is gone does nothing. Merge lets an entry absorb a following one, and the combined
 * entry then undoes its nested entries first and redoes them last. Purge drops the references and,
 * for image entries, deletes the saved file.
 */
using TaldaVo.ConnectLink.ImageEditor.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Imaging;
namespace TaldaVo.ConnectLink.ImageEditor
{
    /// <summary>
    /// HistoryCommandItem is the base class for all undo/redo commands.
    /// </summary>
    public abstract class HistoryCommandItem
    {
        #region Fields

        /// <summary>
        /// Held weakly so that a history entry never keeps the stack alive. Purge sets it to null,
        /// after which every lookup through it fails and replay does nothing.
        /// </summary>
        protected WeakReference? mHistory;

        #endregion

        #region Constructors

        protected HistoryCommandItem(HistoryCommandStack commandStack)
        {
            mHistory = new WeakReference(commandStack);
        }
        #endregion

        #region Methods
        public abstract void Undo();
        public abstract void Redo();

        /// <summary>
        /// Returning true means newitem is now held by this entry and is replayed through it. The
        /// base type never merges.
        /// </summary>
        public virtual bool Merge(HistoryCommandItem newitem)
        {
            return false;
        }

        /// <summary>
        /// Overrides purge their nested entries first and then call this.
        /// </summary>
        public virtual void Purge()
        {
            mHistory = null;
        }

        #endregion
    }

    /// <summary>
    /// ToolChangeHistoryCommand is an Undo/Redo command that records each change in ToolMode
    /// </summary>
    public class ToolChangeHistoryCommand : HistoryCommandItem
    {
        #region Fields

        /// <summary>
        /// Held weakly so the entry does not keep the view alive.
        /// </summary>
        WeakReference? mImageEditorView;
        ToolMode mPreviousMode;
        ToolMode mCurrentMode;

        #endregion

        #region Constructors

        public ToolChangeHistoryCommand(Controls.ImageEditorView view, ToolMode previousMode, ToolMode currentMode, HistoryCommandStack commands)
            : base(commands)
        {
            mImageEditorView = new WeakReference(view);
            mPreviousMode = previousMode;
            mCurrentMode = currentMode;
        }
        #endregion

        #region Properties

        public ToolMode PreviousTool { get { return mPreviousMode; } }

        #endregion

        #region Methods
        public override void Undo()
        {
            TrySetMode(mPreviousMode);
        }

        public override void Redo()
        {
            TrySetMode(mCurrentMode);
        }

        /// <summary>
        /// Does nothing once the view has been collected. Otherwise it assigns the mode to the
        /// view's ToolMode property.
        /// </summary>
        private void TrySetMode(ToolMode mode)
        {
            if (mImageEditorView?.IsAlive != true)
            {
                return;
            }
            if (mImageEditorView.Target is not Controls.ImageEditorView view)
            {
                return;
            }
            view.ToolMode = mode;
        }
        #endregion
    }

    public class RotateScalePositionHistoryCommand : HistoryCommandItem
    {
        #region Fields

        Size mPreviousSize;
        Size mCurrentSize;

        Point mPreviousOffsetPercentage;
        Point mCurrentOffsetPercentage;

        double mPreviousAngle;
        double mCurrentAngle;

        /// <summary>
        /// Set only by Merge. Each slot is filled only while it is still null, so at most one
        /// image-source change and one tool change can be attached.
        /// </summary>
        ImageSourceHistoryCommand? mSourceChange;
        ToolChangeHistoryCommand? mToolHistory;

        /// <summary>
        /// The key under which the tool is looked up in the stack's target items when the entry
        /// replays.
        /// </summary>
        string mToolName = "";
        #endregion

        #region Constructor
        public RotateScalePositionHistoryCommand(HistoryCommandStack commands, string toolName, Size previousSize, Size currentSize, Point previousOffsetPercentage, Point currentOffsetPercentage, double previousAngle, double currentAngle)
            : base(commands)
        {
            mToolName = toolName;

            mPreviousSize = previousSize;
            mCurrentSize = currentSize;

            mPreviousOffsetPercentage = previousOffsetPercentage;
            mCurrentOffsetPercentage = currentOffsetPercentage;

            mPreviousAngle = previousAngle;
            mCurrentAngle = currentAngle;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Undo runs in the reverse of Redo's order. The attached image swap and tool change are
        /// undone first, and then the tool's previous size, offset and angle are restored.
        /// </summary>
        public override void Undo()
        {

            mSourceChange?.Undo();
            
            mToolHistory?.Undo();

            ApplyChange(mPreviousSize, mPreviousOffsetPercentage, mPreviousAngle);
        }

        public override void Redo()
        {
            ApplyChange(mCurrentSize, mCurrentOffsetPercentage, mCurrentAngle);
            
            mToolHistory?.Redo();

            mSourceChange?.Redo();
        }
        /// <summary>
        /// Each step returns quietly if its lookup fails: the stack has been collected or purged,
        /// nothing is stored under the tool name, or the stored target is not an
        /// IRotateScaleTransform.
        /// </summary>
        void ApplyChange(Size size, Point offset, double angle)
        {
            if (mHistory?.Target is not HistoryCommandStack commands)
            {
                return;
            }
            if (commands.GetTargetItem(mToolName) is not WeakReference toolReference)
            {
                return;
            }
            if (toolReference.Target is not IRotateScaleTransform transform)
            {
                return;
            }
            transform.SetTransformValues(size, offset, angle);
        }
        public override bool Merge(HistoryCommandItem newitem)
        {
            if (mSourceChange == null && newitem is ImageSourceHistoryCommand sourceHistory)
            {
                mSourceChange = sourceHistory;
                return true;
            }
            if (mToolHistory == null && newitem is ToolChangeHistoryCommand toolHistory)
            {
                mToolHistory = toolHistory;
                return true;
            }
            return false;
        }

        public override void Purge()
        {
            mSourceChange?.Purge();

            mToolHistory?.Purge();

            base.Purge();
        }

        #endregion
    }
    public class TextChangedHistoryCommand : HistoryCommandItem
    {
        #region Fields

        string mAdded;
        string mRemoved;
        int mOffset;

        string mToolName = "";

        RotateScalePositionHistoryCommand? mTransformHistory;

        #endregion

        #region Constructors

        public TextChangedHistoryCommand(HistoryCommandStack commands, string toolName, string added, string removed, int offset)
            : base(commands)
        {
            mToolName = toolName;

            mAdded = added;
            mRemoved = removed;
            mOffset = offset;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Undo swaps the strings it passes to AdjustText. For example, typing "b" at offset 3 is
        /// stored as added "b" and removed "", and Undo calls AdjustText(3, "", "b"). Any attached
        /// transform is undone before the text and redone after it.
        /// </summary>
        public override void Undo()
        {
            mTransformHistory?.Undo();

            ApplyChange(mOffset, mRemoved, mAdded);
        }

        public override void Redo()
        {

            ApplyChange(mOffset, mAdded, mRemoved);

            mTransformHistory?.Redo();
        }

        private void ApplyChange(int offset, string addedText, string removedText)
        {
            if (mHistory?.Target is not HistoryCommandStack commands)
            {
                return;
            }
            if (commands.GetTargetItem(mToolName) is not WeakReference toolReference)
            {
                return;
            }
            if (toolReference.Target is not ITextChange transform)
            {
                return;
            }

            transform.AdjustText(offset, addedText, removedText);

        }

        /// <summary>
        /// The first RotateScalePositionHistoryCommand offered becomes the nested transform. Later
        /// items are passed on to that transform, so an image-source or tool change ends up
        /// attached to it. Until a transform is attached, nothing else merges.
        /// </summary>
        public override bool Merge(HistoryCommandItem newitem)
        {
            if (mTransformHistory == null && newitem is RotateScalePositionHistoryCommand textTransformHistory)
            {
                mTransformHistory = textTransformHistory;
                return true;
            }

            return mTransformHistory?.Merge(newitem) == true;
        }

        public override void Purge()
        {
            mTransformHistory?.Purge();

            base.Purge();
        }

        #endregion
    }

    public class InkStrokesHistoryCommand : HistoryCommandItem
    {
        #region Fields

        InkCanvasEditingMode mEditingMode;
        StrokeCollection mAdded;
        StrokeCollection mRemoved;
        /// <summary>
        /// Compared in Merge so that only entries from the same editing operation combine.
        /// </summary>
        long mEditingOperationCount;

        ImageSourceHistoryCommand? mSourceChange;
        ToolChangeHistoryCommand? mToolHistory;
        #endregion

        #region Constructors

        public InkStrokesHistoryCommand(HistoryCommandStack commands, InkCanvasEditingMode editingMode, StrokeCollection added, StrokeCollection removed, long editingOperationCount)
            : base(commands)
        {
            mEditingMode = editingMode;
            mAdded = added;
            mRemoved = removed;
            mEditingOperationCount = editingOperationCount;
        }
        #endregion

        #region Methods

        public override void Undo()
        {
            mSourceChange?.Undo();
            
            mToolHistory?.Undo();

            // Undo passes the added strokes to AlterStrokeLists as the ones to remove and the
            // removed strokes as the ones to add. Redo passes them the other way round.
            ApplyChange(mAdded, mRemoved);
        }

        public override void Redo()
        {
            ApplyChange(mRemoved, mAdded);
            
            mToolHistory?.Redo();

            mSourceChange?.Redo();
        }

        public override bool Merge(HistoryCommandItem newitem)
        {
            if (mSourceChange == null && newitem is ImageSourceHistoryCommand sourceHistory)
            {
                mSourceChange = sourceHistory;
                return true;
            }
            if (mToolHistory == null && newitem is ToolChangeHistoryCommand toolHistory)
            {
                mToolHistory = toolHistory;
                return true;
            }
            // Another ink entry merges only when it has the same editing mode and operation count
            // and both entries are EraseByPoint.
            if (newitem is InkStrokesHistoryCommand newShs)
            {
                if (newShs.mEditingMode != mEditingMode || newShs.mEditingOperationCount != mEditingOperationCount)
                {
                    return false;
                }
                if (mEditingMode != InkCanvasEditingMode.EraseByPoint ||
                    newShs.mEditingMode != InkCanvasEditingMode.EraseByPoint)
                {
                    return false;
                }

                // Erasing by point splits strokes, so the two lists are netted in place. A removed
                // stroke that this entry itself added is dropped from mAdded; any other removed
                // stroke joins mRemoved. The new fragments then join mAdded. For example, if this
                // entry removed S and added S1 and S2, and the next removes S1 and adds S1a, the
                // result removes S and adds S2 and S1a. The StrokeCollections given to the
                // constructor are changed in place.
                foreach (var newRemovedStroke in newShs.mRemoved)
                {
                    if (mAdded.Contains(newRemovedStroke))
                    {
                        mAdded.Remove(newRemovedStroke);
                    }
                    else
                    {
                        mRemoved.Add(newRemovedStroke);
                    }
                }
                mAdded.Add(newShs.mAdded);
                return true;
            }
            return false;
        }

        public override void Purge()
        {
            mSourceChange?.Purge();

            mToolHistory?.Purge();

            base.Purge();
        }

        /// <summary>
        /// The pen tool is always found under the fixed target name "PenTool".
        /// </summary>
        void ApplyChange(StrokeCollection remove, StrokeCollection add)
        {
            if (mHistory?.Target is not HistoryCommandStack commands)
            {
                return;
            }
            if (commands.GetTargetItem("PenTool") is not WeakReference toolReference)
            {
                return;
            }
            if (toolReference.Target is not PenTool pen)
            {
                return;
            }
            pen.AlterStrokeLists(remove, add);
        }
        #endregion
    }

    public class ImageSourceHistoryCommand : HistoryCommandItem
    {
        #region Fields

        /// <summary>
        /// Paths of PNG files on disk. The previous path is read from the stack when the entry is
        /// constructed.
        /// </summary>
        string mPreviousBitmapSource = "";
        string mCurrentBitmapSource = "";

        WeakReference? mImage;

        #endregion

        #region Static properties

        public static string ImageFileKey => "ImageSourceCurrentImageFile";

        #endregion
        #region Constructors

        public ImageSourceHistoryCommand(HistoryCommandStack commands, Image sourceImage, string currentBitmapSource)
            : base(commands)
        {
            mImage = new WeakReference(sourceImage);

            // Reads the path recorded by the earlier image entry and then records this one, so
            // entries must be built in the order their images are applied. If the stack returns
            // null for the key, File.Exists fails later and Undo does nothing.
            mPreviousBitmapSource = (string)commands.GetTargetItem(ImageFileKey);
            mCurrentBitmapSource = currentBitmapSource;

            commands.SetTargetItem(ImageFileKey, mCurrentBitmapSource);
        }


        #endregion

        #region Methods

        public override void Undo()
        {
            TryApplyImageSourceToImage(mPreviousBitmapSource);
        }

        public override void Redo()
        {
            TryApplyImageSourceToImage(mCurrentBitmapSource);
        }

        /// <summary>
        /// Deletes only this entry's current file, since the previous file belongs to the earlier
        /// entry. Deletion errors are ignored so that base.Purge always runs.
        /// </summary>
        public override void Purge()
        {
            try
            {
                if (System.IO.File.Exists(mCurrentBitmapSource))
                {
                    System.IO.File.Delete(mCurrentBitmapSource);
                }
            }
            catch { }
            base.Purge();
        }

        void TryApplyImageSourceToImage(string imgSrc)
        {
            if (!System.IO.File.Exists(imgSrc))
            {
                return;
            }
            if (mImage?.IsAlive != true || mHistory?.IsAlive != true)
            {
                return;
            }
            if (mImage.Target is not Image wImage ||
                mHistory.Target is not HistoryCommandStack commands)
            {
                return;
            }
            // IgnoreImageCache forces a fresh decode instead of reusing a cached image for the
            // same URI. OnLoad reads the whole file during Create, so the file is not held open
            // afterwards. Only the first frame is shown.
            var bmi = BitmapDecoder.Create(new Uri(imgSrc), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
            var frame = bmi.Frames[0];
            wImage.Source = frame;
            // Records the restored path so that the next ImageSourceHistoryCommand takes it as its
            // previous image.
            commands.SetTargetItem(ImageFileKey, imgSrc);
        }

        #endregion
    }
}
