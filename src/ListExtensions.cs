/*
 * List helpers for picking a random element, testing whether two string lists share any value, and
 * shuffling in place.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class ListExtensions
{
	public static T RandomElement<T>(this List<T> List)
	{
		// The int overload of Range excludes its maximum, so indices run from 0 to Count-1; an
		// empty list fails at the indexer.
		int index = UnityEngine.Random.Range(0, List.Count);
		var item = List[index];
		return item;
	}

	public static bool Intersect(this List<string> List, List<string> that)
	{
		bool intersected = false;
	    for (int j = 0; j < List.Count; j++)
	    {
	        for (int k = 0; k < that.Count; k++)
	        {
	            if (List[j] == that[k])
	            {
					intersected = true;
					// This break only leaves the inner loop, so the outer scan goes on after a
					// match.
					break;
	            }
	        }
	    }
		return intersected;
	}

	public static void Shuffle<T>(this List<T> list)
	{
		int count = list.Count;
		System.Random rnd = new System.Random();

	    while (count > 1) {
			// Swaps from the end: with 3 items, slot 2 takes a pick from 0..2, then slot 1 takes a
			// pick from 0..1.
			int k = rnd.Next(0, count) % count;
			count--;
	        T temp = list[k];
	        list[k] = list[count];
	        list[count] = temp;
	    }
	}
}
