/*
 * Keeps a nullable DateTime in step with separate Hour and Minute values. When DateTime is set,
 * its hour and minute are copied into Hour and Minute. When Hour or Minute changes, DateTime is
 * rebuilt on the same day with that part replaced and the seconds set to zero. The shared
 * mLocalUpdate flag stops each handler from re-entering the other while it writes back. Coercion
 * keeps the hour in 0–23 and the minute in 0–59, and a key filter limits the text boxes to short
 * runs of digits.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TaldaVo.ConnectLink.Gui.Controls
{
	public partial class TimeEditor : UserControl
	{
		/// <summary>
		/// Binds two-way by default, so a plain binding in markup writes the edited time back to
		/// its source without naming a mode.
		/// </summary>
		public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register(
			"DateTime", typeof(DateTime?), typeof(TimeEditor),
			new FrameworkPropertyMetadata((DateTime?)null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, dateTimeChanged));

		public DateTime? DateTime
		{
			get { return GetValue(DateTimeProperty) as DateTime?; }
			set { SetValue(DateTimeProperty, value); }
		}

		/// <summary>
		/// Set while a change handler writes to the other side, so the handler that this write
		/// raises returns at once instead of writing back again.
		/// </summary>
		private bool mLocalUpdate = false;
		public TimeEditor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// When DateTime is set to null, Hour and Minute keep their last values. For example,
		/// setting 14:35 gives Hour 14 and Minute 35.
		/// </summary>
		static void dateTimeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			TimeEditor me = sender as TimeEditor;
			if (me == null)
				return;

			if (me.DateTime == null)
				return;

			if (me.DateTime == null || me.mLocalUpdate)
				return;

			me.mLocalUpdate = true;
			me.Hour = ((DateTime)args.NewValue).Hour;
			me.Minute = ((DateTime)args.NewValue).Minute;
			me.mLocalUpdate = false;
		}


		static readonly DependencyProperty HourProperty = DependencyProperty.Register(
			"Hour", typeof(int), typeof(TimeEditor),
			new UIPropertyMetadata(1, hourChanged, hourCoerce));

		int Hour
		{
			get { return (int)GetValue(HourProperty); }
			set { SetValue(HourProperty, value); }
		}

		/// <summary>
		/// Does nothing while DateTime is null, so Hour can change without creating a date. For
		/// example, with DateTime at 09:41:17 and Hour changed to 15, DateTime becomes 15:41:00 on
		/// the same day.
		/// </summary>
		static void hourChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			TimeEditor me = sender as TimeEditor;
			if (me == null)
				return;

			if (me.DateTime == null)
				return;

			if (me.DateTime == null || me.mLocalUpdate)
				return;

			me.mLocalUpdate = true;

			DateTime current = me.DateTime.Value;
			me.DateTime = new DateTime(current.Year, current.Month, current.Day, (int)args.NewValue, current.Minute, 0);

			me.mLocalUpdate = false;
		}

		/// <summary>
		/// Non-int values and values outside 0–23 become 0. For example, 7 stays 7, while 24 and -1
		/// both become 0.
		/// </summary>
		static object hourCoerce(DependencyObject sender, object hadValue)
		{
			TimeEditor me = sender as TimeEditor;
			if (me == null || hadValue == null)
				return 0;

			int current = 0;

			if (hadValue is int)
				current = ((int)hadValue);

			if (current >= 0 && current < 24)
				return current;

			me.Hour = 0;
			return 0;
		}

		static readonly DependencyProperty MinuteProperty = DependencyProperty.Register(
			"Minute", typeof(int), typeof(TimeEditor),
			new UIPropertyMetadata(1, minuteChanged, minuteCoerce));

		int Minute
		{
			get { return (int)GetValue(MinuteProperty); }
			set { SetValue(MinuteProperty, value); }
		}

		/// <summary>
		/// Works like hourChanged but replaces the minute. For example, 09:41:17 with Minute set to
		/// 5 becomes 09:05:00.
		/// </summary>
		static void minuteChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			TimeEditor me = sender as TimeEditor;
			if (me == null)
				return;

			if (me.DateTime == null)
				return;

			if (me.DateTime == null || me.mLocalUpdate)
				return;

			me.mLocalUpdate = true;

			DateTime current = me.DateTime.Value;
			me.DateTime = new DateTime(current.Year, current.Month, current.Day, current.Hour, (int)args.NewValue, 0);

			me.mLocalUpdate = false;
		}

		/// <summary>
		/// Keeps minutes in 0–59. For example, 59 stays 59, while 60 becomes 0.
		/// </summary>
		static object minuteCoerce(DependencyObject sender, object hadValue)
		{
			TimeEditor me = sender as TimeEditor;
			if (me == null || hadValue == null)
				return 0;

			int current = 0;

			if (hadValue is int)
				current = ((int)hadValue);

			if (current >= 0 && current < 60)
				return current;

			me.Minute = 0;
			return 0;
		}

		/// <summary>
		/// Back, Delete, the arrow keys, Tab, Home and End always pass. Only the top-row digit keys
		/// can add text.
		/// </summary>
		private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Left || e.Key == Key.Right
				|| e.Key == Key.Tab || e.Key == Key.Home || e.Key == Key.End)
				return;

			TextBox tb = (TextBox)sender;
			// Once a box holds two characters, any key that is not one of the editing keys above
			// is swallowed. The exception is when some text is selected, so a typed digit can
			// replace it.
			if (tb.Text.Length == 2 && tb.SelectedText.Length == 0)
			{
				e.Handled = true;
				return;
			}

			if (e.Key >= Key.D0 && e.Key <= Key.D9)
				return;

			e.Handled = true;
		}

	}
}
