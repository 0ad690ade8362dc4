/*
 * Shows a battery level as a progress bar, a percent label and a colour, and warns through two
 * popups when an LT1000 runs low or reports a negative reading. Setting BatteryValue or PowerState
 * stores the value and reruns UpdateInterface. UpdateInterface derives the percentage and drives
 * the popups and the low battery timer. BatteryType picks the icon and, for LT1000, the raw
 * reading range that the percentage is computed from. While the low battery timer runs, each
 * one-minute tick opens the low battery popup and starts a five-second timer that closes it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TaldaVo.ConnectLink.Gui.Controls
{
	/// <summary>
	/// Interaction logic for BatteryMeterControl.xaml
	/// </summary>
	public partial class BatteryMeterControl : UserControl
	{

		/// <summary>
		/// Ticks once a minute while an LT1000 is below 15 percent, and each tick flashes the low
		/// battery popup.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer m_lowBatteryTimer;
		/// <summary>
		/// Five-second timer that closes the low battery popup and then stops itself.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer m_showPopupTimer;

		#region Enums

		public enum BatteryTypes
		{
			Unknown,
			Computer,
			LT1000
		}

		#endregion

		#region Initializer

		public BatteryMeterControl()
		{
			InitializeComponent();

			m_lowBatteryTimer = new System.Windows.Threading.DispatcherTimer(new TimeSpan (0, 1, 0), System.Windows.Threading.DispatcherPriority.Normal, new EventHandler(this.LowBatteryUpdate), this.Dispatcher);
			// This DispatcherTimer constructor starts the timer, so it is stopped here until
			// UpdateInterface finds a low reading.
			m_lowBatteryTimer.Stop();

			m_showPopupTimer = new System.Windows.Threading.DispatcherTimer(new TimeSpan(0, 0, 5), System.Windows.Threading.DispatcherPriority.Normal, new EventHandler(this.ShowPopupUpdate), this.Dispatcher);
			m_showPopupTimer.Stop();
		}

		#endregion

		#region Public Methods

		public void ClosePopups()
		{
			LowBatteryPopup.IsOpen = false;
			ShutdownPopup.IsOpen = false;

			m_lowBatteryTimer.Stop();
			m_showPopupTimer.Stop();
		}

		#endregion

		#region Private Methods

		private void UpdateInterface()
		{
			// On AC power the stored reading is overwritten with 100, so BatteryValue reads back
			// 100 and all warnings stay cleared until the line goes offline.
			if (mPowerState == System.Windows.PowerLineStatus.Online)
			{
				// Device is plugged in
				LowBatteryPopup.IsOpen = false;
				ShutdownPopup.IsOpen = false;

				m_lowBatteryTimer.Stop();
				m_showPopupTimer.Stop();

				lblStatus.Content = "AC Power";
				mBatteryValue = 100;
				pbBattery.Value = 100;
				pbBattery.Foreground = System.Windows.Media.Brushes.LimeGreen;
			}
			else
			{
				// If it's the LT1000, translate the reading into a percentage
				int BatteryPercent;

				if (this.BatteryType == BatteryTypes.LT1000)
				{
					// Linear scale over the bar's range. With the LT1000 range of 30 to 40, a
					// reading of 35 gives (35-30)/(40-30)*100 = 50, and a reading of 31 gives 10,
					// which is under 15 and starts the low battery timer.
					BatteryPercent = (int)(((mBatteryValue - pbBattery.Minimum) / (pbBattery.Maximum - pbBattery.Minimum)) * 100.0);
				}
				else
				{
					// Other types are taken as already being a percentage.
					BatteryPercent = mBatteryValue;
				}

				// Make sure percentage is valid
				if (BatteryPercent < 0)
				{
					BatteryPercent = 0;
				}

				if (BatteryPercent > 100)
				{
					BatteryPercent = 100;
				}

				// If it's the LT1000, do the battery logic
				if (this.BatteryType == BatteryTypes.LT1000)
				{
					// Tests the raw reading, not the clamped percent, so a reading of 0 to 29
					// clamps to 0 percent and counts as low battery rather than shutdown.
					if (mBatteryValue < 0)
					{
						// Negative reading, show the shutdown popup
						m_lowBatteryTimer.Stop();
						ShutdownPopup.IsOpen = true;
					}
					else
					{
						ShutdownPopup.IsOpen = false;

						if (BatteryPercent < 15)
						{
							// Start the low battery timer if we don't already have it going
							m_lowBatteryTimer.Start();
						}
						else
						{
							m_lowBatteryTimer.Stop();
						}
					}
				}

				// The bar gets the raw reading on the scale set by BatteryMin/BatteryMax or
				// SetType, while the label shows the clamped percent.
				pbBattery.Value = mBatteryValue;
				lblStatus.Content = String.Format("{0}%", BatteryPercent);

				// Colour bands on the clamped percent are 0 to 33 red, 34 to 66 orange, and 67 and
				// up green.
				if (BatteryPercent <= 33)
				{
					pbBattery.Foreground = System.Windows.Media.Brushes.Red;
				}
				else if (BatteryPercent <= 66)
				{
					pbBattery.Foreground = System.Windows.Media.Brushes.Orange;
				}
				else
				{
					pbBattery.Foreground = System.Windows.Media.Brushes.LimeGreen;
				}
			}
		}

		private void SetType()
		{
			switch (mBatteryType)
			{
				case BatteryTypes.Unknown:
					imageType.Content = FindResource("Battery");
					break;
				case BatteryTypes.Computer:
					imageType.Content = FindResource("Computer");
					break;
				case BatteryTypes.LT1000:
					imageType.Content = FindResource("Squid");
					// Only LT1000 sets the bar range, so switching to another type keeps whatever
					// range was set before. Setting BatteryType to LT1000 after BatteryMin or
					// BatteryMax overwrites them.
					pbBattery.Maximum = 40;
					pbBattery.Minimum = 30;
					break;
				default:
					break;
			}
		}

		private void LowBatteryUpdate(object sender, EventArgs e)
		{
			LowBatteryPopup.IsOpen = true;
			m_showPopupTimer.Start();
		}

		private void ShowPopupUpdate(object sender, EventArgs e)
		{
			LowBatteryPopup.IsOpen = false;
			m_showPopupTimer.Stop();
		}

		#endregion

		#region Public Properties

		public BatteryTypes BatteryType
		{
			get
			{
				return mBatteryType;
			}
			set
			{
				mBatteryType = value;
				SetType();
			}
		}

		public double BatteryMax
		{
			get
			{
				return pbBattery.Maximum;
			}
			set
			{
				pbBattery.Maximum = value;
			}
		}

		public double BatteryMin
		{
			get
			{
				return pbBattery.Minimum;
			}
			set
			{
				pbBattery.Minimum = value;
			}
		}

		public int BatteryValue
		{
			get
			{
				return mBatteryValue;
			}
			set
			{
				mBatteryValue = value;
				UpdateInterface();
			}
		}

		public System.Windows.PowerLineStatus PowerState
		{
			get
			{
				return mPowerState;
			}
			set
			{
				mPowerState = value;
				UpdateInterface();
			}
		}

		#endregion

		#region Private Members

		private BatteryTypes mBatteryType;
		private System.Windows.PowerLineStatus mPowerState;
		private int mBatteryValue;

		#endregion

	}
}
