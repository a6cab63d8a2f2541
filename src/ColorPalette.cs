/*
 * Holds one shared palette: a 64-by-4 texture whose cached pixel array all methods edit in place,
 * one row of 64 colors per index, reached as column + 64 * row. Effect methods blend, shift or
 * cycle a row, or rebuild rows from row 0; Apply uploads the array and publishes it to shaders, so
 * edits show only after it runs. Save and Reset snapshot and restore the whole array. When Effects
 * is false most effects return at once, while the multi-row ones copy row 0 into the rows they
 * would fill.
 */
using UnityEngine;

public class ColorPalette : MonoBehaviour {
	
	public const int COLS = 64;
	public const int ROWS = 4;
	/// <summary>
	/// Save and Reset copy exactly this many entries.
	/// </summary>
	public const int TOTAL = COLS * ROWS;
	public Color[] colors;

	/// <summary>
	/// Static switch read by every effect method; off means effects are skipped or reduced to
	/// copying row 0.
	/// </summary>
	public static bool Effects = true;
	static Texture2D palette;
	static Texture2D Palette {
		get {
			if (palette == null) {
				// Created on first access; bilinear filtering blends between neighboring entries
				// when sampled.
				palette = new Texture2D(COLS,ROWS,TextureFormat.RGBA32,false);
				palette.filterMode = FilterMode.Bilinear;
			}
			return palette;
		}
	}
	static Color[] pixels;
	static Color[] Pixels {
		get {
			if (pixels == null) {
				// Read from the texture once; after that, edits live only in this array until
				// Apply.
				pixels = Palette.GetPixels();
			}
			return pixels;
		}
	}
	static Color[] Saved;
	/// <summary>
	/// Copies the full array so Reset can restore it; Reset needs a prior Save.
	/// </summary>
	public static void Save() {
		Saved = new Color[TOTAL];
		for (int i = 0; i < TOTAL; i++) {
			Saved[i] = Pixels[i];
		}
	}
	public static void Reset() {
		for (int i = 0; i < TOTAL; i++) {
			Pixels[i] = Saved[i];
		}
	}
	/// <summary>
	/// Moves row index toward palette b by t; t = 0 leaves it, t = 1 replaces it.
	/// </summary>
	public static void Blend(ColorPalette b, float t, int index) {
		if (!Effects) return;
		for (int i = 0; i < COLS; i++) {
			Pixels[i+COLS*index] = Color.Lerp(Pixels[i + COLS*index],b.colors[i],t);
		}
	}
	/// <summary>
	/// Blends between two pairs by x, current row with b and c with d, then mixes those two results
	/// by y.
	/// </summary>
	public static void Blend2D(ColorPalette b, ColorPalette c, ColorPalette d, float x, float y, int index) {
		if (!Effects) return;
		for (int i = 0; i < COLS; i++) {
			Pixels[i+COLS*index] = Color.Lerp(Color.Lerp(Pixels[i+COLS*index],b.colors[i],x),Color.Lerp(c.colors[i],d.colors[i],x),y);
		}
	}
	public static void SetIndices(int indices) {
		// Passes the used row count as a fraction of 4, e.g. 4 rows gives 0.75.
		Shader.SetGlobalFloat("_Indices", (indices-1)/(float)ROWS);
	}
	/// <summary>
	/// Row 0 is the source; row j takes row 0's hue shifted by rotation*360*j/(indices-1) plus
	/// cycle*360 degrees. With indices = 1 only row 0 is written, turned by the cycle alone.
	/// </summary>
	public static void Rotate(float rotation, float cycle, int indices) {
		if (!Effects) {
			for (int i = 0; i < COLS; i++) {
				Color colori = Pixels[i];
				for (int j = 0; j < indices; j++) {
					Pixels[i+COLS*j] = colori;
				}
			}
			return;
		}
//		full rotation, rather than simple shift, to allow color CYCLING 
		for (int i = 0; i < COLS; i++) {
			Color colori = Pixels[i];
			HUSL.HuslColor hcol = new HUSL.HuslColor(colori);
			float start = hcol.H;
			for (int j = 0; j < indices; j++) {
				// Mathf.Max keeps the divisor at least 1, so a single row gives time 0 instead of
				// dividing by zero.
				float time = j/(float)Mathf.Max(1, indices-1);
				hcol.H = (start + (rotation*360)*time + (cycle*360f)) % 360;
				Pixels[i+COLS*j] = hcol.ToRGB();
			}
		}
	}
	public static void Water(float cycle, float fade, Color water) {
		// fade 0 gives full effect, fade 1 none; shadow is the channel-wise reciprocal of white
		// minus 30% of water, e.g. a water channel of 1 gives 1/0.7 ≈ 1.43, then blended from
		// white by fadea.
		float fadea = Mathf.Clamp01(1f-fade);
		Color shadow = Color.white-water*0.3f;
		shadow.r = 1f / shadow.r;
		shadow.g = 1f / shadow.g;
		shadow.b = 1f / shadow.b;
		shadow = Color.Lerp(Color.white,shadow,fadea);
		Color foam = water;
		foam.r = 1f / foam.r;
		foam.g = 1f / foam.g;
		foam.b = 1f / foam.b;
		foam.a = 1f;

		HUSL.HuslColor wcol = new HUSL.HuslColor(water);
		wcol.H = (wcol.H+cycle*360f)%360;
		water = wcol.ToRGB();
		// Hue of the water color after cycling; each column's wave tint uses it with that pixel's
		// own saturation and lightness.
		float wstart = wcol.H;

		if (!Effects) {
			for (int i = 0; i < COLS; i++) {
				Color colori = Pixels[i];
				for (int j = 0; j < ROWS; j++) {
					Pixels[i+COLS*j] = colori;
				}
			}
			return;
		}

		for (int i = 0; i < COLS; i++) {
			Color colori = Pixels[i];
//			full rotation, rather than simple shift, to allow color CYCLING 
			HUSL.HuslColor color = new HUSL.HuslColor(colori);
			float start = color.H;
			color.H = (start + (cycle*360)) % 360;
			Color res = color.ToRGB();
			Pixels[i] = res;
			color.H = wstart;
			// dist counts from the right end; the listed ranges leave columns 5, 6, 31 to 36, 46
			// to 48 and 58 to 60 without a wave tint in row 2.
			float dist = COLS-1-i;
			if (!((dist >= 3 && dist <= 5) || i == 5 || i == 6 || (dist >= 15 && dist <= 17) || (dist >=27 && dist <= 32))) {
				float mod = -0.25f;
				Color wavecolor = res;
				if (dist >= 36 && dist <= 41)
					wavecolor *= 0.5f;
				// Darkens by 0.25, then stretches contrast by 1.25 about 0.5; columns 22 to 27 are
				// halved first.
				wavecolor = (wavecolor+new Color(mod,mod,mod)-new Color(0.5f,0.5f,0.5f,0f))*1.25f+new Color(0.5f,0.5f,0.5f,0f);
				wavecolor = Color.Lerp(wavecolor, Color.white-(Color.white-wavecolor)*(Color.white-water),0.2f);
				wavecolor = Color.Lerp(wavecolor, color.ToRGB(), 0.5f);
				wavecolor = Color.Lerp(wavecolor, Color.white, 0.15f);
				// Last step fades the whole tint back toward the cycled base as fade rises.
				wavecolor = Color.Lerp(res,wavecolor, fadea);
				Pixels[i+COLS*2] = wavecolor;
			}
			else {
				Pixels[i+COLS*2] = res;
			}
			// Rows 1 and 3 are rows 0 and 2 tinted by shadow.
			for (int j = 0; j < 2; j++) {
				Pixels[i+COLS*(j*2+1)] = Pixels[i+COLS*(j*2)]*shadow;
			}
		}
	}
	public static void RotateSaturated(float rotation, float cycle, int indices) {
		if (!Effects) {
			for (int i = 0; i < COLS; i++) {
				Color colori = Pixels[i];
				for (int j = 0; j < indices; j++) {
					Pixels[i+COLS*j] = colori;
				}
			}
			return;
		}
		for (int i = 0; i < COLS; i++) {
			Color colori = Pixels[i];
			HUSL.HuslColor hcol = new HUSL.HuslColor(colori);
			float start = hcol.H;
			for (int j = 0; j < indices; j++) {
				float time = j/(float)Mathf.Max(1, indices-1);
				hcol.H = (start + (rotation*360)*time + (cycle*360f)) % 360;
				// Same as Rotate, but saturation is forced to 100 in every output row.
				hcol.S = 100f;
				Pixels[i+COLS*j] = hcol.ToRGB();
			}
		}
	}

