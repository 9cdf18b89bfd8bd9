/*
 * Multi-value converter that builds a Rect at the origin from two doubles, width then height, and
 * splits a Rect back into that pair.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TalsaLix.Dialogs {
	public class GetRect : IMultiValueConverter {
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
			return new Rect(0, 0, (double)values[0], (double)values[1]);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
			Rect rect = (Rect)value;
			return new object[] { rect.Width, rect.Height };
		}
	}
}
