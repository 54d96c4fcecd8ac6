/// <summary>
/// Returned (never thrown) when a binding's source chain cannot be resolved; keeps the reason.
/// </summary>
public class BindingError
{
	private string message;

	public BindingError(string message)
	{
		this.message = message;
	}

	public override string ToString()
	{
		return message;
	}
}
