/*
 * Read-side views over the decoded tables, each pairing a table with a row index and reading that
 * row's values on demand. Scalar accessors fall back to the type's default when the column is
 * missing or the row lies past its end. List accessors map the row to a Segment according to the
 * column's VectorKind and wrap that slice of the child table (ChunkList) or of the flat values
 * (RangeList). RoutingGraphView.ReadList decodes a stream written by RoutingGraph.WriteTo into
 * graph-row views, and callers step down from there to edges, nodes, signpost groups, entries and
 * infos.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

#pragma warning disable 1591
internal class RoutingGraphView
       : ViewBase<RoutingGraph>
{
    public RoutingGraphView()
    {
    }
    internal RoutingGraphView(RoutingGraph graph, int index)
        : base(graph, index)
    {
    }
    /// <summary>
    /// Returns 0 both when the column is missing and when the row lies beyond it, so a stored 0
    /// can't be told apart from those cases.
    /// </summary>
    public int Version()
    {
        if (GetMessage().Versions == null)
        {
            return 0;
        }
        if (GetMessage().Versions.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().Versions[GetRowIndex()];
    }
    /// <summary>
    /// Picks this row's segment. OnePerRow means the row owns exactly the child at its own index,
    /// and SingleRange gives every row the first stored segment. Empty keeps the (0,0) segment,
    /// which yields an empty list. Any other kind reads this row's own segment, or returns null
    /// when there is none. Example: OnePerRow at row 5 yields offset 5, count 1.
    /// </summary>
    private IList<EdgeView> EdgeList()
    {
        if (GetMessage().Edges == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetMessage().EdgeRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetRowIndex());
            range.SetCount(1);
        }
        else if (GetMessage().EdgeRangeKind == VectorKind.SingleRange)
        {
            range = GetMessage().EdgeRanges[0];
        }
        else if (GetMessage().EdgeRangeKind != VectorKind.Empty)
        {
            if (GetMessage().EdgeRanges.Count <= GetRowIndex())
            {
                return null;
            }
            range = GetMessage().EdgeRanges[GetRowIndex()];
        }
        return new ChunkList<EdgeView, RoutingEdge>(GetMessage().Edges, range);
    }
    public IList<EdgeView> Edges()
    {
        return EdgeList();
    }
    /// <summary>
    /// Same segment selection as EdgeList, driven by NodeRangeKind and NodeRanges.
    /// </summary>
    private IList<RoutingNodeView> NodeList()
    {
        if (GetMessage().Nodes == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetMessage().NodeRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetRowIndex());
            range.SetCount(1);
        }
        else if (GetMessage().NodeRangeKind == VectorKind.SingleRange)
        {
            range = GetMessage().NodeRanges[0];
        }
        else if (GetMessage().NodeRangeKind != VectorKind.Empty)
        {
            if (GetMessage().NodeRanges.Count <= GetRowIndex())
            {
                return null;
            }
            range = GetMessage().NodeRanges[GetRowIndex()];
        }
        return new ChunkList<RoutingNodeView, RoutingNode>(GetMessage().Nodes, range);
    }
    public IList<RoutingNodeView> Nodes()
    {
        return NodeList();
    }
    /// <summary>
    /// Same segment selection as EdgeList, driven by SignPostRangeKind and SignPostRanges.
    /// </summary>
    private IList<SignPostGroupView> SignPostList()
    {
        if (GetMessage().SignPosts == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetMessage().SignPostRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetRowIndex());
            range.SetCount(1);
        }
        else if (GetMessage().SignPostRangeKind == VectorKind.SingleRange)
        {
            range = GetMessage().SignPostRanges[0];
        }
        else if (GetMessage().SignPostRangeKind != VectorKind.Empty)
        {
            if (GetMessage().SignPostRanges.Count <= GetRowIndex())
            {
                return null;
            }
            range = GetMessage().SignPostRanges[GetRowIndex()];
        }
        return new ChunkList<SignPostGroupView, SignPostGroup>(GetMessage().SignPosts, range);
    }
    public IList<SignPostGroupView> SignPosts()
    {
        return SignPostList();
    }
    /// <summary>
    /// Uses the invariant culture so the text does not change with the machine's locale, and goes
    /// through the private list builders.
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Version: {0}", FormatValue((object)Version()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", Edges: {0}", FormatValue(EdgeList()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", Nodes: {0}", FormatValue(NodeList()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", SignPosts: {0}", FormatValue(SignPostList()));
        return builder.ToString();
    }
    /// <summary>
    /// Reads what RoutingGraph.WriteTo writes: the leading byte is read and ignored, then the row
    /// count, then the whole graph table. The result is a ChunkList over rows 0 to count-1 of that
    /// single decoded graph.
    /// </summary>
    public static IList<RoutingGraphView> ReadList(Stream stream, SchemaModel schema)
    {
        if (stream == null)
        {
            throw new ArgumentNullException("stream");
        }
        if (schema == null)
        {
            throw new ArgumentNullException("schema");
        }
        stream.ReadByte();
        // The graph is fully read inside this block, before the reader is disposed.
        using (var reader = new SchemaStreamReader(stream))
        {
            int count = reader.ReadVarUInt();
            return new ChunkList<RoutingGraphView, RoutingGraph>(RoutingGraph.ReadFrom(reader, schema), new Segment(0, count));
        }
    }
    /// <summary>
    /// Only a ChunkList such as ReadList returns reports a count; any other list, or null, gives 0.
    /// </summary>
    public static int GetCount(IList<RoutingGraphView> list)
    {
        var chunks = list as ChunkList<RoutingGraphView, RoutingGraph>;
        if (chunks != null)
        {
            return chunks.SourceCount();
        }
        return 0;
    }
    /// <summary>
    /// Builder with no parent counts to bump, as a top-level graph needs. Fill it with AddVersion
    /// and child Add calls, then call Finish before WriteTo.
    /// </summary>
    public static RoutingGraph CreateEmpty()
    {
        return RoutingGraph.Create(Array.Empty<IList<int>>());
    }
}
internal class SignPostGroupView
       : ViewBase<SignPostGroup>
{
    public SignPostGroupView()
    {
    }
    internal SignPostGroupView(SignPostGroup group, int index)
        : base(group, index)
    {
    }
    /// <summary>
    /// 0 for a missing column or a row past its end.
    /// </summary>
    public int FromEdgeId()
    {
        if (GetMessage().FromEdgeIds == null)
        {
            return 0;
        }
        if (GetMessage().FromEdgeIds.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().FromEdgeIds[GetRowIndex()];
    }
    /// <summary>
    /// Same segment selection as RoutingGraphView.EdgeList, over this group's SignPostRangeKind and
    /// SignPostRanges.
    /// </summary>
    private IList<SignPostEntryView> SignPostEntryList()
    {
        if (GetMessage().SignPosts == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetMessage().SignPostRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetRowIndex());
            range.SetCount(1);
        }
        else if (GetMessage().SignPostRangeKind == VectorKind.SingleRange)
        {
            range = GetMessage().SignPostRanges[0];
        }
        else if (GetMessage().SignPostRangeKind != VectorKind.Empty)
        {
            if (GetMessage().SignPostRanges.Count <= GetRowIndex())
            {
                return null;
            }
            range = GetMessage().SignPostRanges[GetRowIndex()];
        }
        return new ChunkList<SignPostEntryView, SignPostEntry>(GetMessage().SignPosts, range);
    }
    public IList<SignPostEntryView> SignPosts()
    {
        return SignPostEntryList();
    }
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "FromEdgeId: {0}", FormatValue((object)FromEdgeId()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", SignPosts: {0}", FormatValue(SignPostEntryList()));
        return builder.ToString();
    }
}
internal class SignPostEntryView
       : ViewBase<SignPostEntry>
{
    public SignPostEntryView()
    {
    }
    internal SignPostEntryView(SignPostEntry entry, int index)
        : base(entry, index)
    {
    }
    /// <summary>
    /// 0L for a missing column or a row past its end.
    /// </summary>
    public long Key()
    {
        if (GetMessage().Keys == null)
        {
            return 0L;
        }
        if (GetMessage().Keys.Count <= GetRowIndex())
        {
            return 0L;
        }
        return GetMessage().Keys[GetRowIndex()];
    }
    /// <summary>
    /// Same segment selection as RoutingGraphView.EdgeList, over InfoRangeKind and InfoRanges,
    /// yielding SignPostInfoView rows.
    /// </summary>
    private IList<SignPostInfoView> InfoList()
    {
        if (GetMessage().Infos == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetMessage().InfoRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetRowIndex());
            range.SetCount(1);
        }
        else if (GetMessage().InfoRangeKind == VectorKind.SingleRange)
        {
            range = GetMessage().InfoRanges[0];
        }
        else if (GetMessage().InfoRangeKind != VectorKind.Empty)
        {
            if (GetMessage().InfoRanges.Count <= GetRowIndex())
            {
                return null;
            }
            range = GetMessage().InfoRanges[GetRowIndex()];
        }
        return new ChunkList<SignPostInfoView, SignPostInfo>(GetMessage().Infos, range);
    }
    public IList<SignPostInfoView> Infos()
    {
        return InfoList();
    }
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Key: {0}", FormatValue((object)Key()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", SignPostInfos: {0}", FormatValue(InfoList()));
        return builder.ToString();
    }
}
internal class SignPostInfoView
       : ViewBase<SignPostInfo>
{
    public SignPostInfoView()
    {
    }
    internal SignPostInfoView(SignPostInfo info, int index)
        : base(info, index)
    {
    }
    public byte Type()
    {
        if (GetMessage().Types == null)
        {
            return 0;
        }
        if (GetMessage().Types.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().Types[GetRowIndex()];
    }
    /// <summary>
    /// Slices the packed char array by the row's segment. Empty kind gives the (0,0) slice, an
    /// empty string. OnePerRow gives a single character, so row 3 yields a one-char string holding
    /// DelimitedData[3]. The method returns null only when there is no char data or the row has no
    /// segment.
    /// </summary>
    public string DelimitedData()
    {
        if (GetMessage().DelimitedData == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetMessage().DelimitedRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetRowIndex());
            range.SetCount(1);
        }
        else if (GetMessage().DelimitedRangeKind == VectorKind.SingleRange)
        {
            range = GetMessage().DelimitedRanges[0];
        }
        else if (GetMessage().DelimitedRangeKind != VectorKind.Empty)
        {
            if (GetMessage().DelimitedRanges.Count <= GetRowIndex())
            {
                return null;
            }
            range = GetMessage().DelimitedRanges[GetRowIndex()];
        }
        // The string constructor throws if the segment runs past the end of DelimitedData.
        return new string(GetMessage().DelimitedData, range.Offset(), range.Count());
    }
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Type: {0}", FormatValue((object)Type()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", DelimitedData: {0}", FormatValue(DelimitedData()));
        return builder.ToString();
    }
}
internal class RoutingNodeView
       : ViewBase<RoutingNode>
{
    public RoutingNodeView()
    {
    }
    internal RoutingNodeView(RoutingNode node, int index)
        : base(node, index)
    {
    }
    public int NodeId()
    {
        if (GetMessage().NodeIds == null)
        {
            return 0;
        }
        if (GetMessage().NodeIds.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().NodeIds[GetRowIndex()];
    }
    /// <summary>
    /// default(GridCell) for a missing column or a row past its end.
    /// </summary>
    public GridCell Coordinate()
    {
        if (GetMessage().Coordinates == null)
        {
            return default(GridCell);
        }
        if (GetMessage().Coordinates.Count <= GetRowIndex())
        {
            return default(GridCell);
        }
        return GetMessage().Coordinates[GetRowIndex()];
    }
    /// <summary>
    /// Same segment selection as the other list accessors, but it wraps the flat AlterEgoData in a
    /// RangeList instead of child views; the null check is on the data, not on the segments.
    /// </summary>
    private IList<long> AlterEgoList()
    {
        if (GetMessage().AlterEgoData == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetMessage().AlterEgoRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetRowIndex());
            range.SetCount(1);
        }
        else if (GetMessage().AlterEgoRangeKind == VectorKind.SingleRange)
        {
            range = GetMessage().AlterEgoRanges[0];
        }
        else if (GetMessage().AlterEgoRangeKind != VectorKind.Empty)
        {
            if (GetMessage().AlterEgoRanges.Count <= GetRowIndex())
            {
                return null;
            }
            range = GetMessage().AlterEgoRanges[GetRowIndex()];
        }
        return new RangeList<long>(GetMessage().AlterEgoData, range);
    }
    public IList<long> AlterEgos()
    {
        return AlterEgoList();
    }
    /// <summary>
    /// Same as AlterEgoList, over TurnTableRangeKind, TurnTableRanges and the flat TurnTableData.
    /// </summary>
    private IList<int> TurnTableList()
    {
        if (GetMessage().TurnTableData == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetMessage().TurnTableRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetRowIndex());
            range.SetCount(1);
        }
        else if (GetMessage().TurnTableRangeKind == VectorKind.SingleRange)
        {
            range = GetMessage().TurnTableRanges[0];
        }
        else if (GetMessage().TurnTableRangeKind != VectorKind.Empty)
        {
            if (GetMessage().TurnTableRanges.Count <= GetRowIndex())
            {
                return null;
            }
            range = GetMessage().TurnTableRanges[GetRowIndex()];
        }
        return new RangeList<int>(GetMessage().TurnTableData, range);
    }
    public IList<int> TurnTable()
    {
        return TurnTableList();
    }
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "NodeId: {0}", FormatValue((object)NodeId()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", Coordinate: {0}", FormatValue((object)Coordinate()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", AlterEgos: {0}", FormatValue(AlterEgoList()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", TurnTable: {0}", FormatValue(TurnTableList()));
        return builder.ToString();
    }
}
#pragma warning restore 1591
