/*
 * Turns a ContactType value into an icon for WPF binding. Each of the three listed contact kinds
 * loads its own image from the GUI assembly's pack resources. Any other input, including unlisted
 * enum values, gets the generic user image. Conversion is one-way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using TaldaVo.ConnectLink.Common;

namespace TaldaVo.ConnectLink.Gui.Controls
{
	[ValueConversion(typeof(TaldaVo.ConnectLink.Common.Jobs.Bookmark), typeof(BitmapImage))]
	public class ContactIconConverter : IValueConverter
	{
		#region IValueConverter Members

		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			ContactType contactType;

			// Only a boxed ContactType is accepted; null or a value of any other type gets the
			// generic icon without reaching the switch.
			if (value is ContactType)
				contactType = (ContactType)value;
			else
				return new BitmapImage(new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/user_manager.png"));

			switch(contactType)
			{
				case ContactType.Commercial:
					return new BitmapImage(new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/contact_commercial.png"));
				case ContactType.Residential:
					return new BitmapImage(new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/contact_residential.png"));
				case ContactType.Government:
					return new BitmapImage(new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/contact_government.png"));
				// Catches enum values other than the three listed, so every ContactType still gets
				// an image.
				default:
					return new BitmapImage(new Uri("pack://application:,,,/TaldaVo.ConnectLink.Gui;component/Images/user_manager.png"));
			}
		}

		/// <summary>
		/// Calling this throws, so the converter can't be used on a binding that writes back.
		/// </summary>
		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
