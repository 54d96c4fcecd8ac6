/*
 * Shows a bound value in a UI Text. With useLocalization the value is a message id, translated
 * through Loc, and the font and size follow the current language. OnLanguageChanged, from
 * ILanguageChanged, re-applies the translation, font and size. Without localization the value is
 * printed with ToString, or with numberFormat for float and int.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
[AddComponentMenu("RenraTo/FSM/Text loc data binding")]
public class TextBinding : DataBindingBase, ILanguageChanged
{
	private Text text;
	private string msgId;
	public string numberFormat;
	public bool useLocalization;
	private Font originalFont;
	private int originalFontSize;


	public override bool AcceptsType(System.Type type)
	{
		// Without localization any type is accepted, since ToString can show it.
		if (useLocalization)
			return type == typeof(string);

		return true;
	}

	protected override void OnFirstEnable()
	{
		text = GetComponent<Text>();

        if (useLocalization)
        {
            Loc.instance.InitializeUIBinding(this);
        }

        // The originals are kept so each language scales from them and corrections do not
        // compound.
        originalFont = text.font;
        originalFontSize = text.fontSize;

        UpdateBindingSource();
	}

	void OnDestroy()
	{
        if (useLocalization)
        {
            // Unregisters only when registration happened, as both use the same flag.
            Loc.instance.UninitializeUIBinding(this);
        }
	}

	public void OnLanguageChanged()
	{
		text.text = Loc.GetTranslation(msgId);

        var locInfo = Loc.GetCurrentLocInfo();
        var rf = locInfo.replacementFont;

        if (rf == null)
            text.font = originalFont;
        else
            text.font = rf;

        // Example: original size 20 with correction 1.2 gives 24; a later correction of 0.9 gives
        // 18, taken from 20, not from 24.
        text.fontSize = Mathf.RoundToInt(originalFontSize * locInfo.fontSizeCorrection);

	}

	protected override void UpdateBinding(object value)
	{
        if(!firstEnableCompleted)
            return;

		if (value == null)
			return;

		if (text == null)
		{
			Debug.LogError("Uninitialized text", gameObject);
		}
		else if (useLocalization)
		{
			if (value is string)
			{
				msgId = (string)value;
				OnLanguageChanged();
			}
			else
			{
				Debug.LogError("Unexpected type: " + value.GetType().GetFullName(), gameObject);
			}
		}
		else
		{

			// A format such as "0.00" turns 3.14159f into "3.14"; other types ignore numberFormat.
			if (value is float && !string.IsNullOrEmpty(numberFormat))
				text.text = ((float)value).ToString(numberFormat);
            else if (value is int && !string.IsNullOrEmpty(numberFormat))
                text.text = ((int)value).ToString(numberFormat);
			else
				text.text = value.ToString();
		}
	}
}
