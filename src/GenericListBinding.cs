using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ListBox))]
[AddComponentMenu("RenraTo/FSM/Generic list data binding")]
/// <summary>
/// Binds a list of items to an actual ListBox, only one way binding!
/// It will iterate over the transforms in this gameobject, getting the ListBoxItem on each transform and assigning a sorted list item.
/// The components in the child elements are not allowed to specify their own ListBinder, nor a binding source, if they are meant to be used with GenericListBinding!
/// The order of the items in the list determines the order of the children!
/// </summary>
public class GenericListBinding : DataBindingBase
{
	public int startingIndex;

	private ListBox listBox;

	public override bool AcceptsType(System.Type type)
	{
		return typeof(System.Collections.IEnumerable).IsAssignableFrom(type);
	}

	protected override void OnFirstEnable()
	{
		listBox = GetComponent<ListBox>();

		UpdateBindingSource();
	}

	protected override void UpdateBinding(object value)
	{
		if (!firstEnableCompleted)
			return;

		if (value == null)
			return;//Nothing we can do

		if (value is System.Collections.IEnumerable)
		{
			// The map is rebuilt from scratch on every update so removed items lose their
			// transforms.
			listBox.dataToTransformDict.Clear();
			System.Collections.IEnumerable items = (System.Collections.IEnumerable) value;

			int childrenIndex = 0;
			// Skipped items are counted after nulls are dropped; e.g. startingIndex 2 with [a,
			// null, b, c] shows only c.
			int skipCounter = startingIndex;
			foreach (object item in items)
			{
				if (item == null)
					continue;

				if (skipCounter > 0)
				{
					skipCounter--;
					continue;
				}

				// Extra items beyond the child count are not shown; extra children keep their old
				// data.
				if (childrenIndex >= transform.childCount)
					break;

				Transform curTransform = transform.GetChild(childrenIndex);
				curTransform.GetComponent<ListBoxItem>().dataSource = item;

				// An item that appears twice maps to its last transform.
				listBox.dataToTransformDict[item] = curTransform;

				childrenIndex++;
			}
		}
		else
		{
			Debug.LogError("Only IEnumerable can be bound to a ListBox", gameObject);
		}
	}
}
