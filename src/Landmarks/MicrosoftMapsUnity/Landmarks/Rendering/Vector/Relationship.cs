/// <summary>
/// Stores relationship rows as two parallel columns: an int type id and a long target per row.
/// Built instances come from CreateWithUpdates plus Add. Read fills the columns from the
/// "Relationship" table, skipping child tables and unknown fields. RegisterWriteActions writes the
/// type ids, then the targets. No column is buffered, so Finish has nothing to convert.
/// </summary>
internal class Relationship : MessageBase
{
    internal System.Collections.Generic.IList<int> TypeIds;

    internal System.Collections.Generic.IList<long> Targets;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;

    public override int ComputeSize()
    {
        // Computed as 12 + 4 per type id + 8 per target, so 5 rows give 12 + 20 + 40 = 72.
        int size = 12;
        if (TypeIds != null)
        {
            size += TypeIds.Count * 4;
        }
        if (Targets != null)
        {
            size += Targets.Count * 8;
        }
        return size;
    }

    internal static Relationship Read(SchemaStreamReader reader, SchemaModel model)
    {
        ModelTable table = model.FindByName("Relationship");
        Relationship result = new Relationship();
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
            // The length prefix is used only to skip unrecognized fields. The decoders consume
            // their own bytes.
            int length = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "TypeId":
                    result.TypeIds = reader.ReadDeltaInt32Array();
                    break;
                case "Target":
                    result.Targets = reader.ReadDeltaInt64Array();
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
        writer.WriteNested(WriteTypeId);
        writer.WriteNested(WriteTarget);
    }

    internal static Relationship CreateWithUpdates(params System.Collections.Generic.IList<int>[] lengthToUpdate)
    {
        return new Relationship{lengthsToUpdate = lengthToUpdate, TypeIds = new System.Collections.Generic.List<int>(), Targets = new System.Collections.Generic.List<long>()};
    }

    public void Add(int typeId, long target)
    {
        // Increments the last entry of each count list supplied at creation, so [4] becomes [5].
        // Each list needs at least one entry.
        foreach (var lengths in lengthsToUpdate)
        {
            System.Collections.Generic.IList<int> list;
            int last = (list = lengths).Count - 1;
            int value = list[last] + 1;
            list[last] = value;
        }
        // Both columns grow together, which keeps index i of each one on the same row.
        TypeIds.Add(typeId);
        Targets.Add(target);
    }

    internal void Finish()
    {
        new PrefixSplitter();
    }

    private void WriteTypeId(ColumnWriter writer)
    {
        writer.WriteInt32s(TypeIds);
    }

    private void WriteTarget(ColumnWriter writer)
    {
        writer.WriteInt64s(Targets);
    }
}
