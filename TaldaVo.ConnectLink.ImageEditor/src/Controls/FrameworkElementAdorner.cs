/*
 * Hosts one UIElement in an element's adorner layer and places it at a settable Position.
 * Assigning AdornerObject swaps the hosted element in the logical and visual trees and adds the
 * adorner to the layer, or removes it when the value is null. Changing Position only invalidates
 * layout, and ArrangeOverride then places the element at that point. Both trees are backed by one
 * list that holds zero or one element.
 */
using TaldaVo.ConnectLink.ImageEditor.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace TaldaVo.ConnectLink.ImageEditor.Controls
{
	public class FrameworkElementAdorner : Adorner
	{
		#region Constructors

		/// <summary>
		/// Leaves AdornerObject unset, so nothing is added to the layer until AdornerObject is
		/// assigned.
		/// </summary>
		public FrameworkElementAdorner(FrameworkElement parentObject)
			: base(parentObject)
		{
			mAdornerLayer = AdornerLayer.GetAdornerLayer(AdornedElement);
			if (mAdornerLayer == null)
				throw new Exception("Unable to use edit in place. Failed setting adorner layer");
		}

		/// <summary>
		/// Setting AdornerObject runs AdornerObjectPropertyChanged, which installs this adorner in
		/// the layer; Position is set after that and only triggers a new arrange pass.
		/// </summary>
		public FrameworkElementAdorner(UIElement adornerObject, FrameworkElement parentObject, Point location)
			: base(parentObject)
		{
			mAdornerLayer = AdornerLayer.GetAdornerLayer(AdornedElement);
			if (mAdornerLayer == null)
				throw new Exception("Unable to use edit in place. Failed setting adorner layer");
			this.SetValue(FrameworkElementAdorner.AdornerObjectProperty, adornerObject);
			this.Position = location;
		}

		#endregion

		#region Private Properties

		private AdornerLayer mAdornerLayer = null;
		/// <summary>
		/// Holds the hosted element, with zero or one entry, and backs both VisualChildrenCount and
		/// LogicalChildren.
		/// </summary>
		ArrayList mLogicalChildren = new ArrayList();

		#endregion

		#region Public Properties

		public bool IsAdornerInstalled
		{
			get
			{
				// Looks for this exact instance among the layer's adorners for the element, so
				// InstallAdorner and RemoveAdorner add or remove it at most once.
				Adorner[] adorners = mAdornerLayer.GetAdorners(this.AdornedElement);
				if (adorners != null)
				{
					foreach (Adorner adorner in adorners)
						if (adorner == this)
							return true;
				}
				return false;
			}
		}

		public void InstallAdorner()
		{
			if (!this.IsAdornerInstalled)
				mAdornerLayer.Add(this);
		}
		public void RemoveAdorner()
		{
			if (this.IsAdornerInstalled)
				mAdornerLayer.Remove(this);
		}

		public static readonly DependencyProperty AdornerObjectProperty =
			DependencyProperty.Register("AdornerObject", typeof(UIElement), typeof(FrameworkElementAdorner),
			new FrameworkPropertyMetadata(null, new PropertyChangedCallback(AdornerObjectPropertyChanged)));

		private static void AdornerObjectPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			FrameworkElementAdorner thisObject = obj as FrameworkElementAdorner;
			if (thisObject != null)
			{
				// The order matters: the old child leaves the logical and visual trees before the
				// new one joins, and the list is rebuilt so it holds only the new element.
				thisObject.mLogicalChildren.Clear();

				if (args.OldValue != null)
				{
					thisObject.RemoveLogicalChild(args.OldValue);
					thisObject.RemoveVisualChild((Visual)args.OldValue);
				}

				if (thisObject.AdornerObject != null)
				{
					thisObject.AddLogicalChild(thisObject.AdornerObject);
					thisObject.AddVisualChild(thisObject.AdornerObject);
					thisObject.mLogicalChildren.Add(thisObject.AdornerObject);
					thisObject.InstallAdorner();
					thisObject.AdornerObject.InvalidateArrange();
				}
				else
					thisObject.RemoveAdorner();
				thisObject.InvalidateArrange();
			}
		}
		public UIElement AdornerObject
		{
			get { return (UIElement)this.GetValue(FrameworkElementAdorner.AdornerObjectProperty); }
			set { this.SetValue(FrameworkElementAdorner.AdornerObjectProperty, value); }
		}

		public static readonly DependencyProperty PositionProperty =
			DependencyProperty.Register("Position", typeof(Point), typeof(FrameworkElementAdorner), 
			new FrameworkPropertyMetadata(new Point(0, 0) , new PropertyChangedCallback(PositionPropertyChanged)));

		private static void PositionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			FrameworkElementAdorner thisObject = obj as FrameworkElementAdorner;
			if (thisObject != null)
			{
				// Both the child and the adorner are invalidated so that ArrangeOverride runs
				// again and places the element at the new point.
				if (thisObject.AdornerObject != null)
					thisObject.AdornerObject.InvalidateArrange();
				thisObject.InvalidateArrange();
				thisObject.InvalidateMeasure();
			}
		}
		public Point Position
		{
			get { return (Point)this.GetValue(FrameworkElementAdorner.PositionProperty); }
			set { this.SetValue(FrameworkElementAdorner.PositionProperty, value); }
		}

		#endregion

		#region Protected Methods

		protected override Size MeasureOverride(Size constraint)
		{
			if (this.AdornerObject != null)
			{
				this.AdornerObject.Measure(constraint);
				// The adorner takes the hosted element's desired size, so the layer gives it room
				// for the whole element.
				return this.AdornerObject.DesiredSize;
			}
			else
			{
				return base.MeasureOverride(constraint);
			}
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			if (this.AdornerObject != null)
			{
				// Places the element's top-left corner at Position in the adorner's own
				// coordinates; for example, Position (40, 10) with a final size of 200x300 gives
				// the rect (40, 10, 200, 300).
				Rect rc = new Rect(this.Position, finalSize);
				this.AdornerObject.Arrange(rc);
				return finalSize;
			}
			else
			{
				return base.ArrangeOverride(finalSize);
			}
		}

		protected override int VisualChildrenCount
		{
			// This is one while an element is hosted and zero otherwise, matching the entries in
			// mLogicalChildren.
			get { return mLogicalChildren.Count; }
		}

		protected override Visual GetVisualChild(int index)
		{
			if (index != 0 && mLogicalChildren.Count == 0)
				throw new ArgumentOutOfRangeException("index");
			return (Visual)this.mLogicalChildren[index];
		}

		protected override IEnumerator LogicalChildren
		{
			get { return mLogicalChildren.GetEnumerator(); }
		}

		#endregion
	}
}
