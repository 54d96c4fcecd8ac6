/*
 * Drives the interactable flag of the Selectable on the same GameObject from a bound bool, one way
 * only; the Selectable is fetched on first enable.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Allows a bool to specify if a UI Selectable is interactable
/// </summary>
[AddComponentMenu("RenraTo/FSM/Interactable binding")]
[RequireComponent(typeof(Selectable))]
public class InteractableBinding : DataBindingBase
{
	private Selectable selectable;
	
	public override bool AcceptsType(System.Type type)
	{
		return type == typeof (bool);
	}

	protected override void OnFirstEnable()
	{
		selectable = GetComponent<Selectable>();
		UpdateBindingSource();
	}

	protected override void UpdateBinding(object value)
	{
		if (!firstEnableCompleted)
			return;

		// Null leaves interactable unchanged, and any non-bool value only logs an error.
		if (value == null)
			return;

		if (value is bool)
			selectable.interactable = (bool) value;
		else
			Debug.LogError("Value must be bool!", gameObject);
	}
}
