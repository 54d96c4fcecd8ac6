/*
 * Links a Toggle in one of two modes. In DataBinding mode it is a two-way link to a bool, and
 * initializeMode picks the direction on each enable. In Event mode the bound value is an object,
 * and methodBinding names a method on it. That method is called with the toggle's new state each
 * time it changes. In that mode the source and the method are resolved at first enable and again
 * on each update.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[AddComponentMenu("RenraTo/FSM/Toggle event binding")]
[RequireComponent(typeof(Toggle))]
public class ToggleBinding : TwoWayBinding, IMethodBindingContainer
{
	public enum Mode
	{
		DataBinding, Event
	}

	public Mode mode;

	private Toggle toggle;

	[HideInInspector]
	public MethodBinding methodBinding;

	public override bool AcceptsType(System.Type type)
	{
		if (mode == Mode.DataBinding)
			return type == typeof(bool);
		
		// In Event mode any reference type is accepted, as the target that owns the method.
		return type.IsClass;
	}

	protected override void OnFirstEnable()
	{
		toggle = GetComponent<Toggle>();
		toggle.onValueChanged.AddListener(ToggleValueChanged);

        // DataBinding mode leaves resolving to OnAnyEnable, which runs right after this.
        if (mode == Mode.Event)
        {
            InitializeMethodBindingParameters();
            UpdateBindingSource();
            methodBinding.UpdateBinding();
        }
	}

	public void InitializeMethodBindingParameters()
	{
		// One bool parameter; a method with two parameters also receives the parent list item's
		// data source.
		methodBinding.InitParameters(this, typeof(bool));
	}

	public MethodBinding GetMethodBinding()
	{
		return methodBinding;
	}

    protected override void OnAnyEnable()
    {
        if (mode == Mode.DataBinding)
        {
            if (initializeMode == TwoWayBinding.InitializeMode.SetSource)
            {
                SetBindingSource(toggle.isOn);
            }
            else if (initializeMode == TwoWayBinding.InitializeMode.UpdateBinding)
            {
                UpdateBindingSource();
            }
            else
            {
                Debug.LogError("Unhandled case: " + initializeMode, gameObject);
            }
        }
    }

    void ToggleValueChanged(bool value)
	{
		if (mode == Mode.Event)
		{
			// Invoke does nothing when the lookup found no method.
			methodBinding.Invoke(value);
		}
		else
		{
			SetBindingSource(value);
		}
	}

    protected override void UpdateBinding(object value)
	{
        if (!firstEnableCompleted)
            return;

		if (value == null)
			return;

		if (toggle == null)
		{
			Debug.LogError("Uninitialized toggle", gameObject);
		}
		else if (mode == Mode.DataBinding)
		{
			if (value is bool)
			{
				toggle.isOn = (bool)value;
			}
			else
				Debug.LogError("Unexpected type: " + value.GetType().GetFullName(), gameObject);
		}
		else
		{
			// A new source may be of another type, so the method is looked up again.
			methodBinding.UpdateBinding();
		}
	}
}
