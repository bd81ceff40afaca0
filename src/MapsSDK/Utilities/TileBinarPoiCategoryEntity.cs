/*
 * Stores an ontology as linked column tables: each Ontology row owns a range of rows in four child
 * tables holding primitive types, entity types, name roles and relationship types, the last two
 * sharing the NameIdPair layout. Building runs CreateBuilder, then per row BeginRecord followed by
 * the child tables' AddEntry calls, then Finish and Serialize. BeginRecord opens a zero counter
 * for each child, and each child AddEntry bumps the last counter through its lengthToUpdate lists.
 * Finish turns the counters into range segments and packs each child's key strings. Reading parses
 * the same layout against a schema, and the row views slice the shared columns per row.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
#pragma warning disable 1591

/// <summary>
/// Ontology
/// </summary>
internal class Ontology : MessageBase
{
    /// <summary>
    /// Incremented by each BeginRecord and written by Serialize as the row count that
    /// OntologyItem.Read uses as the list length; ReadOntology does not set it.
    /// </summary>
    internal int Revision;
    /// <summary>
    /// Each child table is paired with a segment list giving every Ontology row its range of child
    /// rows, and a mode telling the views how to read those segments.
    /// </summary>
    internal IList<Segment> PrimitiveTypeOffsets;
    internal VectorKind PrimitiveTypeOffsetKind;
    public PrimitiveTypeTable PrimitiveTypes;
    internal IList<Segment> EntityTypeOffsets;
    internal VectorKind EntityTypeOffsetKind;
    public EntityTypeTable EntityTypes;
    internal IList<Segment> NameRoleOffsets;
    internal VectorKind NameRoleOffsetKind;
    public NameIdPair NameRoles;
    internal IList<Segment> RelationshipTypeOffsets;
    internal VectorKind RelationshipTypeOffsetKind;
    public NameIdPair RelationshipTypes;
    /// <summary>
    /// Counter lists of an enclosing table, if any; BeginRecord bumps the last element of each so
    /// that table's current row counts this record.
    /// </summary>
    private IList<int>[] lengthToUpdate;
    /// <summary>
    /// Child row counts per Ontology row, handed to the PrimitiveTypes builder as its counter list;
    /// BeginRecord, two PrimitiveTypes.AddEntry calls, BeginRecord and one more call leave [2, 1].
    /// </summary>
    private IList<int> primitiveTypeCounts;
    private IList<int> entityTypeCounts;
    private IList<int> nameRoleCounts;
    private IList<int> relationshipTypeCounts;

    /// <summary>Initializes a new instance of the Ontology class.</summary>
    public Ontology()
    {
    }
    /// <summary>
    /// Estimate of 12 bytes plus 8 per segment in each of the four offset lists, plus each child
    /// table's own estimate; two rows with two segments in every list give 12 + 4 * 16 = 76 before
    /// the children are added.
    /// </summary>
    public override int ComputeSize()
    {
        int totalLength = 12;
        if (PrimitiveTypeOffsets != null)
            totalLength += PrimitiveTypeOffsets.Count * 8;
        if (EntityTypeOffsets != null)
            totalLength += EntityTypeOffsets.Count * 8;
        if (NameRoleOffsets != null)
            totalLength += NameRoleOffsets.Count * 8;
        if (RelationshipTypeOffsets != null)
            totalLength += RelationshipTypeOffsets.Count * 8;
        if (PrimitiveTypes != null)
            totalLength += PrimitiveTypes.ComputeSize();
        if (EntityTypes != null)
            totalLength += EntityTypes.ComputeSize();
        if (NameRoles != null)
            totalLength += NameRoles.ComputeSize();
        if (RelationshipTypes != null)
            totalLength += RelationshipTypes.ComputeSize();
        return totalLength;
    }
    internal static Ontology ReadOntology(SchemaStreamReader parser, SchemaModel schema)
    {
        var fbsTable = schema.FindByName("Ontology");
        var instance = new Ontology();
        // No child table content is kept: one byte array is read and dropped and each child block
        // is skipped by its length prefix.
        if (fbsTable.HasChildTables())
        {
            parser.ReadDeltaByteArray();
            foreach (var child in fbsTable.GetChildren())
            {
                var childLength = parser.ReadVarUInt();
                parser.SkipBytes(childLength);
            }
        }
        foreach (var field in fbsTable.GetFields())
        {
            // The field length is only used to skip unknown labels; a known field must consume
            // exactly that many bytes or the next field is read from the wrong place.
            var fieldLength = parser.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "PrimitiveType":
                    // Each child field is its offset list followed by the whole child table read
                    // in place, so the offsets and the nested table come from the same field
                    // bytes.
                    instance.PrimitiveTypeOffsets = parser.ReadEncodedRangesChecked(out instance.PrimitiveTypeOffsetKind);
                    instance.PrimitiveTypes = PrimitiveTypeTable.Read(parser, schema);
                    break;
                case "EntityType":
                    instance.EntityTypeOffsets = parser.ReadEncodedRangesChecked(out instance.EntityTypeOffsetKind);
                    instance.EntityTypes = EntityTypeTable.Read(parser, schema);
                    break;
                case "NameRole":
                    instance.NameRoleOffsets = parser.ReadEncodedRangesChecked(out instance.NameRoleOffsetKind);
                    instance.NameRoles = NameIdPair.Read(parser, schema);
                    break;
                case "RelationshipType":
                    instance.RelationshipTypeOffsets = parser.ReadEncodedRangesChecked(out instance.RelationshipTypeOffsetKind);
                    // RelationshipType reads a second, separate NameIdPair table, using the same
                    // schema entry as NameRole.
                    instance.RelationshipTypes = NameIdPair.Read(parser, schema);
                    break;
                default:
                    parser.SkipBytes(fieldLength);
                    break;
            }
        }
        return instance;
    }
    /// <summary>
    /// Requires Finish first, since on a builder the offset lists that the section writers send are
    /// only produced by Finish; the marker byte and Revision come before the sections.
    /// </summary>
    public void Serialize(Stream destination)
    {
        destination.WriteByte(1);
        var output = new ColumnWriter(destination);
        output.WriteVarUInt(this.Revision);
        this.WriteSections(output);
    }
    internal void WriteSections(ColumnWriter output)
    {
        // ReadOntology takes fields in the schema's order, so the four sections must keep this
        // order to line up with it.
        output.WriteNested(this.WritePrimitiveTypes);
        output.WriteNested(this.WriteEntityTypes);
        output.WriteNested(this.WriteNameRoles);
        output.WriteNested(this.WriteRelationshipTypes);
    }
    /// <summary>
    /// Wires each child builder to its own fresh counter list, so child AddEntry calls count
    /// against the current Ontology row; the lists passed in belong to an enclosing table, if any.
    /// </summary>
    internal static Ontology CreateBuilder(params IList<int>[] lengthToUpdate)
    {
        var instance = new Ontology();
        instance.lengthToUpdate = lengthToUpdate;
        instance.primitiveTypeCounts = new List<int>();
        instance.PrimitiveTypes = PrimitiveTypeTable.CreateBuilder(instance.primitiveTypeCounts);
        instance.entityTypeCounts = new List<int>();
        instance.EntityTypes = EntityTypeTable.CreateBuilder(instance.entityTypeCounts);
        instance.nameRoleCounts = new List<int>();
        instance.NameRoles = NameIdPair.CreateBuilder(instance.nameRoleCounts);
        instance.relationshipTypeCounts = new List<int>();
        instance.RelationshipTypes = NameIdPair.CreateBuilder(instance.relationshipTypeCounts);
        return instance;
    }
    /// <summary>
    /// Must come before the child AddEntry calls of a row; a child AddEntry with no prior
    /// BeginRecord finds its counter list empty and throws on list[-1].
    /// </summary>
    public void BeginRecord()
    {
        foreach (var list in this.lengthToUpdate) // for each field of the table that has a prefix on each element
        {
            list[list.Count - 1]++; // we just added an element to the end of each list
        }

        this.Revision++;
        // Opens a zero counter in each of the four lists for the new row; an Ontology row with no
        // child entries keeps its 0.
        this.primitiveTypeCounts.Add(0);
        this.entityTypeCounts.Add(0);
        this.nameRoleCounts.Add(0);
        this.relationshipTypeCounts.Add(0);
    }
    /// <summary>
    /// Call once, after the last child AddEntry and before Serialize; the counter lists are set to
    /// null, so a later BeginRecord throws NullReferenceException.
    /// </summary>
    public void Finish()
    {
        var splitter = new PrefixSplitter();
        // Each count list becomes the matching offset list before the children are finished, so
        // counts [2, 1] describe a first row with two child rows and a second with one.
        splitter.ComputeRangesFromLengths(this.primitiveTypeCounts, out this.PrimitiveTypeOffsets);
        this.primitiveTypeCounts = null;
        splitter.ComputeRangesFromLengths(this.entityTypeCounts, out this.EntityTypeOffsets);
        this.entityTypeCounts = null;
        splitter.ComputeRangesFromLengths(this.nameRoleCounts, out this.NameRoleOffsets);
        this.nameRoleCounts = null;
        splitter.ComputeRangesFromLengths(this.relationshipTypeCounts, out this.RelationshipTypeOffsets);
        this.relationshipTypeCounts = null;
        // Children are finished last, after the counts have been turned into offsets.
        this.PrimitiveTypes.Finish();
        this.EntityTypes.Finish();
        this.NameRoles.Finish();
        this.RelationshipTypes.Finish();
    }
    private void WritePrimitiveTypes(ColumnWriter output)
    {
        // Offsets go out first and the child table's columns follow within the same section, the
        // order ReadOntology reads them back.
        output.WriteSpanStarts(this.PrimitiveTypeOffsets);
        this.PrimitiveTypes.Write(output);
    }
    private void WriteEntityTypes(ColumnWriter output)
    {
        output.WriteSpanStarts(this.EntityTypeOffsets);
        this.EntityTypes.Write(output);
    }
    private void WriteNameRoles(ColumnWriter output)
    {
        output.WriteSpanStarts(this.NameRoleOffsets);
        this.NameRoles.Write(output);
    }
    private void WriteRelationshipTypes(ColumnWriter output)
    {
        output.WriteSpanStarts(this.RelationshipTypeOffsets);
        this.RelationshipTypes.Write(output);
    }
}

/// <summary>OntologyItem</summary>
internal class OntologyItem : ViewBase<Ontology>
{
    /// <summary>Initializes a new instance of the OntologyItem class.</summary>
    public OntologyItem()
    {
    }

    internal OntologyItem(Ontology table, int index) : base(table, index)
    {
    }

    /// <summary>
    /// Null when the table has no primitive type child. OnePerRow gives row i only child row i,
    /// SingleRange gives every row the first range, and the per-row mode returns null for a row
    /// past the end of the offsets.
    /// </summary>
    private IList<PrimitiveTypeDefinition> PrimitiveTypeList
    {
        get
        {
            var table = this.GetMessage();
            var index = this.GetRowIndex();
            if (table.PrimitiveTypes == null)
                return null;
            var segment = new Segment(0, 0);
            switch (table.PrimitiveTypeOffsetKind)
            {
                case VectorKind.OnePerRow:
                    segment.SetOffset(index);
                    segment.SetCount(1);
                    break;
                case VectorKind.SingleRange:
                    segment = table.PrimitiveTypeOffsets[0];
                    break;
                case VectorKind.Empty:
                    break;
                default:
                    if (index >= table.PrimitiveTypeOffsets.Count)
                        return null;
                    segment = table.PrimitiveTypeOffsets[index];
                    break;
            }
            // The ChunkList pairs the child table with this row's segment, so its items are child
            // rows inside that range.
            return new ChunkList<PrimitiveTypeDefinition, PrimitiveTypeTable>(table.PrimitiveTypes, segment);
        }
    }

    /// <summary>
    /// Each call builds a new list through the getter.
    /// </summary>
    public IList<PrimitiveTypeDefinition> PrimitiveTypes()
    {
        return this.PrimitiveTypeList;
    }

    /// <summary>
    /// Same selection as PrimitiveTypeList, over the entity type child and its offsets and mode.
    /// </summary>
    private IList<EntityTypeDefinition> EntityTypeList
    {
        get
        {
            var table = this.GetMessage();
            var index = this.GetRowIndex();
            if (table.EntityTypes == null)
                return null;
            var segment = new Segment(0, 0);
            switch (table.EntityTypeOffsetKind)
            {
                case VectorKind.OnePerRow:
                    segment.SetOffset(index);
                    segment.SetCount(1);
                    break;
                case VectorKind.SingleRange:
                    segment = table.EntityTypeOffsets[0];
                    break;
                case VectorKind.Empty:
                    break;
                default:
                    if (index >= table.EntityTypeOffsets.Count)
                        return null;
                    segment = table.EntityTypeOffsets[index];
                    break;
            }
            return new ChunkList<EntityTypeDefinition, EntityTypeTable>(table.EntityTypes, segment);
        }
    }

    public IList<EntityTypeDefinition> EntityTypes()
    {
        return this.EntityTypeList;
    }

    /// <summary>
    /// Name roles and relationship types share the NameIdPair row view but read separate tables and
    /// offset lists.
    /// </summary>
    private IList<NameIdPairItem> NameRoleList
    {
        get
        {
            var table = this.GetMessage();
            var index = this.GetRowIndex();
            if (table.NameRoles == null)
                return null;
            var segment = new Segment(0, 0);
            switch (table.NameRoleOffsetKind)
            {
                case VectorKind.OnePerRow:
                    segment.SetOffset(index);
                    segment.SetCount(1);
                    break;
                case VectorKind.SingleRange:
                    segment = table.NameRoleOffsets[0];
                    break;
                case VectorKind.Empty:
                    break;
                default:
                    if (index >= table.NameRoleOffsets.Count)
                        return null;
                    segment = table.NameRoleOffsets[index];
                    break;
            }
            return new ChunkList<NameIdPairItem, NameIdPair>(table.NameRoles, segment);
        }
    }

    public IList<NameIdPairItem> NameRoles()
    {
        return this.NameRoleList;
    }

    private IList<NameIdPairItem> RelationshipTypeList
    {
        get
        {
            var table = this.GetMessage();
            var index = this.GetRowIndex();
            if (table.RelationshipTypes == null)
                return null;
            var segment = new Segment(0, 0);
            switch (table.RelationshipTypeOffsetKind)
            {
                case VectorKind.OnePerRow:
                    segment.SetOffset(index);
                    segment.SetCount(1);
                    break;
                case VectorKind.SingleRange:
                    segment = table.RelationshipTypeOffsets[0];
                    break;
                case VectorKind.Empty:
                    break;
                default:
                    if (index >= table.RelationshipTypeOffsets.Count)
                        return null;
                    segment = table.RelationshipTypeOffsets[index];
                    break;
            }
            return new ChunkList<NameIdPairItem, NameIdPair>(table.RelationshipTypes, segment);
        }
    }

    public IList<NameIdPairItem> RelationshipTypes()
    {
        return this.RelationshipTypeList;
    }

    /// <summary>
    /// Formats each child list with the invariant culture; every list is built again here.
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendFormat(CultureInfo.InvariantCulture, "PrimitiveType: {0}", FormatValue(this.PrimitiveTypeList));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", EntityType: {0}", FormatValue(this.EntityTypeList));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", NameRole: {0}", FormatValue(this.NameRoleList));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", RelationshipType: {0}", FormatValue(this.RelationshipTypeList));
        return builder.ToString();
    }

    /// <summary>
    /// Checks both arguments, discards the marker byte Serialize writes, then reads the row count
    /// and the table; the returned list spans rows 0 to count - 1.
    /// </summary>
    public static IList<OntologyItem> Read(Stream stream, SchemaModel schema)
    {
        if (stream == null)
            throw new ArgumentNullException(nameof(stream));
        if (schema == null)
            throw new ArgumentNullException(nameof(schema));
        stream.ReadByte();
        using (var parser = new SchemaStreamReader(stream))
        {
            var count = parser.ReadVarUInt();
            return new ChunkList<OntologyItem, Ontology>(Ontology.ReadOntology(parser, schema), new Segment(0, count));
        }
    }

    /// <summary>
    /// Returns the source count for a ChunkList such as Read returns, and 0 for any other list,
    /// null included.
    /// </summary>
    public static int GetRevision(IList<OntologyItem> items)
    {
        var chunkList = items as ChunkList<OntologyItem, Ontology>;
        if (chunkList != null)
            return chunkList.SourceCount();
        return 0;
    }

    /// <summary>
    /// Returns a top-level builder with no enclosing counters, so BeginRecord's counter loop has
    /// nothing to update.
    /// </summary>
    public static Ontology CreateEmpty()
    {
        return Ontology.CreateBuilder();
    }
}

/// <summary>
/// PrimitiveTypeTable
/// </summary>
internal class PrimitiveTypeTable : MessageBase
{
    /// <summary>
    /// Key names are packed by Finish into one shared character array plus a segment per row.
    /// </summary>
    internal IList<Segment> TypeKeyOffsets;
    internal VectorKind TypeKeyOffsetKind;
    internal char[] TypeKeyChars;
    internal IList<int> TypeIds;
    internal IList<byte> GeometryTypes;
    private IList<int>[] lengthToUpdate;
    /// <summary>
    /// Raw key names held only while building; Finish packs them and sets this to null.
    /// </summary>
    private IList<string> typeKeyNames;

    /// <summary>Initializes a new instance of the PrimitiveTypeTable class.</summary>
    public PrimitiveTypeTable()
    {
    }
    /// <summary>
    /// Estimate of 12 bytes plus 8 per segment, 4 per id, 1 per geometry byte and 2 per character;
    /// two rows with two segments and 10 characters give 12 + 16 + 8 + 2 + 20 = 58.
    /// </summary>
    public override int ComputeSize()
    {
        int totalLength = 12;
        if (TypeKeyOffsets != null)
            totalLength += TypeKeyOffsets.Count * 8;
        if (TypeIds != null)
            totalLength += TypeIds.Count * 4;
        if (GeometryTypes != null)
            totalLength += GeometryTypes.Count * 1;
        if (this.TypeKeyChars != null)
            totalLength += (this.TypeKeyChars.Length * sizeof(char));
        return totalLength;
    }
    internal static PrimitiveTypeTable Read(SchemaStreamReader parser, SchemaModel schema)
    {
        // Looks up the schema entry named after the row view type, not after this class.
        var fbsTable = schema.FindByName("PrimitiveTypeDefinition");
        var instance = new PrimitiveTypeTable();
        if (fbsTable.HasChildTables())
        {
            parser.ReadDeltaByteArray();
            foreach (var child in fbsTable.GetChildren())
            {
                var childLength = parser.ReadVarUInt();
                parser.SkipBytes(childLength);
            }
        }
        foreach (var field in fbsTable.GetFields())
        {
            var fieldLength = parser.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "TypeKeyName":
                    // Key name segments come from ReadRangeOrSingle, which also sets the mode the
                    // view uses, and then the characters those segments index.
                    instance.TypeKeyOffsets = parser.ReadRangeOrSingle(out instance.TypeKeyOffsetKind);
                    instance.TypeKeyChars = parser.ReadDeltaCharArray();
                    break;
                case "TypeId":
                    instance.TypeIds = parser.ReadDeltaInt32Array();
                    break;
                case "GeometryType":
                    instance.GeometryTypes = parser.ReadDeltaByteArray();
                    break;
                default:
                    parser.SkipBytes(fieldLength);
                    break;
            }
        }
        return instance;
    }
    /// <summary>
    /// The three columns must keep the schema's field order that Read follows.
    /// </summary>
    internal void Write(ColumnWriter output)
    {
        output.WriteNested(this.WriteTypeKeyNames);
        output.WriteNested(this.WriteTypeIds);
        output.WriteNested(this.WriteGeometryTypes);
    }
    /// <summary>
    /// The counter lists normally come from Ontology.CreateBuilder, so each AddEntry counts against
    /// the current Ontology row.
    /// </summary>
    internal static PrimitiveTypeTable CreateBuilder(params IList<int>[] lengthToUpdate)
    {
        var instance = new PrimitiveTypeTable();
        instance.lengthToUpdate = lengthToUpdate;
        instance.typeKeyNames = new List<String>();
        instance.TypeIds = new List<int>();
        instance.GeometryTypes = new List<byte>();
        return instance;
    }
    /// <summary>
    /// Appends one row to all three columns at once, keeping them the same length; the geometry
    /// kind is stored as a byte and cast back by the view.
    /// </summary>
    public void AddEntry(string typeKeyName, int typeId, GeometryKind geometryType)
    {
        foreach (var list in this.lengthToUpdate) // for each field of the table that has a prefix on each element
        {
            list[list.Count - 1]++; // we just added an element to the end of each list
        }
        this.typeKeyNames.Add(typeKeyName);
        this.TypeIds.Add(typeId);
        this.GeometryTypes.Add((byte)geometryType);
    }
    /// <summary>
    /// Called from Ontology.Finish; it packs the collected names into TypeKeyOffsets and
    /// TypeKeyChars, and a later AddEntry throws because the name list is null.
    /// </summary>
    internal void Finish()
    {
        var splitter = new PrefixSplitter();
        splitter.SplitSharedPrefixes(this.typeKeyNames, out this.TypeKeyOffsets, out this.TypeKeyChars);
        this.typeKeyNames = null;
    }
    private void WriteTypeKeyNames(ColumnWriter output)
    {
        // Segments are written before the characters, the order Read reads them.
        output.WriteSpans(this.TypeKeyOffsets, false);
        output.WriteChars(this.TypeKeyChars);
    }
    private void WriteTypeIds(ColumnWriter output)
    {
        output.WriteInt32s(this.TypeIds);
    }
    private void WriteGeometryTypes(ColumnWriter output)
    {
        output.WriteBytes(this.GeometryTypes);
    }
}

/// <summary>PrimitiveTypeDefinition</summary>
internal class PrimitiveTypeDefinition : ViewBase<PrimitiveTypeTable>
{
    /// <summary>Initializes a new instance of the PrimitiveTypeDefinition class.</summary>
    public PrimitiveTypeDefinition()
    {
    }

    internal PrimitiveTypeDefinition(PrimitiveTypeTable table, int index) : base(table, index)
    {
    }

    /// <summary>
    /// Null when the table has no key characters; otherwise chosen by the same mode rules as the
    /// other text getters, with Empty giving an empty string.
    /// </summary>
    public string TypeKeyName
    {
        get
        {
            var table = this.GetMessage();
            var index = this.GetRowIndex();
            if (table.TypeKeyChars == null)
                return null;
            var segment = new Segment(0, 0);
            switch (table.TypeKeyOffsetKind)
            {
                // OnePerRow gives each row the single character at its own index.
                case VectorKind.OnePerRow:
                    segment.SetOffset(index);
                    segment.SetCount(1);
                    break;
                case VectorKind.SingleRange:
                    segment = table.TypeKeyOffsets[0];
                    break;
                case VectorKind.Empty:
                    break;
                default:
                    // A row past the end of the per-row segments yields null instead of throwing.
                    if (index >= table.TypeKeyOffsets.Count)
                        return null;
                    segment = table.TypeKeyOffsets[index];
                    break;
            }
            return new string(table.TypeKeyChars, segment.Offset(), segment.Count());
        }
    }

    /// <summary>
    /// A missing column or a row past its end reads as 0, which looks the same as a stored 0.
    /// </summary>
    public int TypeId
    {
        get
        {
            var ids = this.GetMessage().TypeIds;
            var index = this.GetRowIndex();
            if (ids == null || index >= ids.Count)
                return 0;
            return ids[index];
        }
    }

    /// <summary>
    /// A missing column or a row past its end gives the enum's default value; otherwise the stored
    /// byte is cast back to GeometryKind.
    /// </summary>
    public GeometryKind GeometryType
    {
        get
        {
            var geometryTypes = this.GetMessage().GeometryTypes;
            var index = this.GetRowIndex();
            if (geometryTypes == null || index >= geometryTypes.Count)
                return default(GeometryKind);
            return (GeometryKind)geometryTypes[index];
        }
    }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendFormat(CultureInfo.InvariantCulture, "TypeKeyName: {0}", FormatValue(this.TypeKeyName));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", TypeId: {0}", FormatValue(this.TypeId));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", GeometryType: {0}", FormatValue(this.GeometryType));
        return builder.ToString();
    }
}

/// <summary>
/// EntityTypeTable
/// </summary>
internal class EntityTypeTable : MessageBase
{
    /// <summary>
    /// Key names follow the same packed layout as in PrimitiveTypeTable: one character array and a
    /// segment per row.
    /// </summary>
    internal IList<Segment> TypeKeyOffsets;
    internal VectorKind TypeKeyOffsetKind;
    internal char[] TypeKeyChars;
    internal IList<int> TypeIds;
    /// <summary>
    /// Parent ids are stored row by row alongside TypeIds, so row i's parent is ParentTypeIds[i].
    /// </summary>
    internal IList<int> ParentTypeIds;
    private IList<int>[] lengthToUpdate;
    private IList<string> typeKeyNames;

    /// <summary>Initializes a new instance of the EntityTypeTable class.</summary>
    public EntityTypeTable()
    {
    }
    /// <summary>
    /// Estimate of 12 bytes plus 8 per segment, 4 per type id, 4 per parent id and 2 per character;
    /// three rows with three segments and 12 characters give 12 + 24 + 12 + 12 + 24 = 84.
    /// </summary>
    public override int ComputeSize()
    {
        int totalLength = 12;
        if (TypeKeyOffsets != null)
            totalLength += TypeKeyOffsets.Count * 8;
        if (TypeIds != null)
            totalLength += TypeIds.Count * 4;
        if (ParentTypeIds != null)
            totalLength += ParentTypeIds.Count * 4;
        if (this.TypeKeyChars != null)
            totalLength += (this.TypeKeyChars.Length * sizeof(char));
        return totalLength;
    }
    internal static EntityTypeTable Read(SchemaStreamReader parser, SchemaModel schema)
    {
        // The schema entry is named after the row view type EntityTypeDefinition.
        var fbsTable = schema.FindByName("EntityTypeDefinition");
        var instance = new EntityTypeTable();
        if (fbsTable.HasChildTables())
        {
            parser.ReadDeltaByteArray();
            foreach (var child in fbsTable.GetChildren())
            {
                var childLength = parser.ReadVarUInt();
                parser.SkipBytes(childLength);
            }
        }
        foreach (var field in fbsTable.GetFields())
        {
            var fieldLength = parser.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "TypeKeyName":
                    instance.TypeKeyOffsets = parser.ReadRangeOrSingle(out instance.TypeKeyOffsetKind);
                    instance.TypeKeyChars = parser.ReadDeltaCharArray();
                    break;
                case "TypeId":
                    instance.TypeIds = parser.ReadDeltaInt32Array();
                    break;
                case "ParentTypeId":
                    instance.ParentTypeIds = parser.ReadDeltaInt32Array();
                    break;
                default:
                    parser.SkipBytes(fieldLength);
                    break;
            }
        }
        return instance;
    }
    /// <summary>
    /// The three columns must keep the schema's field order that Read follows.
    /// </summary>
    internal void Write(ColumnWriter output)
    {
        output.WriteNested(this.WriteTypeKeyNames);
        output.WriteNested(this.WriteTypeIds);
        output.WriteNested(this.WriteParentTypeIds);
    }
    internal static EntityTypeTable CreateBuilder(params IList<int>[] lengthToUpdate)
    {
        var instance = new EntityTypeTable();
        instance.lengthToUpdate = lengthToUpdate;
        instance.typeKeyNames = new List<String>();
        instance.TypeIds = new List<int>();
        instance.ParentTypeIds = new List<int>();
        return instance;
    }
    /// <summary>
    /// Appends one row to all three columns together after bumping the enclosing counters, so the
    /// columns stay the same length.
    /// </summary>
    public void AddEntry(string typeKeyName, int typeId, int parentTypeId)
    {
        foreach (var list in this.lengthToUpdate) // for each field of the table that has a prefix on each element
        {
            list[list.Count - 1]++; // we just added an element to the end of each list
        }
        this.typeKeyNames.Add(typeKeyName);
        this.TypeIds.Add(typeId);
        this.ParentTypeIds.Add(parentTypeId);
    }
    /// <summary>
    /// Called from Ontology.Finish; packs the names into offsets and characters, and a later
    /// AddEntry throws because the name list is null.
    /// </summary>
    internal void Finish()
    {
        var splitter = new PrefixSplitter();
        splitter.SplitSharedPrefixes(this.typeKeyNames, out this.TypeKeyOffsets, out this.TypeKeyChars);
        this.typeKeyNames = null;
    }
    private void WriteTypeKeyNames(ColumnWriter output)
    {
        output.WriteSpans(this.TypeKeyOffsets, false);
        output.WriteChars(this.TypeKeyChars);
    }
    private void WriteTypeIds(ColumnWriter output)
    {
        output.WriteInt32s(this.TypeIds);
    }
    private void WriteParentTypeIds(ColumnWriter output)
    {
        output.WriteInt32s(this.ParentTypeIds);
    }
}

/// <summary>EntityTypeDefinition</summary>
internal class EntityTypeDefinition : ViewBase<EntityTypeTable>
{
    /// <summary>Initializes a new instance of the EntityTypeDefinition class.</summary>
    public EntityTypeDefinition()
    {
    }

    internal EntityTypeDefinition(EntityTypeTable table, int index) : base(table, index)
    {
    }

    /// <summary>
    /// Null when there are no key characters; otherwise uses the same mode rules as
    /// PrimitiveTypeDefinition.TypeKeyName.
    /// </summary>
    public string TypeKeyName
    {
        get
        {
            var table = this.GetMessage();
            var index = this.GetRowIndex();
            if (table.TypeKeyChars == null)
                return null;
            var segment = new Segment(0, 0);
            switch (table.TypeKeyOffsetKind)
            {
                case VectorKind.OnePerRow:
                    segment.SetOffset(index);
                    segment.SetCount(1);
                    break;
                case VectorKind.SingleRange:
                    segment = table.TypeKeyOffsets[0];
                    break;
                case VectorKind.Empty:
                    break;
                default:
                    // A row past the end of the per-row segments yields null.
                    if (index >= table.TypeKeyOffsets.Count)
                        return null;
                    segment = table.TypeKeyOffsets[index];
                    break;
            }
            return new string(table.TypeKeyChars, segment.Offset(), segment.Count());
        }
    }

    public int TypeId
    {
        get
        {
            var ids = this.GetMessage().TypeIds;
            var index = this.GetRowIndex();
            if (ids == null || index >= ids.Count)
                return 0;
            return ids[index];
        }
    }

    /// <summary>
    /// A missing column or a row past its end reads as 0, which matches a stored parent id of 0.
    /// </summary>
    public int ParentTypeId
    {
        get
        {
            var ids = this.GetMessage().ParentTypeIds;
            var index = this.GetRowIndex();
            if (ids == null || index >= ids.Count)
                return 0;
            return ids[index];
        }
    }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendFormat(CultureInfo.InvariantCulture, "TypeKeyName: {0}", FormatValue(this.TypeKeyName));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", TypeId: {0}", FormatValue(this.TypeId));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", ParentTypeId: {0}", FormatValue(this.ParentTypeId));
        return builder.ToString();
    }
}

/// <summary>
/// NameIdPair
/// </summary>
internal class NameIdPair : MessageBase
{
    /// <summary>
    /// Holds both the name role and the relationship type tables; each instance keeps its own
    /// packed key names and ids.
    /// </summary>
    internal IList<Segment> KeyNameOffsets;
    internal VectorKind KeyNameOffsetKind;
    internal char[] KeyNameChars;
    internal IList<int> Ids;
    private IList<int>[] lengthToUpdate;
    private IList<string> keyNames;

    /// <summary>Initializes a new instance of the NameIdPair class.</summary>
    public NameIdPair()
    {
    }
    /// <summary>
    /// Estimate of 12 bytes plus 8 per segment, 4 per id and 2 per character; two rows with two
    /// segments and 8 characters give 12 + 16 + 8 + 16 = 52.
    /// </summary>
    public override int ComputeSize()
    {
        int totalLength = 12;
        if (KeyNameOffsets != null)
            totalLength += KeyNameOffsets.Count * 8;
        if (Ids != null)
            totalLength += Ids.Count * 4;
        if (this.KeyNameChars != null)
            totalLength += (this.KeyNameChars.Length * sizeof(char));
        return totalLength;
    }
    /// <summary>
    /// Both NameIdPair fields of Ontology read through this one schema entry.
    /// </summary>
    internal static NameIdPair Read(SchemaStreamReader parser, SchemaModel schema)
    {
        var fbsTable = schema.FindByName("NameIdPair");
        var instance = new NameIdPair();
        if (fbsTable.HasChildTables())
        {
            parser.ReadDeltaByteArray();
            foreach (var child in fbsTable.GetChildren())
            {
                var childLength = parser.ReadVarUInt();
                parser.SkipBytes(childLength);
            }
        }
        foreach (var field in fbsTable.GetFields())
        {
            var fieldLength = parser.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "KeyName":
                    // Key name segments and their mode come first, then the character array they
                    // index.
                    instance.KeyNameOffsets = parser.ReadRangeOrSingle(out instance.KeyNameOffsetKind);
                    instance.KeyNameChars = parser.ReadDeltaCharArray();
                    break;
                case "Id":
                    instance.Ids = parser.ReadDeltaInt32Array();
                    break;
                default:
                    parser.SkipBytes(fieldLength);
                    break;
            }
        }
        return instance;
    }
    /// <summary>
    /// Key names go before ids, matching the schema's field order that Read follows.
    /// </summary>
    internal void Write(ColumnWriter output)
    {
        output.WriteNested(this.WriteKeyNames);
        output.WriteNested(this.WriteIds);
    }
    internal static NameIdPair CreateBuilder(params IList<int>[] lengthToUpdate)
    {
        var instance = new NameIdPair();
        instance.lengthToUpdate = lengthToUpdate;
        instance.keyNames = new List<String>();
        instance.Ids = new List<int>();
        return instance;
    }
    /// <summary>
    /// Bumps the enclosing counters first, then appends the name and id as one row.
    /// </summary>
    public void AddEntry(string keyName, int id)
    {
        foreach (var list in this.lengthToUpdate) // for each field of the table that has a prefix on each element
        {
            list[list.Count - 1]++; // we just added an element to the end of each list
        }
        this.keyNames.Add(keyName);
        this.Ids.Add(id);
    }
    /// <summary>
    /// Called from Ontology.Finish; afterwards keyNames is null, so a later AddEntry throws.
    /// </summary>
    internal void Finish()
    {
        var splitter = new PrefixSplitter();
        splitter.SplitSharedPrefixes(this.keyNames, out this.KeyNameOffsets, out this.KeyNameChars);
        this.keyNames = null;
    }
    private void WriteKeyNames(ColumnWriter output)
    {
        output.WriteSpans(this.KeyNameOffsets, false);
        output.WriteChars(this.KeyNameChars);
    }
    private void WriteIds(ColumnWriter output)
    {
        output.WriteInt32s(this.Ids);
    }
}

/// <summary>NameIdPairItem</summary>
internal class NameIdPairItem : ViewBase<NameIdPair>
{
    /// <summary>Initializes a new instance of the NameIdPairItem class.</summary>
    public NameIdPairItem()
    {
    }

    internal NameIdPairItem(NameIdPair table, int index) : base(table, index)
    {
    }

    /// <summary>
    /// Null when there are no key characters; OnePerRow gives one character per row, SingleRange
    /// the first range for every row, and a row past the per-row segments gives null.
    /// </summary>
    public string KeyName
    {
        get
        {
            var table = this.GetMessage();
            var index = this.GetRowIndex();
            if (table.KeyNameChars == null)
                return null;
            var segment = new Segment(0, 0);
            switch (table.KeyNameOffsetKind)
            {
                case VectorKind.OnePerRow:
                    segment.SetOffset(index);
                    segment.SetCount(1);
                    break;
                case VectorKind.SingleRange:
                    segment = table.KeyNameOffsets[0];
                    break;
                case VectorKind.Empty:
                    break;
                default:
                    if (index >= table.KeyNameOffsets.Count)
                        return null;
                    segment = table.KeyNameOffsets[index];
                    break;
            }
            return new string(table.KeyNameChars, segment.Offset(), segment.Count());
        }
    }

    /// <summary>
    /// A missing id column or a row past its end reads as 0.
    /// </summary>
    public int Id
    {
        get
        {
            var ids = this.GetMessage().Ids;
            var index = this.GetRowIndex();
            if (ids == null || index >= ids.Count)
                return 0;
            return ids[index];
        }
    }

    /// <summary>
    /// Formats the key name and id with the invariant culture.
    /// </summary>
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.AppendFormat(CultureInfo.InvariantCulture, "KeyName: {0}", FormatValue(this.KeyName));
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Id: {0}", FormatValue(this.Id));
        return builder.ToString();
    }
}
#pragma warning restore 1591
