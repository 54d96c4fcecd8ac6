/*
 * Shows a bound Sprite on the Image of the same GameObject, one way only; the Image is fetched on
 * first enable before the source is refreshed, and UpdateBinding assigns each Sprite value to it.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[AddComponentMenu("RenraTo/FSM/Image data binding")]
/// <summary>
/// Binds an image to a sprite, only on direction binding!
/// </summary>
public class ImageBinding : DataBindingBase
{
	private Image image;

	public override bool AcceptsType(System.Type type)
	{
		return type == typeof (Sprite);
	}

	protected override void OnFirstEnable()
	{
		image = GetComponent<Image>();
		UpdateBindingSource();
	}

	protected override void UpdateBinding(object value)
	{
		if (!firstEnableCompleted)
			return;

		// A null value keeps the sprite already shown instead of clearing it.
		if (value == null)
			return;

		if (!(value is Sprite))
		{
			Debug.LogError("Only can bind to sprite", gameObject);
		}
		else
			image.sprite = (Sprite) value;
	}
}
