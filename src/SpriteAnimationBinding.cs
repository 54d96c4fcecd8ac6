/*
 * Selects a frame of the SpriteAnimation on this object by a bound int index.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SpriteAnimation))]
public class SpriteAnimationBinding : DataBindingBase
{
	private SpriteAnimation spriteAnimation;

	public override bool AcceptsType(System.Type type)
	{
		return type == typeof(int);
	}

	protected override void OnFirstEnable()
	{
		spriteAnimation = GetComponent<SpriteAnimation>();

        UpdateBindingSource();
	}

	protected override void UpdateBinding(object value)
	{
        if (!firstEnableCompleted)
            return;

		if (value == null)
			return;

		// A value that is not an int throws InvalidCastException at this cast.
		spriteAnimation.SelectFrame((int)value);
	}
}
