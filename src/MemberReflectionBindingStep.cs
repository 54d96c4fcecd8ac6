/*
 * Binding step that reads and writes a named member of its input, which must hold a Bindable. On
 * each input change it unsubscribes from the old Bindable, finds the member on the new input by
 * reflection and subscribes to its onValueChanged, so value changes notify the owning binding.
 * Reads and writes go through that cached Bindable; the type side resolves the member on the
 * input's type, or on the input itself when it is a Type.
 */
using FullInspector;
using System.Reflection;
using UnityEngine;

[System.Serializable]
/// <summary>
/// Accesses a member (Field/Property), which can contain either data or another Component. Also supports Bindable!
/// </summary>
public class MemberReflectionBindingStep : BindingStep
{
	[HideInInspector]
	public string memberName;

	private Bindable bindable;

	public override object GetSourceObject()
	{
		if (string.IsNullOrEmpty(memberName))
		{
			return new BindingError("Member name is null or empty");
		}
		else if (bindable == null)
			return new BindingError("bindable is null");
		else
			return bindable.getObject();
	}

	public override object GetSourceObjectOrType()
	{
		System.Type type;
		if (input is System.Type)
			type = (System.Type) input;
		else
			type = input.GetType();

		if (string.IsNullOrEmpty(memberName))
		{
			return new BindingError("Member name is null or empty");
		}
		else
		{
			var member = PSReflection.GetPSMember(type, memberName);
			if (member == null)
				return new BindingError("Member not found: " + memberName);
			System.Type valueType = member.MemberType;
			if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof (BindableList<>))
			{
				// For a BindableList<T> member the value type is the first generic argument of its
				// base type, not of BindableList itself.
				return valueType.BaseType.GetGenericArguments()[0];
			}
			else if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof (Bindable<>) || valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof (DerivedBindable<>))
			{
				return valueType.GetGenericArguments()[0];
			}
			else throw new System.Exception("MemberReflection only supports Bindables");
		}
	}

	public override void OnInputChanged(object oldInput, object newInput)
	{
		if (bindable != null)
			bindable.onValueChanged -= Bindable_onValueChanged;

		// Cleared before the checks below, so an empty name, null input or missing member leaves
		// no Bindable and GetSourceObject returns a BindingError.
		bindable = null;

		if (string.IsNullOrEmpty(memberName))
		{
			//nothing we can do
		}
		else if (newInput != null)
		{
			var member = PSReflection.GetPSMember(newInput.GetType(), memberName);
			if (member == null)
				return;

			object o = member.GetValue(newInput);

			if (o is Bindable)
			{
				bindable = (Bindable) o;
				bindable.onValueChanged += Bindable_onValueChanged;
			}
			else
			{
				if (o == null)
					throw new System.Exception("MemberReflection only supports Bindables, got null");
				throw new System.Exception("MemberReflection only supports Bindables, got: " + o.GetType().GetFullName());
			}
		}
	}

	private void Bindable_onValueChanged()
	{
		binding.OnBindingStepChanged(this);
	}

	public override void SetSourceObject(object value)
	{
		if (string.IsNullOrEmpty(memberName))
		{
			//cannot update
		}
		else if (bindable != null)
		{
			bindable.setObject(value);
		}
	}
}
