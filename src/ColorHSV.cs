/*
 * Holds a color in both RGB and HSV, with every component including hue in the 0 to 1 range, and
 * converts between them only when needed. Two flags record which forms are current. A getter or
 * setter first brings its own space up to date from the other, and each setter then marks the
 * other space stale. Instances come only from FromRGB, FromHSV or the implicit conversion from
 * Color, and each of these marks exactly one space valid.
 */
using System;
using UnityEngine;

public class ColorHSV
{
    private float _R;
    private float _G;
    private float _B;
    private float _H;
    private float _S;
    private float _V;
    /// <summary>
    /// At least one of these flags must be true. Otherwise PrepareRGB and PrepareHSV throw.
    /// </summary>
    private Boolean isRGBValid = false;
    private Boolean isHSVValid = false;
    private ColorHSV()
    {
    }
    public float r
    {
        get
        {
            PrepareRGB();
            return _R;
        }
        set
        {
            PrepareRGB();
            _R = value;
            // Only values above 1 are clamped. Lower values, and all h, s and v values, are stored
            // as given.
            if (_R > 1) _R = 1;
            isHSVValid = false;
        }
    }
    public float g
    {
        get
        {
            PrepareRGB();
            return _G;
        }
        set
        {
            PrepareRGB();
            _G = value;
            if (_G > 1) _G = 1;
            isHSVValid = false;
        }
    }
    public float b
    {
        get
        {
            PrepareRGB();
            return _B;
        }
        set
        {
            PrepareRGB();
            _B = value;
            if (_B > 1) _B = 1;
            isHSVValid = false;
        }
    }
    public float h
    {
        get
        {
            PrepareHSV();
            return _H;
        }
        set
        {
            PrepareHSV();
            _H = value;
            isRGBValid = false;
        }
    }
    public float s
    {
        get
        {
            PrepareHSV();
            return _S;
        }
        set
        {
            PrepareHSV();
            _S = value;
            isRGBValid = false;
        }
    }
    public float v
    {
        get
        {
            PrepareHSV();
            return _V;
        }
        set
        {
            PrepareHSV();
            _V = value;
            isRGBValid = false;
        }
    }
    private void PrepareRGB()
    {
        // Uses the cached RGB values if current, otherwise derives them from HSV. Neither form is
        // valid only for an instance from the bare constructor.
        if (isRGBValid) return;
        if (isHSVValid)
        {
            ToRGB();
            return;
        }
        throw new System.Exception("Invalid color!!!");
    }
    private void PrepareHSV()
    {
        if (isHSVValid) return;
        if (isRGBValid)
        {
            ToHSV();
            return;
        }
        throw new System.Exception("Invalid color!!!");
    }

    /// <summary>
    /// Create color with specified RGB components
    /// </summary>
    /// <param name="r">Red component</param>
    /// <param name="g">Green component</param>
    /// <param name="b">Blue component</param>
    /// <returns>HSVColor object</returns>
    public static ColorHSV FromRGB(float r, float g, float b)
    {
        ColorHSV color = new ColorHSV();
        color._R = r;
        color._G = g;
        color._B = b;
        color.isRGBValid = true;
        return color;
    }

    /// <summary>
    /// Create color with specified HSV components
    /// </summary>
    /// <param name="h">Hue component</param>
    /// <param name="s">Saturation component</param>
    /// <param name="v">Brightness component</param>
    /// <returns>HSVColor object</returns>
    public static ColorHSV FromHSV(float h, float s, float v)
    {
        ColorHSV color = new ColorHSV();
        color._H = h;
        color._S = s;
        color._V = v;
        color.isHSVValid = true;
        return color;
    }

    /// <summary>
    /// Convert HSV color to UnityEngine.Color structure
    /// </summary>
    /// <param name="color">HSVColor instance</param>
    /// <returns>Converted Color object</returns>
    public static implicit operator Color(ColorHSV color)
    {
        // Reading r, g and b converts from HSV if needed. The three-argument Color constructor
        // gives alpha 1.
        return new Color(color.r, color.g, color.b);
    }

    public static implicit operator ColorHSV(Color color)
    {
        // The source color's alpha is dropped.
        return FromRGB(color.r, color.g, color.b);
    }

    /// <summary>
    /// Convert RGB to HSV color space
    /// </summary>
    private void ToHSV()
    {
        float min = System.Math.Min(_R, System.Math.Min(_G, _B));
        float max = System.Math.Max(_R, System.Math.Max(_G, _B));
        float delta = max - min;
        // Value is the largest component and saturation is delta/max. Grey colors (delta 0) get
        // hue and saturation 0.
        _V = max;
        if (delta == 0)
        {
            _H = 0;
            _S = 0;
        }
        else
        {
            _S = delta / max;
            float dR = (((max - _R) / 6f) + (delta / 2f)) / delta;
            float dG = (((max - _G) / 6f) + (delta / 2f)) / delta;
            float dB = (((max - _B) / 6f) + (delta / 2f)) / delta;
            // Example with r=1, g=0.5, b=0: max=1 and delta=1, so dR=0.5, dG≈0.583 and dB≈0.667. R
            // is the max, so H=dB−dG≈0.083, which is 30° of the hue circle.
            if (_R == max) _H = dB - dG;
            else if (_G == max) _H = (1.0f / 3.0f) + dR - dB;
            else if (_B == max) _H = (2.0f / 3.0f) + dG - dR;
            // Wraps hue back into 0 to 1 after the offsets.
            if (_H < 0) _H += 1.0f;
            if (_H > 1) _H -= 1.0f;
        }
        isHSVValid = true;
    }

    /// <summary>
    /// Convert HSV to RGB color space
    /// </summary>
    private void ToRGB()
    {
        if (_S == 0)
        {
            _R = _V;
            _G = _V;
            _B = _V;
        }
        else
        {
            // Splits the hue circle into six sectors. A hue of exactly 1 maps to sector 0, the
            // same as hue 0.
            float fH = _H * 6;
            if (fH == 6) fH = 0;
            int iH = (int)System.Math.Floor(fH);
            // v1 is the lowest channel, v2 the falling one and v3 the rising one within the
            // sector.
            float v1 = _V * (1 - _S);
            float v2 = _V * (1 - _S * (fH - iH));
            float v3 = _V * (1 - _S * (1 - (fH - iH)));

            switch (iH)
            {
                // Example with h≈0.083, s=1, v=1: fH=0.5 and iH=0, so v1=0 and v3=0.5. That gives
                // R=1, G=0.5, B=0, the inverse of the ToHSV example.
                case 0:
                    _R = _V;
                    _G = v3;
                    _B = v1;
                    break;
                case 1:
                    _R = v2;
                    _G = _V;
                    _B = v1;
                    break;
                case 2:
                    _R = v1;
                    _G = _V;
                    _B = v3;
                    break;
                case 3:
                    _R = v1;
                    _G = v2;
                    _B = _V;
                    break;
                case 4:
                    _R = v3;
                    _G = v1;
                    _B = _V;
                    break;
                // Covers sector 5 (magenta to red).
                default:
                    _R = _V;
                    _G = v1;
                    _B = v2;
                    break;
            }
        }
        isRGBValid = true;
    }
}
