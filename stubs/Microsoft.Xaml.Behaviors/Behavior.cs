// Stand-in for the Microsoft.Xaml.Behaviors WPF package, which no registry serves: only Behavior<T>, the base
// that 002's WatermarkBehavior derives from. Attach hands the behaviour its element and calls OnAttached;
// Detach calls OnDetaching and lets it go.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
	public abstract class Behavior<T> : DependencyObject where T : DependencyObject
	{
		protected T AssociatedObject { get; private set; }

		public void Attach(DependencyObject dependencyObject)
		{
			if (AssociatedObject != null)
				throw new InvalidOperationException("The behavior is already attached.");
			AssociatedObject = (T)dependencyObject;
			OnAttached();
		}

		public void Detach()
		{
			if (AssociatedObject == null)
				return;
			OnDetaching();
			AssociatedObject = null;
		}

		protected virtual void OnAttached()
		{
		}

		protected virtual void OnDetaching()
		{
		}
	}
}
