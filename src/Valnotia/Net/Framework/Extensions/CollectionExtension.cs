/*
 * Collection helpers: flattening a dictionary into a NameValueCollection, building every
 * combination that takes one item from each group, counting those combinations without building
 * them, and max-based defaults for integer ids. GetCombinations recurses over the groups with one
 * shared working list and copies it at each leaf.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Valnotia.Net.Framework.Extensions;

public static class CollectionExtension
{
	/// <summary>
	/// Pairs with a null key or value are dropped; keys whose ToString results coincide end up
	/// under one name holding several values.
	/// </summary>
	public static NameValueCollection ToNameValueCollection<TKey, TValue>
		(this IDictionary<TKey, TValue> dict)
	{
		var nameValueCollection = new NameValueCollection();

		foreach (var kvp in dict)
		{
			if (kvp.Value != null && kvp.Key != null)
			{
				nameValueCollection.Add(kvp.Key.ToString(), kvp.Value.ToString());
			}
		}

		return nameValueCollection;
	}
	public static List<List<T>> GetCombinations<T, TKey>(this IEnumerable<IGrouping<TKey, T>> groups)
	{
		var results = new List<List<T>>();
		var currentCombination = new List<T>();

		GetCombinations(groups.ToList(), 0, currentCombination, results);

		return results;
	}

	/// <summary>
	/// Product of the group sizes, equal to the number of lists GetCombinations returns: sizes 2
	/// and 3 give 6, no groups give 1, and any empty group gives 0.
	/// </summary>
	public static int GetCombinationsCount<T, TKey>(this IEnumerable<IGrouping<TKey, T>> groups)
	{
		var combinationsCount = 1;
		foreach (var group in groups)
		{
			combinationsCount *= group.Count();

			if (combinationsCount == 0) break;

		}

		return combinationsCount;
	}

	private static void GetCombinations<T, TKey>(List<IGrouping<TKey, T>> groups,
												int groupIndex,
												List<T> currentCombination,
												List<List<T>> combinations)
	{
		// Base case: If all groups are processed, add the current combination to the list
		if (groupIndex == groups.Count)
		{
			// Copied because currentCombination is the same list for the whole walk and is
			// backtracked right after this returns.
			combinations.Add(new List<T>(currentCombination));
			return;
		}

		// Iterate over items in the current group
		foreach (var item in groups[groupIndex])
		{
			// Add the item to the current combination
			currentCombination.Add(item);

			// Recurse to the next group
			GetCombinations(groups, groupIndex + 1, currentCombination, combinations);

			// Backtrack: Remove the last added item
			currentCombination.RemoveAt(currentCombination.Count - 1);
		}
	}

	public static int MaxOrZero<T>(this IEnumerable<T>? items, Func<T, int?> selector)
	{
		return items?.Max(selector) ?? 0;
	}

	/// <summary>
	/// Max over nullable ints returns null for an empty sequence, so empty or null input gives 1,
	/// and ids 3 and 7 give 8.
	/// </summary>
	public static int NextLocalId<T>(this IEnumerable<T>? items, Func<T, int?> selector)
	{
		return (items?.Max(selector)
			   ?? 0) + 1;
	}

	public static void AddIfNotNull<T>(this List<T> items, T? value)
		where T : struct
	{
		if (value != null)
		{
			items.Add(value.Value);
		}
	}

}
