using System;
using UnityEngine;

/// <summary>
/// A special event that would be called immediately when subscribing, if it has already been called.
/// </summary>
public class AutoEvent
{

    /// <summary>
    /// The event.
    /// </summary>
    public event Action value
    {
        // Late subscribers are called at once with the most recent arguments. A handler added
        // during Invoke, before alreadyCalled is set, is not replayed by this add.
        add
        {
            _value += value;
            if (alreadyCalled)
                value();
        }
        remove
        {
            _value -= value;
        }
    }

    /// <summary>
    /// Invoke this event.
    /// </summary>
    public void Invoke()
    {
        // alreadyCalled is set even if nobody is listening, so the first subscriber after this
        // still gets the replay.
        if (_value != null)
            _value();
        alreadyCalled = true;
    }

    private System.Action _value;
    private bool alreadyCalled;
}

/// <summary>
/// A special event that would be called immediately when subscribing, if it has already been called.
/// </summary>
public class AutoEvent<T1>
{

    /// <summary>
    /// The event.
    /// </summary>
    public event Action<T1> value
    {
        add
        {
            _value += value;
            if (alreadyCalled)
                value(lastParam1);
        }
        remove
        {
            _value -= value;
        }
    }

    /// <summary>
    /// Invoke this event.
    /// </summary>
    public void Invoke(T1 param1)
    {
        // Arguments are stored before handlers run, so a subscriber added from inside a handler is
        // replayed with this call's values.
        lastParam1 = param1;
        if (_value != null)
            _value(param1);
        alreadyCalled = true;
    }

    private System.Action<T1> _value;
    private bool alreadyCalled;
    private T1 lastParam1;
}

/// <summary>
/// A special event that would be called immediately when subscribing, if it has already been called.
/// </summary>
public class AutoEvent<T1,T2>
{

    /// <summary>
    /// The event.
    /// </summary>
    public event Action<T1,T2> value
    {
        add
        {
            _value += value;
            if (alreadyCalled)
                value(lastParam1,lastParam2);
        }
        remove
        {
            _value -= value;
        }
    }

    /// <summary>
    /// Invoke this event.
    /// </summary>
    public void Invoke(T1 param1, T2 param2)
    {
        lastParam1 = param1;
        lastParam2 = param2;
        if (_value != null)
            _value(param1, param2);
        alreadyCalled = true;
    }

    private System.Action<T1, T2> _value;
    private bool alreadyCalled;
    private T1 lastParam1;
    private T2 lastParam2;
}

/// <summary>
/// A special event that would be called immediately when subscribing, if it has already been called.
/// </summary>
public class AutoEvent<T1, T2,T3>
{

    /// <summary>
    /// The event.
    /// </summary>
    public event Action<T1, T2,T3> value
    {
        add
        {
            _value += value;
            if (alreadyCalled)
                value(lastParam1, lastParam2,lastParam3);
        }
        remove
        {
            _value -= value;
        }
    }

    /// <summary>
    /// Invoke this event.
    /// </summary>
    public void Invoke(T1 param1, T2 param2, T3 param3)
    {
        lastParam1 = param1;
        lastParam2 = param2;
        lastParam3 = param3;
        if (_value != null)
            _value(param1, param2,param3);
        alreadyCalled = true;
    }

    private System.Action<T1, T2, T3> _value;
    private bool alreadyCalled;
    private T1 lastParam1;
    private T2 lastParam2;
    private T3 lastParam3;
}

/// <summary>
/// A special event that would be called immediately when subscribing, if it has already been called.
/// </summary>
public class AutoEvent<T1, T2, T3,T4>
{

    /// <summary>
    /// The event.
    /// </summary>
    public event Action<T1, T2, T3,T4> value
    {
        add
        {
            _value += value;
            if (alreadyCalled)
                value(lastParam1, lastParam2, lastParam3,lastParam4);
        }
        remove
        {
            _value -= value;
        }
    }

    /// <summary>
    /// Invoke this event.
    /// </summary>
    public void Invoke(T1 param1, T2 param2, T3 param3, T4 param4)
    {
        lastParam1 = param1;
        lastParam2 = param2;
        lastParam3 = param3;
        lastParam4 = param4;

        if (_value != null)
            _value(param1, param2, param3,param4);
        alreadyCalled = true;
    }

    private System.Action<T1, T2, T3, T4> _value;
    private bool alreadyCalled;
    private T1 lastParam1;
    private T2 lastParam2;
    private T3 lastParam3;
    private T4 lastParam4;
}
