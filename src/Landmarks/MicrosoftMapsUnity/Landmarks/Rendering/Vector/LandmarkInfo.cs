/// <summary>
/// Stores landmark detail rows as columns: a source byte, a category, an organization id and three
/// text fields (blob, transit JSON and phone). The builder path starts with CreateWithUpdates and
/// takes one Add per landmark. Finish then uses PrefixSplitter to convert the buffered strings into
/// range lists over flat char arrays. Read fills the same columns straight from a stream.
/// RegisterWriteActions writes the columns in Read's label order, so a built instance needs Finish
/// first, because the text ranges and chars only exist after it.
/// </summary>
internal class LandmarkInfo : MessageBase
{
    internal System.Collections.Generic.IList<byte> Sources;

    internal System.Collections.Generic.IList<int> Categories;

    internal System.Collections.Generic.IList<Segment> BlobRefs;

    internal VectorKind BlobKind;

    /// <summary>
    /// Holds all blob text back to back, with each BlobRefs range picking one row's characters.
    /// TransitJson and Phone use the same layout.
    /// </summary>
    internal char[] BlobChars;

    internal System.Collections.Generic.IList<Segment> TransitJsonRefs;

    internal VectorKind TransitJsonKind;

    internal char[] TransitJsonChars;

    internal System.Collections.Generic.IList<int> OrganizationIds;

    internal System.Collections.Generic.IList<Segment> PhoneRefs;

    internal VectorKind PhoneKind;

    internal char[] PhoneChars;
    /// <summary>
    /// Count lists of enclosing tables, each incremented once per Add. The array is empty when
    /// OptionalLandmark creates this table.
    /// </summary>
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;

    /// <summary>
    /// Holds the strings until Finish and is null afterwards.
    /// </summary>
    private System.Collections.Generic.IList<string> pendingBlobs;

    private System.Collections.Generic.IList<string> pendingTransitJsons;

    private System.Collections.Generic.IList<string> pendingPhones;

    public override int ComputeSize()
    {
        // Base of 12, plus 1 per source, 4 per int, 8 per range and 2 per char. Example: 2
        // sources, 2 categories, 2 organization ids, 2 ranges in each text column, and 10 blob
        // chars with no other chars give 12 + 2 + 8 + 16 + 16 + 8 + 16 + 20 = 98.
        int size = 12;
        if (Sources != null)
        {
            size += Sources.Count;
        }
        if (Categories != null)
        {
            size += Categories.Count * 4;
        }
        if (BlobRefs != null)
        {
            size += BlobRefs.Count * 8;
        }
        if (TransitJsonRefs != null)
        {
            size += TransitJsonRefs.Count * 8;
        }
        if (OrganizationIds != null)
        {
            size += OrganizationIds.Count * 4;
        }
        if (PhoneRefs != null)
        {
            size += PhoneRefs.Count * 8;
        }
        if (BlobChars != null)
        {
            size += BlobChars.Length * 2;
        }
        if (TransitJsonChars != null)
        {
            size += TransitJsonChars.Length * 2;
        }
        if (PhoneChars != null)
        {
            size += PhoneChars.Length * 2;
        }
        return size;
    }

