using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace BelriDex.UserInterface.Behaviors
{
	/// <summary>
	/// Numeric text boxes: whenever a TextBox's text changes, OnValueChangedEvent is raised on it
	/// with the parsed number (a double) as its OriginalSource, or with no number (the TextBox
	/// itself) when the text is empty or not a number. Windows listen with
	/// textBox.AddHandler(TextBoxNumericInputBehavior.OnValueChangedEvent, handler).
	/// </summary>
	public static class TextBoxNumericInputBehavior
	{
		public static readonly RoutedEvent OnValueChangedEvent = EventManager.RegisterRoutedEvent(
			"OnValueChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(TextBoxNumericInputBehavior));

		static TextBoxNumericInputBehavior()
		{
			EventManager.RegisterClassHandler(typeof(TextBox), TextBox.TextChangedEvent, new TextChangedEventHandler(TextBox_TextChanged));
		}

		private static void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			var textBox = (TextBox)sender;
			double value;
			object number = double.TryParse(textBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) ? (object)value : null;
			textBox.RaiseEvent(new RoutedEventArgs(OnValueChangedEvent, number));
		}
	}
}
