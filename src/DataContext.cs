/*
 * Base for choosing the component a binding's step chain starts from; Init stores the owning
 * binding.
 */
using UnityEngine;

public abstract class DataContext
{
	[System.NonSerialized]
	public Component currentContext;

	protected DataBindingBase binding;

	public abstract Component GetCurrentContext();

	public void Init(DataBindingBase binding)
	{
		this.binding = binding;
	}

	public virtual void OnDestroy()
	{
		
	}
}
