// Stand-in for the outside HSB colour helper (HSBColor): hue, saturation, brightness and alpha, each 0..1.
using System;
using UnityEngine;

[Serializable]
public struct HSBColor
{
    public float h, s, b, a;

    public HSBColor(float h, float s, float b, float a = 1f) { this.h = h; this.s = s; this.b = b; this.a = a; }
    public HSBColor(Color col) { this = FromColor(col); }

    // Hue wraps, so values outside 0..1 (for example after "% 1f" on a negative number) still work.
    public static HSBColor FromColor(Color c)
    {
        Color.RGBToHSV(c, out float h, out float s, out float v);
        return new HSBColor(h, s, v, c.a);
    }
    public static Color ToColor(HSBColor hsb)
    {
        Color c = Color.HSVToRGB(hsb.h, Mathf.Clamp01(hsb.s), Mathf.Clamp01(hsb.b));
        c.a = hsb.a;
        return c;
    }
    public Color ToColor() => ToColor(this);

    public static HSBColor Lerp(HSBColor x, HSBColor y, float t) => new HSBColor(
        Mathf.Lerp(x.h, y.h, t), Mathf.Lerp(x.s, y.s, t), Mathf.Lerp(x.b, y.b, t), Mathf.Lerp(x.a, y.a, t));
    public override string ToString() => FormattableString.Invariant($"H:{h} S:{s} B:{b} A:{a}");
}
