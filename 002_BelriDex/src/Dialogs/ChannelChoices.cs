/*
 * Builds a new list of the numbers 1 through 74 each time it is called.
 */
using System.Collections.Generic;

namespace BelriDex.Dialogs
{
	public class ChannelChoices
	{
		public static List<int> PossibleChoices()
		{
			List<int> returnThis = new List<int>();
			for (int i = 1; i < 75; i++)
			{
				returnThis.Add(i);
			}

			return returnThis;
		}
	}
}
