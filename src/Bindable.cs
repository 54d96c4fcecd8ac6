/*
 * Base for observable values. A Bindable raises onValueChanged when it changes, and Initialize
 * subscribes it to other bindables so that their changes mark it dirty. OnDirty is the hook for
 * that, and by default it only re-raises the event, so a change travels down a chain of
 * dependents. Bindable<T> keeps its data in rawValue, which is the serialized field. Its value
 * setter notifies only on a real change. After deserialization OnDirty runs, so listeners see the
 * loaded value.
 */
using UnityEngine;
using System;
using FullSerializer;
using FullInspector;


public abstract class Bindable : fsISerializationCallbacks {
    Bindable[] dependencies;
    public event Action onValueChanged;

    public void SetDirty()
    {
        OnDirty();
    }

    protected void Notify()
    {
        if (onValueChanged != null)
            onValueChanged();
    }

    /// <summary>
    /// Each dependency gets OnDirty added to its onValueChanged, so its changes reach this
    /// bindable's listeners.
    /// </summary>
    public  void Initialize(params  Bindable[] dependencies)
    {
        
        this.dependencies = dependencies;
        foreach (var d in dependencies)
        {
            d.onValueChanged += OnDirty;
        }

    }

    /// <summary>
    /// Unsubscribes from every dependency passed to Initialize; until then those dependencies hold
    /// references to this object.
    /// </summary>
    public virtual void OnDestroy()
    {
        if (dependencies!=null)
        {
            foreach (var d in dependencies)
            {
                d.onValueChanged -= OnDirty;
            }
        }
    }

    protected virtual void OnDirty()
    {
        Notify();
    }

    public void OnBeforeSerialize(Type storageType)
    {
    }

    public void OnAfterSerialize(Type storageType, ref fsData data)
    {
    }

    public void OnBeforeDeserialize(Type storageType, ref fsData data)
    {
    }

    public void OnAfterDeserialize(Type storageType)
    {
        OnDirty();
    }

    public abstract object getObject();

    public abstract Type getType();

    public abstract void setObject(object value);
}

/// <summary>
/// An base for a bindable. Can automatically detect object changes and trigger onValueChanged.
/// </summary>
/// <typeparam name="T"></typeparam>
[System.Serializable]
public class Bindable<T> : Bindable {
    /// <summary>
    /// The value
    /// </summary>
    [ShowInInspector]
    [fsIgnore]
    public T value
    {
        get
        {
            return rawValue;
        }
        set
        {
            // Does nothing when both values are null or rawValue.Equals(value). For example, 5
            // over 5 is skipped, while null over 3 stores and notifies.
            if( (rawValue != null || value!=null) && ( rawValue==null || !(rawValue.Equals(value))))
            {
                rawValue = value;
                Notify();
            }
        }
    }

    [HideInInspector]
    [fsProperty]
    [PSSerialize]
    public T rawValue;


    public Bindable()
    {

    }


    public Bindable(T initialValue)
    {
        rawValue = initialValue;
    }

    public static implicit operator T(Bindable<T> value)
    {
        return value.rawValue;
    }

    public override object getObject()
    {
        return rawValue;
    }

    public override Type getType()
    {
        return typeof(T);
    }

    /// <summary>
    /// The cast throws if value is not a T. The assignment goes through the value setter, so it
    /// notifies only on a change.
    /// </summary>
    public override void setObject(object value)
    {
        this.value = (T)value;
    }
}
