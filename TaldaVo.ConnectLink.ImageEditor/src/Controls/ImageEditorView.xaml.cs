using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace TaldaVo.ConnectLink.ImageEditor.Controls
{
	/// <summary>
	/// The image editor: shows the image at a zoom, switches the editing tools through
	/// ImageLayerHelper, runs the effects and keeps undo/redo in one HistoryCommandStack.
	/// </summary>
	public partial class ImageEditorView : UserControl
	{
		public static readonly RoutedEvent IsChangedUpdatedEvent = EventManager.RegisterRoutedEvent("IsChangedUpdated",
			RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ImageEditorView));

		private const double ZoomStep = 1.25;

		private readonly HistoryCommandStack mHistory = new HistoryCommandStack();
		private readonly ImageLayerHelper mLayers;
		private ControlFloater mFloater;
		private ToolMode mToolMode = ToolMode.None;
		private string mSourceImagePath;
		private bool mIsChanged;
		private double mZoom = 1;

		public ImageEditorView()
		{
			InitializeComponent();
			mLayers = new ImageLayerHelper(mHistory);
			mHistory.StackChanged += (s, e) => UpdateIsChanged();

			CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, (s, e) => mHistory.Undo(), (s, e) => e.CanExecute = mHistory.CanUndo));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, (s, e) => mHistory.Redo(), (s, e) => e.CanExecute = mHistory.CanRedo));
			CommandBindings.Add(new CommandBinding(CommandLibrary.ZoomIn, (s, e) => Zoom = mZoom * ZoomStep, HasImage));
			CommandBindings.Add(new CommandBinding(CommandLibrary.ZoomOut, (s, e) => Zoom = mZoom / ZoomStep, HasImage));
			CommandBindings.Add(new CommandBinding(CommandLibrary.ActualSize, (s, e) => Zoom = 1, HasImage));
			CommandBindings.Add(new CommandBinding(CommandLibrary.FitWindow, (s, e) => FitWindow(), HasImage));
			AddToolBinding(CommandLibrary.NoTool, ToolMode.None);
			AddToolBinding(CommandLibrary.ArrowTool, ToolMode.Arrow);
			AddToolBinding(CommandLibrary.PenTool, ToolMode.Pen);
			AddToolBinding(CommandLibrary.TextTool, ToolMode.Text);
			AddToolBinding(CommandLibrary.RegionSelectTool, ToolMode.RegionSelect);
			AddToolBinding(CommandLibrary.FreeTransformTool, ToolMode.FreeTransform);
			CommandBindings.Add(new CommandBinding(CommandLibrary.ApplyTool, (s, e) => { mLayers.Apply(); ToolMode = ToolMode.None; }, HasTool));
			CommandBindings.Add(new CommandBinding(CommandLibrary.DiscardTool, (s, e) => { mLayers.Discard(); ToolMode = ToolMode.None; }, HasTool));
			CommandBindings.Add(new CommandBinding(CommandLibrary.AdjustmentItem, (s, e) =>
			{
				ToolMode = ToolMode.None;
				ImageEffectHelper.ExecuteEffect(this, image, e.Parameter as string);
			}, HasImage));
		}

		#region Properties

		public HistoryCommandStack History
		{
			get { return mHistory; }
		}

		/// <summary>
		/// Folder for the image files that each history step saves.
		/// </summary>
		public string TempDirectory
		{
			get { return mHistory.TempDirectory; }
			set { mHistory.TempDirectory = value; }
		}

		/// <summary>
		/// The image file to edit. Setting it (null closes the image) drops the history, so the
		/// image counts as unchanged.
		/// </summary>
		public string SourceImagePath
		{
			get { return mSourceImagePath; }
			set
			{
				mLayers.Discard();
				ToolMode = ToolMode.None;
				mHistory.Purge();
				mSourceImagePath = value;
				if (value == null)
				{
					image.Source = null;
				}
				else
				{
					// Read completely so the file is not locked, as ImageSourceHistoryCommand does.
					var decoder = BitmapDecoder.Create(new Uri(System.IO.Path.GetFullPath(value)), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
					image.Source = decoder.Frames[0];
					mHistory.SetTargetItem(ImageSourceHistoryCommand.ImageFileKey, value);
				}
				Zoom = 1;
				UpdateIsChanged();
			}
		}

		public double ImageWidth
		{
			get { return image.Source == null ? 0 : image.Source.Width; }
		}

		public double ImageHeight
		{
			get { return image.Source == null ? 0 : image.Source.Height; }
		}

		/// <summary>
		/// True while there is something to undo and either the image on display is another file
		/// than SourceImagePath or a tool holds an edit not yet applied.
		/// </summary>
		public bool IsChanged
		{
			get { return mIsChanged; }
		}

		public double Zoom
		{
			get { return mZoom; }
			set
			{
				mZoom = value;
				image.Width = ImageWidth * value;
				image.Height = ImageHeight * value;
			}
		}

		/// <summary>
		/// The active tool. A change applies the pending edit of the old tool, installs the new
		/// one and records the change in the history.
		/// </summary>
		public ToolMode ToolMode
		{
			get { return mToolMode; }
			set
			{
				if (mToolMode == value)
					return;
				var previous = mToolMode;
				if (mFloater == null && value != ToolMode.None)
					mFloater = new ControlFloater(Window.GetWindow(this), scrollViewer, new Point(10, 10), new Size(160, 100));
				if (mFloater != null)
					mFloater.Visibility = Visibility.Collapsed;
				mToolMode = value;
				mLayers.UpdateAfterToolChange(value, mFloater, image);
				mHistory.Enqueue(new ToolChangeHistoryCommand(this, previous, value, mHistory));
			}
		}

		#endregion

		public event RoutedEventHandler IsChangedUpdated
		{
			add { AddHandler(IsChangedUpdatedEvent, value); }
			remove { RemoveHandler(IsChangedUpdatedEvent, value); }
		}

		/// <summary>
		/// Applies the pending tool edit and returns the image as it now stands.
		/// </summary>
		public BitmapSource FinalizeImage()
		{
			mLayers.Apply();
			ToolMode = ToolMode.None;
			return (BitmapSource)image.Source;
		}

		private void UpdateIsChanged()
		{
			bool changed = mSourceImagePath != null && mHistory.CanUndo
				&& (mToolMode != ToolMode.None
					|| !string.Equals(mHistory.GetTargetItem(ImageSourceHistoryCommand.ImageFileKey) as string, mSourceImagePath));
			if (changed == mIsChanged)
				return;
			mIsChanged = changed;
			RaiseEvent(new RoutedEventArgs(IsChangedUpdatedEvent, this));
		}

		private void FitWindow()
		{
			if (ImageWidth > 0 && ImageHeight > 0)
				Zoom = Math.Min(scrollViewer.ViewportWidth / ImageWidth, scrollViewer.ViewportHeight / ImageHeight);
		}

		private void AddToolBinding(RoutedUICommand command, ToolMode mode)
		{
			CommandBindings.Add(new CommandBinding(command, (s, e) => ToolMode = mode, HasImage));
		}

		private void HasImage(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = image.Source != null;
		}

		private void HasTool(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = mToolMode != ToolMode.None;
		}
	}
}
