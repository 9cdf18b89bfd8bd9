/*
 * Collects optional query options for a paged API request: search text, offset, page size, and
 * name-to-value filters and sorts. Each list is created on its first add. Adding a name that is
 * already present replaces its value instead of throwing.
 */
using System.Collections.Generic;

namespace PelriZa
{
	public class ApiParams
	{
		public string search;
		public int? offset;
		public int? pageSize;
		internal SortedList<string, string> filterList;
		internal SortedList<string, string> sortList;

		public void AddFilter(string name, string value)
		{
			if (filterList == null)
			{
				filterList = new SortedList<string, string>();
			}

			if (filterList.ContainsKey(name))
			{
				filterList[name] = value;
			}
			else
			{
				filterList.Add(name, value);
			}
		}

		public void ClearFilters()
		{
			filterList?.Clear();
		}

		public void AddSort(string name, string value)
		{
			if (sortList == null)
			{
				sortList = new SortedList<string, string>();
			}

			if (sortList.ContainsKey(name))
			{
				sortList[name] = value;
			}
			else
			{
				sortList.Add(name, value);
			}
		}
		public void ClearSorts()
		{
			sortList?.Clear();
		}
	}
}
