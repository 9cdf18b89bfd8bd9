using System.Windows.Controls;

namespace BelriDex.UserInterface
{
	/// <summary>
	/// A section title inside a menu: shown like an item, but it can't be clicked or focused.
	/// </summary>
	public class MenuHeader : MenuItem
	{
		public MenuHeader()
		{
			Focusable = false;
			IsHitTestVisible = false;
		}
	}
}
