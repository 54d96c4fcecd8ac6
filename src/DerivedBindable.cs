using UnityEngine;
using System;
using FullInspector;

public class DerivedBindable<T> : Bindable {
    [ShowInInspector]
    public T value
    {
        get
        {
            // Computed lazily on first read. Afterwards the cache is refreshed only by
            // dependencies, setter use or an explicit Recalculate.
            if (!cachedValueValid) // force calculation
                Recalculate();
            return cachedValue;
        }
        set
        {
            // Before Initialize this only warns. After initialization, with no setter given, a
            // write is an error.
            if(setter==null)
            {
                if(getter!=null)
                {
                    throw new Exception("No setter provided!");
                }
                Debug.LogWarning("Binding is not yet initialized, nothing happened!");
                return;
            }
            setter(value);
            // Writes go through the setter, then the value is recomputed from the getter.
            // Listeners hear only a change in the derived result.
            Recalculate();
        }
    }

    /// <summary>
    /// The setter of the derived bindable. Should be set to null (by default) in bindables that will never be set.
    /// </summary>
    private Action<T> setter;

    /// <summary>
    /// The getter of the derived bindable.
    /// </summary>
    private Func<T> getter;

    /// <summary>
    /// Used to initialize the derived value.
    /// </summary>
    /// <param name="getter">Used to calculate the derived value. assumed not null, can not be called multiple times. If this value is null, Initialize will fail.</param>
    /// <param name="dependencies">An array (or list) of the dependent bindables. UpdateFunc will be invoked when any of these bindables's value is updated. If no dependency, this parameter can be dismissed.</param>
    public void Initialize(Func<T> getter, params Bindable[] dependencies)
    {
        Initialize(getter, null, dependencies);
    }


    /// <summary>
    /// Used to initialize the derived value.
    /// </summary>
    /// <param name="getter">Used to calculate the derived value. assumed not null, can not be called multiple times. If this value is null, Initialize will fail.</param>
    /// <param name="setter">If set, all changes to value will be redirected to this function, with only data and no side effect. Set this to null if value is only a derived value from other bindables.</param>
    /// <param name="dependencies">An array (or list) of the dependent bindables. UpdateFunc will be invoked when any of these bindables's value is updated. If no dependency, this parameter can be dismissed.</param>
    public void Initialize(Func<T> getter, Action<T> setter, params Bindable[] dependencies)
    {
        // Single-use. A second Initialize would double-subscribe to dependencies, so it throws
        // instead.
        if (this.getter != null)
            throw new Exception("Derived bindable already initialized");
        this.getter = getter;
        this.setter = setter;
        base.Initialize(dependencies);
    }

    /// <summary>
    /// Recomputes the value from the getter and notifies listeners if it changed.
    /// </summary>
    public void Recalculate()
    {
        // Before Initialize there is nothing to compute; the cache stays invalid and reads return
        // the default value.
        if (getter == null)
        {
            return;
        }
        var newValue = getter();
        cachedValueValid = true;
        // Same change test as Bindable<T>: Equals-based, and null to null does not notify.
        if ((newValue != null || cachedValue != null) && (cachedValue == null || !(cachedValue.Equals(newValue))))
        {
            cachedValue = newValue;
            Notify();
        }
    }

    protected override void OnDirty()
    {

        Recalculate();
    }

    /// <summary>
    /// Determines whether the value is out of date and shoudl be calculated
    /// </summary>
    private bool cachedValueValid = false;

    /// <summary>
    /// The cached value.
    /// </summary>
    private T cachedValue;

    public static implicit operator T(DerivedBindable<T> value)
    {
        return value.value;
    }

    public override object getObject()
    {
        return value;
    }

    public override Type getType()
    {
        return typeof(T);
    }

    public override void setObject(object value)
    {
        this.value = (T)value;
    }
}