	public static Color Sample(int offset, int index = 0) {
		// Negative offsets count back from the row end, so -1 reads column 63.
		if (offset < 0)
			offset = COLS + offset;
		return Pixels[offset + COLS*index];
	}

	public static void Set(Color color, int i, int index = 0) {
		Pixels[i + COLS*index] = color;
	}

	public static void Set(ColorPalette p, int index) {
		for (int i = 0; i < COLS; i++) {
			Pixels[i+COLS*index] = p.colors[i];
		}
	}

	public static void Set(Color[] colors, int index) {
		for (int i = 0; i < COLS; i++) {
			Pixels[i+COLS*index] = colors[i];
		}
	}

	public static void Shift(float rotation, int index = 0) {
		if (!Effects) return;

		for (int i = 0; i < COLS; i++) {
			Color colori = Pixels[i+COLS*index];
			HSBColor hcol = new HSBColor(colori);
			hcol.h=(hcol.h+rotation)%1f;
			Pixels[i+COLS*index] = hcol.ToColor();
		}
	}

	public static void Cycle(float rotation, int index) {
		if (!Effects) return;
		int last = COLS-1;
		// Scans left from column 63 to the nearest transparent entry, stopping at column 0; only
		// the columns after it are cycled.
		for (; last > 0; last--) {
			Color colori = Pixels[last+COLS*index];
			if (colori.a == 0)
				break;
		}
		Color[] src = new Color[COLS-(last+1)];
		for (int i = 0; i < src.Length; i++) {
			src[i] = Pixels[i + last+1 + COLS*index];
		}
		int offset = Mathf.FloorToInt(src.Length * Mathf.Clamp01(rotation));
		for (int i = 0; i < src.Length; i++) {
			// rotation picks a shift with blending, e.g. four columns at 0.3 give offset 1, so
			// column i mixes src[i+1] with 20% of src[i+2].
			Pixels[i + last+1 + COLS*index] = Color.Lerp(src[(i+offset)%src.Length],src[(i+offset+1)%src.Length],rotation*src.Length-offset);
		}
	}

