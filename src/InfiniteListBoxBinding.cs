/*
 * Hands the page loading callback of a bound InfiniteListBoxBindingHelper<T> to the
 * InfiniteListBox on the same GameObject, fetched on first enable; only the generic helper type is
 * accepted for any T.
 */
using UnityEngine;

[RequireComponent(typeof(InfiniteListBox))]
[AddComponentMenu("RenraTo/FSM/InfiniteListBox data binding")]
/// <summary>
/// Binds data to an infinite list box for creating objects dynamically
/// </summary>
public class InfiniteListBoxBinding : DataBindingBase
{
	private InfiniteListBox listBox;

	public override bool AcceptsType(System.Type type)
	{
		return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(InfiniteListBoxBindingHelper<>);
	}

	protected override void OnFirstEnable()
	{
		listBox = GetComponent<InfiniteListBox>();

		UpdateBindingSource();
	}

	protected override void UpdateBinding(object value)
	{
		if (!firstEnableCompleted)
			return;

		if (value == null)
			return;//Nothing we can do

		if (value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(InfiniteListBoxBindingHelper<>))
		{
			// The typed helper derives from the non-generic base, so this cast works for every T
			// and reaches onLoadPageRequested without knowing the item type.
			InfiniteListBoxBindingHelper helper = (InfiniteListBoxBindingHelper) value;

			listBox.Initialize(helper.onLoadPageRequested);
		}
		else
		{
			Debug.LogError("Only InfiniteListBoxBindingHelper<T> can be bound to a InfiniteListBox", gameObject);
		}
	}
}
