/// <summary>
/// Marks for each row whether a landmark is present, using a type byte. The landmark details live
/// in one nested LandmarkInfo table, and LandmarkIndexes gives the row in that table that the
/// accessor uses. Read takes the types and the nested table from the child section of the
/// "MaybeLandmark" table. Finish derives the indexes from the type list and then finishes the
/// nested table.
/// </summary>
internal class OptionalLandmark : MessageBase
{
    internal System.Collections.Generic.IList<byte> LandmarkTypes;

    internal System.Collections.Generic.IList<int> LandmarkIndexes;

    public LandmarkInfo Landmark;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;

    public override int ComputeSize()
    {
        int size = 12;
        if (LandmarkTypes != null)
        {
            size += LandmarkTypes.Count;
        }
        if (LandmarkIndexes != null)
        {
            size += LandmarkIndexes.Count * 4;
        }
        if (Landmark != null)
        {
            size += Landmark.ComputeSize();
        }
        return size;
    }

    internal static OptionalLandmark Read(SchemaStreamReader reader, SchemaModel model)
    {
        ModelTable table = model.FindByName("MaybeLandmark");
        OptionalLandmark result = new OptionalLandmark();
        if (table.HasChildTables())
        {
            // Type bytes come from the child-table section, and the index table is computed from
            // them right away instead of being read from the stream.
            result.LandmarkTypes = reader.ReadDeltaByteArray();
            result.LandmarkIndexes = reader.ComputeRankTable(result.LandmarkTypes);
            foreach (ModelTable child in table.GetChildren())
            {
                int childLength = reader.ReadVarUInt();
                // Only the LandmarkInfo child is decoded. Every other child is skipped by its
                // length prefix.
                if (child.GetLabel() == "LandmarkInfo")
                {
                    result.Landmark = LandmarkInfo.Read(reader, model);
                }
                else
                {
                    reader.SkipBytes(childLength);
                }
            }
        }
        foreach (ModelField field in table.GetFields())
        {
            int length = reader.ReadVarUInt();
            field.GetLabel();
            reader.SkipBytes(length);
        }
        return result;
    }

    internal void RegisterWriteActions(ColumnWriter writer)
    {
        // Type bytes are written directly, ahead of the nested landmark columns, mirroring the
        // order in Read.
        writer.WriteBytes(LandmarkTypes);
        writer.WriteNested(WriteLandmark);
    }

    internal static OptionalLandmark CreateWithUpdates(params System.Collections.Generic.IList<int>[] lengthToUpdate)
    {
        OptionalLandmark landmark;
        (landmark = new OptionalLandmark{lengthsToUpdate = lengthToUpdate}).LandmarkTypes = new System.Collections.Generic.List<byte>();
        // The nested table gets no count lists, so its Add changes no outer counter.
        landmark.Landmark = LandmarkInfo.CreateWithUpdates(new System.Collections.Generic.IList<int>[0]);
        return landmark;
    }

    public void Add(Direction type)
    {
        foreach (var lengths in lengthsToUpdate)
        {
            System.Collections.Generic.IList<int> list;
            int last = (list = lengths).Count - 1;
            int value = list[last] + 1;
            list[last] = value;
        }
        LandmarkTypes.Add((byte) type);
    }

    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        // Indexes come from the final type list, so Finish must follow the last Add.
        splitter.ComputeTypeOrdinals(LandmarkTypes, out LandmarkIndexes);
        Landmark.Finish();
    }

    private void WriteLandmark(ColumnWriter writer)
    {
        Landmark.RegisterWriteActions(writer);
    }
}