	public static void Multiply(Color color, int index = 0) {
		if (!Effects) return;

		for (int i = 0; i < COLS; i++) {
			Pixels[i+COLS*index] *= color;
		}
	}

	public static void Invert() {
		if (!Effects) return;
		for (int i = 0; i < COLS; i++) {
			// Row 0 only; alpha is inverted too, since white's alpha is 1.
			Pixels[i] = Color.white-Pixels[i];
		}
	}

	public static void ColorWipe(Color color, float t, int indices) {
		if (!Effects) {
			for (int i = 0; i < COLS; i++) {
				Color colori = Pixels[i];
				for (int j = 0; j < indices; j++) {
					Pixels[i+COLS*j] = colori;
				}
			}
			return;
		}
		for (int i = 0; i < COLS; i++) {
			Color colori = Pixels[i];
			float l = 0.21f*colori.r + 0.72f*colori.g + 0.07f*colori.b;
			Color sel = new Color(l,l,l)*color;
			sel.a = colori.a;
			for (int j = 0; j < indices; j++) {
				// Row j blends by (t*indices - j)/2, so with 4 rows and t = 0.5 row 0 is fully
				// tinted, row 1 half, rows 2 and 3 not at all.
				Pixels[i+COLS*j] = Color.Lerp(colori,sel,Mathf.Clamp01((t*indices-j)/2));
			}
		}
	}

	public static void Add(Color color, int index = 0) {
		if (!Effects) return;
		for (int i = 0; i < COLS; i++) {
			float alph = Pixels[i+COLS*index].a;
			// Adds the color, clamps each channel to 0..1 and keeps the original alpha.
			Color res = Pixels[i+COLS*index] + color;
			res.r = Mathf.Clamp01(res.r);
			res.g = Mathf.Clamp01(res.g);
			res.b = Mathf.Clamp01(res.b);
			res.a = alph;
			Pixels[i+COLS*index] = res;
		}
	}

