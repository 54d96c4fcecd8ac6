using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("RenraTo/FSM/Input field data binding")]
[RequireComponent(typeof(InputField))]
/// <summary>
/// Can bind an int, float or string to an InputField
/// </summary>
public class InputFieldBinding : TwoWayBinding
{
	private InputField input;

	public override bool AcceptsType(System.Type type)
	{
		return type == typeof (int) || type == typeof (float) || type == typeof (string);
	}

	protected override void OnFirstEnable()
	{
		input = GetComponent<InputField>();
		// onEndEdit writes back only when editing ends, not on each keystroke.
		input.onEndEdit.AddListener(OnTextChanged);
		UpdateBindingSource();
	}

	private void OnTextChanged(string value)
	{
		try
		{
			// The parse target is the current source's runtime type; a null source can only be a
			// string.
			if (currentSource is int)
				SetBindingSource(int.Parse(value));
			else if (currentSource is float)
				SetBindingSource(float.Parse(value));
			else if (currentSource is string || currentSource == null)
				SetBindingSource(value);
			else
				Debug.LogError("Input field binding cannot handle type: " + currentSource.GetType().GetFullName(), gameObject);
		}
		catch (System.Exception e)
		{
			// Unparsable text is logged and the source keeps its old value.
			Debug.LogException(e, gameObject);
		}
	}

	protected override void UpdateBinding(object value)
	{
		if (!firstEnableCompleted)
			return;

		if (value == null)
			return;

		// Numbers are shown using ToString of the current culture.
		input.text = value.ToString();
	}
}
