/*
 * Swaps an Image's sprite by language. Each entry in languages may carry a replacement sprite, and
 * on a language change the current language's sprite is shown. When it has none, the sprite found
 * in Awake is shown instead. Reset fills in one entry per language that Loc knows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("RenraTo/Localization/Localization Image Binding")]
[RequireComponent(typeof(Image))]
public class PSLocImageBinding : PSLocUIBinding {

	private Dictionary<string, LocInfo> languageDict = new Dictionary<string, LocInfo>();

	[Serializable]
	public class LocInfo {
		public string name;
		public Sprite replacementSprite;
	}

	private Sprite originalSprite;
	private Image image;

	public List<LocInfo> languages;

	protected override void Awake()
	{
		base.Awake();
		image = GetComponent<Image>();
		originalSprite = image.sprite;
	}

	/// <summary>
	/// Editor reset: finds the object named "Localization" and adds an empty entry for each of its
	/// languages not yet listed, keeping the entries that exist.
	/// </summary>
	private void Reset() {
		Loc instance = GameObject.Find("Localization").GetComponent<Loc>();
		foreach (Loc.LocInfo locInfo in instance.languages) {
			LocInfo specific = null;
			foreach (LocInfo candidate in languages) {
				if (candidate.name == locInfo.name) {
					specific = candidate;
					break;
				}
			}
			if (specific == null) {
				specific = new LocInfo();
				specific.name = locInfo.name;
				languages.Add(specific);
			}
		}
	}

	/// <summary>
	/// Filled before base.Start, so entries exist if OnLanguageChanged runs from there.
	/// </summary>
	protected override void Start() {
		foreach (LocInfo languageInfo in languages) {
			languageDict.Add(languageInfo.name, languageInfo);
		}

		base.Start();
	}

	public override void OnLanguageChanged() {
		// Throws KeyNotFoundException when the current language has no entry, so every Loc
		// language needs one.
		LocInfo locInfo = languageDict[Loc.instance.currentLanguage];
		if (locInfo.replacementSprite == null) image.sprite = originalSprite;
		else image.sprite = locInfo.replacementSprite;
	}
}
