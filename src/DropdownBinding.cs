using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("RenraTo/FSM/Dropdown binding")]
[RequireComponent(typeof(Dropdown))]
/// <summary>
/// Can bind an enum to a dropdown. Two way binding! Alternatively, a list of FSMDropdownItem can be bound, which will show those as options. 
/// Displaying an item is based on the FSMDropdownItem's interface.
/// </summary>
public class DropdownBinding : TwoWayBinding
{
	public interface IItem
	{
		string GetName();
		Sprite GetIcon();
	}

	public interface IFilter
	{
		bool ShouldInclude(object item, System.Collections.IList itemList);
	}

	private enum bindingMode
	{
		Unknown,
		IntMode,
		EnumMode,
		ObjectMode
	}

	private Dropdown dropdown;
	private bindingMode mode = bindingMode.Unknown;
	private System.Type boundType;
	public string captionForNull = "<null>";
	private System.Collections.IList listSource;
	public Component filterContainer;
	private IFilter filter;

	public override bool AcceptsType(System.Type type)
	{
		if (type.IsEnum)
		{
			return true;
		}
		else if (type == typeof (int))
		{
			return true;
		}
		else if (typeof(IItem).IsAssignableFrom(type))
		{
			return true;
		}
		else return false;
	}

	protected override void OnFirstEnable()
	{
		dropdown = GetComponent<Dropdown>();
		dropdown.onValueChanged.AddListener(DropdownValueChanged);

		object sourceOrType = GetBindingSourceOrType();

		//We need to know the exact type for the binding!
		if (sourceOrType is System.Type)
		{
			boundType = (System.Type) sourceOrType;

			if (boundType.IsEnum)
			{
				mode = bindingMode.EnumMode;
				// Enum mode maps option index to the enum value at that index, so the dropdown needs
				// exactly as many options as the enum has names.
				int enumCount = System.Enum.GetNames(boundType).Length;
				if (enumCount != dropdown.options.Count)
				{
					Debug.LogError("Different number of items in enum and dropdown", gameObject);
				}
			}
			else if (boundType == typeof (int))
			{
				mode = bindingMode.IntMode;
			}
			else
			{
				mode = bindingMode.ObjectMode;
				if (!typeof (IItem).IsAssignableFrom(boundType))
				{
					Debug.LogError("The bound object must implement FSMDropdownBinding.IItem", gameObject);
					return;
				}

				RefreshObjectList();
			}
		}
		else
		{
			Debug.LogError("Reflection step expected as last step!", gameObject);
			return;
		}

		UpdateBindingSource();
	}

	private void RefreshObjectList()
	{
		if (mode != bindingMode.ObjectMode)
			return;

		// In object mode the option list comes from a BindingSource on the same GameObject.
		BindingSource bs = GetComponent<BindingSource>();

		if (bs == null)
		{
			Debug.LogError("Object binding requires an FSMBindingSource component with the source list", gameObject);
		}
		else
		{
			var bindingSource = bs.GetBindingSource();
			if (!(bindingSource is System.Collections.IList))
			{
				listSource = null;
				if (bindingSource == null)
					Debug.LogError("The source of FSMBindingSource is not a list, but null", gameObject);
				else
					Debug.LogError("The source of FSMBindingSource is not a list, but a " + bindingSource.GetType().GetFullName(), gameObject);
			}
			else
			{
				listSource = (System.Collections.IList) bindingSource;
				filter = null;
				if (filterContainer is IFilter)
					filter = (IFilter) filterContainer;

				if (listSource == null)
				{
					Debug.LogError("listSource is null", gameObject);
				}
				else
				{
					//Update the dropdown!

					List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
					var shownItems = new List<object>();

					// Each element is cast to IItem, so a list holding other types throws here.
					foreach (IItem item in listSource)
					{
						// Filtered items are left out of the options and of listSource, so option
						// indices are indices into listSource.
						if (filter != null && !filter.ShouldInclude(item, listSource))
							continue;

						shownItems.Add(item);
						if (item == null)
							options.Add(new Dropdown.OptionData(captionForNull));
						else
							options.Add(new Dropdown.OptionData(item.GetName(), item.GetIcon()));
					}

					listSource = shownItems;
					dropdown.options = options;
				}
			}
		}
	}

	private void DropdownValueChanged(int value)
	{
		if (mode == bindingMode.IntMode)
			SetBindingSource(value);
		else if (mode == bindingMode.EnumMode)
			SetBindingSource(System.Enum.GetValues(boundType).GetValue(value));
		else if (mode == bindingMode.ObjectMode)
		{
			//Update list
			SetBindingSource(listSource[value]);
		}
	}

	protected override void UpdateBinding(object value)
	{
		if (!firstEnableCompleted)
			return;

		if (value == null)
			return;

		// Options are rebuilt on every update so they follow changes to the source list.
		RefreshObjectList();

		if (mode == bindingMode.IntMode && value is int)
			dropdown.value = (int) value;
		else if (mode == bindingMode.EnumMode && value is System.Enum)
			dropdown.value = System.Array.IndexOf(System.Enum.GetValues(boundType), value);
		else if (mode == bindingMode.ObjectMode)
		{
            // IndexOf gives -1 for a value missing from the list; with no list the error is
            // already logged.
            if (listSource != null)
                dropdown.value = listSource.IndexOf(value);
		}
		else
			Debug.LogError("Unexpected type: " + value.GetType().GetFullName() + " for mode " + mode, gameObject);
	}
}
