using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("RenraTo/FSM/Binding source")]
/// <summary>
/// This component does nothing and its BindingStepList will NOT be attached to another binding, if this script is attached to the same object!
/// Its only purpose is to act as a binding override.
/// If the ID is set, this binding source can be accessed from a binding step by using a ListReflectionBindingStep.
/// </summary>
public class BindingSource : DataBindingBase
{
	/// <summary>
	/// Accepts any IList, since it only supplies lists such as dropdown options.
	/// </summary>
	public override bool AcceptsType(System.Type type)
	{
		return typeof(System.Collections.IList).IsAssignableFrom(type);
	}

	protected override void UpdateBinding(object value)
	{
		//The BindingStepList should contain all that is needed
	}
}
