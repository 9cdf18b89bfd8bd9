/*
 * Extends ObservableCollection with in-place sorting. Each Sort overload orders the current items
 * with LINQ, and ApplySort then reorders the collection through Move calls, so bound views see
 * individual moves rather than a reset. CollectionSorted is raised once, after all moves are done.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace ValvoTia.Utilities
{
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// True only while ApplySort is issuing moves, which lets CollectionChanged handlers tell
        /// sort moves apart from ordinary edits.
        /// </summary>
        internal bool isSorting = false;

        public event NotifyCollectionChangedEventHandler CollectionSorted;

        public bool IsSorting { get { return isSorting; } }

        public SortableObservableCollection()
            : base()
        {
        }

        public SortableObservableCollection(List<T> list)
            : base(list)
        {
        }

        public SortableObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, ListSortDirection direction)
        {
            switch (direction)
            {
                case ListSortDirection.Ascending:
                    {
                        ApplySort(Items.OrderBy(keySelector));
                        break;
                    }
                case ListSortDirection.Descending:
                    {
                        ApplySort(Items.OrderByDescending(keySelector));
                        break;
                    }
            }
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer)
        {
            ApplySort(Items.OrderBy(keySelector, comparer));
        }

        protected void ApplySort(IEnumerable<T> sortedItems)
        {
            // The order is materialized first because each Move changes Items, and the target
            // position of each item is looked up in this list. Example: [C, A, B] sorted ascending
            // gives [A, B, C]; A moves 1→0 giving [A, C, B], B moves 2→1, and C stays at 2.
            var sortedItemsList = sortedItems.ToList();
            isSorting = true;
            foreach (var item in sortedItemsList)
            {
                Move(IndexOf(item), sortedItemsList.IndexOf(item));
            }
            isSorting = false;

            // Raised with null event args, after the sorting flag has been cleared.
            CollectionSorted?.Invoke(this, null);
        }
    }
}
