/*
 * Shows one sprite per enum value: setting currentValue swaps the SpriteRenderer's sprite for the
 * one mapped to that value. The static constructor rejects a non-enum T when the closed type is
 * first used, because the generic constraint alone accepts other structs too.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(SpriteRenderer))]
public class EnumSprite<T> : PSMonoBehaviour where T : struct, IComparable, IConvertible, IFormattable
{
    static EnumSprite()
    {
        if (!typeof(T).IsEnum)
        {
            throw new ArgumentException("T must be an enumerated type");
        }
    }

    SpriteRenderer renderer;

    T _currentValue;

	[SerializeField]
    public T currentValue
    {
        get
        {
            return _currentValue;
        }
        set
        {
            _currentValue = value;
            // A value with no mapping, or no map at all, is stored but leaves the shown sprite
            // unchanged.
            if (sprites != null && sprites.ContainsKey(value))
            {
                // Looked up here as well, in case the value is set before Awake.
                if (renderer == null)
                    renderer = GetComponent<SpriteRenderer>();
                renderer.sprite = sprites[value];
            }
        }
    }
    public Dictionary<T, Sprite> sprites;

    protected override void Awake()
    {
        base.Awake();

        renderer = GetComponent<SpriteRenderer>();
    }
}
