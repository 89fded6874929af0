/*
 * Helpers for unique insertion into a list, counting equal items, subset checks, and searching an
 * enumerator with optional rewinding.
 */
using System;
using System.Collections.Generic;

public static class ListExtensions {
	public static bool AddUnique<T>(this List<T> list, T item) {
		if (list.Contains(item)) {
			return false;
		}
		list.Add (item);
		return true;
	}
	
	//counts the number of items equivalent to a test item
	public static int CountItems<T>(this List<T> list, T item) {
		
		int matches = 0;
		for (int i=0; i<list.Count; i++) {
			if (list[i].Equals(item)) {
				matches++;
			}
		}
		return matches;
	}

	//checks whether the list contains every item in the given list
	public static bool ContainsAll<T>(this List<T> list, List<T> items) {
		
		int foundCount = 0;
		for (int i=0; i<items.Count; i++) {
			if (list.Contains(items[i])) {
				foundCount++;
			}
		}
		// Duplicates in items are each looked up on their own, and an empty items list always
		// returns true.
		return foundCount == items.Count;
	}

	/// <summary>
	/// Without reset, the search starts at the enumerator's current position and leaves it just
	/// past the match or at the end; with reset, it is rewound both before and after the search.
	/// </summary>
	public static bool Contains<T>(this IEnumerator<T> list, T item, bool reset) {
		if (reset) {
			list.Reset ();
		}
		while (list.MoveNext ()) {
			if (list.Current.Equals(item)) {
				if (reset) {
					list.Reset ();
				}
				return true;
			}
		}
		if (reset) {
			list.Reset ();
		}
		return false;
	}
}
