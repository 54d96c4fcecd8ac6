/*
 * Base component that resolves a bound value in two stages: its DataContext supplies a starting
 * component, and the list of BindingSteps transforms it, each step taking the previous step's
 * output as its input. A BindingError from any step but the last ends the chain early and is
 * returned in place of a value. Awake hands this component to the context and steps. Start marks
 * the first enable as done and runs OnFirstEnable then OnAnyEnable, while later enables run only
 * OnAnyEnable. UpdateBindingSource stores the result in currentSource and passes it either to the
 * subclass's UpdateBinding or to OnBindingError.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using FullInspector;

public abstract class DataBindingBase : PSMonoBehaviour
{
    [HideInInspector]
    public DataContext dataContext;

    [HideInInspector]
    public List<BindingStep> bindingSteps = new List<BindingStep>();

	/// <summary>
	/// Subclasses report whether a value of the given type can be shown by them.
	/// </summary>
	public abstract bool AcceptsType(System.Type type);


	protected abstract void UpdateBinding(object value);

	public object currentSource
	{
		get;
		protected set;
	}

	public ListBoxItem parentListBoxItem
	{
        get;
		private set;
	}

    /// <summary>
    /// Set in Start; subclasses fetch their UI components in OnFirstEnable, so their UpdateBinding
    /// returns early until this is true.
    /// </summary>
    protected bool firstEnableCompleted
    {
        get;
        private set;
    }

    internal virtual bool initOnStartup
    {
        get
        {
            return false;
        }
    }

	protected override void Awake()
	{
		base.Awake();

        // Runs in Awake so the context and steps know their owner before Start resolves anything.
        InitBinding();
    }

    /// <summary>
    /// Passes OnDestroy to the context and to every non-null step.
    /// </summary>
    private void CleanUpBinding()
    {
        if (dataContext != null)
            dataContext.OnDestroy();

        foreach (var bs in bindingSteps)
        {
            if (bs != null)
                bs.OnDestroy();
        }
    }

    public static void CleanUpBindingsIn(Transform transf)
    {
        // Inactive children are included, so disabled bindings are cleaned up as well.
        var bindings = transf.GetComponentsInChildren<DataBindingBase>(true);
        foreach (var d in bindings)
        {
            d.CleanUpBinding();
        }
    }

    protected virtual void Start()
    {
        firstEnableCompleted = true;

        OnFirstEnable();
        OnAnyEnable();
    }

    protected virtual void OnEnable()
    {
        // The first OnEnable comes before Start and is skipped here; Start runs both enable hooks
        // for it.
        if (firstEnableCompleted)
            OnAnyEnable();
    }


    protected virtual void OnFirstEnable()
    {

    }

    protected virtual void OnAnyEnable()
    {

    }

    public void InitBinding()
    {
		parentListBoxItem = gameObject.GetComponentsInParent<ListBoxItem>(true).PSFirstOrDefault();

		if (dataContext != null)
			dataContext.Init(this);

		foreach (var bs in bindingSteps)
		{
			if (bs != null)
				bs.Init(this);
		}

		// The result is not kept; only UpdateBindingSource sets currentSource.
		GetBindingSource();
			
	}

	/// <summary>
	/// Used by PageDataContext to test a candidate page: true when the step chain resolves from it
	/// without a BindingError.
	/// </summary>
	public bool IdentifyCurrentContext(Component context)
	{
		return !(GetBindingSourceOrType(context) is BindingError);
	}


    public object GetBindingSource()
    {
        if (dataContext == null)
        {
			Debug.LogError("No data context set!", gameObject);
			return new BindingError("No data context set in GetBindingSource()!");
        }

		var ctx = dataContext.GetCurrentContext();

		return GetBindingSource(ctx);

    }


    /// <summary>
    /// With three steps: step 0 gets the context component, step 1 gets step 0's output, step 2
    /// gets step 1's output, and step 2's output is returned unchecked, even if it is a
    /// BindingError.
    /// </summary>
    private object GetBindingSource(Component source)
    {
        if(source == null)
            return new BindingError("Data context is null in GetBindingSource(IBindingDataContext source)!");

        // With no steps the context component itself is the bound value.
        if (bindingSteps.Count == 0)
            return source;

        bindingSteps[0].SetInput(source);
        for (int i = 0; i < bindingSteps.Count - 1; ++i)
        {
            var v = bindingSteps[i].GetSourceObject();
            if (v is BindingError)
                return v;

            bindingSteps[i + 1].SetInput(v);
        }

        return bindingSteps[bindingSteps.Count - 1].GetSourceObject();

    }

	/// <summary>
	/// Get the result type of binding steps
	/// </summary>
	/// <returns></returns>
	public object GetBindingSourceOrType()
	{
		if (dataContext == null)
		{
			Debug.LogError("No data context set!", gameObject);
			return new BindingError("No data context set in GetBindingSourceOrType()!");
		}

		var ctx = dataContext.GetCurrentContext();

		return GetBindingSourceOrType(ctx);

	}

	/// <summary>
	/// Same walk as GetBindingSource but through GetSourceObjectOrType; it also overwrites each
	/// step's input.
	/// </summary>
	private object GetBindingSourceOrType(Component source)
	{
		if (source == null)
			return new BindingError("Data context is null in GetBindingSourceOrType(IBindingDataContext source)!");

		if (bindingSteps.Count == 0)
			return source;

		bindingSteps[0].SetInput(source);
		for (int i = 0; i < bindingSteps.Count - 1; ++i)
		{
			var v = bindingSteps[i].GetSourceObjectOrType();
			if (v is BindingError)
				return v;

			bindingSteps[i + 1].SetInput(v);
		}

		return bindingSteps[bindingSteps.Count - 1].GetSourceObjectOrType();

	}


	/// <summary>
	/// The step argument is not used; any change re-resolves the whole chain.
	/// </summary>
	public void OnBindingStepChanged(BindingStep step)
	{
		UpdateBindingSource();
	}



    public void ForceUpdateBindingFromInspector()
    {
        UpdateBindingSource();
    }



    /// <summary>
    /// TwoWayBinding overrides this to block writes back to the source while the value is applied.
    /// </summary>
    protected virtual void UpdateBindingSource()
    {

		currentSource = GetBindingSource();

        if (currentSource is BindingError)
        {
            OnBindingError((BindingError)currentSource);
        }
        else
        {
            UpdateBinding(currentSource);
        }
    }



    /// <summary>
    /// Does nothing by default; subclasses decide what a failed resolve shows.
    /// </summary>
    protected virtual void OnBindingError(BindingError error)
    {

    }

}
