/// <summary>
/// A UI binding that Loc refreshes at every language change.
/// </summary>
public interface ILanguageChanged
{
	void OnLanguageChanged();
}