    internal static LandmarkInfo Read(SchemaStreamReader reader, SchemaModel model)
    {
        ModelTable table = model.FindByName("LandmarkInfo");
        LandmarkInfo result = new LandmarkInfo();
        // The child-table prefix is read and thrown away so that the field data after it lines up.
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren())
            {
                int childLength = reader.ReadVarUInt();
                reader.SkipBytes(childLength);
            }
        }
        foreach (ModelField field in table.GetFields())
        {
            int length = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "Source":
                    result.Sources = reader.ReadDeltaByteArray();
                    break;
                case "Category":
                    result.Categories = reader.ReadDeltaInt32Array();
                    break;
                case "Blob":
                    // Each text field reads its ranges and kind first, then the char data that the
                    // ranges point into.
                    result.BlobRefs = reader.ReadRangeOrSingle(out result.BlobKind);
                    result.BlobChars = reader.ReadDeltaCharArray();
                    break;
                case "TransitJson":
                    result.TransitJsonRefs = reader.ReadRangeOrSingle(out result.TransitJsonKind);
                    result.TransitJsonChars = reader.ReadDeltaCharArray();
                    break;
                case "OrganizationId":
                    result.OrganizationIds = reader.ReadDeltaInt32Array();
                    break;
                case "Phone":
                    result.PhoneRefs = reader.ReadRangeOrSingle(out result.PhoneKind);
                    result.PhoneChars = reader.ReadDeltaCharArray();
                    break;
                default:
                    reader.SkipBytes(length);
                    break;
            }
        }
        return result;
    }

    internal void RegisterWriteActions(ColumnWriter writer)
    {
        writer.WriteNested(WriteSource);
        writer.WriteNested(WriteCategory);
        writer.WriteNested(WriteBlob);
        writer.WriteNested(WriteTransitJson);
        writer.WriteNested(WriteOrganizationId);
        writer.WriteNested(WritePhone);
    }

    internal static LandmarkInfo CreateWithUpdates(params System.Collections.Generic.IList<int>[] lengthToUpdate)
    {
        LandmarkInfo info;
        (info = new LandmarkInfo{lengthsToUpdate = lengthToUpdate}).Sources = new System.Collections.Generic.List<byte>();
        info.Categories = new System.Collections.Generic.List<int>();
        info.pendingBlobs = new System.Collections.Generic.List<string>();
        info.pendingTransitJsons = new System.Collections.Generic.List<string>();
        info.OrganizationIds = new System.Collections.Generic.List<int>();
        info.pendingPhones = new System.Collections.Generic.List<string>();
        return info;
    }

    public void Add(byte source, int category, string blob, string transitJson, int organizationId, string phone)
    {
        // Bumps the last entry of every enclosing count list. With the empty array that
        // OptionalLandmark passes, the loop does nothing.
        foreach (var lengths in lengthsToUpdate)
        {
            System.Collections.Generic.IList<int> list;
            int last = (list = lengths).Count - 1;
            int value = list[last] + 1;
            list[last] = value;
        }
        Sources.Add(source);
        Categories.Add(category);
        // Text is only buffered here. The ranges and char arrays appear after Finish.
        pendingBlobs.Add(blob);
        pendingTransitJsons.Add(transitJson);
        OrganizationIds.Add(organizationId);
        pendingPhones.Add(phone);
    }

    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        // Each text column is split on its own and its buffer is then released, so a second Finish
        // or a later Add meets a null list.
        splitter.SplitSharedPrefixes(pendingBlobs, out BlobRefs, out BlobChars);
        pendingBlobs = null;
        splitter.SplitSharedPrefixes(pendingTransitJsons, out TransitJsonRefs, out TransitJsonChars);
        pendingTransitJsons = null;
        splitter.SplitSharedPrefixes(pendingPhones, out PhoneRefs, out PhoneChars);
        pendingPhones = null;
    }

    private void WriteSource(ColumnWriter writer)
    {
        writer.WriteBytes(Sources);
    }

    private void WriteCategory(ColumnWriter writer)
    {
        writer.WriteInt32s(Categories);
    }

    private void WriteBlob(ColumnWriter writer)
    {
        writer.WriteSpans(BlobRefs, false);
        // Ranges go out before the chars, the same order Read consumes them in.
        writer.WriteChars(BlobChars);
    }

    private void WriteTransitJson(ColumnWriter writer)
    {
        writer.WriteSpans(TransitJsonRefs, false);
        writer.WriteChars(TransitJsonChars);
    }

    private void WriteOrganizationId(ColumnWriter writer)
    {
        writer.WriteInt32s(OrganizationIds);
    }

    private void WritePhone(ColumnWriter writer)
    {
        writer.WriteSpans(PhoneRefs, false);
        writer.WriteChars(PhoneChars);
    }
}
