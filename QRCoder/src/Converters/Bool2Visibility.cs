/*
 * Turns a bool binding value into one of two Visibility values set on the converter; null counts
 * as false, and converting back is not supported.
 */
namespace QRCoder.Converters
{
	using System.Windows.Data;
	using System.Windows;

	public class Bool2Visibility : IValueConverter
	{
		/// <summary>
		/// Both results default to Visible, the enum's zero value, unless set where the converter
		/// is declared.
		/// </summary>
		public Visibility TrueResult { get; set; }
		public Visibility FalseResult { get; set; }

		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return FalseResult;
			}

			return ((bool?)value ?? false) ? TrueResult : FalseResult;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}
	}
}
