/*
 * Loads gettext catalogs from the Resources folder "Localization" in Awake and keys them by their
 * locale code, and builds a lookup of the per-language settings from the inspector list. Setting
 * currentLanguage notifies every registered UI binding and then the static event. GetTranslation
 * reads the current catalog and falls back to the msgId itself. The chosen language is stored in
 * PlayerPrefs on pause and on quit and is read back at the end of Awake. The static members go
 * through instance, so they need Awake to have run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GNU.Gettext;
using UnityEngine;
using FullInspector;

// Loads string catalogs at runtime and allows switching between available languages. This is the most basic thing for translation and the components in UI actually react to this but instead of listening the system language.
public sealed class Loc : PSMonoBehaviour {
	public static event Action onRefreshLanguageBindings;

	public static Loc instance { get; private set; }

	public delegate string PostTranslateDelegate(string translation, string msgId, string language);

	/// <summary>
	/// Applied only to translations that were found, not to the msgId fallbacks.
	/// </summary>
	public static PostTranslateDelegate postTranslate;

	public List<LocInfo> languages;

	[Serializable]
	public class LocInfo {
		public string name;
		public Font replacementFont;
		public float fontSizeCorrection = 1;
	}

	private List<ILanguageChanged> uiBindings = new List<ILanguageChanged>();

	/// <summary>
	/// When set, every binding is refreshed on each Update as well as on language changes.
	/// </summary>
	public bool refreshBindingsInEveryFrame;

	/// <summary>
	/// Keyed by each catalog's LocaleCode rather than its asset name; two catalogs with the same
	/// code make Add throw.
	/// </summary>
	private Dictionary<string, Catalog> catalogs = new Dictionary<string, Catalog>();

	private Dictionary<string, LocInfo> languageDict = new Dictionary<string, LocInfo>();

	public string defaultLanguage = "en";

	private string _currentLanguage = "en";
	public string currentLanguage {
		get {
			return _currentLanguage;
		}
		set {
			_currentLanguage = value;
			RefreshBindings();
		}
	}

	private void RefreshBindings() {
		foreach (ILanguageChanged binding in uiBindings) {
			binding.OnLanguageChanged();
		}
		if (onRefreshLanguageBindings != null) onRefreshLanguageBindings();
	}

	protected override void Awake() {
		base.Awake();

		instance = this;

		// Dictionary.Add throws on a duplicate language name in the inspector list.
		foreach (LocInfo languageInfo in languages) {
			languageDict.Add(languageInfo.name, languageInfo);
		}

		UnityEngine.Object[] catalogObs = Resources.LoadAll("Localization");
		foreach (UnityEngine.Object catalogOb in catalogObs) {
			string name = catalogOb.name + ".po";
			using (MemoryStream s = new MemoryStream(((TextAsset)catalogOb).bytes)) {
				Catalog catalog = new Catalog();
				catalog.Load(s, name);
				catalogs.Add(catalog.LocaleCode, catalog);
			}
			// The asset is unloaded once its catalog has been parsed from the stream.
			Resources.UnloadAsset(catalogOb);
		}

		// The saved choice wins over defaultLanguage. It is applied once the dictionaries above
		// are filled.
		currentLanguage = PlayerPrefs.GetString("language", defaultLanguage);
	}

	private void Update() {
		if (refreshBindingsInEveryFrame) {
			RefreshBindings();
		}
	}

	private void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) {
			PlayerPrefs.SetString("language", currentLanguage);
			PlayerPrefs.Save();
		}
	}

	private void OnApplicationQuit() {
		PlayerPrefs.SetString("language", currentLanguage);
		PlayerPrefs.Save();
	}

	internal void InitializeUIBinding(ILanguageChanged binding) {
		uiBindings.Add(binding);
	}

	internal void UninitializeUIBinding(ILanguageChanged binding) {
		uiBindings.Remove(binding);
	}

	public static string GetTranslation(string msgId) {
		// An unknown language logs an error and returns msgId unchanged.
		if (!instance.catalogs.ContainsKey(instance._currentLanguage)) {
			Debug.LogError("Current language not found: " + instance._currentLanguage);
			return msgId;
		}

		Catalog catalog = instance.catalogs[instance._currentLanguage];
		CatalogEntry translationEntry = catalog.FindItem(msgId, null);
		if (translationEntry == null) {
			Debug.LogError("No translation for: " + msgId);
			return msgId;
		}
		// Form index 0 is the singular translation.
		string translation = translationEntry.GetTranslation(0);
		if (postTranslate != null) translation = postTranslate(translation, msgId, instance.currentLanguage);
		return translation;
	}

	/// <summary>
	/// Throws KeyNotFoundException when the current language has no entry in the languages list.
	/// </summary>
	public static LocInfo GetCurrentLocInfo() {
		return instance.languageDict[instance._currentLanguage];
	}
}
