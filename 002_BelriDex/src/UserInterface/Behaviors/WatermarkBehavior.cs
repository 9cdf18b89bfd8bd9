/*
 * Shows faint hint text over an empty TextBox or ComboBox by adding one adorner to the control's
 * adorner layer or removing it. OnAttached builds that adorner from the dependency property values
 * and hooks the load, focus and text or selection events. Each handler adds the adorner when the
 * control has no content and removes it once content appears or, for a TextBox only, when it gets
 * focus. Controls of any other type never get the adorner added.
 */
using Microsoft.Xaml.Behaviors;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BelriDex.UserInterface.Behaviors
{
	public class WatermarkBehavior :
		Behavior<Control>
	{

		/// <summary>
		/// One instance is reused for every add and remove on the layer.
		/// </summary>
		private WaterMarkAdorner adorner;

		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register(name: "Text",
										propertyType: typeof(string),
										ownerType: typeof(WatermarkBehavior),
										typeMetadata: new PropertyMetadata("Watermark"));

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		/// <summary>
		/// Passed to FormattedText as its em size, in device-independent units.
		/// </summary>
		public static readonly DependencyProperty FontSizeProperty =
			DependencyProperty.Register(name: "FontSize",
										propertyType: typeof(double),
										ownerType: typeof(WatermarkBehavior),
										typeMetadata: new PropertyMetadata((double)12));
		public double FontSize
		{
			get => (double)GetValue(FontSizeProperty);
			set => SetValue(FontSizeProperty, value);
		}

		public static readonly DependencyProperty ForegroundProperty =
			DependencyProperty.Register(name: "Foreground",
										propertyType: typeof(Brush),
										ownerType: typeof(WatermarkBehavior),
										typeMetadata: new PropertyMetadata(Brushes.Black));

		public Brush Foreground
		{
			get => (Brush)GetValue(ForegroundProperty);
			set => SetValue(ForegroundProperty, value);
		}

		/// <summary>
		/// Held as a plain name string and turned into a Typeface only when the text is drawn.
		/// </summary>
		public static readonly DependencyProperty FontFamilyProperty =
			DependencyProperty.Register(name: "FontFamily",
										propertyType: typeof(string),
										ownerType: typeof(WatermarkBehavior),
										typeMetadata: new PropertyMetadata("Segoe UI"));

		public string FontFamily
		{
			get => (string)GetValue(FontFamilyProperty);
			set => SetValue(FontFamilyProperty, value);
		}


		protected override void OnAttached()
		{
			// Property values are read once here, so later changes to Text, FontSize, FontFamily
			// or Foreground do not reach this adorner.
			adorner = new WaterMarkAdorner(AssociatedObject, Text, FontSize, FontFamily, this.Foreground);
			AssociatedObject.Loaded += OnLoaded;
			AssociatedObject.GotFocus += OnFocus;
			AssociatedObject.LostFocus += OnLostFocus;

			// Only these two types get a content-change hook; all other handlers also branch on
			// them.
			if (AssociatedObject is ComboBox)
			{
				((ComboBox)AssociatedObject).SelectionChanged += new SelectionChangedEventHandler(onSelectionChanged);
			}

			if (AssociatedObject is TextBox)
			{
				((TextBox)AssociatedObject).TextChanged += new TextChangedEventHandler(onTextChanged);
			}
		}

		/// <summary>
		/// Any text removes the watermark and an empty box adds it back; the empty catch swallows
		/// any exception that Add throws.
		/// </summary>
		void onTextChanged(object sender, TextChangedEventArgs e)
		{
			if (((TextBox)this.AssociatedObject).Text != string.Empty)
			{
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.AssociatedObject);
				if (layer != null)
				{
					layer.Remove(adorner);
					return;
				}
			}
			else
			{
				try
				{
					AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.AssociatedObject);
					layer?.Add(adorner);
				}
				catch { }
			}
		}

		void onSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected. Unlike OnLoaded and OnLostFocus, which
			// test the ComboBox's Text, this handler tests the selection.
			if (((ComboBox)this.AssociatedObject).SelectedIndex < 0)
			{
				try
				{
					AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.AssociatedObject);
					layer?.Add(adorner);
				}
				catch { }
			}
			else
			{
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.AssociatedObject);
				layer?.Remove(adorner);
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// A focused control never gets the watermark on load, so the hint is not drawn over a
			// control already in use.
			if (!AssociatedObject.IsFocused)
			{
				if (AssociatedObject is ComboBox)
				{
					if (string.IsNullOrEmpty(((ComboBox)AssociatedObject).Text))
					{
						AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.AssociatedObject);
						if (layer != null)
						{
							// GetAdorners returns null when the element has no adorners, so both
							// checks are needed before testing Contains to avoid adding a second
							// copy.
							if (layer.GetAdorners(AssociatedObject) == null || !layer.GetAdorners(AssociatedObject).Contains(adorner))
							{
								layer.Add(adorner);
							}
						}
					}
				}
				else if (AssociatedObject is TextBox && string.IsNullOrEmpty(((TextBox)AssociatedObject).Text))
				{
					AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.AssociatedObject);
					if (layer != null)
					{
						if (layer.GetAdorners(AssociatedObject) == null || !layer.GetAdorners(AssociatedObject).Contains(adorner))
						{
							layer.Add(adorner);
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike OnLoaded, there is no Contains check before Add; any exception from Add is caught
		/// and ignored.
		/// </summary>
		private void OnLostFocus(object sender, RoutedEventArgs e)
		{
			if (AssociatedObject is ComboBox)
			{
				if (string.IsNullOrEmpty(((ComboBox)AssociatedObject).Text))
				{
					try
					{
						AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.AssociatedObject);
						if (layer != null)
						{
							layer.Add(adorner);
						}
					}
					catch { }
				}
			}
			else if (AssociatedObject is TextBox && string.IsNullOrEmpty(((TextBox)AssociatedObject).Text))
			{
				try
				{
					AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.AssociatedObject);
					if (layer != null)
					{
						layer.Add(adorner);
					}
				}
				catch { }
			}
		}

		/// <summary>
		/// Only a TextBox hides the watermark on focus; a ComboBox keeps it until a selection is
		/// made.
		/// </summary>
		private void OnFocus(object sender, RoutedEventArgs e)
		{
			if (AssociatedObject is TextBox)
			{
				AdornerLayer.GetAdornerLayer(this.AssociatedObject)?.Remove(adorner);
			}
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
		}

		/// <summary>
		/// Draws the hint text at 60% opacity. IsHitTestVisible is false, so mouse input goes
		/// through to the control underneath.
		/// </summary>
		public class WaterMarkAdorner
			: Adorner
		{
			private string text;
			private double fontSize;
			private string fontFamily;
			private Brush foreground;
			public WaterMarkAdorner(UIElement element, string text, double fontsize, string font, Brush foreground) 
				: base(element)
			{
				IsHitTestVisible = false;
				Opacity = .6;
				this.text = text;
				this.fontSize = fontsize;
				this.fontFamily = font;
				this.foreground = foreground;
			}

			protected override void OnRender(DrawingContext drawingContext)
			{
				base.OnRender(drawingContext);

				// Nothing is drawn while the adorned control is hidden.
				if (AdornedElement.IsVisible)
				{
					// Create the formatted text based on the properties set.
					FormattedText formattedText = new FormattedText(
					text,
					CultureInfo.CurrentCulture,
					FlowDirection.LeftToRight,
					new Typeface(fontFamily),
					fontSize,
					foreground);
					// The text is always placed 14 units right and 7 units down from the control's
					// top-left corner, whatever the control's padding.
					drawingContext.DrawText(formattedText, new Point(14, 7));

				}

			}
		}
	}
}
