using System;
using System.Collections.Generic;

namespace BelriDex.UserInterface.Extensions
{
	public static class ListExtensions
	{
		private static readonly Random random = new Random();

		/// <summary>
		/// Shuffles the list in place (Fisher-Yates) and returns it.
		/// </summary>
		public static List<T> Randomize<T>(this List<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = random.Next(i + 1);
				T item = list[i];
				list[i] = list[j];
				list[j] = item;
			}
			return list;
		}
	}
}
