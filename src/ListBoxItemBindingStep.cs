/*
 * Binding step that turns a ListBoxItem input into that item's dataSource and reports its type for
 * type checks. When the item has no data yet, the type comes from the list binding that owns it: a
 * ListBoxBinding two levels up, then a GenericListBinding one level up, then an
 * InfiniteListBoxBinding two levels up, tried in that order. While a ListBoxItem is the input, its
 * data source change event is subscribed so the owning binding re-evaluates this step.
 */
using FullInspector;
using UnityEngine;

[System.Serializable]
/// <summary>
/// If the input is a list box item, returns the bound source of that list box item
/// </summary>
/// <example>
/// ListBox retrieves TournamentGeneratedData, BindingStep: PropertyReflectionBindingStep id, ListItemPathBindingStep => int
/// </example>
public class ListBoxItemBindingStep : BindingStep
{
	public override object GetSourceObject()
	{
		if (input is ListBoxItem)
		{
			return ((ListBoxItem) input).dataSource;
		}
		else return new BindingError("The input is no ListBoxItem");
	}

	public override object GetSourceObjectOrType()
	{
		if (input is ListBoxItem)
		{
			return GetListBoxDataContextType((ListBoxItem) input);
		}
		else return new BindingError("The input is no ListBoxItem");
	}

	public static object GetListBoxDataContextType(ListBoxItem listBoxItem)
	{
		if (listBoxItem.dataSource != null)
		{
			return listBoxItem.dataSource.GetType();
		}
		else
		{
			DataBindingBase parentBinding = null;
			parentBinding = listBoxItem.transform.parent.parent.GetComponent<ListBoxBinding>();

			if (parentBinding == null)
			{
				parentBinding = listBoxItem.transform.parent.GetComponent<GenericListBinding>();
			}

			if (parentBinding == null)
			{
				parentBinding = listBoxItem.transform.parent.parent.GetComponent<InfiniteListBoxBinding>();
			}

			if (parentBinding == null)
			{
				Debug.LogError("The parent of the parent of a ListBoxItem must be a ListBox with ListBoxBinding/InfiniteListBoxBinding OR the parent must have a GenericListBinding!", listBoxItem.gameObject);
				return new BindingError("The parent of the parent of a ListBoxItem must be a ListBox with ListBoxBinding/InfiniteListBoxBinding OR the parent must have a GenericListBinding!");
			}

			if (parentBinding is ListBoxBinding)
			{
				ListBoxBinding lb = (ListBoxBinding) parentBinding;
				// If this item is one of the ListBoxBinding's template transforms, the matching
				// key is returned without reading the parent's source.
				foreach (var entry in lb.typeTemplates)
				{
					if (entry.Value == listBoxItem.transform)
						return entry.Key;
				}
			}

			parentBinding.InitBinding();
			object sourceOrType = parentBinding.GetBindingSourceOrType();

			if (sourceOrType is BindingError)
				return sourceOrType;

			System.Type sourceType;
			if (sourceOrType is System.Type)
				sourceType = (System.Type) sourceOrType;
			else
				sourceType = sourceOrType.GetType();

			// The item type is the single generic argument of the parent's source type, e.g.
			// List<Sprite> gives Sprite; zero or several arguments are reported as a BindingError.
			System.Type[] genericType = sourceType.GetGenericArguments();

			if (genericType.Length != 1)
			{
				Debug.LogError("The parent ListBoxBinding is not bound to a list", listBoxItem.gameObject);
				return new BindingError("The parent ListBoxBinding is not bound to a list");
			}

			return genericType[0];
		}
	}

	public override void OnInputChanged(object oldInput, object newInput)
	{
		if (oldInput is ListBoxItem)
		{
			((ListBoxItem) oldInput).onDataSourceChanged -= Input_onDataSourceChanged;
		}

		if (newInput is ListBoxItem)
		{
			((ListBoxItem) newInput).onDataSourceChanged += Input_onDataSourceChanged;
		}
	}

	private void Input_onDataSourceChanged()
	{
		binding.OnBindingStepChanged(this);
	}
}
