using TaldaVo.ConnectLink.ImageEditor.Controls;
using TaldaVo.ConnectLink.ImageEditor.Tools;
using System.Collections.Generic;
using System.Windows.Controls;

namespace TaldaVo.ConnectLink.ImageEditor
{
	/// <summary>
	/// Help handling image layer according to current tool state.
	/// </summary>
	public class ImageLayerHelper
	{
		#region Fields
		private ToolMode mCurrentToolMode;
		private Dictionary<ToolMode, IToolItemBase> mImageLayerTools;
		private bool mHandlingToolMode;
		private bool mImageFinalized;
		private HistoryCommandStack mStack;
		#endregion

		#region Constructors
		/// <summary>
		/// The stack is shared with every tool on install, so their edits land in one history.
		/// </summary>
		public ImageLayerHelper(HistoryCommandStack undoStack)
		{
			mImageLayerTools = new Dictionary<ToolMode, IToolItemBase>();
			mImageLayerTools[ToolMode.FreeTransform] = new FreeTransformTool();
			mImageLayerTools[ToolMode.Pen] = new PenTool();
			mImageLayerTools[ToolMode.Text] = new TextAnnotationTool();
			mStack = undoStack;
		}
		#endregion

		#region Functions
		/// <summary>
		/// Apply changes to the image being edited.
		/// </summary>
		public void Apply()
		{
			// Ignore while in undo/redo procedure due to there's no change need to be done.
			if (!mStack.IsChangeDisabled)
			{
				// The guard runs the tool's Apply at most once per installation;
				// InstallCurrentTool resets it, and Discard shares the same flag, so whichever
				// runs first wins.
				if (mHandlingToolMode && !mImageFinalized)
				{
					mImageFinalized = true;
					mImageLayerTools[mCurrentToolMode].Apply();
				}
			}
		}

		/// <summary>
		/// Discard changes in the image layer.
		/// </summary>
		public void Discard()
		{
			// Ignore while in undo/redo procedure due to there's no change need to be done.
			if (!mStack.IsChangeDisabled)
			{
				if (mHandlingToolMode && !mImageFinalized)
				{
					mImageFinalized = true;
					mImageLayerTools[mCurrentToolMode].Discard();
				}
			}
		}

		/// <summary>
		/// Update tool state after tool mode changed and install/uninstall tools if necessary.
		/// </summary>
		/// <param name="newMode"></param>
		/// <param name="floater"></param>
		public void UpdateAfterToolChange(ToolMode newMode, ControlFloater floater, Image image)
		{
			// Selecting the active mode again leaves the installed tool and its pending changes
			// untouched.
			if (mCurrentToolMode == newMode)
			{
				return;
			}
			// Switching away commits pending changes of the old tool before it is removed.
			if (mHandlingToolMode)
			{
				RemoveCurrentTool();
			}
			mCurrentToolMode = newMode;
			// Modes without a registered tool leave nothing installed, so Apply and Discard do
			// nothing until another tool is chosen.
			if (mImageLayerTools.ContainsKey(newMode))
			{
				// The image must sit directly in a Grid; otherwise the cast throws.
				InstallCurrentTool(image, floater, (Grid)image.Parent);
			}
		}

		/// <summary>
		/// Remove the current tool.
		/// </summary>
		private void RemoveCurrentTool()
		{
			// Apply runs while the handling flag is still set, since it does nothing once the flag
			// is cleared.
			Apply();
			mHandlingToolMode = false;
			mImageLayerTools[mCurrentToolMode].Remove();
		}

		/// <summary>
		/// Install the current tool.
		/// </summary>
		/// <param name="imgSrc">The image souce wnich to be edited.</param>
		/// <param name="floater">The tool box.</param>
		/// <param name="adornmentLayer">The adorner layer.</param>
		private void InstallCurrentTool(Image imgSrc, ControlFloater floater, Grid adornmentLayer)
		{
			mHandlingToolMode = true;
			mImageFinalized = false;
			mImageLayerTools[mCurrentToolMode].Install(mStack, floater, imgSrc, adornmentLayer);
		}
		#endregion
	}
}
