// Stand-in for the HSBColor helper: a colour as hue, saturation, brightness and alpha (each 0..1).
using System;
using UnityEngine;

[Serializable]
public struct HSBColor
{
	public float h;
	public float s;
	public float b;
	public float a;

	public HSBColor(float h, float s, float b, float a)
	{
		this.h = h;
		this.s = s;
		this.b = b;
		this.a = a;
	}

	public static HSBColor FromColor(Color color)
	{
		float max = Math.Max(color.r, Math.Max(color.g, color.b));
		float min = Math.Min(color.r, Math.Min(color.g, color.b));
		float delta = max - min;
		float hue = 0f;
		if (delta > 0f)
		{
			if (max == color.r)
			{
				hue = (color.g - color.b) / delta;
			}
			else if (max == color.g)
			{
				hue = 2f + (color.b - color.r) / delta;
			}
			else
			{
				hue = 4f + (color.r - color.g) / delta;
			}
			hue /= 6f;
			if (hue < 0f)
			{
				hue += 1f;
			}
		}
		return new HSBColor(hue, max > 0f ? delta / max : 0f, max, color.a);
	}

	public Color ToColor()
	{
		float value = Math.Clamp(b, 0f, 1f);
		float saturation = Math.Clamp(s, 0f, 1f);
		float sector = (h - MathF.Floor(h)) * 6f;
		int i = (int)sector % 6;
		float f = sector - MathF.Floor(sector);
		float p = value * (1f - saturation);
		float q = value * (1f - saturation * f);
		float t = value * (1f - saturation * (1f - f));
		switch (i)
		{
			case 0: return new Color(value, t, p, a);
			case 1: return new Color(q, value, p, a);
			case 2: return new Color(p, value, t, a);
			case 3: return new Color(p, q, value, a);
			case 4: return new Color(t, p, value, a);
			default: return new Color(value, p, q, a);
		}
	}
}
