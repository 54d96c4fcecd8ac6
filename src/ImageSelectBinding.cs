/*
 * Picks a sprite from spriteList by a bound int index and puts it on the Image of the same
 * GameObject, which is fetched on first enable.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[AddComponentMenu("RenraTo/FSM/Image select binding")]
/// <summary>
/// Sets the image to the sprite specified by the selected int
/// </summary>
public class ImageSelectBinding : DataBindingBase
{
	private Image image;
	public Sprite[] spriteList;

	public override bool AcceptsType(System.Type type)
	{
		return type == typeof (int);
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

		if (value == null)
			return;

		int index = (int) value;
		// Out-of-range indices clear the image: with three sprites, index 3 or -1 sets the sprite
		// to null, while index 2 shows the last one.
		if (index < 0 || index >= spriteList.Length)
			image.sprite = null;
		else
			image.sprite = spriteList[index];
	}
}
