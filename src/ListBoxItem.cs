using System;
using UnityEngine;

/// <summary>
/// One entry of a list box; the bindings inside it show its data source.
/// </summary>
public class ListBoxItem : MonoBehaviour
{
	private object _dataSource;

	public event Action onDataSourceChanged;

	public object dataSource
	{
		get
		{
			return _dataSource;
		}
		set
		{
			_dataSource = value;
			if (onDataSourceChanged != null)
				onDataSourceChanged();
		}
	}
}
