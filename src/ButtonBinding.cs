using FullInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[AddComponentMenu("RenraTo/FSM/Button event binding")]
[RequireComponent(typeof(Button))]
/// <summary>
/// Binds a function to the click event of a button. Only one way binding!
/// </summary>
public class ButtonBinding : DataBindingBase, IMethodBindingContainer
{
	private float lastInvokeTime = float.NegativeInfinity;

	[HideInInspector]
	public MethodBinding methodBinding;
	public bool noRepeatGuard = false;

	public override bool AcceptsType(System.Type type)
	{
		return type.IsClass;
	}

	protected override void OnFirstEnable()
	{
		//Register at button
		GetComponent<Button>().onClick.AddListener(Invoke);

		//Init parameters first, the binding update below reads them
		InitializeMethodBindingParameters();

		//and path
		UpdateBindingSource();
		methodBinding.UpdateBinding();
	}

	public void InitializeMethodBindingParameters()
	{
		//First index to get the correct case that the page param is not given!
		methodBinding.InitParameters(this, new System.Type[0]);
	}

	public MethodBinding GetMethodBinding()
	{
		return methodBinding;
	}

	private void Invoke()
	{
		// Clicks within one unscaled second of the last invoke are dropped unless noRepeatGuard is
		// set; e.g. last at 5.0s, a click at 5.8s is ignored.
		if (!noRepeatGuard && Time.unscaledTime - 1 < lastInvokeTime)
			return;

		methodBinding.Invoke();

		lastInvokeTime = Time.unscaledTime;
	}

	protected override void UpdateBinding(object value)
	{
		// Steps before first enable are skipped because the method binding is initialized there.
		if (!firstEnableCompleted)
			return;

		methodBinding.UpdateBinding();
	}
}
