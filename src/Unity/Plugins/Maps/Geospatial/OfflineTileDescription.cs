/*
 * Parses and serializes a text index of tile levels. Each line holds semicolon-separated
 * name=value pairs, and LevelInfo.ParseLine validates them into a level of detail, a format
 * string, a quadkey prefix and top/bottom bounds. LevelIndex.ReadFrom turns every line of a UTF-8
 * stream into one LevelInfo. ToStream writes the levels back through LevelInfo.ToString, joined by
 * newlines, as an ASCII MemoryStream rewound to its start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

internal class LevelInfo
{
    /// <summary>
    /// Upper bound shared by the LOD, Top and Bottom range checks and by the prefix-length check in
    /// ParseLine.
    /// </summary>
    private const sbyte MaxLevelOfDetail = 24;

    private sbyte m_LevelOfDetail;
    private string m_Format;
    private string m_QuadkeyPrefix;
    private sbyte m_Top;
    private sbyte m_Bottom;

    public sbyte LevelOfDetail
    {
        get => m_LevelOfDetail;
        set => m_LevelOfDetail = value;
    }

    public string Format
    {
        get => m_Format;
        set => m_Format = value;
    }

    public string QuadkeyPrefix
    {
        get => m_QuadkeyPrefix;
        set => m_QuadkeyPrefix = value;
    }

    public sbyte Top
    {
        get => m_Top;
        set => m_Top = value;
    }

    public sbyte Bottom
    {
        get => m_Bottom;
        set => m_Bottom = value;
    }

    /// <summary>
    /// Applies one parsed pair, matching names case-sensitively; an unknown name throws
    /// ArgumentOutOfRangeException, so a line with any unrecognized key fails as a whole.
    /// sbyte.Parse throws on non-numbers or values outside -128..127 before the range checks run;
    /// LOD accepts 0..24 while Top and Bottom require 1..24.
    /// </summary>
    private void SetPropertie(string name, string value)
    {
        switch (name)
        {
            case "LOD":
                LevelOfDetail = sbyte.Parse(value, CultureInfo.InvariantCulture);
                if (LevelOfDetail < 0 || LevelOfDetail > MaxLevelOfDetail)
                    throw new InvalidDataException("LevelOfDetail");
                break;

            case "Format":
                Format = value;
                break;

            case "QuadkeyPrefix":
                QuadkeyPrefix = value;
                break;

            case "Top":
                Top = sbyte.Parse(value, CultureInfo.InvariantCulture);
                if (Top < 1 || Top > MaxLevelOfDetail)
                    throw new InvalidDataException("Top");
                break;

            case "Bottom":
                Bottom = sbyte.Parse(value, CultureInfo.InvariantCulture);
                if (Bottom < 1 || Bottom > MaxLevelOfDetail)
                    throw new InvalidDataException("Bottom");
                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(name));
        }
    }

    /// <summary>
    /// Fields not named in the line keep their previous values, so on a fresh LevelInfo they stay 0
    /// or null; an empty line yields no pairs and only sets QuadkeyPrefix to empty.
    /// </summary>
    public void ParseLine(string line)
    {
        if (line == null)
            throw new ArgumentNullException(nameof(line));

        // Split levels config parameters by ';'
        var pairs = line.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var item in pairs)
        {
            // Split parameter name and value by '='. There should be only one such sign in each parameter.
            var keyvalue = item.Split(new[] { '=' }, 2);
            // The split limit of 2 keeps any further '=' inside the value, while an item with no
            // '=' gives a one-element array and indexing [1] throws IndexOutOfRangeException.
            SetPropertie(keyvalue[0], keyvalue[1]);
        }
        // Prefix checks run after all pairs are applied, so key order in the line does not matter.
        // Example: Top=20 with prefix "0123" gives 24 and passes, "01230" gives 25 and throws, and
        // each character must be a digit 0-3.
        if (QuadkeyPrefix == null)
        {
            QuadkeyPrefix = string.Empty;
        }
        else
        {
            if (Top + QuadkeyPrefix.Length > MaxLevelOfDetail)
                throw new InvalidDataException("QuadkeyPrefix length");
            foreach (var q in QuadkeyPrefix)
            {
                if (q < '0' || q > '3')
                    throw new InvalidDataException("QuadkeyPrefix character");
            }
        }
    }

    /// <summary>
    /// Emits the same keys ParseLine accepts; the trailing ';' is dropped by RemoveEmptyEntries on
    /// reparse, and a null Format prints as an empty value that reparses as an empty string.
    /// </summary>
    public override string ToString()
    {
        return string.Format("LOD={0};Format={1};QuadkeyPrefix={2};Top={3};Bottom={4};", LevelOfDetail, Format, QuadkeyPrefix, Top, Bottom);
    }
}

internal class LevelIndex
{
    private IReadOnlyList<LevelInfo> m_Levels;

    public IReadOnlyList<LevelInfo> Levels
    {
        get => m_Levels;
        private set => m_Levels = value;
    }

    public LevelIndex()
    {
        Levels = new List<LevelInfo>();
    }

    public LevelIndex(IReadOnlyList<LevelInfo> levels)
    {
        // Stores the caller's list reference itself, not a copy.
        Levels = levels ?? throw new ArgumentNullException(nameof(levels));
    }

    public static LevelIndex ReadFrom(Stream stream)
    {
        var levels = new List<LevelInfo>();
        // leaveOpen is true, so disposing the reader leaves the caller's stream open; the
        // byte-order-mark flag lets a BOM override the UTF-8 default.
        using (var streamReader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
        {
            string item;
            // Every line, blank ones included, becomes a LevelInfo, and a parse error on any line
            // aborts the whole read.
            while ((item = streamReader.ReadLine()) != null)
            {
                var level = new LevelInfo();
                level.ParseLine(item);
                levels.Add(level);
            }

            return new LevelIndex(levels);
        }
    }

    public Stream ToStream()
    {
        var stream = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the writer is disposed, and the caller
        // owns the returned stream.
        using (var streamWriter = new StreamWriter(stream, Encoding.ASCII, 1024, true))
        {
            // Joining with "\n" leaves no trailing newline, and ASCII encoding turns any non-ASCII
            // character in Format or the prefix into '?'; Flush must come before the rewind so the
            // buffered text reaches the stream.
            streamWriter.Write(string.Join("\n", Levels));
            streamWriter.Flush();
            stream.Position = 0;
            return stream;
        }
    }
}
