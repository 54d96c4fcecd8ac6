/*
 * Adds writing back to the source on top of DataBindingBase. SetBindingSource stores a value into
 * the last binding step, unless it equals what the chain yields now or writing back is disabled.
 * UpdateBindingSource disables writing back while it pushes the source into the control. Control
 * events fired by that push are therefore not written back.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public abstract class TwoWayBinding : DataBindingBase
{
	public enum InitializeMode
	{
		UpdateBinding, SetSource
	}

	public InitializeMode initializeMode;

	protected void SetBindingSource(object value)
	{
        if (disableUpdateToSource)
            return;

		var src = GetBindingSource();

		// Compared by Equals on boxed values: 0.5f against 0.5f writes nothing, but int 5 against
		// float 5f counts as different.
		if (value != null && value.Equals(src))
			return;

        if (value == null && src == null)
            return;

        // The last step receives the value, so at least one binding step must exist.
        bindingSteps[bindingSteps.Count - 1].SetSourceObject(value);
	}

	protected override void UpdateBindingSource()
	{
        currentSource = GetBindingSource();

        if (currentSource is BindingError)
        {
            // Disposing at the end of the using block clears the flag even when the update throws.
            using (DisableUpdateToSource)
            {
                OnBindingError((BindingError)currentSource);
            }
        }
        else
        {
            using (DisableUpdateToSource)
            {
                UpdateBinding(currentSource);
            }
        }
    }

    bool disableUpdateToSource;

    public class DisableUpdateToSourceHelper : IDisposable
    {
        TwoWayBinding parent;

        public DisableUpdateToSourceHelper(TwoWayBinding parent)
        {
            this.parent = parent;
            parent.disableUpdateToSource = true;
        }

        public void Dispose()
        {
            parent.disableUpdateToSource = false;
        }
    }

    /// <summary>
    /// Each read creates a helper that sets the flag at once, so it must be used in a using block
    /// to clear it again.
    /// </summary>
    public IDisposable DisableUpdateToSource
    {
        get
        {
            return new DisableUpdateToSourceHelper(this);
        }
    }
}
