/*
 * Shows or hides its own GameObject from a bound bool, with inverse flipping the result. A null
 * value or a binding error counts as false. It needs no fetched component, so it does not wait for
 * first enable.
 */
using UnityEngine;

[AddComponentMenu("RenraTo/FSM/Set active data binding")]
public class SetActiveBinding : DataBindingBase
{
	public bool inverse;

    internal override bool initOnStartup
    {
        get
        {
            return true;
        }
    }

	public override bool AcceptsType(System.Type type)
	{
		return type == typeof(bool);
	}

    protected override void OnFirstEnable()
    {
        UpdateBindingSource();
    }

    protected override void UpdateBinding(object value)
	{
		// Null acts as false: hidden, unless inverse is set.
		if (value == null)
			gameObject.SetActive(inverse);
		else if (value is bool)
			gameObject.SetActive((bool)value ^ inverse);
		else
			Debug.LogError("Value must be bool!", gameObject);
	}

    protected override void OnBindingError(BindingError error)
    {
        base.OnBindingError(error);
        // The object is shown only when inverse is set.
        gameObject.SetActive(inverse);
    }
}
