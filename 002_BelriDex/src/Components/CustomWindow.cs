/*
 * An empty Window subclass that adds no behaviour of its own.
 */
using System.Windows;

namespace BelriDex.Components
{
    public class CustomWindow : Window
    {
        public CustomWindow() { }
    }
}
