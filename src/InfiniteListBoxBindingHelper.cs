/// <summary>
/// Carries the page loading callback that an InfiniteListBoxBinding hands to its InfiniteListBox
/// </summary>
public class InfiniteListBoxBindingHelper
{
	public InfiniteListBox.LoadPageDelegate onLoadPageRequested;

	/// <summary>
	/// Protected so only the typed subclass can be created, which AcceptsType requires.
	/// </summary>
	protected InfiniteListBoxBindingHelper()
	{
	}
}

/// <summary>
/// Typed helper, the type argument is the type of the items in the list
/// </summary>
public class InfiniteListBoxBindingHelper<T> : InfiniteListBoxBindingHelper
{
	public InfiniteListBoxBindingHelper(InfiniteListBox.LoadPageDelegate onLoadPageRequested)
	{
		this.onLoadPageRequested = onLoadPageRequested;
	}
}
