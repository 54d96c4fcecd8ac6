/*
 * Starts the chain at a ListBoxItem on the binding's object or its parents, inactive ones
 * included.
 */
using UnityEngine;

public class ListBoxItemDataContext : DataContext
{
	public override Component GetCurrentContext()
	{
		return binding.gameObject.GetComponentsInParent<ListBoxItem>(true).PSFirstOrDefault();
	}
}
