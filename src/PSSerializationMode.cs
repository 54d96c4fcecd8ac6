/// <summary>
/// Singleton objects already exist in the scene and are found again by their path on load;
/// Instantiate objects are created on load.
/// </summary>
public enum PSSerializationMode
{
	Singleton,
	Instantiate
}
