/*
 * Reads one row of a StreetName table as a label record with four text fields and two flags. Each
 * text property gets the shared table and its row index from the base view, picks a character
 * range according to that column's mode, and builds a new string from the table's character array.
 * Each flag property indexes a shared list by the same row. Nothing is cached, so every read
 * rebuilds its value from the table.
 */
using System.Globalization;
using System.Text;

#pragma warning disable 1591

/// <summary>LabelFormat</summary>
internal class LabelFormat : ViewBase<StreetName>
{
    /// <summary>Initializes a new instance of the LabelFormat class.</summary>
    public LabelFormat()
    {
    }

    /// <summary>
    /// Binds the view to one row of the table; every getter below reads its column through this
    /// table and row pair.
    /// </summary>
    internal LabelFormat(StreetName table, int index) : base(table, index)
    {
    }

    /// <summary>
    /// Body is null when the table has no body characters, an empty string in Empty mode, and
    /// otherwise the characters covered by the chosen segment.
    /// </summary>
    public string Body
    {
        get
        {
            var table = this.GetMessage();
            var index = this.GetRowIndex();
            if (table.BodyChars == null)
                return null;
            var segment = new Segment(0, 0);
            switch (table.BodyMode)
            {
                // In OnePerRow mode each row owns exactly one character at its own index, so row 4
                // yields the one-character string taken from BodyChars[4].
                case VectorKind.OnePerRow:
                    segment.SetOffset(index);
                    segment.SetCount(1);
                    break;
                // SingleRange makes every row share the first slice, so all rows return the same
                // text.
                case VectorKind.SingleRange:
                    segment = table.BodySlices[0];
                    break;
                // Empty keeps the zero-length segment at offset 0, which produces an empty string
                // rather than null.
                case VectorKind.Empty:
                    break;
                default:
                    // Any other mode uses one slice per row; a row past the end of the slice list
                    // yields null instead of throwing.
                    if (index >= table.BodySlices.Count)
                        return null;
                    segment = table.BodySlices[index];
                    break;
            }
            // new string throws ArgumentOutOfRangeException if the segment runs past the end of
            // the character array.
            return new string(table.BodyChars, segment.Offset(), segment.Count());
        }
    }

    /// <summary>
    /// Uses the same selection as Body on the Type characters, mode and slices; the four text
    /// getters differ only in which columns they read.
    /// </summary>
    public string Type
    {
        get
        {
            var table = this.GetMessage();
            var index = this.GetRowIndex();
            if (table.TypeChars == null)
                return null;
            var segment = new Segment(0, 0);
            switch (table.TypeMode)
            {
                case VectorKind.OnePerRow:
                    segment.SetOffset(index);
                    segment.SetCount(1);
                    break;
                case VectorKind.SingleRange:
                    segment = table.TypeSlices[0];
                    break;
                case VectorKind.Empty:
                    break;
                default:
                    if (index >= table.TypeSlices.Count)
                        return null;
                    segment = table.TypeSlices[index];
                    break;
            }
            return new string(table.TypeChars, segment.Offset(), segment.Count());
        }
    }

    public string Prefix
    {
        get
        {
            var table = this.GetMessage();
            var index = this.GetRowIndex();
            if (table.PrefixChars == null)
                return null;
            var segment = new Segment(0, 0);
            switch (table.PrefixMode)
            {
                case VectorKind.OnePerRow:
                    segment.SetOffset(index);
                    segment.SetCount(1);
                    break;
                case VectorKind.SingleRange:
                    segment = table.PrefixSlices[0];
                    break;
                case VectorKind.Empty:
                    break;
                default:
                    if (index >= table.PrefixSlices.Count)
                        return null;
                    segment = table.PrefixSlices[index];
                    break;
            }
            return new string(table.PrefixChars, segment.Offset(), segment.Count());
        }
    }

    public string Suffix
    {
        get
        {
            var table = this.GetMessage();
            var index = this.GetRowIndex();
            if (table.SuffixChars == null)
                return null;
            var segment = new Segment(0, 0);
            switch (table.SuffixMode)
            {
                case VectorKind.OnePerRow:
                    segment.SetOffset(index);
                    segment.SetCount(1);
                    break;
                case VectorKind.SingleRange:
                    segment = table.SuffixSlices[0];
                    break;
                case VectorKind.Empty:
                    break;
                default:
                    if (index >= table.SuffixSlices.Count)
                        return null;
                    segment = table.SuffixSlices[index];
                    break;
            }
            return new string(table.SuffixChars, segment.Offset(), segment.Count());
        }
    }

    /// <summary>
    /// Reads false when the table has no flag list or the list does not reach this row, so missing
    /// data looks the same as a stored false.
    /// </summary>
    public bool AttachToBody
    {
        get
        {
            var flags = this.GetMessage().AttachFlags;
            var index = this.GetRowIndex();
            return flags != null && index < flags.Count && flags[index];
        }
    }

    public bool PrecedeBody
    {
        get
        {
            var flags = this.GetMessage().PrecedeFlags;
            var index = this.GetRowIndex();
            return flags != null && index < flags.Count && flags[index];
        }
    }

    /// <summary>
    /// Formats with the invariant culture so the text does not vary with the thread's culture;
    /// every getter runs again here.
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendFormat(CultureInfo.InvariantCulture, "Body: {0}", FormatValue(this.Body));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Type: {0}", FormatValue(this.Type));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Prefix: {0}", FormatValue(this.Prefix));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Suffix: {0}", FormatValue(this.Suffix));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", AttachToBody: {0}", FormatValue(this.AttachToBody));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", PrecedeBody: {0}", FormatValue(this.PrecedeBody));
        return builder.ToString();
    }
}
#pragma warning restore 1591
