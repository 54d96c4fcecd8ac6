/*
 * Extension helpers for Unity vectors and rects (component-wise scaling and clamping), for
 * combining hash codes and for printing generic type names readably.
 */
using System;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class PSExtensions {
	public static Vector2 Scaled(this Vector2 vec, float x, float y) {
		return Vector2.Scale(vec, new Vector2(x, y));
	}

	public static Vector2 Scaled(this Vector2 vec, Vector2 other) {
		return Vector2.Scale(vec, other);
	}

	public static Vector3 Scaled(this Vector3 vec, float x, float y, float z) {
		return Vector3.Scale(vec, new Vector3(x, y, z));
	}

	public static Vector3 Scaled(this Vector3 vec, Vector3 other) {
		return Vector3.Scale(vec, other);
	}

	public static Vector2 Clamp(this Vector2 vec, Vector2 min, Vector2 max) {
		return new Vector2(Mathf.Clamp(vec.x, min.x, max.x), Mathf.Clamp(vec.y, min.y, max.y));
	}

	public static Vector3 Clamp(this Vector3 vec, Vector3 min, Vector3 max) {
		return new Vector3(Mathf.Clamp(vec.x, min.x, max.x), Mathf.Clamp(vec.y, min.y, max.y), Mathf.Clamp(vec.z, min.z, max.z));
	}

	/// <summary>
	/// Scales the position as well as the size, so the rect moves relative to the origin.
	/// </summary>
	public static Rect Scaled(this Rect rect, float scaleFactor) {
		return new Rect(rect.x * scaleFactor, rect.y * scaleFactor, rect.width * scaleFactor, rect.height * scaleFactor);
	}

	/// <summary>
	/// Computes h1 * 33 XOR h2, because the shift by 5 adds 32 more copies of h1; e.g. h1 = 1, h2 =
	/// 2 gives 33 ^ 2 = 35. Overflow wraps unless checked arithmetic is enabled.
	/// </summary>
	public static int CombineHash(this int h1, int h2) {
		return ((h1 << 5) + h1) ^ h2;
	}

	/// <summary>
	/// Cuts the arity suffix at the last backtick and recurses into the type arguments, so
	/// Dictionary&lt;string, List&lt;int&gt;&gt; reads Dictionary&lt;String, List&lt;Int32&gt;&gt;;
	/// namespaces are dropped because Name is used.
	/// </summary>
	public static string GetFullName(this Type t) {
		if (!t.IsGenericType) return t.Name;
		StringBuilder sb = new StringBuilder();
		sb.Append(t.Name.Substring(0, t.Name.LastIndexOf("`")));
		sb.Append("<");
		bool first = true;
		foreach (Type type in t.GetGenericArguments()) {
			if (first) {
				first = false;
			}
			else {
				sb.Append(", ");
			}
			sb.Append(type.GetFullName());
		}
		sb.Append(">");
		return sb.ToString();
	}
}
