/// <summary>
/// Uses the same layout as OptionalLandmark, for venues. Each row has a type byte, venue details
/// live in a nested VenueInfo table, and VenueIndexes, computed from the type bytes, gives the
/// VenueInfo row for each outer row. Read takes the types and children from the "MaybeVenue" table.
/// Finish recomputes the indexes before finishing the nested table.
/// </summary>
internal class OptionalVenue : MessageBase
{
    internal System.Collections.Generic.IList<byte> VenueTypes;

    internal System.Collections.Generic.IList<int> VenueIndexes;

    public VenueInfo Venue;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;

    public override int ComputeSize()
    {
        int size = 12;
        if (VenueTypes != null)
        {
            size += VenueTypes.Count;
        }
        if (VenueIndexes != null)
        {
            size += VenueIndexes.Count * 4;
        }
        if (Venue != null)
        {
            size += Venue.ComputeSize();
        }
        return size;
    }

    internal static OptionalVenue Read(SchemaStreamReader reader, SchemaModel model)
    {
        ModelTable table = model.FindByName("MaybeVenue");
        OptionalVenue result = new OptionalVenue();
        if (table.HasChildTables())
        {
            result.VenueTypes = reader.ReadDeltaByteArray();
            // The index table is derived from the types just read, not stored in the stream.
            result.VenueIndexes = reader.ComputeRankTable(result.VenueTypes);
            foreach (ModelTable child in table.GetChildren())
            {
                int childLength = reader.ReadVarUInt();
                // Only the VenueInfo child is decoded, and any other child is skipped by its
                // length.
                if (child.GetLabel() == "VenueInfo")
                {
                    result.Venue = VenueInfo.Read(reader, model);
                }
                else
                {
                    reader.SkipBytes(childLength);
                }
            }
        }
        // Plain fields are only skipped here, never decoded.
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
        writer.WriteBytes(VenueTypes);
        writer.WriteNested(WriteVenue);
    }

    internal static OptionalVenue CreateWithUpdates(params System.Collections.Generic.IList<int>[] lengthToUpdate)
    {
        OptionalVenue venue;
        (venue = new OptionalVenue{lengthsToUpdate = lengthToUpdate}).VenueTypes = new System.Collections.Generic.List<byte>();
        // No count lists are passed, so the nested VenueInfo's Add changes no outer counter.
        venue.Venue = VenueInfo.CreateWithUpdates(new System.Collections.Generic.IList<int>[0]);
        return venue;
    }

    public void Add(Format type)
    {
        foreach (var lengths in lengthsToUpdate)
        {
            System.Collections.Generic.IList<int> list;
            int last = (list = lengths).Count - 1;
            int value = list[last] + 1;
            list[last] = value;
        }
        VenueTypes.Add((byte) type);
    }

    internal void Finish()
    {
        PrefixSplitter splitter = new PrefixSplitter();
        // Must run after the last Add, since the indexes are built from the complete type list.
        splitter.ComputeTypeOrdinals(VenueTypes, out VenueIndexes);
        Venue.Finish();
    }

    private void WriteVenue(ColumnWriter writer)
    {
        Venue.RegisterWriteActions(writer);
    }
}