	public static void Screen(Color color, int index) {
		if (!Effects) return;
		for (int i = 0; i < COLS; i++) {
			Color before = Pixels[i+COLS*index];
			// Screen blend, which can only brighten; alpha is kept.
			Color res = Color.white-(Color.white-before)*(Color.white-color);
			res.a = before.a;
			Pixels[i+COLS*index] = res;
		}
	}
	
	public static void Colorize(Color color, float t, int index) {
		if (!Effects) return;
		for (int i = 0; i < COLS; i++) {
			Color colori = Pixels[i+COLS*index];
			HSBColor dst = new HSBColor(colori);
			HSBColor src = new HSBColor(color);
			// Only hue moves toward the target's hue; saturation and brightness stay.
			dst.h = Mathf.Lerp(dst.h,src.h,t);
			Pixels[i+COLS*index] = dst.ToColor();
		}
	}
	public static void Desaturate(float t, int index = 0) {
		if (!Effects) return;
		for (int i = 0; i < COLS; i++) {
			Color before = Pixels[i+COLS*index];
			// Luminance with weights 0.21, 0.72, 0.07, also used by ColorWipe and Curve.
			float mono = 0.21f*before.r + 0.72f*before.g + 0.07f*before.b;
			Color end = Color.Lerp(before,new Color(mono,mono,mono),t);
			end.a = before.a;
			Pixels[i+COLS*index] = end;
		}
	}

	public static void Curve(float intensity, float t, int index = 0) {
		if (!Effects) return;
		for (int i = 0; i < COLS; i++) {
			Color colori = Pixels[i+COLS*index];
			float mono = 0.21f*colori.r + 0.72f*colori.g + 0.07f*colori.b;
			mono *= 2;
			// Smooth S-curve on doubled luminance: below the midpoint it squares, above it
			// mirrors, meeting at 0.5; then it maps to the range -1..1 times intensity.
			mono = mono >= 1? 1f - (2f-mono)*(2f-mono)/2f : mono*mono/2f;
			mono = (mono*2-1) * intensity;
			// Adds the curve value to red, green and blue, each scaled by a sine of t offset by a
			// third of a turn, so the tint sweeps through the channels as t goes from 0 to 1.
			colori = new Color(colori.r + mono*((Mathf.Sin(t*Mathf.PI*2) + 1) / 2f), colori.g + mono*((Mathf.Sin(t*Mathf.PI*2+(Mathf.PI*2)/3) + 1) / 2f), colori.b + mono*((Mathf.Sin(t*Mathf.PI*2+(2*Mathf.PI*2)/3) + 1) / 2f), colori.a);
			Pixels[i+COLS*index] = colori;
		}
	}

	public static void DotMul(Color color, float t, int index) {
		if (!Effects) return;
		for (int i = 0; i < COLS; i++) {
			Color colori = Pixels[i+COLS*index];
			Vector3 C0 = new Vector3(colori.r,colori.g,colori.b);
			Vector3 C1 = new Vector3(color.r,color.g,color.b);
			// Cosine between the pixel's and the target's RGB directions, clamped to 0..1; pixels
			// pointing away from the target darken most.
			float dot = Vector3.Dot(C0.normalized,C1.normalized);
			dot = Mathf.Clamp01(dot);
			Pixels[i+COLS*index] = Color.Lerp(colori,colori*dot,t);
		}
	}

	public static void ColorFade(Color color, float t, int index) {
		if (!Effects) return;
		for (int i = 0; i < COLS; i++) {
			Color colori = Pixels[i+COLS*index];
			Pixels[i+COLS*index] = Color.Lerp(colori,color,t);
		}
	}

	public static void Apply() {
		// Uploads the edited array and sets it as the global _PaletteLookup texture.
		Palette.SetPixels(Pixels);
		Palette.Apply();
		Shader.SetGlobalTexture("_PaletteLookup",Palette);
	}
}
