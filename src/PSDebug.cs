/*
 * Logs a Vector3's three components after a caller-given label.
 */
using UnityEngine;

public static class PSDebug {

	public static void print(this Vector3 vec, string text) {
		Debug.Log(text + " {" + vec.x + " " + vec.y + " " + vec.z + "}");
	}

}
