using UnityEngine;

[AddComponentMenu("RenraTo/FSM/Hold button data binding")]
[RequireComponent(typeof(HoldButton))]
/// <summary>
/// Sets what the hold button is bound to. Two way binding!
/// </summary>
public class HoldButtonBinding : TwoWayBinding
{
	public override bool AcceptsType(System.Type type)
	{
		return type == typeof (bool);
	}

	protected override void OnFirstEnable()
	{
		GetComponent<HoldButton>().onDown.AddListener(OnButtonDown);
		GetComponent<HoldButton>().onUp.AddListener(OnButtonUp);

		UpdateBindingSource();
	}

	private void OnButtonDown()
	{
		SetBindingSource(true);
	}

	private void OnButtonUp()
	{
		SetBindingSource(false);
	}

	/// <summary>
	/// Hold state flows only from button to source; source changes are not shown on the button.
	/// </summary>
	protected override void UpdateBinding(object value)
	{
		//Nothing we can do...
	}
}
