/*
 * Two-way link between a Slider and an int or float value. Slider changes are written back through
 * SetBindingSource, and bound values are written into the slider. On every enable, initializeMode
 * picks the direction: SetSource pushes the slider's value into the source, and UpdateBinding
 * pulls the source into the slider.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
[AddComponentMenu("RenraTo/FSM/Slider data binding")]
public class SliderBinding : TwoWayBinding
{
    private Slider slider;

    public override bool AcceptsType(System.Type type)
    {
        return type == typeof(int) || type == typeof(float);
    }

    protected override void OnFirstEnable()
    {
        slider = GetComponent<Slider>();
        // Added once at first enable; later enables reuse it.
        slider.onValueChanged.AddListener(SliderValueChanged);

        // Only resolved here: OnAnyEnable, right after, pulls or pushes the value as the mode says.
        currentSource = GetBindingSource();
    }

    protected override void OnAnyEnable()
    {
        if (initializeMode == TwoWayBinding.InitializeMode.SetSource)
        {
            SliderValueChanged(slider.value);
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

    void SliderValueChanged(float value)
    {
        // An int source takes the slider's value rounded, as a float cannot be cast to it.
        SetBindingSource(currentSource is int ? (object)Mathf.RoundToInt(value) : value);
    }

    protected override void UpdateBinding(object value)
    {
        if (!firstEnableCompleted)
            return;

		if (value == null)
			return;

        // Guards against an update before OnFirstEnable has fetched the slider.
        if (slider == null)
        {
            Debug.LogError("Uninitialized slider", gameObject);
        }
        else if (value is float)
        {
            // Setting value fires onValueChanged, but UpdateBindingSource runs this with writes
            // back disabled, so nothing returns to the source.
            slider.value = (float)value;
        }
        else if (value is int)
        {
            // The int is widened to float for the slider.
            slider.value = (int)value;
        }
        else
        {
            Debug.LogError("Unexpected type: " + value.GetType().GetFullName(), gameObject);
        }
    }
}
