using System.Collections;
using UnityEngine;

/// <summary>
/// A list box that loads its items page by page through a delegate; a page with no items ends
/// the list.
/// </summary>
public class InfiniteListBox : ListBox
{
	public delegate IList LoadPageDelegate(int page);

	private LoadPageDelegate onLoadPageRequested;
	private int nextPage;
	private bool ended;

	public void Initialize(LoadPageDelegate onLoadPageRequested)
	{
		ClearChildren();
		this.onLoadPageRequested = onLoadPageRequested;
		nextPage = 0;
		ended = false;
		LoadNextPage();
	}

	/// <summary>
	/// Called by the scroll view when the end of the list comes into view.
	/// </summary>
	public void LoadNextPage()
	{
		if (ended || onLoadPageRequested == null)
			return;

		IList items = onLoadPageRequested(nextPage++);
		if (items == null || items.Count == 0)
		{
			ended = true;
			return;
		}

		foreach (object item in items)
		{
			CreateTemplateChild().GetComponent<ListBoxItem>().dataSource = item;
		}
	}
}
