// Stand-in for the Microsoft.Xaml.Behaviors WPF package, which no registry serves: only Behavior<T>, the base
// that 002's WatermarkBehavior derives from, with the members it uses. Nothing in this product attaches a
// behaviour to an element, so there is no Attach here and AssociatedObject stays unset.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
	public abstract class Behavior<T> : DependencyObject where T : DependencyObject
	{
		protected T AssociatedObject { get; }

		protected virtual void OnAttached()
		{
		}

		protected virtual void OnDetaching()
		{
		}
	}
}
