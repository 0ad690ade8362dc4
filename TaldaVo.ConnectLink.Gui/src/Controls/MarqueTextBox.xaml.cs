/*
 * A user control that scrolls one line of text horizontally across a canvas. Setting MarqueText
 * builds a TextBlock with the control's current font and foreground and places it at the canvas's
 * top-left corner. When the canvas loads, a DispatcherTimer starts and moves the text left by
 * ScrollDistance every UpdateSpeed milliseconds. Once the text has fully left on the left side, it
 * jumps back to the right edge. The timer is stopped and unhooked when the canvas unloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace TaldaVo.ConnectLink.Gui.Controls
{
	/// <summary>
	/// Interaction logic for MarqueTextBox.xaml
	/// </summary>
	public partial class MarqueTextBox : UserControl
	{
		#region Properties

		public static DependencyProperty MarqueTextProperty = DependencyProperty.Register("MarqueText", typeof(string), typeof(MarqueTextBox), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(marqueTextChanged)));
		public string MarqueText
		{
			get { return (string)GetValue(MarqueTextProperty); }
			set { SetValue(MarqueTextProperty, value); }
		}
		private static void marqueTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			MarqueTextBox marqueText = sender as MarqueTextBox;
			// A null value is ignored, and an empty string is also skipped below, so clearing
			// MarqueText leaves the last text block on screen.
			if (marqueText == null || args.NewValue == null)
				return;

			if (!string.IsNullOrEmpty((string)args.NewValue))
				marqueText.CreateTextBlock((string)args.NewValue);
		}

		/// <summary>
		/// Pixels moved per tick; the default of 2.0 is read on every tick, so changes take effect
		/// at once.
		/// </summary>
		public static DependencyProperty ScrollDistanceProperty = DependencyProperty.Register("ScrollDistance", typeof(double), typeof(MarqueTextBox), new FrameworkPropertyMetadata(2.0));
		public double ScrollDistance
		{
			get { return (double)GetValue(ScrollDistanceProperty); }
			set { SetValue(ScrollDistanceProperty, value); }
		}

		/// <summary>
		/// Milliseconds between ticks. It is read only when the canvas loads, so later changes
		/// don't reach a timer that is already running.
		/// </summary>
		public static DependencyProperty UpdateSpeedProperty = DependencyProperty.Register("UpdateSpeed", typeof(int), typeof(MarqueTextBox), new FrameworkPropertyMetadata(20));
		public int UpdateSpeed
		{
			get { return (int)GetValue(UpdateSpeedProperty); }
			set { SetValue(UpdateSpeedProperty, value); }
		}

		public static DependencyProperty AlwaysScrollProperty = DependencyProperty.Register("AlwaysScroll", typeof(bool), typeof(MarqueTextBox), new FrameworkPropertyMetadata(true));
		public bool AlwaysScroll
		{
			get { return (bool)GetValue(AlwaysScrollProperty); }
			set { SetValue(AlwaysScrollProperty, value); }
		}

		DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Normal);
		TextBlock m_textblock = new TextBlock();
		#endregion

		public MarqueTextBox()
		{
			InitializeComponent();
		}

		private void CreateTextBlock(string Text)
		{
			// Font and foreground are copied once here; changing them on the control later has no
			// effect until MarqueText changes again.
			m_textblock = new TextBlock()
			{
				Text = Text,
				Foreground = this.Foreground,
				FontWeight = this.FontWeight,
				FontSize = this.FontSize,
				FontStyle = this.FontStyle,
				FontFamily = this.FontFamily
			};
			// Clearing first keeps exactly one text block on the canvas, the one the timer moves.
			marqueCanvas.Children.Clear();
			marqueCanvas.Children.Add(m_textblock);
			Canvas.SetTop(m_textblock, 0);
			Canvas.SetLeft(m_textblock, 0);
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			// With ScrollDistance 2, left goes 0, -2, -4 and so on. When it drops below minus the
			// text width, the text is fully off the left edge and restarts at the canvas's right
			// edge.
			double left = Canvas.GetLeft(m_textblock) - ScrollDistance;
			if (left < -m_textblock.ActualWidth)
				left = marqueCanvas.ActualWidth;
			Canvas.SetLeft(m_textblock, left);
		}

		private void marqueCanvas_Loaded(object sender, RoutedEventArgs e)
		{
			// AlwaysScroll defaults to true, so the timer starts whatever the width. The width
			// test only matters when AlwaysScroll is false and the text is wider than the canvas.
			if ((m_textblock != null && m_textblock.ActualWidth > marqueCanvas.ActualWidth) || AlwaysScroll)
			{
				// The last TimeSpan argument is milliseconds; the default of 20 gives about 50
				// ticks a second.
				timer.Interval = new TimeSpan(0,0,0, 0, UpdateSpeed);
				timer.Tick += new EventHandler(timer_Tick);
				timer.Start();
			}
		}

		private void marqueCanvas_Unloaded(object sender, RoutedEventArgs e)
		{
			timer.Stop();
			// Removing a new delegate instance works because delegates compare equal by target and
			// method. Unhooking here stops handlers from piling up if the canvas loads again.
			timer.Tick -= new EventHandler(timer_Tick);
		}
	}
}
