/// <summary>
/// Wraps one value of type T in a reference object, so several holders can share and replace it.
/// </summary>
public class GenericContainer<T> {
	public T item;
}
