using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The list view that list bindings fill: items are copies of the template under content, so an
/// item's parent's parent is the ListBox. The template, header and trailer stay inactive.
/// </summary>
public class ListBox : MonoBehaviour
{
	public Transform content;
	public Transform template;
	public Transform header;
	public Transform trailer;

	public Dictionary<object, Transform> dataToTransformDict = new Dictionary<object, Transform>();

	private List<Transform> createdChildren = new List<Transform>();

	/// <summary>
	/// Puts an already instantiated item under content, active.
	/// </summary>
	public Transform AddChild(Transform child, bool worldPositionStays)
	{
		child.SetParent(content, worldPositionStays);
		child.gameObject.SetActive(true);
		createdChildren.Add(child);
		return child;
	}

	public Transform CreateTemplateChild()
	{
		return AddChild(Instantiate(template), false);
	}

	public Transform CreateTemplateHeader()
	{
		Transform t = AddChild(Instantiate(header), false);
		t.SetAsFirstSibling();
		return t;
	}

	public Transform CreateTemplateTrailer()
	{
		return AddChild(Instantiate(trailer), false);
	}

	/// <summary>
	/// Cleans up the bindings of every copy made so far and destroys them.
	/// </summary>
	public void ClearChildren()
	{
		foreach (Transform t in createdChildren)
		{
			if (t == null)
				continue;
			DataBindingBase.CleanUpBindingsIn(t);
			Destroy(t.gameObject);
		}
		createdChildren.Clear();
		dataToTransformDict.Clear();
	}
}
