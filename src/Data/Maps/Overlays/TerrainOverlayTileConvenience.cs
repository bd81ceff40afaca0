/*
 * Provides small shared types for overlay code: a fixed-size row-major Grid over a flat array,
 * several color representations with conversions between them, a byte array paired with string
 * tags, and shape and ring containers for polygon point data. Rgba32Color is the hub for color
 * work: 565 colors convert to and from it, float colors convert into it, and float colors also
 * convert to HSLA and back. Rgba32Color packs its channels with red in the lowest byte and alpha
 * in the highest. Its hex text form uses that same order, so the output of ToHexString parses back
 * through TryParse to the same color.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Contains convenience objects to help keep code cleaner.

internal class Grid<T>
{
    /// <summary>
    /// Row-major cell storage of exactly width * height entries; index y * width + x holds cell (x,
    /// y).
    /// </summary>
    private readonly T[] pixels;
    private readonly int width;
    private readonly int height;

    public T[] GetData() { return pixels; }
    public int GetWidth() { return width; }
    public int GetHeight() { return height; }

    /// <summary>Grid</summary>
    /// <param name="width">The number of pixels in the width.</param>
    /// <param name="height">The number of pixels in the height.</param>
    public Grid(int width, int height)
    {
        // Both dimensions must be positive, so a grid always has at least one cell.
        if (width <= 0) { throw new ArgumentOutOfRangeException(nameof(width)); }
        if (height <= 0) { throw new ArgumentOutOfRangeException(nameof(height)); }

        this.width = width;
        this.height = height;
        // Cells start at default(T), for example 0 for numbers or null for references.
        pixels = new T[width * height];
    }

    /// <summary>Grid</summary>
    /// <param name="width">The number of pixels in the width.</param>
    /// <param name="height">The number of pixels in the height.</param>
    /// <param name="data">The values to store in the grid.</param>
    public Grid(int width, int height, T[] data)
    {
        if (width <= 0) { throw new ArgumentOutOfRangeException(nameof(width)); }
        if (height <= 0) { throw new ArgumentOutOfRangeException(nameof(height)); }

        if (data == null) { throw new ArgumentNullException(nameof(data)); }
        // For example, width 3 and height 2 require exactly 6 entries.
        if (data.Length != width * height) { throw new ArgumentException($"Length must equal {nameof(width)} * {nameof(height)}", nameof(data)); }

        // The caller's array is kept, not copied, so later writes through it show up in Get and
        // writes through Set show up in it; GetData returns this same array.
        this.pixels = data;
        this.width = width;
        this.height = height;
    }

    public Grid(int width, int height, T value)
    {
        if (width <= 0) { throw new ArgumentOutOfRangeException(nameof(width)); }
        if (height <= 0) { throw new ArgumentOutOfRangeException(nameof(height)); }

        this.width = width;
        this.height = height;
        int length = width * height;
        this.pixels = new T[length];

        // Fills every cell with the same value; for a reference type T all cells share that one
        // instance.
        for (int i = 0; i < length; i++)
        {
            GetData()[i] = value;
        }
    }

    /// <summary>ToIndex</summary>
    /// <returns>
    /// Returns the index into the 1D array for an x and y position.
    /// </returns>
    /// <param name="x">X Value.</param>
    /// <param name="y">Y Value.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int ToIndex(int x, int y)
    {
        // Example: width 4, x 2, y 1 gives 1 * 4 + 2 = 6. Coordinates are not checked against
        // width and height, so x must stay in 0..width-1 for the result to name the intended cell;
        // an index outside the array makes Get and Set throw IndexOutOfRangeException.
        return (y * GetWidth()) + x;
    }

    /// <summary>Get</summary>
    /// <returns>Returns the value at an x and y position.</returns>
    /// <param name="x">X Value.</param>
    /// <param name="y">Y Value.</param> 
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public T Get(int x, int y)
    {
        return GetData()[ToIndex(x, y)];
    }
    
    /// <summary>Set</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Set(int x, int y, T pixel)
    {
        GetData()[ToIndex(x, y)] = pixel;
    }
}

/// <summary>Color</summary>
internal struct Rgb565Color2 : IEquatable<Rgb565Color2>
{
    /// <summary>
    /// Packed 16-bit value: red in bits 11-15, green in bits 5-10, blue in bits 0-4.
    /// </summary>
    private readonly ushort value;

    /// <summary>
    /// Arguments are already channel values in 565 ranges (blue and red 0..31, green 0..63); higher
    /// bits are masked off, so red 33 is stored as 1.
    /// </summary>
    public static Rgb565Color2 FromRgb565(byte b, byte g, byte r)
    {
        return new Rgb565Color2((ushort)((r & 0b_11111) << 11 | (g & 0b_111111) << 5 | b & 0b_11111));
    }

    public static Rgb565Color2 FromRgb8(byte b, byte g, byte r)
    {
        // Scales 8-bit channels down with an integer multiply, add and shift; tracing 255 gives
        // (255 * 249 + 1014) >> 11 = 31 for red and blue and (255 * 253 + 505) >> 10 = 63 for
        // green, while 0 stays 0. The masks keep each channel inside its bit field before
        // shifting.
        return new Rgb565Color2((ushort)((((r * 249 + 1014) >> 11) & 0x1F) << 11 |
                                     (((g * 253 + 505) >> 10) & 0x3F) << 5 |
                                     ((b * 249 + 1014) >> 11) & 0x1F));
    }

    public Rgb565Color2(ushort value)
    {
        this.value = value;
    }

    public byte GetBlue() { return (byte)(value & 0b_11111); }
    public byte GetGreen() { return (byte)((value >> 5) & 0b_111111); }
    public byte GetRed() { return (byte)((value >> 11) & 0b_11111); }
    public ushort GetPacked() { return value; }
    
    public Rgba32Color ToRgba32()
    {
        // Scales back up with integer division, so full channels map to 255 but middle values
        // truncate: green 32 gives 32 * 255 / 63 = 129. Alpha is always opaque.
        return new Rgba32Color(GetRed() * 255 / 0x1f, GetGreen() * 255 / 0x3f, GetBlue() * 255 / 0x1f, 255);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(Rgb565Color2 other)
    {
        // Equality, hashing and both operators all use the packed value, so they agree with each
        // other.
        return GetPacked() == other.GetPacked();
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override bool Equals(object obj)
    {
        return obj is Rgb565Color2 && Equals((Rgb565Color2)obj);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode()
    {
        return GetPacked().GetHashCode();
    }
    
    public static bool operator ==(Rgb565Color2 left, Rgb565Color2 right)
    {
        return left.GetPacked() == right.GetPacked();
    }
    
    public static bool operator !=(Rgb565Color2 left, Rgb565Color2 right)
    {
        return left.GetPacked() != right.GetPacked();
    }

    public override string ToString()
    {
        return $"{{B={GetBlue()},G={GetGreen()},R={GetRed()}}}";
    }
}

[StructLayout(LayoutKind.Explicit, Pack = 1)]
internal struct Rgb888Color : IEquatable<Rgb888Color>
{
    /// <summary>
    /// Explicit offsets place the channels in r, g, b byte order in memory.
    /// </summary>
    [FieldOffset(0)]
    private readonly byte r;
    [FieldOffset(1)]
    private readonly byte g;
    [FieldOffset(2)]
    private readonly byte b;

    public Rgb888Color(byte r, byte g, byte b)
    {
        this.r = r;
        this.g = g;
        this.b = b;
    }

    public Rgb888Color(Rgba32Color color)
    {
        r = color.GetRed();
        g = color.GetGreen();
        b = color.GetBlue();
    }

    public byte GetRed() { return r; }
    public byte GetGreen() { return g; }
    public byte GetBlue() { return b; }
    /// <summary>
    /// Red is the low byte and blue fills bits 16-23, matching the lower three bytes of
    /// Rgba32Color.GetPacked.
    /// </summary>
    public uint GetPacked() { return (uint)((b << 16) | (g << 8) | r); }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(Rgb888Color other)
    {
        // Field-wise comparison gives the same result as comparing GetPacked, which the operators
        // use, since packing three bytes loses nothing.
        return r == other.r && g == other.g && b == other.b;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override bool Equals(object obj)
    {
        return obj is Rgb888Color && Equals((Rgb888Color)obj);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode()
    {
        return GetPacked().GetHashCode();
    }

    public static bool operator ==(Rgb888Color left, Rgb888Color right)
    {
        return left.GetPacked() == right.GetPacked();
    }

    public static bool operator !=(Rgb888Color left, Rgb888Color right)
    {
        return left.GetPacked() != right.GetPacked();
    }

    public override string ToString()
    {
        return $"{{B={GetRed()},G={GetGreen()},R={GetBlue()}}}";
    }
}

[StructLayout(LayoutKind.Explicit, Pack = 1)]
internal struct Rgba32Color : IEquatable<Rgba32Color>
{
    /// <summary>
    /// Byte offsets r, g, b, a; GetPacked uses the same order from least to most significant byte.
    /// </summary>
    [FieldOffset(0)]
    private readonly byte r;
    [FieldOffset(1)]
    private readonly byte g;
    [FieldOffset(2)]
    private readonly byte b;
    [FieldOffset(3)]
    private readonly byte a;

    public Rgba32Color(byte r, byte g, byte b, byte a = 255)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public Rgba32Color(Rgba32Color color, byte alpha)
    {
        this.r = color.r;
        this.g = color.g;
        this.b = color.b;
        this.a = alpha;
    }

    /// <summary>
    /// Inverse of GetPacked: the lowest byte becomes red and the highest alpha, so 0x80FF0000 gives
    /// r 0, g 0, b 255, a 128.
    /// </summary>
    public Rgba32Color(uint rgba)
    {
        this.r = (byte)(rgba & 0xff);
        this.g = (byte)((rgba >> 8) & 0xff);
        this.b = (byte)((rgba >> 16) & 0xff);
        this.a = (byte)((rgba >> 24) & 0xff);
    }

    /// <summary>
    /// Clamps each int to 0..255 before narrowing, so 300 becomes 255 and -5 becomes 0 instead of
    /// wrapping.
    /// </summary>
    public Rgba32Color(int r, int g, int b, int a = 255) : this((byte)Math.Max(0, Math.Min(255, r)), (byte)Math.Max(0, Math.Min(255, g)), (byte)Math.Max(0, Math.Min(255, b)), (byte)Math.Max(0, Math.Min(255, a)))
    {
    }

    /// <summary>
    /// Scales 0..1 floats to 0..255 with Math.Round, whose default rounds halves to even: 0.5 gives
    /// 127.5 and then 128. Values outside 0..1 are clamped by the int overload, so 1.2 gives 306
    /// and then 255.
    /// </summary>
    public Rgba32Color(float r, float g, float b, float a = 1.0f) : this((int)Math.Round(r * 255.0f), (int)Math.Round(g * 255.0f), (int)Math.Round(b * 255.0f), (int)Math.Round(a * 255.0f))
    {

    }

    public byte GetRed() { return r; }
    public byte GetGreen() { return g; }
    public byte GetBlue() { return b; }
    public byte GetAlpha() { return a; }
    public uint GetPacked() { return (uint)((a << 24) | (b << 16) | (g << 8) | r); }
    /// <summary>
    /// Shifts by 8 bits per channel number, so channel value 0 reads red and 3 reads alpha under
    /// the packed layout.
    /// </summary>
    public byte GetChannel(ColorChannel channel) { return (byte)((GetPacked() >> ((int)channel * 8)) & 0xff); }

    public Rgb565Color2 ToRgb565()
    {
        return Rgb565Color2.FromRgb8(b, g, r);
    }

    /// <summary>
    /// The three From helpers take alpha first and blue before red, then reorder the arguments for
    /// the constructor; each one picks the byte, float or int overload, and the float and int forms
    /// scale and clamp as those constructors do.
    /// </summary>
    public static Rgba32Color FromAbgr(byte alpha, byte blue, byte green, byte red)
    {
        return new Rgba32Color(red, green, blue, alpha);
    }

    public static Rgba32Color FromAbgrFloats(float alpha, float blue, float green, float red)
    {
        return new Rgba32Color(red, green, blue, alpha);
    }

    public static Rgba32Color FromAbgrInts(int alpha, int blue, int green, int red)
    {
        return new Rgba32Color(red, green, blue, alpha);
    }

    public string ToHexString()
    {
        // Writes alpha, blue, green, red from most to least significant, omitting alpha when it is
        // 255: opaque red gives #0000FF, while red with alpha 128 gives #800000FF.
        return $"#{(a != 255 ? $"{a:X2}" : string.Empty)}{b:X2}{g:X2}{r:X2}";
    }

    public static Rgba32Color Parse(string rgbaString)
    {
        // Example: "#FF5733"

        if (rgbaString == null)
        {
            throw new ArgumentNullException(nameof(rgbaString));
        }

        // A single token is taken as hex; two or more space-separated tokens are floats in blue,
        // green, red, alpha order. An empty string also yields one token, fails as hex and throws
        // FormatException.
        string[] split = rgbaString.Split(' ');

        if (split.Length == 1)
        {
            // Assume hex like: #FF5733

            if (TryParse(rgbaString, out Rgba32Color color))
            {
                return color;
            }

            throw new FormatException(rgbaString);
        }

        // Invariant culture means '.' is always the decimal separator. Missing later channels
        // default to 0 and alpha to 1, so "0.5 0 1" gives blue 0.5, green 0, red 1 and opaque
        // alpha.
        float b = split.Length > 0 ? float.Parse(split[0], System.Globalization.CultureInfo.InvariantCulture) : 0;
        float g = split.Length > 1 ? float.Parse(split[1], System.Globalization.CultureInfo.InvariantCulture) : 0;
        float r = split.Length > 2 ? float.Parse(split[2], System.Globalization.CultureInfo.InvariantCulture) : 0;
        float a = split.Length > 3 ? float.Parse(split[3], System.Globalization.CultureInfo.InvariantCulture) : 1;

        // The float constructor scales and clamps, so that example yields r 255, g 0, b 128, a
        // 255.
        return new Rgba32Color(r, g, b, a);
    }

    public static bool TryParse(string text, out Rgba32Color color)
    {
        if (!string.IsNullOrWhiteSpace(text))
        {
            // Strips one leading '#' or lowercase "0x" before reading the rest as a hexadecimal
            // uint.
            if (text[0] == '#')
            {
                text = text.Substring(1, text.Length - 1);
            }
            else if (text.StartsWith("0x", StringComparison.Ordinal))
            {
                text = text.Substring(2, text.Length - 2);
            }

            // Digits are read in the GetPacked order AABBGGRR: "#FF5733" becomes red 0x33, green
            // 0x57, blue 0xFF. Text whose value exceeds 0xFFFFFFFF returns false.
            if (uint.TryParse(text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out uint val))
            {
                color = new Rgba32Color(val);
                // Six or fewer digits leave the top byte 0, so alpha is forced to 255; eight
                // digits keep the parsed alpha, so "80FF0000" gives alpha 128.
                if (text.Length <= 6)
                {
                    color = FromAbgr(255, color.GetBlue(), color.GetGreen(), color.GetRed());
                }
                return true;
            }
        }

        color = default(Rgba32Color);
        return false;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(Rgba32Color other)
    {
        return GetPacked() == other.GetPacked();
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override bool Equals(object obj)
    {
        return obj is Rgba32Color && Equals((Rgba32Color)obj);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode()
    {
        return GetPacked().GetHashCode();
    }
    
    public static bool operator ==(Rgba32Color left, Rgba32Color right)
    {
        return left.GetPacked() == right.GetPacked();
    }
    
    public static bool operator !=(Rgba32Color left, Rgba32Color right)
    {
        return left.GetPacked() != right.GetPacked();
    }

    public override string ToString()
    {
        return $"{{B={GetRed()},G={GetGreen()},R={GetBlue()},A={GetAlpha()}}}";
    }
}

internal struct RgbaFloatColor : IEquatable<RgbaFloatColor>
{
    /// <summary>
    /// Channels are stored as given with no range check; clamping to 0..255 happens only in
    /// ToRgba32, through the float constructor.
    /// </summary>
    private readonly float a;
    private readonly float r;
    private readonly float g;
    private readonly float b;

    public RgbaFloatColor(float r, float g, float b, float a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public readonly float GetAlpha() { return a; }
    public readonly float GetRed() { return r; }
    public readonly float GetGreen() { return g; }
    public readonly float GetBlue() { return b; }

    public static RgbaFloatColor Create(float r, float g, float b, float a)
    {
        return new RgbaFloatColor(r, g, b, a);
    }

    /// <summary>
    /// Compares each channel exactly, with no tolerance.
    /// </summary>
    public bool Equals(RgbaFloatColor other)
    {
        return GetRed() == other.GetRed() && GetGreen() == other.GetGreen() && GetBlue() == other.GetBlue() && GetAlpha() == other.GetAlpha();
    }

    public Rgba32Color ToRgba32()
    {
        return Rgba32Color.FromAbgrFloats(GetAlpha(), GetBlue(), GetGreen(), GetRed());
    }

    public HslaColor ToHsla()
    {
        return HslaColor.FromAlphaRgbDoubles(GetAlpha(), GetRed(), GetGreen(), GetBlue());
    }

    public override bool Equals(object obj)
    {
        return obj is RgbaFloatColor && Equals((RgbaFloatColor)obj);
    }

    public override int GetHashCode()
    {
        return GetRed().GetHashCode() ^ GetGreen().GetHashCode() ^ GetBlue().GetHashCode() ^ GetAlpha().GetHashCode();
    }

    public override string ToString()
    {
        // The text form goes through byte rounding, so colors that differ by less than one step in
        // 255 can print the same.
        return ToRgba32().ToHexString();
    }

    public static bool operator ==(RgbaFloatColor left, RgbaFloatColor right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(RgbaFloatColor left, RgbaFloatColor right)
    {
        return !left.Equals(right);
    }
}

internal struct HslaColor : IEquatable<HslaColor>
{
    /// <summary>
    /// Hue is in degrees, 0..360 from FromRgbDoubles; saturation, lightness and alpha are in 0..1
    /// for inputs in that range. The setters store values unchecked.
    /// </summary>
    private double h;
    private double s;
    private double l;
    private double a;

    /// <summary>Gets the hue.</summary>
    public readonly double GetHue() { return h; }
    /// <summary>Sets the hue.</summary>
    public void SetHue(double value) { h = value; }
    /// <summary>Gets the saturation.</summary>
    public readonly double GetSaturation() { return s; }
    /// <summary>Sets the saturation.</summary>
    public void SetSaturation(double value) { s = value; }
    /// <summary>Gets the lightness.</summary>
    public readonly double GetLightness() { return l; }
    /// <summary>Sets the lightness.</summary>
    public void SetLightness(double value) { l = value; }
    /// <summary>Gets the alpha.</summary>
    public readonly double GetAlpha() { return a; }
    /// <summary>Sets the alpha.</summary>
    public void SetAlpha(double value) { a = value; }

    public HslaColor(double h, double s, double l, double a)
    {
        this.h = h;
        this.s = s;
        this.l = l;
        this.a = a;
    }

    /// <summary>
    /// Maps a byte to 0..1, so 255 gives 1.0 and 51 gives 0.2.
    /// </summary>
    private static double IntToDouble(byte i) { return i / 255.0; }

    public static HslaColor FromRgbaFloat(RgbaFloatColor rgba)
    {
        return FromAlphaRgbDoubles(rgba.GetAlpha(), rgba.GetRed(), rgba.GetGreen(), rgba.GetBlue());
    }

    /// <summary>Converts to hsl from rgb.</summary>
    /// <returns>
    /// The hsl.
    /// </returns>
    /// <param name="ai">The Alpha component (0..255).</param>
    /// <param name="ri">The Red component (0..255).</param>
    /// <param name="gi">The Green component (0..255).</param>
    /// <param name="bi">The Blue component (0..255).</param>
    public static HslaColor FromRgba32(byte ai, byte ri, byte gi, byte bi)
    {
        // FromRgbBytes sets alpha to 1, so it is overwritten afterwards with the converted byte
        // alpha.
        HslaColor color = FromRgbBytes(ri, gi, bi);
        color.SetAlpha(IntToDouble(ai));
        return color;
    }

    public static HslaColor FromAlphaRgbDoubles(double ab, double rb, double gb, double bb)
    {
        HslaColor color = FromRgbDoubles(rb, gb, bb);
        color.SetAlpha(ab);
        return color;
    }

    public static HslaColor FromRgbBytes(byte ri, byte gi, byte bi)
    {
        return FromRgbDoubles(IntToDouble(ri), IntToDouble(gi), IntToDouble(bi));
    }

    /// <summary>Converts to hsl from rgb.</summary>
    /// <returns>
    /// The hsl.
    /// </returns>
    /// <param name="rb">The Red component (0.0..1.0).</param>
    /// <param name="gb">The Green component (0.0..1.0).</param>
    /// <param name="bb">The Blue component (0.0..1.0).</param>
    public static HslaColor FromRgbDoubles(double rb, double gb, double bb)
    {
        HslaColor hsl;
        hsl = default(HslaColor);

        hsl.SetAlpha(1.0);

        // Hue depends on which channel is largest; ties fall to the first matching branch, red
        // before green before blue.
        double max = Math.Max(bb, Math.Max(rb, gb));
        double min = Math.Min(bb, Math.Min(rb, gb));

        // Gray input has no defined hue, so 0 is used.
        if (max == min)
        {
            hsl.SetHue(0.0);
        }
        else if(max == rb && gb >= bb)
        {
            hsl.SetHue(60.0 * ((gb - bb) / (max - min)));
        }
        else if(max == rb && gb < bb)
        {
            // Adding 360 keeps hue non-negative when blue exceeds green under a red maximum: (1,
            // 0, 0.5) gives 60 * -0.5 + 360 = 330.
            hsl.SetHue(60.0 * ((gb - bb) / (max - min)) + 360.0);
        }
        else if(max == gb)
        {
            // Example (0, 1, 0): 60 * 0 + 120 = 120; pure blue gives 240 the same way.
            hsl.SetHue(60.0 * ((bb - rb) / (max - min)) + 120.0);
        }
        else if(max == bb)
        {
            hsl.SetHue(60.0 * ((rb - gb) / (max - min)) + 240.0);
        }

        // Lightness is the midpoint of the extremes, for example 0.5 for pure red.
        hsl.SetLightness(0.5 * (max + min));

        // Saturation divides the range by the distance to the nearer lightness end; for pure red,
        // l = 0.5 gives 1 / (2 * 0.5) = 1. The max == min branch comes first, so neither divisor
        // is zero for black or white.
        if (max == min)
        {
            hsl.SetSaturation(0.0);
        }
        else if (hsl.GetLightness() <= 0.5)
        {
            hsl.SetSaturation((max - min) / (2.0 * hsl.GetLightness()));
        }
        else if (hsl.GetLightness() > 0.5)
        {
            hsl.SetSaturation((max - min) / (2.0 - (2.0 * hsl.GetLightness())));
        }

        return hsl;
    }

    /// <summary>Lightens.</summary>
    /// <returns>The lightened.</returns>
    /// <param name="percent">Percent.</param>
    public HslaColor AdjustLightness(double percent)
    {
        HslaColor l = default(HslaColor);
        l.SetAlpha(GetAlpha());
        l.SetHue(GetHue());
        l.SetSaturation(GetSaturation());
        // Adds the argument as an absolute lightness amount and clamps to 0..1: 0.5 with 0.1 gives
        // 0.6, and 0.95 with 0.1 gives 1.0.
        l.SetLightness(Math.Min(Math.Max(GetLightness() + percent, 0.0), 1.0));
        return l;
    }

    /// <summary>Darkens.</summary>
    /// <returns>The darkened.</returns>
    /// <param name="percent">Percent.</param>
    public HslaColor DarkenBy(double percent)
    {
        // Negates and delegates, so lightness stops at 0.
        return AdjustLightness(-percent);
    }

    /// <summary>Converts to rgb from hue.</summary>
    /// <returns>
    /// The rgb from hue.
    /// </returns>
    /// <param name="p">P.</param>
    /// <param name="q">Q.</param>
    /// <param name="h">The hue.</param>
    private static double HSLHue(double p, double q, double h)
    {
        // A single wrap brings h into 0..1 only when it starts within -1..2, which holds for hue
        // 0..360 shifted by plus or minus 1/3.
        if (h < 0.0)
        {
            h += 1.0;
        }
        else if (h > 1.0)
        {
            h -= 1.0;
        }

        // Piecewise ramp: rises from p to q over the first sixth, holds q until one half, falls
        // back to p by two thirds, then stays at p.
        if (h < 1.0 / 6.0)
        {
            return p + ((q - p) * 6.0 * h);
        }

        if (h < 0.5)
        {
            return q;
        }

        if (h < 2.0 / 3.0)
        {
            return p + ((q - p) * 6.0 * (2.0 / 3.0 - h));
        }

        return p;
    }

    /// <summary>Converts to rgb from hsl.</summary>
    /// <returns>
    /// The rgb from hsl.
    /// </returns>
    public RgbaFloatColor ToRgbaFloat()
    {
        double c;

        // c is the upper bound of the channel values and p the lower, mirrored around lightness:
        // for l 0.5 and s 1, c is 1 and p is 0.
        if (GetLightness() < 0.5)
        {
            c = GetLightness() * (1.0 + GetSaturation());
        }
        else
        {
            c = GetLightness() + GetSaturation() - (GetLightness() * GetSaturation());
        }

        double p = 2.0 * GetLightness() - c;
        double h2 = (GetHue() / 360.0);

        // Red reads one third of the hue circle ahead and blue one third behind; hue 0, s 1, l 0.5
        // gives r = 1 (h 1/3), g = 0 and b = 0 (h wraps to 2/3), so the result is pure red.
        double r = HSLHue(p, c, h2 + 1.0 / 3.0);
        double g = HSLHue(p, c, h2);
        double b = HSLHue(p, c, h2 - 1.0 / 3.0);

        return new RgbaFloatColor((float)r, (float)g, (float)b, (float)GetAlpha());
    }
    
    public bool Equals(HslaColor other)
    {
        return GetHue() == other.GetHue() && GetSaturation() == other.GetSaturation() && GetLightness() == other.GetLightness() && GetAlpha() == other.GetAlpha();
    }
    
    public override bool Equals(object obj)
    {
        return obj is HslaColor && Equals((HslaColor)obj);
    }

    public override int GetHashCode()
    {
        return GetHue().GetHashCode() ^ GetSaturation().GetHashCode() ^ GetLightness().GetHashCode() ^ GetAlpha().GetHashCode();
    }

    public override string ToString()
    {
        return $"H={GetHue()},S={GetSaturation()},L={GetLightness()},A={GetAlpha()}";
    }
    
    public static bool operator ==(HslaColor left, HslaColor right)
    {
        return left.Equals(right);
    }
    
    public static bool operator !=(HslaColor left, HslaColor right)
    {
        return !left.Equals(right);
    }
}

internal static class NamedColors {
    /// <summary>
    /// Built with the int constructor, with full alpha for every color except Transparent, whose
    /// four channels are all 0.
    /// </summary>
    public static readonly Rgba32Color Black = new Rgba32Color(0, 0, 0, 255);
    public static readonly Rgba32Color Blue = new Rgba32Color(0, 0, 255, 255);
    public static readonly Rgba32Color Green = new Rgba32Color(0, 255, 0, 255);
    public static readonly Rgba32Color Red = new Rgba32Color(255, 0, 0, 255);
    public static readonly Rgba32Color Magenta = new Rgba32Color(255, 0, 255, 255);
    public static readonly Rgba32Color White = new Rgba32Color(255, 255, 255, 255);
    public static readonly Rgba32Color Transparent = new Rgba32Color(0, 0, 0, 0);
}

internal struct TaggedBytes : IEquatable<TaggedBytes>
{
    /// <summary>
    /// The array and list are held by reference as passed; nothing is copied.
    /// </summary>
    private readonly byte[] bytes;
    private readonly IReadOnlyList<string> tags;

    public readonly byte[] GetBytes() { return bytes; }

    public readonly IReadOnlyList<string> GetTags() { return tags; }

    public TaggedBytes(byte[] bytes, IReadOnlyList<string> tags)
    {
        this.bytes = bytes;
        this.tags = tags;
    }

    public bool Equals(TaggedBytes other)
    {
        // The default comparers compare the array by reference, not by contents, and the list by
        // its own Equals, so two instances with equal bytes in different arrays are unequal. Two
        // nulls compare equal.
        return EqualityComparer<IReadOnlyList<string>>.Default.Equals(GetTags(), other.GetTags()) && EqualityComparer<byte[]>.Default.Equals(GetBytes(), other.GetBytes());
    }

    public override bool Equals(object obj)
    {
        return obj is TaggedBytes && Equals((TaggedBytes)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            int hashCode = -115187377;
            // Combines the hashes from the same two comparers, keeping GetHashCode consistent with
            // Equals; unchecked lets the multiplication wrap.
            hashCode = hashCode * -1521134295 + EqualityComparer<IReadOnlyList<string>>.Default.GetHashCode(GetTags());
            hashCode = hashCode * -1521134295 + EqualityComparer<byte[]>.Default.GetHashCode(GetBytes());
            return hashCode;
        }
    }

    public static bool operator ==(TaggedBytes left, TaggedBytes right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(TaggedBytes left, TaggedBytes right)
    {
        return !(left == right);
    }
}

internal class Shape
{
    /// <summary>
    /// Bounds and outer ring stay at their defaults until set; the outer ring is held apart from
    /// the rings list, and AddRings does not touch it.
    /// </summary>
    private Vector2D boundsInternal;
    private Ring outerRingInternal;
    private List<Ring> ringsInternal;

    public Vector2D GetBounds() { return boundsInternal; }
    public void SetBounds(Vector2D value) { boundsInternal = value; }
    public Ring GetOuterRing() { return outerRingInternal; }
    public void SetOuterRing(Ring value) { outerRingInternal = value; }
    /// <summary>
    /// Returns the live list, so changes made by callers apply to the shape directly.
    /// </summary>
    public List<Ring> GetRings() { return ringsInternal; }
    private void SetRings(List<Ring> value) { ringsInternal = value; }

    public Shape()
    {
        InitializeRings();
    }

    /// <summary>
    /// Appends in the collection's enumeration order, keeping existing rings and any duplicates.
    /// </summary>
    public void AddRings(ICollection<Ring> polygons)
    {
        if (polygons == null)
        {
            throw new ArgumentNullException(nameof(polygons));
        }

        foreach (Ring ring in polygons)
        {
            GetRings().Add(ring);
        }
    }

    /// <summary>
    /// Replaces the list with a new empty one and drops earlier rings; a list obtained earlier from
    /// GetRings keeps its old contents and no longer belongs to the shape.
    /// </summary>
    public void InitializeRings()
    {
        SetRings(new List<Ring>());
    }
}

internal class Ring
{
    /// <summary>
    /// Points may be null until SetPoints is called; the list passed in is kept as is.
    /// </summary>
    private List<Vector2F> pointsInternal;
    private int ringIdInternal;

    public List<Vector2F> GetPoints() { return pointsInternal; }
    public void SetPoints(List<Vector2F> value) { pointsInternal = value; }

    public int GetRingId() { return ringIdInternal; }
    public void SetRingId(int value) { ringIdInternal = value; }

    /// <summary>
    /// Returns 0 when no point list is set, so callers need not check for null first.
    /// </summary>
    public int CountPoints() { return GetPoints() != null ? GetPoints().Count : 0; }
}
