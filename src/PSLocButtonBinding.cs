/*
 * Defines a component whose Start and Update do nothing.
 */
using UnityEngine;

public class PSLocButtonBinding : PSMonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
	
	}
}
