/*
 * Column-oriented tables for a routing graph that are built row by row, written to a stream and
 * read back against a schema. Each table keeps one list per field. A nested table (edges, nodes
 * and signpost groups under a graph row, entries under a group, infos under an entry) is stored as
 * one flat child table plus a list of per-parent-row segments. While building, a child's Add bumps
 * the last count in the length lists its parent passed to Create, and the parent's own Add appends
 * a fresh zero. That means children always attach to the most recently added parent row. Finish
 * turns those counts into segments and must run, starting from RoutingGraph, before WriteTo.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Top-level table with one row per version. Each row owns a segment of the shared Edges, Nodes and
/// SignPosts child tables. Only AddVersion advances RowCount, and WriteTo writes RowCount ahead of
/// the fields.
/// </summary>
internal class RoutingGraph
       : MessageBase
{
    internal int RowCount;
    internal IList<int> Versions;
    /// <summary>
    /// One Segment per graph row, locating that row's edges inside the flat Edges table;
    /// EdgeRangeKind is filled by ReadFrom and tells RoutingGraphView how to map a row to a
    /// segment.
    /// </summary>
    internal IList<Segment> EdgeRanges;
    internal VectorKind EdgeRangeKind;
    public RoutingEdge Edges;
    internal IList<Segment> NodeRanges;
    internal VectorKind NodeRangeKind;
    public RoutingNode Nodes;
    internal IList<Segment> SignPostRanges;
    internal VectorKind SignPostRangeKind;
    public SignPostGroup SignPosts;
    /// <summary>
    /// Count lists owned by the parent table; every add here increments the last element of each,
    /// crediting the new row to the parent's current row.
    /// </summary>
    private IList<int>[] lengthsToUpdate;
    /// <summary>
    /// Per-row child counts used during building: AddVersion pushes a 0 for the new row and
    /// RoutingEdge.Add increments it; Finish converts it to EdgeRanges and sets it to null.
    /// </summary>
    private IList<int> edgeLengths;
    private IList<int> nodeLengths;
    private IList<int> signPostLengths;
    /// <summary>
    /// Size estimate: 12 fixed bytes, plus 4 per int and 8 per Segment, plus each child table's own
    /// estimate. For example, 3 versions and 3 edge segments, with everything else null, give 12 +
    /// 12 + 24 = 48.
    /// </summary>
    public override int ComputeSize()
    {
        int size = 12;
        if (Versions != null)
        {
            size += Versions.Count * 4;
        }
        if (EdgeRanges != null)
        {
            size += EdgeRanges.Count * 8;
        }
        if (NodeRanges != null)
        {
            size += NodeRanges.Count * 8;
        }
        if (SignPostRanges != null)
        {
            size += SignPostRanges.Count * 8;
        }
        if (Edges != null)
        {
            size += Edges.ComputeSize();
        }
        if (Nodes != null)
        {
            size += Nodes.ComputeSize();
        }
        if (SignPosts != null)
        {
            size += SignPosts.ComputeSize();
        }
        return size;
    }
    /// <summary>
    /// Decodes the "Routing" table. The schema fixes the order of the fields, and every field is
    /// preceded by a varuint size. That size is only used to skip labels this switch does not
    /// handle, so streams carrying extra fields still decode.
    /// </summary>
    internal static RoutingGraph ReadFrom(SchemaStreamReader reader, SchemaModel schema)
    {
        ModelTable table = schema.FindByName("Routing");
        RoutingGraph result = new RoutingGraph();
        // When the schema lists child tables, a byte array and then one size-prefixed block per
        // child come before the fields, and all of it is read past and discarded.
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren())
            {
                int childSize = reader.ReadVarUInt();
                reader.SkipBytes(childSize);
            }
        }
        foreach (ModelField field in table.GetFields())
        {
            int fieldSize = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "Version":
                    result.Versions = reader.ReadDeltaInt32Array();
                    break;
                case "Edges":
                    // The edge segments come first, and then the whole RoutingEdge table is
                    // decoded inline from the same reader, so these two reads must keep this
                    // order; the Nodes and SignPosts cases follow the same pattern.
                    result.EdgeRanges = reader.ReadEncodedRangesChecked(out result.EdgeRangeKind);
                    result.Edges = RoutingEdge.ReadFrom(reader, schema);
                    break;
                case "Nodes":
                    result.NodeRanges = reader.ReadEncodedRangesChecked(out result.NodeRangeKind);
                    result.Nodes = RoutingNode.ReadFrom(reader, schema);
                    break;
                case "SignPosts":
                    result.SignPostRanges = reader.ReadEncodedRangesChecked(out result.SignPostRangeKind);
                    result.SignPosts = SignPostGroup.ReadFrom(reader, schema);
                    break;
                default:
                    reader.SkipBytes(fieldSize);
                    break;
            }
        }
        return result;
    }
    /// <summary>
    /// Writes a leading byte of 1, then the row count as a varuint, then the fields, which is the
    /// order RoutingGraphView.ReadList reads them in. Finish must have run first because the field
    /// writers use the segment lists it creates.
    /// </summary>
    public void WriteTo(Stream stream)
    {
        stream.WriteByte((byte)1);
        var writer = new ColumnWriter(stream);
        writer.WriteVarUInt(RowCount);
        WriteFields(writer);
    }
    /// <summary>
    /// Fields go out as separate nested blocks in the order Version, Edges, Nodes, SignPosts;
    /// ReadFrom takes fields in the schema's order, so this order has to agree with the "Routing"
    /// schema table.
    /// </summary>
    internal void WriteFields(ColumnWriter writer)
    {
        writer.WriteNested(new Action<ColumnWriter>(WriteVersions));
        writer.WriteNested(new Action<ColumnWriter>(WriteEdges));
        writer.WriteNested(new Action<ColumnWriter>(WriteNodes));
        writer.WriteNested(new Action<ColumnWriter>(WriteSignPosts));
    }
    /// <summary>
    /// Starts an empty builder. Each child table receives this graph's count list for that child,
    /// which ties the child's Add calls to the current graph row.
    /// </summary>
    internal static RoutingGraph Create(params IList<int>[] lengthToUpdate)
    {
        var graph = new RoutingGraph();
        graph.lengthsToUpdate = lengthToUpdate;
        graph.Versions = new List<int>();
        graph.edgeLengths = new List<int>();
        graph.Edges = RoutingEdge.Create(new IList<int>[]{
            graph.edgeLengths});
        graph.nodeLengths = new List<int>();
        graph.Nodes = RoutingNode.Create(new IList<int>[]{
            graph.nodeLengths});
        graph.signPostLengths = new List<int>();
        graph.SignPosts = SignPostGroup.Create(new IList<int>[]{
            graph.signPostLengths});
        return graph;
    }
    /// <summary>
    /// Opens a new graph row: bumps the parent's current count, records the version and pushes a 0
    /// count for every child table. Example: AddVersion, two Edges.Add, AddVersion, one Edges.Add
    /// leaves edgeLengths at [2, 1], meaning row 0 owns two edges and row 1 owns one.
    /// </summary>
    public void AddVersion(
        int version)
    {
        foreach (IList<int> lengths in lengthsToUpdate)
        {
            // Indexes the last element, so the parent must already have a row; on an empty list
            // the index is -1 and the list throws.
            lengths[lengths.Count - 1]++;
        }
        RowCount++;
        Versions.Add(version);
        edgeLengths.Add(0);
        nodeLengths.Add(0);
        signPostLengths.Add(0);
    }
    /// <summary>
    /// Replaces each child count list with segments through PrefixSplitter and drops the counts,
    /// then finishes each child table so nested segments are built too. Call it after the last Add
    /// anywhere in the tree; after it, AddVersion throws because the count lists are null.
    /// </summary>
    public void Finish()
    {
        var splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(edgeLengths, out EdgeRanges);
        edgeLengths = null;
        splitter.ComputeRangesFromLengths(nodeLengths, out NodeRanges);
        nodeLengths = null;
        splitter.ComputeRangesFromLengths(signPostLengths, out SignPostRanges);
        signPostLengths = null;
        Edges.Finish();
        Nodes.Finish();
        SignPosts.Finish();
    }
    private void WriteVersions(ColumnWriter writer)
    {
        writer.WriteInt32s(Versions);
    }
    private void WriteEdges(ColumnWriter writer)
    {
        // Segment starts go first, then the child table's own fields, all in the same nested
        // block; WriteNodes and WriteSignPosts follow the same layout.
        writer.WriteSpanStarts(EdgeRanges);
        Edges.WriteFields(writer);
    }
    private void WriteNodes(ColumnWriter writer)
    {
        writer.WriteSpanStarts(NodeRanges);
        Nodes.WriteFields(writer);
    }
    private void WriteSignPosts(ColumnWriter writer)
    {
        writer.WriteSpanStarts(SignPostRanges);
        SignPosts.WriteFields(writer);
    }
}
/// <summary>
/// Table of signpost groups. Each row holds a FromEdgeId and a segment of SignPostEntry rows. It is
/// created with RoutingGraph's signPostLengths, so each AddFromEdgeId counts toward the current
/// graph row.
/// </summary>
internal class SignPostGroup
       : MessageBase
{
    internal IList<int> FromEdgeIds;
    internal IList<Segment> SignPostRanges;
    internal VectorKind SignPostRangeKind;
    public SignPostEntry SignPosts;
    private IList<int>[] lengthsToUpdate;
    private IList<int> signPostLengths;
    public override int ComputeSize()
    {
        int size = 12;
        if (FromEdgeIds != null)
        {
            size += FromEdgeIds.Count * 4;
        }
        if (SignPostRanges != null)
        {
            size += SignPostRanges.Count * 8;
        }
        if (SignPosts != null)
        {
            size += SignPosts.ComputeSize();
        }
        return size;
    }
    /// <summary>
    /// Same layout as RoutingGraph.ReadFrom, using the schema table named "SignPost".
    /// </summary>
    internal static SignPostGroup ReadFrom(SchemaStreamReader reader, SchemaModel schema)
    {
        ModelTable table = schema.FindByName("SignPost");
        SignPostGroup result = new SignPostGroup();
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren())
            {
                int childSize = reader.ReadVarUInt();
                reader.SkipBytes(childSize);
            }
        }
        foreach (ModelField field in table.GetFields())
        {
            int fieldSize = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "FromEdgeId":
                    result.FromEdgeIds = reader.ReadDeltaInt32Array();
                    break;
                case "SignPosts":
                    // Entry segments first, then the inline SignPostEntry table; swapping these
                    // reads would misalign the stream.
                    result.SignPostRanges = reader.ReadEncodedRangesChecked(out result.SignPostRangeKind);
                    result.SignPosts = SignPostEntry.ReadFrom(reader, schema);
                    break;
                default:
                    reader.SkipBytes(fieldSize);
                    break;
            }
        }
        return result;
    }
    internal void WriteFields(ColumnWriter writer)
    {
        writer.WriteNested(new Action<ColumnWriter>(WriteFromEdgeIds));
        writer.WriteNested(new Action<ColumnWriter>(WriteSignPosts));
    }
    internal static SignPostGroup Create(params IList<int>[] lengthToUpdate)
    {
        var group = new SignPostGroup();
        group.lengthsToUpdate = lengthToUpdate;
        group.FromEdgeIds = new List<int>();
        group.signPostLengths = new List<int>();
        group.SignPosts = SignPostEntry.Create(new IList<int>[]{
            group.signPostLengths});
        return group;
    }
    /// <summary>
    /// Credits a new group to the graph's current row and pushes a 0 entry count for
    /// SignPostEntry.AddKey to increment. The graph needs at least one AddVersion first.
    /// </summary>
    public void AddFromEdgeId(
        int fromEdgeId)
    {
        foreach (IList<int> lengths in lengthsToUpdate)
        {
            lengths[lengths.Count - 1]++;
        }
        FromEdgeIds.Add(fromEdgeId);
        signPostLengths.Add(0);
    }
    /// <summary>
    /// Converts the entry counts to segments and then finishes the entry table; any AddKey after
    /// this throws because signPostLengths is null.
    /// </summary>
    internal void Finish()
    {
        var splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(signPostLengths, out SignPostRanges);
        signPostLengths = null;
        SignPosts.Finish();
    }
    private void WriteFromEdgeIds(ColumnWriter writer)
    {
        writer.WriteInt32s(FromEdgeIds);
    }
    private void WriteSignPosts(ColumnWriter writer)
    {
        writer.WriteSpanStarts(SignPostRanges);
        SignPosts.WriteFields(writer);
    }
}
/// <summary>
/// Signpost entries keyed by a long. Each entry owns a segment of SignPostInfo rows, and its AddKey
/// calls count toward the current SignPostGroup row.
/// </summary>
internal class SignPostEntry
       : MessageBase
{
    internal IList<long> Keys;
    internal IList<Segment> InfoRanges;
    internal VectorKind InfoRangeKind;
    public SignPostInfo Infos;
    private IList<int>[] lengthsToUpdate;
    private IList<int> infoLengths;
    /// <summary>
    /// Keys count 8 bytes each and info segments 8 each; for example 2 keys and 2 segments with
    /// Infos null give 12 + 16 + 16 = 44.
    /// </summary>
    public override int ComputeSize()
    {
        int size = 12;
        if (Keys != null)
        {
            size += Keys.Count * 8;
        }
        if (InfoRanges != null)
        {
            size += InfoRanges.Count * 8;
        }
        if (Infos != null)
        {
            size += Infos.ComputeSize();
        }
        return size;
    }
    /// <summary>
    /// Same layout as RoutingGraph.ReadFrom, using the schema table named
    /// "SignPostDictionaryEntry".
    /// </summary>
    internal static SignPostEntry ReadFrom(SchemaStreamReader reader, SchemaModel schema)
    {
        ModelTable table = schema.FindByName("SignPostDictionaryEntry");
        SignPostEntry result = new SignPostEntry();
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren())
            {
                int childSize = reader.ReadVarUInt();
                reader.SkipBytes(childSize);
            }
        }
        foreach (ModelField field in table.GetFields())
        {
            int fieldSize = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "Key":
                    result.Keys = reader.ReadDeltaInt64Array();
                    break;
                case "SignPostInfos":
                    result.InfoRanges = reader.ReadEncodedRangesChecked(out result.InfoRangeKind);
                    result.Infos = SignPostInfo.ReadFrom(reader, schema);
                    break;
                default:
                    reader.SkipBytes(fieldSize);
                    break;
            }
        }
        return result;
    }
    internal void WriteFields(ColumnWriter writer)
    {
        writer.WriteNested(new Action<ColumnWriter>(WriteKeys));
        writer.WriteNested(new Action<ColumnWriter>(WriteInfos));
    }
    internal static SignPostEntry Create(params IList<int>[] lengthToUpdate)
    {
        var entry = new SignPostEntry();
        entry.lengthsToUpdate = lengthToUpdate;
        entry.Keys = new List<long>();
        entry.infoLengths = new List<int>();
        entry.Infos = SignPostInfo.Create(new IList<int>[]{
            entry.infoLengths});
        return entry;
    }
    /// <summary>
    /// Credits the entry to the current group and pushes a 0 info count for SignPostInfo.Add to
    /// increment.
    /// </summary>
    public void AddKey(
        long key)
    {
        foreach (IList<int> lengths in lengthsToUpdate)
        {
            lengths[lengths.Count - 1]++;
        }
        Keys.Add(key);
        infoLengths.Add(0);
    }
    /// <summary>
    /// Builds InfoRanges from the info counts, then lets SignPostInfo pack its strings.
    /// </summary>
    internal void Finish()
    {
        var splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(infoLengths, out InfoRanges);
        infoLengths = null;
        Infos.Finish();
    }
    private void WriteKeys(ColumnWriter writer)
    {
        writer.WriteInt64s(Keys);
    }
    private void WriteInfos(ColumnWriter writer)
    {
        writer.WriteSpanStarts(InfoRanges);
        Infos.WriteFields(writer);
    }
}
/// <summary>
/// Leaf table with a type byte and a string per row. Strings wait in pendingDelimitedData until
/// Finish packs them into one char array addressed by DelimitedRanges.
/// </summary>
internal class SignPostInfo
       : MessageBase
{
    internal IList<byte> Types;
    internal IList<Segment> DelimitedRanges;
    internal VectorKind DelimitedRangeKind;
    /// <summary>
    /// Packed characters for all rows; a row's string is the slice its DelimitedRanges segment
    /// points at.
    /// </summary>
    internal char[] DelimitedData;
    private IList<int>[] lengthsToUpdate;
    private IList<string> pendingDelimitedData;
    /// <summary>
    /// One byte per type and two per char. For example, 4 types and 20 chars with no ranges give 12
    /// + 4 + 40 = 56.
    /// </summary>
    public override int ComputeSize()
    {
        int size = 12;
        if (Types != null)
        {
            size += Types.Count;
        }
        if (DelimitedRanges != null)
        {
            size += DelimitedRanges.Count * 8;
        }
        if (DelimitedData != null)
        {
            size += DelimitedData.Length * 2;
        }
        return size;
    }
    internal static SignPostInfo ReadFrom(SchemaStreamReader reader, SchemaModel schema)
    {
        ModelTable table = schema.FindByName("SignPostInfo");
        SignPostInfo result = new SignPostInfo();
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren())
            {
                int childSize = reader.ReadVarUInt();
                reader.SkipBytes(childSize);
            }
        }
        foreach (ModelField field in table.GetFields())
        {
            int fieldSize = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "Type":
                    result.Types = reader.ReadDeltaByteArray();
                    break;
                case "DelimitedData":
                    // Unlike the other nested fields, the segments here are read with
                    // ReadRangeOrSingle, and the payload is a delta-coded char array rather than a
                    // child table.
                    result.DelimitedRanges = reader.ReadRangeOrSingle(out result.DelimitedRangeKind);
                    result.DelimitedData = reader.ReadDeltaCharArray();
                    break;
                default:
                    reader.SkipBytes(fieldSize);
                    break;
            }
        }
        return result;
    }
    internal void WriteFields(ColumnWriter writer)
    {
        writer.WriteNested(new Action<ColumnWriter>(WriteTypes));
        writer.WriteNested(new Action<ColumnWriter>(WriteDelimitedData));
    }
    internal static SignPostInfo Create(params IList<int>[] lengthToUpdate)
    {
        return new SignPostInfo
        {
            lengthsToUpdate = lengthToUpdate,

            Types = new List<byte>(),
            pendingDelimitedData = new List<string>(),
        };
    }
    /// <summary>
    /// Bumps the current entry's info count and queues the string; no character data exists until
    /// Finish.
    /// </summary>
    public void Add(
        byte type,
        string delimitedData)
    {
        foreach (IList<int> lengths in lengthsToUpdate)
        {
            lengths[lengths.Count - 1]++;
        }
        Types.Add(type);
        pendingDelimitedData.Add(delimitedData);
    }
    /// <summary>
    /// SplitSharedPrefixes produces both the segments and the packed chars in one call. The
    /// buffered strings are then dropped, so Add after Finish throws.
    /// </summary>
    internal void Finish()
    {
        var splitter = new PrefixSplitter();
        splitter.SplitSharedPrefixes(pendingDelimitedData, out DelimitedRanges, out DelimitedData);
        pendingDelimitedData = null;
    }
    private void WriteTypes(ColumnWriter writer)
    {
        writer.WriteBytes(Types);
    }
    /// <summary>
    /// Segments are written with WriteSpans (flag false) rather than WriteSpanStarts, and then the
    /// packed chars follow in the same block.
    /// </summary>
    private void WriteDelimitedData(ColumnWriter writer)
    {
        writer.WriteSpans(DelimitedRanges, false);
        writer.WriteChars(DelimitedData);
    }
}
/// <summary>
/// Node table with an id and a grid coordinate per row, plus two variable-length lists per node.
/// Alter egos (longs) and turn-table values (ints) are stored flat in AlterEgoData and
/// TurnTableData, and per-row segments locate each node's slice.
/// </summary>
internal class RoutingNode
       : MessageBase
{
    internal IList<int> NodeIds;
    internal IList<GridCell> Coordinates;
    internal IList<Segment> AlterEgoRanges;
    internal VectorKind AlterEgoRangeKind;
    internal IList<long> AlterEgoData;
    internal IList<Segment> TurnTableRanges;
    internal VectorKind TurnTableRangeKind;
    internal IList<int> TurnTableData;
    private IList<int>[] lengthsToUpdate;
    private IList<int> alterEgoLengths;
    private IList<int> turnTableLengths;
    public override int ComputeSize()
    {
        int size = 12;
        if (NodeIds != null)
        {
            size += NodeIds.Count * 4;
        }
        if (Coordinates != null)
        {
            // Coordinates are read as ushort pairs, so each is counted as 4 bytes.
            size += Coordinates.Count * 4;
        }
        if (AlterEgoRanges != null)
        {
            size += AlterEgoRanges.Count * 8;
        }
        if (AlterEgoData != null)
        {
            size += AlterEgoData.Count * 8;
        }
        if (TurnTableRanges != null)
        {
            size += TurnTableRanges.Count * 8;
        }
        if (TurnTableData != null)
        {
            size += TurnTableData.Count * 4;
        }
        return size;
    }
    /// <summary>
    /// Same layout as RoutingGraph.ReadFrom, using the schema table named "RoutingNode"; the
    /// AlterEgos and TurnTable fields each hold segments followed by their flat values.
    /// </summary>
    internal static RoutingNode ReadFrom(SchemaStreamReader reader, SchemaModel schema)
    {
        ModelTable table = schema.FindByName("RoutingNode");
        RoutingNode result = new RoutingNode();
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren())
            {
                int childSize = reader.ReadVarUInt();
                reader.SkipBytes(childSize);
            }
        }
        foreach (ModelField field in table.GetFields())
        {
            int fieldSize = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "NodeId":
                    result.NodeIds = reader.ReadDeltaInt32Array();
                    break;
                case "Coordinate":
                    result.Coordinates = reader.ReadUShortPairs();
                    break;
                case "AlterEgos":
                    result.AlterEgoRanges = reader.ReadEncodedRangesChecked(out result.AlterEgoRangeKind);
                    result.AlterEgoData = reader.ReadDeltaInt64Array();
                    break;
                case "TurnTable":
                    result.TurnTableRanges = reader.ReadEncodedRangesChecked(out result.TurnTableRangeKind);
                    result.TurnTableData = reader.ReadDeltaInt32Array();
                    break;
                default:
                    reader.SkipBytes(fieldSize);
                    break;
            }
        }
        return result;
    }
    internal void WriteFields(ColumnWriter writer)
    {
        writer.WriteNested(new Action<ColumnWriter>(WriteNodeIds));
        writer.WriteNested(new Action<ColumnWriter>(WriteCoordinates));
        writer.WriteNested(new Action<ColumnWriter>(WriteAlterEgos));
        writer.WriteNested(new Action<ColumnWriter>(WriteTurnTable));
    }
    internal static RoutingNode Create(params IList<int>[] lengthToUpdate)
    {
        return new RoutingNode
        {
            lengthsToUpdate = lengthToUpdate,

            NodeIds = new List<int>(),
            Coordinates = new List<GridCell>(),
            alterEgoLengths = new List<int>(),
            AlterEgoData = new List<long>(),
            turnTableLengths = new List<int>(),
            TurnTableData = new List<int>(),
        };
    }
    /// <summary>
    /// Counts for this node's own lists are known at once, so they are recorded directly instead of
    /// through child Add calls. Example: a node with 2 alter egos after one with 3 puts its longs
    /// at positions 3 and 4 of AlterEgoData and records 2. The casts rely on the List instances
    /// that Create installs, and a null alterEgos or turnTable makes AddRange throw.
    /// </summary>
    public void Add(
        int nodeId,
        GridCell coordinate,
        IList<long> alterEgos,
        IList<int> turnTable)
    {
        foreach (IList<int> lengths in lengthsToUpdate)
        {
            lengths[lengths.Count - 1]++;
        }
        NodeIds.Add(nodeId);
        Coordinates.Add(coordinate);
        ((List<long>)AlterEgoData).AddRange(alterEgos);
        alterEgoLengths.Add(alterEgos.Count);
        ((List<int>)TurnTableData).AddRange(turnTable);
        turnTableLengths.Add(turnTable.Count);
    }
    /// <summary>
    /// Converts both count lists to segments; RoutingNode has no child table to finish.
    /// </summary>
    internal void Finish()
    {
        var splitter = new PrefixSplitter();
        splitter.ComputeRangesFromLengths(alterEgoLengths, out AlterEgoRanges);
        alterEgoLengths = null;
        splitter.ComputeRangesFromLengths(turnTableLengths, out TurnTableRanges);
        turnTableLengths = null;
    }
    private void WriteNodeIds(ColumnWriter writer)
    {
        writer.WriteInt32s(NodeIds);
    }
    private void WriteCoordinates(ColumnWriter writer)
    {
        writer.WriteGridPoints(Coordinates);
    }
    private void WriteAlterEgos(ColumnWriter writer)
    {
        // Segment starts and then the flat values share one block, matching the order ReadFrom
        // uses for the "AlterEgos" field.
        writer.WriteSpanStarts(AlterEgoRanges);
        writer.WriteInt64s(AlterEgoData);
    }
    private void WriteTurnTable(ColumnWriter writer)
    {
        writer.WriteSpanStarts(TurnTableRanges);
        writer.WriteInt32s(TurnTableData);
    }
}
/// <summary>
/// Edge table with six parallel columns and one value per edge in each. It has no nested lists, and
/// its Add calls count toward the current graph row.
/// </summary>
internal class RoutingEdge
       : MessageBase
{
    internal IList<int> EdgeIds;
    internal IList<int> FromNodeIndices;
    internal IList<int> ToNodeIndices;
    internal IList<byte> NumberOfClones;
    internal IList<long> DataBlob;
    internal IList<long> DataBlob2;
    private IList<int>[] lengthsToUpdate;
    public override int ComputeSize()
    {
        int size = 12;
        if (EdgeIds != null)
        {
            size += EdgeIds.Count * 4;
        }
        if (FromNodeIndices != null)
        {
            size += FromNodeIndices.Count * 4;
        }
        if (ToNodeIndices != null)
        {
            size += ToNodeIndices.Count * 4;
        }
        if (NumberOfClones != null)
        {
            size += NumberOfClones.Count;
        }
        if (DataBlob != null)
        {
            size += DataBlob.Count * 8;
        }
        if (DataBlob2 != null)
        {
            size += DataBlob2.Count * 8;
        }
        return size;
    }
    /// <summary>
    /// Same layout as RoutingGraph.ReadFrom, using the schema table named "RoutingEdge"; every
    /// known field is a single delta-coded array.
    /// </summary>
    internal static RoutingEdge ReadFrom(SchemaStreamReader reader, SchemaModel schema)
    {
        ModelTable table = schema.FindByName("RoutingEdge");
        RoutingEdge result = new RoutingEdge();
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren())
            {
                int childSize = reader.ReadVarUInt();
                reader.SkipBytes(childSize);
            }
        }
        foreach (ModelField field in table.GetFields())
        {
            int fieldSize = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "EdgeId":
                    result.EdgeIds = reader.ReadDeltaInt32Array();
                    break;
                case "FromNodeIndex":
                    result.FromNodeIndices = reader.ReadDeltaInt32Array();
                    break;
                case "ToNodeIndex":
                    result.ToNodeIndices = reader.ReadDeltaInt32Array();
                    break;
                case "NumberOfClones":
                    result.NumberOfClones = reader.ReadDeltaByteArray();
                    break;
                case "DataBlob":
                    result.DataBlob = reader.ReadDeltaInt64Array();
                    break;
                case "DataBlob2":
                    result.DataBlob2 = reader.ReadDeltaInt64Array();
                    break;
                default:
                    reader.SkipBytes(fieldSize);
                    break;
            }
        }
        return result;
    }
    /// <summary>
    /// Columns are written in this order, and ReadFrom consumes blocks in the schema's field order,
    /// so the two must agree.
    /// </summary>
    internal void WriteFields(ColumnWriter writer)
    {
        writer.WriteNested(new Action<ColumnWriter>(WriteEdgeIds));
        writer.WriteNested(new Action<ColumnWriter>(WriteFromNodeIndices));
        writer.WriteNested(new Action<ColumnWriter>(WriteToNodeIndices));
        writer.WriteNested(new Action<ColumnWriter>(WriteNumberOfClones));
        writer.WriteNested(new Action<ColumnWriter>(WriteDataBlob));
        writer.WriteNested(new Action<ColumnWriter>(WriteDataBlob2));
    }
    internal static RoutingEdge Create(params IList<int>[] lengthToUpdate)
    {
        return new RoutingEdge
        {
            lengthsToUpdate = lengthToUpdate,

            EdgeIds = new List<int>(),
            FromNodeIndices = new List<int>(),
            ToNodeIndices = new List<int>(),
            NumberOfClones = new List<byte>(),
            DataBlob = new List<long>(),
            DataBlob2 = new List<long>(),
        };
    }
    /// <summary>
    /// Appends one value to every column so all six stay the same length, and credits the edge to
    /// the graph's current row.
    /// </summary>
    public void Add(
        int edgeId,
        int fromNodeIndex,
        int toNodeIndex,
        byte numberOfClones,
        long dataBlob,
        long dataBlob2)
    {
        foreach (IList<int> lengths in lengthsToUpdate)
        {
            lengths[lengths.Count - 1]++;
        }
        EdgeIds.Add(edgeId);
        FromNodeIndices.Add(fromNodeIndex);
        ToNodeIndices.Add(toNodeIndex);
        NumberOfClones.Add(numberOfClones);
        DataBlob.Add(dataBlob);
        DataBlob2.Add(dataBlob2);
    }
    /// <summary>
    /// There are no nested lists in this table, so there are no counts to convert.
    /// </summary>
    internal void Finish()
    {
        var splitter = new PrefixSplitter();
    }
    private void WriteEdgeIds(ColumnWriter writer)
    {
        writer.WriteInt32s(EdgeIds);
    }
    private void WriteFromNodeIndices(ColumnWriter writer)
    {
        writer.WriteInt32s(FromNodeIndices);
    }
    private void WriteToNodeIndices(ColumnWriter writer)
    {
        writer.WriteInt32s(ToNodeIndices);
    }
    private void WriteNumberOfClones(ColumnWriter writer)
    {
        writer.WriteBytes(NumberOfClones);
    }
    private void WriteDataBlob(ColumnWriter writer)
    {
        writer.WriteInt64s(DataBlob);
    }
    private void WriteDataBlob2(ColumnWriter writer)
    {
        writer.WriteInt64s(DataBlob2);
    }
}
