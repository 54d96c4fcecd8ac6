/*
 * Shows the translation of msgId in a Text and applies the current language's replacement font and
 * size factor; without a replacement it restores the font found in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("RenraTo/Localization/Localization Text Binding")]
[RequireComponent(typeof(Text))]
public class PSLocTextBinding : PSLocUIBinding {
	public string msgId;

	private Text text;
	private Font originalFont;
	private int originalFontSize;

	protected override void Awake()
	{
		base.Awake();
		text = GetComponent<Text>();
		originalFont = text.font;
		originalFontSize = text.fontSize;
	}

	public override void OnLanguageChanged() {
		// Reruns Awake when called before it, so the component and its original font and size are
		// captured first.
		if (text == null) Awake();
		text.text = Loc.GetTranslation(msgId);
		Loc.LocInfo locInfo = Loc.GetCurrentLocInfo();
		Font replacementFont = locInfo.replacementFont;
		if (replacementFont == null) text.font = originalFont;
		else text.font = replacementFont;
		// Scales the Awake-time size rather than the current one, so changes don't compound; e.g.
		// 20 × 1.15 rounds to 23.
		text.fontSize = Mathf.RoundToInt(originalFontSize * locInfo.fontSizeCorrection);
	}

	public void SetMsgId(string msgId) {
		this.msgId = msgId;
		OnLanguageChanged();
	}
}
