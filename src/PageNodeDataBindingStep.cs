/// <summary>
/// Binding step that takes an FSMPage input and yields its node's data; for type checks it reads
/// the data through the source of the page's FSMNodeBinding instead.
/// </summary>
[System.Serializable]
public class PageNodeDataBindingStep : BindingStep
{
	public override object GetSourceObject()
	{
		if (input is FSMPage)
		{
			FSMPage page = (FSMPage) input;
			return page.node.data;
		}
		else return new BindingError("Input is not a page");
	}

	public override object GetSourceObjectOrType()
	{
		if (input is FSMPage)
		{
			FSMPage page = (FSMPage) input;
			FSMNodeBinding nb = page.GetComponent<FSMNodeBinding>();
			if (nb != null)
				return nb.source.data;
			else
				return new BindingError("The page has no FSMNodeBinding");
		}
		else return new BindingError("Input is not a page");
	}

	public override void OnInputChanged(object oldInput, object newInput)
	{
	}
}
