using FullInspector;
using UnityEngine;

[System.Serializable]
/// <summary>
/// Defines a binding step, which can modify the current source/target object or source type
/// </summary>
public abstract class BindingStep
{
	/// <summary>
	/// Reserved for derived steps; not read in this base class.
	/// </summary>
	protected bool dirty = false;

	//Note that this may be null, if UpdateBinding is called to update aux. data
	protected DataBindingBase binding;
	public abstract object GetSourceObject();
	public abstract void OnInputChanged(object oldInput, object newInput);

	public object input
	{
		get;
		private set;
	}

	public void Init(DataBindingBase binding)
	{
		this.binding = binding;
	}

	public virtual void OnDestroy()
	{
		// Setting null lets steps unsubscribe from the previous input's events.
		SetInput(null);
	}

	/// <summary>
	/// The old input is passed before the property changes, so steps can detach handlers from it.
	/// </summary>
	public void SetInput(object input)
	{
		OnInputChanged(this.input, input);
		this.input = input;
	}

	public virtual object GetSourceObjectOrType()
	{
		return GetSourceObject();
	}

	public virtual void SetSourceObject(object value)
	{
		throw new System.Exception("This binding step type (" + GetType().GetFullName() + ") does not support two way bindings!");
	}
}
