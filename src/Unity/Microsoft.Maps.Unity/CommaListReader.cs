/*
 * Splits a string on commas and hands the pieces out one at a time, trimmed, through a cursor that
 * only moves forward. The Try methods return false when the entries run out or a number fails to
 * parse, and the plain Read methods throw instead. Numbers are parsed with the invariant culture,
 * so '.' is always the decimal mark. A caller expecting a fixed number of fields can read them and
 * then call EnsureAtEnd to reject any surplus.
 */
using System;
using System.Globalization;

internal class CommaListReader
{
    public const char Separator = ',';
    private const NumberStyles NumberStyle = NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowThousands | NumberStyles.AllowTrailingWhite;
    private readonly string[] entries;
    /// <summary>
    /// Index of the next unread entry; it only ever increases.
    /// </summary>
    private int position;
    public CommaListReader(string source)
    {
        if (source == null)
        {
            throw new ArgumentNullException("source");
        }
        // Split keeps empty pieces, so an empty source yields one empty entry and "1,,2" yields
        // three with an empty middle one.
        entries = source.Split(new char[] { ',' });
    }
    public bool TryReadString(out string value)
    {
        if (entries.Length <= position)
        {
            value = string.Empty;
            return false;
        }
        // Each call consumes one entry, and Trim strips surrounding whitespace, so " 3.5 " is
        // returned as "3.5".
        value = entries[position++].Trim();
        return true;
    }
    public string ReadString()
    {
        string value;
        if (!TryReadString(out value))
        {
            throw new InvalidOperationException("String list does not have enough entries");
        }
        return value;
    }
    public bool TryReadFloat(out float value)
    {
        string text;
        // The entry is consumed even when parsing fails, so a bad field is skipped and value is
        // reset to 0.
        if (TryReadString(out text) && float.TryParse(text, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowThousands | NumberStyles.AllowTrailingWhite, FormatProvider, out value))
        {
            return true;
        }
        value = 0;
        return false;
    }
    public float ReadFloat()
    {
        // An exhausted list throws InvalidOperationException from ReadString before parsing, and a
        // malformed entry throws from float.Parse.
        return float.Parse(ReadString(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowThousands | NumberStyles.AllowTrailingWhite, FormatProvider);
    }
    public bool TryReadDouble(out double value)
    {
        string text;
        if (TryReadString(out text) && double.TryParse(text, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowThousands | NumberStyles.AllowTrailingWhite, FormatProvider, out value))
        {
            return true;
        }
        value = 0;
        return false;
    }
    public double ReadDouble()
    {
        return double.Parse(ReadString(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowThousands | NumberStyles.AllowTrailingWhite, FormatProvider);
    }
    public bool IsAtEnd()
    {
        return entries.Length <= position;
    }
    public void EnsureAtEnd()
    {
        // Any unread entry counts, including the empty one left by a trailing comma, as in "1,2,"
        // which splits into three entries.
        if (entries.Length > position)
        {
            throw new InvalidOperationException("String list has too many entries");
        }
    }
    /// <summary>
    /// Fixing the culture keeps parsing independent of the machine's regional settings.
    /// </summary>
    private static readonly IFormatProvider FormatProvider = CultureInfo.InvariantCulture;
}
