/*
 * Fills a ListBox from a bound IEnumerable. Each update clears the children, then skips null items
 * and items the optional filter rejects. It creates one child per remaining item, from a template
 * registered for the item's type or from the list box's default template. It also records the item
 * as the child's data source and in the data-to-transform map. The header and the trailer are
 * created only when fewer items were added than their thresholds. Changing a threshold re-runs the
 * fill with the last resolved source.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[AddComponentMenu("RenraTo/FSM/ListBox data binding")]
[RequireComponent(typeof(ListBox))]
public class ListBoxBinding : DataBindingBase
{

    private ListBox listBox;

    [SerializeField]
    [HideInInspector]
    private int _showHeaderIfItemCountLessThan;

	[FullInspector.ShowInInspector]
	public int showHeaderIfItemCountLessThan
	{
		get
		{
			return _showHeaderIfItemCountLessThan;
		}
		set
		{
			// UpdateBinding returns at once before first enable or while no source is resolved, so
			// setting this early only stores it.
			_showHeaderIfItemCountLessThan = value;
			UpdateBinding(currentSource); 
		}
	}

    [SerializeField]
    [HideInInspector]
	private int _showTrailerIfItemCountLessThan;

	[FullInspector.ShowInInspector]
	public int showTrailerIfItemCountLessThan
	{
		get
		{
			return _showTrailerIfItemCountLessThan;
		}
		set
		{
			_showTrailerIfItemCountLessThan = value;
			UpdateBinding(currentSource);
		}
	}
	

	/// <summary>
	/// Looked up by an item's exact runtime type, so a template for a base class is not used for a
	/// derived item.
	/// </summary>
	[SerializeField, HideInInspector]
	public Dictionary<Type, Transform> typeTemplates = new Dictionary<Type, Transform>();


    /// <summary>
    /// Acts as the filter only when the component implements IFilter; otherwise every non-null item
    /// is shown.
    /// </summary>
    public Component filterContainer;

    public interface IFilter
    {
        /// <summary>
        /// Receives the whole list as well as the item, so a filter can decide by position or by
        /// the other items.
        /// </summary>
        bool ShouldInclude(object item, IEnumerable itemList);
    }

    private IFilter filter;

	public override bool AcceptsType(System.Type type)
	{
		return typeof(IEnumerable).IsAssignableFrom(type);

	}

    protected override void OnFirstEnable()
    {
        // listBox is fetched here, which is why UpdateBinding waits for firstEnableCompleted.
        listBox = GetComponent<ListBox>();
        UpdateBindingSource();
    }

    protected override void UpdateBinding(object value)
    {
        if (!firstEnableCompleted)
            return;

		if (value == null)
			return;

        if (value is IEnumerable)
        {
            var vs = (IEnumerable)value;

            listBox.ClearChildren();

            var addedChildCount = 0;

            filter = null;
            if (filterContainer is IFilter)
                filter = (IFilter)filterContainer;

            foreach (var v in vs)
            {
                if (v == null)
                    continue;

                if (filter != null)
                {
                    if (!filter.ShouldInclude(v, vs))
                        continue;
                }

                Transform t;

                if (typeTemplates.ContainsKey(v.GetType()))
                {
                    // The template is cloned, so the registered template is never itself placed in
                    // the list.
                    t = listBox.AddChild(Instantiate(typeTemplates[v.GetType()]), false);
                }
                else
                    t = listBox.CreateTemplateChild();

                t.GetComponent<ListBoxItem>().dataSource = v;
                // An item that appears twice maps to its last transform.
                listBox.dataToTransformDict[v] = t;
                ++addedChildCount;
            }

            // Example: with a threshold of 1 the header appears only for an empty list (0 < 1);
            // with a threshold of 0 it never appears.
            if ((listBox.header != null) && (addedChildCount < showHeaderIfItemCountLessThan))
            {
                listBox.CreateTemplateHeader();
            }

            if ((listBox.trailer != null) && (addedChildCount < showTrailerIfItemCountLessThan))
            {
                listBox.CreateTemplateTrailer();
            }
        }
        else
        {
            Debug.LogError("Only IEnumerable can be bound to a ListBox", gameObject);
        }
    }
}
