/// <summary>
/// A component that calls a model method through its MethodBinding.
/// </summary>
public interface IMethodBindingContainer
{
	void InitializeMethodBindingParameters();

	MethodBinding GetMethodBinding();
}
