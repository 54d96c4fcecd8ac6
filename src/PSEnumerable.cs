/*
 * Sequence helpers without LINQ: a first element with or without a default, and an in-place random
 * shuffle of a list.
 */
using System;
using System.Collections.Generic;

public static class PSEnumerable {
	public static T PSFirst<T>(this IEnumerable<T> en) {
		IEnumerator<T> f = en.GetEnumerator();
		f.MoveNext();
		return f.Current;
	}

	public static T PSFirstOrDefault<T>(this IEnumerable<T> en) {
		IEnumerator<T> f = en.GetEnumerator();
		if (f.MoveNext()) return f.Current;
		return default(T);
	}

	/// <summary>
	/// Fisher–Yates: n runs down from Count-1 to 1 and swaps slot n with a random k in 0..n;
	/// Random.Range excludes its int upper bound, hence n + 1.
	/// </summary>
	public static void Shuffle<T>(this List<T> list) {
		int n = list.Count;
		while (n > 1) {
			n--;
			int k = UnityEngine.Random.Range(0, n + 1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}
}
