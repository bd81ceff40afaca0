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
    public int Version()
    {
        if (GetSource().Versions == null)
        {
            return 0;
        }
        if (GetSource().Versions.Count <= GetIndex())
        {
            return 0;
        }
        return GetSource().Versions[GetIndex()];
    }
    private IList<EdgeView> EdgeList()
    {
        if (GetSource().Edges == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetSource().EdgeRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetIndex());
            range.SetCount(1);
        }
        else if (GetSource().EdgeRangeKind == VectorKind.SingleRange)
        {
            range = GetSource().EdgeRanges[0];
        }
        else if (GetSource().EdgeRangeKind != VectorKind.Empty)
        {
            if (GetSource().EdgeRanges.Count <= GetIndex())
            {
                return null;
            }
            range = GetSource().EdgeRanges[GetIndex()];
        }
        return new ChunkList<EdgeView, RoutingEdge>(GetSource().Edges, range);
    }
    public IList<EdgeView> Edges()
    {
        return EdgeList();
    }
    private IList<RoutingNodeView> NodeList()
    {
        if (GetSource().Nodes == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetSource().NodeRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetIndex());
            range.SetCount(1);
        }
        else if (GetSource().NodeRangeKind == VectorKind.SingleRange)
        {
            range = GetSource().NodeRanges[0];
        }
        else if (GetSource().NodeRangeKind != VectorKind.Empty)
        {
            if (GetSource().NodeRanges.Count <= GetIndex())
            {
                return null;
            }
            range = GetSource().NodeRanges[GetIndex()];
        }
        return new ChunkList<RoutingNodeView, RoutingNode>(GetSource().Nodes, range);
    }
    public IList<RoutingNodeView> Nodes()
    {
        return NodeList();
    }
    private IList<SignPostGroupView> SignPostList()
    {
        if (GetSource().SignPosts == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetSource().SignPostRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetIndex());
            range.SetCount(1);
        }
        else if (GetSource().SignPostRangeKind == VectorKind.SingleRange)
        {
            range = GetSource().SignPostRanges[0];
        }
        else if (GetSource().SignPostRangeKind != VectorKind.Empty)
        {
            if (GetSource().SignPostRanges.Count <= GetIndex())
            {
                return null;
            }
            range = GetSource().SignPostRanges[GetIndex()];
        }
        return new ChunkList<SignPostGroupView, SignPostGroup>(GetSource().SignPosts, range);
    }
    public IList<SignPostGroupView> SignPosts()
    {
        return SignPostList();
    }
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Version: {0}", FormatValue((object)Version()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", Edges: {0}", FormatValue(EdgeList()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", Nodes: {0}", FormatValue(NodeList()));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", SignPosts: {0}", FormatValue(SignPostList()));
        return builder.ToString();
    }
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
        using (var reader = new SchemaStreamReader(stream))
        {
            int count = reader.ReadVarUInt();
            return new ChunkList<RoutingGraphView, RoutingGraph>(RoutingGraph.ReadFrom(reader, schema), new Segment(0, count));
        }
    }
    public static int GetCount(IList<RoutingGraphView> list)
    {
        var chunks = list as ChunkList<RoutingGraphView, RoutingGraph>;
        if (chunks != null)
        {
            return chunks.SourceCount();
        }
        return 0;
    }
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
    public int FromEdgeId()
    {
        if (GetSource().FromEdgeIds == null)
        {
            return 0;
        }
        if (GetSource().FromEdgeIds.Count <= GetIndex())
        {
            return 0;
        }
        return GetSource().FromEdgeIds[GetIndex()];
    }
    private IList<SignPostEntryView> SignPostEntryList()
    {
        if (GetSource().SignPosts == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetSource().SignPostRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetIndex());
            range.SetCount(1);
        }
        else if (GetSource().SignPostRangeKind == VectorKind.SingleRange)
        {
            range = GetSource().SignPostRanges[0];
        }
        else if (GetSource().SignPostRangeKind != VectorKind.Empty)
        {
            if (GetSource().SignPostRanges.Count <= GetIndex())
            {
                return null;
            }
            range = GetSource().SignPostRanges[GetIndex()];
        }
        return new ChunkList<SignPostEntryView, SignPostEntry>(GetSource().SignPosts, range);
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
    public long Key()
    {
        if (GetSource().Keys == null)
        {
            return 0L;
        }
        if (GetSource().Keys.Count <= GetIndex())
        {
            return 0L;
        }
        return GetSource().Keys[GetIndex()];
    }
    private IList<SignPostInfoView> InfoList()
    {
        if (GetSource().Infos == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetSource().InfoRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetIndex());
            range.SetCount(1);
        }
        else if (GetSource().InfoRangeKind == VectorKind.SingleRange)
        {
            range = GetSource().InfoRanges[0];
        }
        else if (GetSource().InfoRangeKind != VectorKind.Empty)
        {
            if (GetSource().InfoRanges.Count <= GetIndex())
            {
                return null;
            }
            range = GetSource().InfoRanges[GetIndex()];
        }
        return new ChunkList<SignPostInfoView, SignPostInfo>(GetSource().Infos, range);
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
        if (GetSource().Types == null)
        {
            return 0;
        }
        if (GetSource().Types.Count <= GetIndex())
        {
            return 0;
        }
        return GetSource().Types[GetIndex()];
    }
    public string DelimitedData()
    {
        if (GetSource().DelimitedData == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetSource().DelimitedRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetIndex());
            range.SetCount(1);
        }
        else if (GetSource().DelimitedRangeKind == VectorKind.SingleRange)
        {
            range = GetSource().DelimitedRanges[0];
        }
        else if (GetSource().DelimitedRangeKind != VectorKind.Empty)
        {
            if (GetSource().DelimitedRanges.Count <= GetIndex())
            {
                return null;
            }
            range = GetSource().DelimitedRanges[GetIndex()];
        }
        return new string(GetSource().DelimitedData, range.Offset(), range.Count());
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
        if (GetSource().NodeIds == null)
        {
            return 0;
        }
        if (GetSource().NodeIds.Count <= GetIndex())
        {
            return 0;
        }
        return GetSource().NodeIds[GetIndex()];
    }
    public GridCell Coordinate()
    {
        if (GetSource().Coordinates == null)
        {
            return default(GridCell);
        }
        if (GetSource().Coordinates.Count <= GetIndex())
        {
            return default(GridCell);
        }
        return GetSource().Coordinates[GetIndex()];
    }
    private IList<long> AlterEgoList()
    {
        if (GetSource().AlterEgoData == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetSource().AlterEgoRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetIndex());
            range.SetCount(1);
        }
        else if (GetSource().AlterEgoRangeKind == VectorKind.SingleRange)
        {
            range = GetSource().AlterEgoRanges[0];
        }
        else if (GetSource().AlterEgoRangeKind != VectorKind.Empty)
        {
            if (GetSource().AlterEgoRanges.Count <= GetIndex())
            {
                return null;
            }
            range = GetSource().AlterEgoRanges[GetIndex()];
        }
        return new RangeList<long>(GetSource().AlterEgoData, range);
    }
    public IList<long> AlterEgos()
    {
        return AlterEgoList();
    }
    private IList<int> TurnTableList()
    {
        if (GetSource().TurnTableData == null)
        {
            return null;
        }
        Segment range = new Segment(0, 0);
        if (GetSource().TurnTableRangeKind == VectorKind.OnePerRow)
        {
            range.SetOffset(GetIndex());
            range.SetCount(1);
        }
        else if (GetSource().TurnTableRangeKind == VectorKind.SingleRange)
        {
            range = GetSource().TurnTableRanges[0];
        }
        else if (GetSource().TurnTableRangeKind != VectorKind.Empty)
        {
            if (GetSource().TurnTableRanges.Count <= GetIndex())
            {
                return null;
            }
            range = GetSource().TurnTableRanges[GetIndex()];
        }
        return new RangeList<int>(GetSource().TurnTableData, range);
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
