/*
 * Returns the element of a sequence that a caller-given scoring function rates lowest or highest.
 */
using System;
using System.Collections.Generic;

public static class PSHelper {
	/// <summary>
	/// Only a strictly smaller score replaces the best, so ties keep the earliest item; an empty
	/// sequence gives default(T) with bestValue float.MaxValue, and an item scoring NaN is never
	/// picked.
	/// </summary>
	public static T GetWithSmallestValue<T>(IEnumerable<T> list, Func<T, float> eval, out float bestValue) {
		bestValue = float.MaxValue;
		T best = default(T);

		foreach (T o in list) {
			float value = eval(o);
			if (value < bestValue) {
				bestValue = value;
				best = o;
			}
		}

		return best;
	}

	public static T GetWithSmallestValue<T>(IEnumerable<T> list, Func<T, float> eval) {
		float bestValue;
		return GetWithSmallestValue(list, eval, out bestValue);
	}

	/// <summary>
	/// Mirror of the smallest search: ties keep the earliest item, and an empty sequence gives
	/// default(T) with bestValue float.MinValue.
	/// </summary>
	public static T GetWithBiggestValue<T>(IEnumerable<T> list, Func<T, float> eval, out float bestValue) {
		bestValue = float.MinValue;
		T best = default(T);

		foreach (T o in list) {
			float value = eval(o);
			if (value > bestValue) {
				bestValue = value;
				best = o;
			}
		}

		return best;
	}

	public static T GetWithBiggestValue<T>(IEnumerable<T> list, Func<T, float> eval) {
		float bestValue;
		return GetWithBiggestValue(list, eval, out bestValue);
	}
}
