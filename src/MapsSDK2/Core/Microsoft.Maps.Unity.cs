/*
 * Columnar tables of map features that can be built row by row, finished, written to a stream and
 * read back through a schema. Building starts with Create, which links each nested table to a
 * per-row count list owned by its parent. Every append on the child adds one to the last entry of
 * each linked list, so the parent's current row counts its children. Finish turns these counts
 * into segment lists, drops the count lists and finishes the children; only then do WriteTo or
 * Write emit the columns through nested writer callbacks. Reading walks the schema's child tables
 * and fields in order, each after a length prefix, and skips what it does not know, while the
 * cursor classes pair a table with a row index and resolve union variants through a type byte and
 * a per-type index column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Linq;
using UnityEngine;

/// <summary>
/// One row per feature: an entity grid id, an entity id, a bucket, a geometry and a variable-length
/// list of address ranges, with all per-row lists growing together in Append.
/// </summary>
class Primitive : MessageBase
{
	/// <summary>
	/// Number of rows appended; WriteTo writes it ahead of the columns, and ReadPrimitive leaves it
	/// at 0.
	/// </summary>
	internal int FeatureCount;

	internal System.Collections.Generic.IList<int> EntityGridIds;

	internal System.Collections.Generic.IList<long> EntityIds;

	internal System.Collections.Generic.IList<int> Buckets;

	public Geometry Geometry;

	/// <summary>
	/// Per-row segments into AddressRangeTable, produced by Finish from addressRangeLengths or read
	/// from the stream together with AddressRangesKind.
	/// </summary>
	internal System.Collections.Generic.IList<Segment> AddressRanges;

	internal VectorKind AddressRangesKind;

	public AddressRange AddressRangeTable;

	/// <summary>
	/// Count lists of enclosing tables; each Append adds one to the last entry of every list here,
	/// so the enclosing row's child count grows.
	/// </summary>
	private System.Collections.Generic.IList<int>[] lengthsToUpdate;

	/// <summary>
	/// Per-row count of address ranges, handed to AddressRangeTable by Create so its appends raise
	/// the current row's count; Finish sets it to null.
	/// </summary>
	private System.Collections.Generic.IList<int> addressRangeLengths;

	/// <summary>
	/// Rough size estimate: a fixed 12 plus element sizes of each non-null list plus the nested
	/// tables' own estimates. For three rows, ignoring ranges and nested tables: 12 + 3*4 + 3*8 +
	/// 3*4 = 60.
	/// </summary>
	public override int ComputeSize()
	{
		int size = 12;
		if (EntityGridIds != null)
		{
			size += EntityGridIds.Count * 4;
		}
		if (EntityIds != null)
		{
			size += EntityIds.Count * 8;
		}
		if (Buckets != null)
		{
			size += Buckets.Count * 4;
		}
		if (AddressRanges != null)
		{
			size += AddressRanges.Count * 8;
		}
		if (Geometry != null)
		{
			size += Geometry.ComputeSize();
		}
		if (AddressRangeTable != null)
		{
			size += AddressRangeTable.ComputeSize();
		}
		return size;
	}

	/// <summary>
	/// Reads a table laid out by the schema's Primitive entry; each field is read in turn after its
	/// length prefix, so the stream must hold fields in the order the schema lists them.
	/// </summary>
	internal static Primitive ReadPrimitive (SchemaStreamReader reader, SchemaModel schema)
	{
		ModelTable table = schema.FindByName("Primitive");
		Primitive primitive = new Primitive();
		// Primitive rows are not a union, so any type byte array and child table blocks are read
		// and thrown away, each child skipped by its own length prefix.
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
			// The length prefix is used only for skipping; a known field is consumed by its own
			// reader, which has to read exactly that many bytes for the next prefix to line up.
			int fieldLength = reader.ReadVarUInt();
			switch (field.GetLabel())
			{
			case "EntityGridId":
				primitive.EntityGridIds = reader.ReadDeltaInt32Array();
				break;
			case "EntityId":
				primitive.EntityIds = reader.ReadDeltaInt64Array();
				break;
			case "Bucket":
				primitive.Buckets = reader.ReadDeltaInt32Array();
				break;
			case "Geometry":
				primitive.Geometry = Geometry.ReadGeometry(reader, schema);
				break;
			case "AddressRanges":
				// The segment list and the flattened address range table share one field and one
				// length prefix, so both are read here, segments first.
				primitive.AddressRanges = reader.ReadEncodedRangesChecked(out primitive.AddressRangesKind);
				primitive.AddressRangeTable = AddressRange.Read(reader, schema);
				break;
			// Unknown fields are skipped by length, so streams with extra fields still read.
			default:
				reader.SkipBytes(fieldLength);
				break;
			}
		}
		return primitive;
	}

	/// <summary>
	/// Writes a leading byte of value 1, the row count, then the columns. Call Finish first, since
	/// AddressRanges and the nested tables' derived columns are only set there.
	/// </summary>
	public void WriteTo (Stream stream)
	{
		stream.WriteByte(1);
		ColumnWriter writer = new ColumnWriter(stream);
		writer.WriteVarUInt(this.FeatureCount);
		this.RegisterWriters(writer);
	}

	internal void RegisterWriters (ColumnWriter writer)
	{
		// Each column goes through WriteNested as its own block; this order has to match the field
		// order ReadPrimitive finds in the schema for a round trip.
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteEntityGridIds));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteEntityIds));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteBuckets));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteGeometry));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteAddressRanges));
	}

	/// <summary>
	/// Makes an empty builder; lengthToUpdate holds count lists of the enclosing table and is empty
	/// for a table with no parent.
	/// </summary>
	internal static Primitive Create (params System.Collections.Generic.IList<int>[] lengthToUpdate)
	{
		Primitive primitive = new Primitive();
		primitive.lengthsToUpdate = lengthToUpdate;
		primitive.EntityGridIds = new System.Collections.Generic.List<int>();
		primitive.EntityIds = new System.Collections.Generic.List<long>();
		primitive.Buckets = new System.Collections.Generic.List<int>();
		// Geometry gets no count lists, so AddType on it changes no count kept by this Primitive.
		primitive.Geometry = Geometry.Create(System.Array.Empty<System.Collections.Generic.IList<int>>());
		primitive.addressRangeLengths = new System.Collections.Generic.List<int>();
		// AddressRangeTable gets addressRangeLengths as its count list, so each address range
		// appended to it is credited to the Primitive row appended last.
		primitive.AddressRangeTable = AddressRange.Create(new System.Collections.Generic.IList<int>[]
		{
			primitive.addressRangeLengths
		});
		return primitive;
	}

	/// <summary>
	/// Adds one feature row. It first bumps the enclosing counts, which needs each of those lists
	/// to hold at least one entry, since Count - 1 would be -1 and the indexer throws. The row's
	/// address range count starts at 0 and later range appends raise it: two Appends followed by
	/// three ranges give addressRangeLengths [0, 3].
	/// </summary>
	public void Append (int entityGridId, long entityId, int bucket)
	{
		System.Collections.Generic.IList<int>[] array = this.lengthsToUpdate;
		for (int i = 0; i < array.Length; i++)
		{
			System.Collections.Generic.IList<int> lengths = array[i];
			int last = lengths.Count - 1;
			lengths[last] = lengths[last] + 1;
		}
		this.FeatureCount++;
		this.EntityGridIds.Add(entityGridId);
		this.EntityIds.Add(entityId);
		this.Buckets.Add(bucket);
		this.addressRangeLengths.Add(0);
	}

	/// <summary>
	/// Call once after all appends: it turns addressRangeLengths into AddressRanges and nulls the
	/// list, so an Append afterwards throws on the null list.
	/// </summary>
	public void Finish ()
	{
		PrefixSplitter splitter = new PrefixSplitter();
		splitter.ComputeRangesFromLengths(this.addressRangeLengths, out this.AddressRanges);
		this.addressRangeLengths = null;
		this.Geometry.Finish();
		this.AddressRangeTable.Finish();
	}

	private void WriteEntityGridIds (ColumnWriter writer)
	{
		writer.WriteInt32s(this.EntityGridIds);
	}

	private void WriteEntityIds (ColumnWriter writer)
	{
		writer.WriteInt64s(this.EntityIds);
	}

	private void WriteBuckets (ColumnWriter writer)
	{
		writer.WriteInt32s(this.Buckets);
	}

	private void WriteGeometry (ColumnWriter writer)
	{
		this.Geometry.Write(writer);
	}

	private void WriteAddressRanges (ColumnWriter writer)
	{
		// Segment starts go before the table contents, matching the order ReadPrimitive reads them
		// inside one field.
		writer.WriteSpanStarts(this.AddressRanges);
		this.AddressRangeTable.WriteContents(writer);
	}
}

/// <summary>
/// A tagged union per row: Types holds one kind byte per row, and each kind's data lives in its own
/// column or nested table, reached through TypeIndexes.
/// </summary>
class Geometry : MessageBase
{
	internal System.Collections.Generic.IList<byte> Types;

	/// <summary>
	/// For each row, the index into its kind's own column, as GeometryCursor uses it; derived from
	/// Types, by the reader's rank table or by Finish.
	/// </summary>
	internal System.Collections.Generic.IList<int> TypeIndexes;

	public System.Collections.Generic.IList<GridCell> Points;

	public Line Lines;

	public Polygon Polygons;

	public System.Collections.Generic.IList<MortonPoint> PositionOverrides;

	public Extrusion Extrusions;

	public AnchoredExtrusion AnchoredExtrusions;

	public Building Buildings;

	private System.Collections.Generic.IList<int>[] lengthsToUpdate;

	public override int ComputeSize()
	{
		// Types counts one byte per entry; Points and PositionOverrides are estimated at 4 and 8
		// bytes each.
		int size = 12;
		if (Types != null)
		{
			size += Types.Count;
		}
		if (TypeIndexes != null)
		{
			size += TypeIndexes.Count * 4;
		}
		if (Points != null)
		{
			size += Points.Count * 4;
		}
		if (PositionOverrides != null)
		{
			size += PositionOverrides.Count * 8;
		}
		if (Lines != null)
		{
			size += Lines.ComputeSize();
		}
		if (Polygons != null)
		{
			size += Polygons.ComputeSize();
		}
		if (Extrusions != null)
		{
			size += Extrusions.ComputeSize();
		}
		if (AnchoredExtrusions != null)
		{
			size += AnchoredExtrusions.ComputeSize();
		}
		if (Buildings != null)
		{
			size += Buildings.ComputeSize();
		}
		return size;
	}

	/// <summary>
	/// Unlike Primitive, the type bytes are kept here and each known child table is read into its
	/// kind's column.
	/// </summary>
	internal static Geometry ReadGeometry (SchemaStreamReader reader, SchemaModel schema)
	{
		ModelTable table = schema.FindByName("Geometry");
		Geometry geometry = new Geometry();
		if (table.HasChildTables())
		{
			geometry.Types = reader.ReadDeltaByteArray();
			// TypeIndexes is not in the stream; it is rebuilt from the type bytes just read.
			geometry.TypeIndexes = reader.ComputeRankTable(geometry.Types);
			foreach (ModelTable child in table.GetChildren())
			{
				int childLength = reader.ReadVarUInt();
				switch (child.GetLabel())
				{
				case "Point":
					geometry.Points = reader.ReadUShortPairs();
					break;
				case "Line":
					geometry.Lines = Line.ReadLine(reader, schema);
					break;
				case "Polygon":
					geometry.Polygons = Polygon.Read(reader, schema);
					break;
				case "PositionOverride":
					geometry.PositionOverrides = reader.ReadUIntPairs();
					break;
				case "Extrusion":
					geometry.Extrusions = Extrusion.Read(reader, schema);
					break;
				case "AnchoredExtrusion":
					geometry.AnchoredExtrusions = AnchoredExtrusion.Read(reader, schema);
					break;
				case "Building":
					geometry.Buildings = Building.Read(reader, schema);
					break;
				default:
					// Unknown kinds are skipped by length and their column stays null.
					reader.SkipBytes(childLength);
					break;
				}
			}
		}
		// Geometry uses none of its plain fields; each one is skipped by its length prefix.
		using (IEnumerator<ModelField> enumerator = table.GetFields().GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ModelField field = enumerator.Current;
				int fieldLength = reader.ReadVarUInt();
				field.GetLabel();
				reader.SkipBytes(fieldLength);
			}
		}
		return geometry;
	}

	/// <summary>
	/// Writes the type bytes directly, then one nested block per kind in a fixed order that the
	/// schema's child table order has to match; TypeIndexes is not written.
	/// </summary>
	internal void Write (ColumnWriter writer)
	{
		writer.WriteBytes(this.Types);
		writer.WriteNested(new System.Action<ColumnWriter>(this.WritePoints));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteLines));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WritePolygons));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WritePositionOverrides));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteExtrusions));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteAnchoredExtrusions));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteBuildings));
	}

	/// <summary>
	/// Every nested kind table gets no count lists, so adds on them change no count in this
	/// Geometry.
	/// </summary>
	internal static Geometry Create (params System.Collections.Generic.IList<int>[] lengthToUpdate)
	{
		return new Geometry
		{
			lengthsToUpdate = lengthToUpdate,
			Types = new System.Collections.Generic.List<byte>(),
			Points = new System.Collections.Generic.List<GridCell>(),
			Lines = Line.Create(System.Array.Empty<System.Collections.Generic.IList<int>>()),
			Polygons = Polygon.Create(System.Array.Empty<System.Collections.Generic.IList<int>>()),
			PositionOverrides = new System.Collections.Generic.List<MortonPoint>(),
			Extrusions = Extrusion.Create(System.Array.Empty<System.Collections.Generic.IList<int>>()),
			AnchoredExtrusions = AnchoredExtrusion.Create(System.Array.Empty<System.Collections.Generic.IList<int>>()),
			Buildings = Building.CreateWithUpdates(System.Array.Empty<System.Collections.Generic.IList<int>>())
		};
	}

	/// <summary>
	/// Records the kind of the next row and bumps the enclosing counts; the kind's data goes into
	/// its own column separately, and has to be added in the same row order for TypeIndexes to find
	/// it.
	/// </summary>
	public void AddType (GeometryKind kind)
	{
		System.Collections.Generic.IList<int>[] array = this.lengthsToUpdate;
		for (int i = 0; i < array.Length; i++)
		{
			System.Collections.Generic.IList<int> lengths = array[i];
			int last = lengths.Count - 1;
			lengths[last] = lengths[last] + 1;
		}
		this.Types.Add((byte)kind);
	}

	/// <summary>
	/// Derives TypeIndexes from Types and finishes each nested kind table; Points and
	/// PositionOverrides are plain lists and need no finishing.
	/// </summary>
	internal void Finish ()
	{
		PrefixSplitter splitter = new PrefixSplitter();
		splitter.ComputeTypeOrdinals(this.Types, out this.TypeIndexes);
		this.Lines.Finish();
		this.Polygons.Finish();
		this.Extrusions.Finish();
		this.AnchoredExtrusions.Finish();
		this.Buildings.Finish();
	}

	private void WritePoints (ColumnWriter writer)
	{
		writer.WriteGridPoints(this.Points);
	}

	private void WriteLines (ColumnWriter writer)
	{
		this.Lines.Write(writer);
	}

	private void WritePolygons (ColumnWriter writer)
	{
		this.Polygons.WriteContents(writer);
	}

	private void WritePositionOverrides (ColumnWriter writer)
	{
		writer.WriteCorners(this.PositionOverrides);
	}

	private void WriteExtrusions (ColumnWriter writer)
	{
		this.Extrusions.WriteContents(writer);
	}

	private void WriteAnchoredExtrusions (ColumnWriter writer)
	{
		this.AnchoredExtrusions.WriteContents(writer);
	}

	private void WriteBuildings (ColumnWriter writer)
	{
		this.Buildings.RegisterWriteActions(writer);
	}
}

/// <summary>
/// A view of one Geometry row; each accessor checks that the row is within Types and that the row's
/// kind byte matches, returning a default value or null when either check fails.
/// </summary>
class GeometryCursor : ViewBase<Geometry>
{
	public GeometryCursor ()
	{
	}

	internal GeometryCursor (Geometry geometry, int index) : base(geometry, index)
	{
	}

	[SpecialName]
	public GeometryKind Type ()
	{
		// Rows past the end of Types read as GeometryKind.None instead of throwing.
		return (this.GetMessage().Types.Count <= this.GetRowIndex()) ? GeometryKind.None : ((GeometryKind)this.GetMessage().Types[this.GetRowIndex()]);
	}

	[SpecialName]
	public GridCell Point ()
	{
		GridCell result;
		if (this.GetMessage().Types.Count <= this.GetRowIndex())
		{
			result = default(GridCell);
		}
		else
		{
			// The row's type index picks the entry within Points. Example: with Types [1, 2, 1],
			// row 2 is the second point row, so it reads Points[1].
			result = ((!(this.GetMessage().Types[this.GetRowIndex()] == 1)) ? default(GridCell) : this.GetMessage().Points[this.GetMessage().TypeIndexes[this.GetRowIndex()]]);
		}
		return result;
	}

	[SpecialName]
	private LineCursor GetLine ()
	{
		// Builds a new LineCursor on each call, positioned at the row's index within Lines.
		return (this.GetMessage().Types.Count <= this.GetRowIndex()) ? null : ((!(this.GetMessage().Types[this.GetRowIndex()] == 2)) ? null : new LineCursor(this.GetMessage().Lines, this.GetMessage().TypeIndexes[this.GetRowIndex()]));
	}

	public LineCursor Line ()
	{
		return this.GetLine();
	}

	[SpecialName]
	private PolygonView GetPolygon ()
	{
		return (this.GetMessage().Types.Count <= this.GetRowIndex()) ? null : ((!(this.GetMessage().Types[this.GetRowIndex()] == 3)) ? null : new PolygonView(this.GetMessage().Polygons, this.GetMessage().TypeIndexes[this.GetRowIndex()]));
	}

	public PolygonView Polygon ()
	{
		return this.GetPolygon();
	}

	[SpecialName]
	public MortonPoint PositionOverride ()
	{
		return (this.GetMessage().Types.Count <= this.GetRowIndex()) ? default(MortonPoint) : ((!(this.GetMessage().Types[this.GetRowIndex()] == 4)) ? default(MortonPoint) : this.GetMessage().PositionOverrides[this.GetMessage().TypeIndexes[this.GetRowIndex()]]);
	}

	[SpecialName]
	private ExtrusionView GetExtrusion ()
	{
		return (this.GetMessage().Types.Count <= this.GetRowIndex()) ? null : ((!(this.GetMessage().Types[this.GetRowIndex()] == 5)) ? null : new ExtrusionView(this.GetMessage().Extrusions, this.GetMessage().TypeIndexes[this.GetRowIndex()]));
	}

	public ExtrusionView Extrusion ()
	{
		return this.GetExtrusion();
	}

	[SpecialName]
	private BuildingPosition GetAnchoredExtrusion ()
	{
		return (this.GetMessage().Types.Count <= this.GetRowIndex()) ? null : ((!(this.GetMessage().Types[this.GetRowIndex()] == 6)) ? null : new BuildingPosition(this.GetMessage().AnchoredExtrusions, this.GetMessage().TypeIndexes[this.GetRowIndex()]));
	}

	public BuildingPosition AnchoredExtrusion ()
	{
		return this.GetAnchoredExtrusion();
	}

	[SpecialName]
	private BuildingAccessor GetBuilding ()
	{
		return (this.GetMessage().Types.Count <= this.GetRowIndex()) ? null : ((!(this.GetMessage().Types[this.GetRowIndex()] == 7)) ? null : new BuildingAccessor(this.GetMessage().Buildings, this.GetMessage().TypeIndexes[this.GetRowIndex()]));
	}

	public BuildingAccessor Building ()
	{
		return this.GetBuilding();
	}

	public override string ToString ()
	{
		// Prints the kind and, for each kind the switch lists, that kind's value; any other kind
		// prints only the type.
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Type: {0}", this.Type());
		switch (this.Type())
		{
		case GeometryKind.Point:
			stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<Geometry>.FormatValue(this.Point()));
			break;
		case GeometryKind.Line:
			stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<Geometry>.FormatValue(this.GetLine()));
			break;
		case GeometryKind.Polygon:
			stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<Geometry>.FormatValue(this.GetPolygon()));
			break;
		case GeometryKind.PositionOverride:
			stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<Geometry>.FormatValue(this.PositionOverride()));
			break;
		case GeometryKind.Extrusion:
			stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<Geometry>.FormatValue(this.GetExtrusion()));
			break;
		case GeometryKind.AnchoredExtrusion:
			stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<Geometry>.FormatValue(this.GetAnchoredExtrusion()));
			break;
		case GeometryKind.Building:
			stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<Geometry>.FormatValue(this.GetBuilding()));
			break;
		}
		return stringBuilder.ToString();
	}
}

/// <summary>
/// Lines with variable point counts: every line's grid cells are appended to Altitudes, and Points
/// holds one segment per line into it, while AltitudeData holds optional elevations per line.
/// </summary>
class Line : MessageBase
{
	internal System.Collections.Generic.IList<Segment> Points;

	internal VectorKind PointsKind;

	internal System.Collections.Generic.IList<GridCell> Altitudes;

	public MaybeElevations AltitudeData;

	private System.Collections.Generic.IList<int>[] lengthsToUpdate;

	/// <summary>
	/// Cell count of each added line, turned into Points by Finish.
	/// </summary>
	private System.Collections.Generic.IList<int> pointCounts;

	public override int ComputeSize()
	{
		int size = 12;
		if (this.Points != null)
		{
			size += this.Points.Count * 8;
		}
		if (this.Altitudes != null)
		{
			size += this.Altitudes.Count * 4;
		}
		if (this.AltitudeData != null)
		{
			size += this.AltitudeData.ComputeSize();
		}
		return size;
	}

	/// <summary>
	/// The Point field carries the segment list and the flattened cells back to back; Altitude is a
	/// nested table.
	/// </summary>
	internal static Line ReadLine (SchemaStreamReader reader, SchemaModel schema)
	{
		ModelTable table = schema.FindByName("Line");
		Line line = new Line();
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
			int fieldLength = reader.ReadVarUInt();
			switch (field.GetLabel())
			{
			case "Point":
				// PointsKind records how the segments were encoded, which LineCursor uses to pick
				// a row's segment.
				line.Points = reader.ReadEncodedRangesChecked(out line.PointsKind);
				line.Altitudes = reader.ReadUShortPairs();
				break;
			case "Altitude":
				line.AltitudeData = MaybeElevations.ReadMaybeElevations(reader, schema);
				break;
			default:
				reader.SkipBytes(fieldLength);
				break;
			}
		}
		return line;
	}

	internal void Write (ColumnWriter writer)
	{
		writer.WriteNested(new System.Action<ColumnWriter>(this.WritePoints));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteAltitudes));
	}

	internal static Line Create (params System.Collections.Generic.IList<int>[] lengthToUpdate)
	{
		// AltitudeData gets no count lists, so its rows change no count here.
		return new Line
		{
			lengthsToUpdate = lengthToUpdate,
			pointCounts = new System.Collections.Generic.List<int>(),
			Altitudes = new System.Collections.Generic.List<GridCell>(),
			AltitudeData = MaybeElevations.Create(System.Array.Empty<System.Collections.Generic.IList<int>>())
		};
	}

	/// <summary>
	/// Adds one line row: enclosing counts go up by one, the cells go onto the end of Altitudes and
	/// their number is recorded. The cast needs Altitudes to be a List&lt;GridCell&gt;, as Create
	/// makes it. Adding 2 then 3 cells leaves 5 cells and pointCounts [2, 3].
	/// </summary>
	public void AddPoints (System.Collections.Generic.IList<GridCell> points)
	{
		System.Collections.Generic.IList<int>[] array = this.lengthsToUpdate;
		for (int i = 0; i < array.Length; i++)
		{
			System.Collections.Generic.IList<int> lengths = array[i];
			int last = lengths.Count - 1;
			lengths[last] = lengths[last] + 1;
		}
		((System.Collections.Generic.List<GridCell>)this.Altitudes).AddRange(points);
		this.pointCounts.Add(points.Count);
	}

	/// <summary>
	/// Builds Points from pointCounts and nulls it, so AddPoints afterwards throws.
	/// </summary>
	internal void Finish ()
	{
		PrefixSplitter splitter = new PrefixSplitter();
		splitter.ComputeRangesFromLengths(this.pointCounts, out this.Points);
		this.pointCounts = null;
		this.AltitudeData.Finish();
	}

	private void WritePoints (ColumnWriter writer)
	{
		// Segments and cells go into one nested block, matching the single Point field ReadLine
		// reads.
		writer.WriteSpanStarts(this.Points);
		writer.WriteGridPoints(this.Altitudes);
	}

	private void WriteAltitudes (ColumnWriter writer)
	{
		this.AltitudeData.Write(writer);
	}
}

class LineCursor : ViewBase<Line>
{
	public LineCursor ()
	{
	}

	internal LineCursor (Line line, int index) : base(line, index)
	{
	}

	/// <summary>
	/// Finds the row's segment by PointsKind: OnePerRow gives row i cell i alone; SingleRange makes
	/// every row share Points[0]; Empty keeps the zero segment, an empty list; any other kind looks
	/// up Points[row] and returns null past its end. The result is a RangeList over Altitudes
	/// limited to that segment.
	/// </summary>
	[SpecialName]
	private System.Collections.Generic.IList<GridCell> GetPoints ()
	{
		System.Collections.Generic.IList<GridCell> result;
		if (this.GetMessage().Altitudes == null)
		{
			result = null;
		}
		else
		{
			Segment segment = new Segment(0, 0);
			if (this.GetMessage().PointsKind == VectorKind.OnePerRow)
			{
				segment.SetOffset(this.GetRowIndex());
				segment.SetCount(1);
			}
			else if (this.GetMessage().PointsKind == VectorKind.SingleRange)
			{
				segment = this.GetMessage().Points[0];
			}
			else if (this.GetMessage().PointsKind != VectorKind.Empty)
			{
				if (this.GetMessage().Points.Count <= this.GetRowIndex())
				{
					return null;
				}
				segment = this.GetMessage().Points[this.GetRowIndex()];
			}
			result = new RangeList<GridCell>(this.GetMessage().Altitudes, segment);
		}
		return result;
	}

	public System.Collections.Generic.IList<GridCell> Points2 ()
	{
		return this.GetPoints();
	}

	[SpecialName]
	private MaybeElevationsCursor GetAltitude ()
	{
		// Null AltitudeData gives null; otherwise the same row index is used, so line rows and
		// elevation rows line up one to one.
		return (this.GetMessage().AltitudeData == null) ? null : new MaybeElevationsCursor(this.GetMessage().AltitudeData, this.GetRowIndex());
	}

	public MaybeElevationsCursor Altitude ()
	{
		return this.GetAltitude();
	}

	public override string ToString ()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Point: {0}", ViewBase<Line>.FormatValue(this.GetPoints()));
		stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", Altitude: {0}", ViewBase<Line>.FormatValue(this.GetAltitude()));
		return stringBuilder.ToString();
	}
}

/// <summary>
/// Per-row optional elevations as a union: one type byte per row, and rows of type 1 have an entry
/// in Elevations found through TypeIndexes.
/// </summary>
class MaybeElevations : MessageBase
{

	internal System.Collections.Generic.IList<byte> Types;

	internal System.Collections.Generic.IList<int> TypeIndexes;

	public Elevations Elevations;

	private System.Collections.Generic.IList<int>[] lengthsToUpdate;

	public override int ComputeSize()
	{
		int size = 12;
		if (Types != null)
		{
			size += Types.Count;
		}
		if (TypeIndexes != null)
		{
			size += TypeIndexes.Count * 4;
		}
		if (Elevations != null)
		{
			size += Elevations.ComputeSize();
		}
		return size;
	}

	/// <summary>
	/// Only the Elevations child table is read; other children and every plain field are skipped by
	/// length.
	/// </summary>
	internal static MaybeElevations ReadMaybeElevations (SchemaStreamReader reader, SchemaModel schema)
	{
		ModelTable table = schema.FindByName("MaybeElevations");
		MaybeElevations maybeElevations = new MaybeElevations();
		if (table.HasChildTables())
		{
			maybeElevations.Types = reader.ReadDeltaByteArray();
			maybeElevations.TypeIndexes = reader.ComputeRankTable(maybeElevations.Types);
			foreach (ModelTable child in table.GetChildren())
			{
				int childLength = reader.ReadVarUInt();
				if (child.GetLabel() == "Elevations")
				{
					maybeElevations.Elevations = Elevations.ReadElevations(reader, schema);
				}
				else
				{
					reader.SkipBytes(childLength);
				}
			}
		}
		using (IEnumerator<ModelField> enumerator = table.GetFields().GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ModelField field = enumerator.Current;
				int fieldLength = reader.ReadVarUInt();
				field.GetLabel();
				reader.SkipBytes(fieldLength);
			}
		}
		return maybeElevations;
	}

	internal void Write (ColumnWriter writer)
	{
		writer.WriteBytes(this.Types);
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteElevations));
	}

	internal static MaybeElevations Create (params System.Collections.Generic.IList<int>[] lengthToUpdate)
	{
		return new MaybeElevations
		{
			lengthsToUpdate = lengthToUpdate,
			Types = new System.Collections.Generic.List<byte>(),
			Elevations = Elevations.Create(System.Array.Empty<System.Collections.Generic.IList<int>>())
		};
	}

	/// <summary>
	/// Records whether the next row has elevations and bumps the enclosing counts; Elevations has
	/// to receive the data for rows of the elevation type separately, in row order.
	/// </summary>
	public void AddType (Severity kind)
	{
		System.Collections.Generic.IList<int>[] array = this.lengthsToUpdate;
		for (int i = 0; i < array.Length; i++)
		{
			System.Collections.Generic.IList<int> lengths = array[i];
			int last = lengths.Count - 1;
			lengths[last] = lengths[last] + 1;
		}
		this.Types.Add((byte)kind);
	}

	internal void Finish ()
	{
		PrefixSplitter splitter = new PrefixSplitter();
		// TypeIndexes is derived from Types here, as the reader does with its rank table.
		splitter.ComputeTypeOrdinals(this.Types, out this.TypeIndexes);
		this.Elevations.Finish();
	}

	private void WriteElevations (ColumnWriter writer)
	{
		this.Elevations.Write(writer);
	}
}

class MaybeElevationsCursor : ViewBase<MaybeElevations>
{
	public MaybeElevationsCursor ()
	{
	}

	internal MaybeElevationsCursor (MaybeElevations maybeElevations, int index) : base(maybeElevations, index)
	{
	}

	[SpecialName]
	public Severity Type ()
	{
		// Rows past the end of Types read as Severity.None.
		return (this.GetMessage().Types.Count <= this.GetRowIndex()) ? Severity.None : ((Severity)this.GetMessage().Types[this.GetRowIndex()]);
	}

	[SpecialName]
	private ElevationsCursor GetElevations ()
	{
		// Only type byte 1 carries elevation data; any other value gives null.
		return (this.GetMessage().Types.Count <= this.GetRowIndex()) ? null : ((this.GetMessage().Types[this.GetRowIndex()] != 1) ? null : new ElevationsCursor(this.GetMessage().Elevations, this.GetMessage().TypeIndexes[this.GetRowIndex()]));
	}

	public ElevationsCursor Elevations ()
	{
		return this.GetElevations();
	}

	public override string ToString ()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Type: {0}", this.Type());
		if (this.Type() == Severity.Elevations)
		{
			stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", {0}", ViewBase<MaybeElevations>.FormatValue(this.GetElevations()));
		}
		return stringBuilder.ToString();
	}
}

/// <summary>
/// Variable-length lists of short values per row: all values are flattened into ZValues, and
/// ZValueRanges holds one segment per row.
/// </summary>
class Elevations : MessageBase
{
	internal System.Collections.Generic.IList<Segment> ZValueRanges;

	internal VectorKind ZValueRangesKind;

	internal System.Collections.Generic.IList<short> ZValues;

	private System.Collections.Generic.IList<int>[] lengthsToUpdate;

	private System.Collections.Generic.IList<int> zValueCounts;

	public override int ComputeSize()
	{
		int size = 12;
		if (ZValueRanges != null)
		{
			size += ZValueRanges.Count * 8;
		}
		if (ZValues != null)
		{
			size += ZValues.Count * 2;
		}
		return size;
	}

	internal static Elevations ReadElevations (SchemaStreamReader reader, SchemaModel schema)
	{
		ModelTable table = schema.FindByName("Elevations");
		Elevations elevations = new Elevations();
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
			int fieldLength = reader.ReadVarUInt();
			if (field.GetLabel() == "ZValue")
			{
				// The segment list and the values share the ZValue field and are read back to
				// back.
				elevations.ZValueRanges = reader.ReadEncodedRangesChecked(out elevations.ZValueRangesKind);
				elevations.ZValues = reader.ReadDeltaInt16Array();
			}
			else
			{
				reader.SkipBytes(fieldLength);
			}
		}
		return elevations;
	}

	internal void Write (ColumnWriter writer)
	{
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteZValues));
	}

	internal static Elevations Create(params System.Collections.Generic.IList<int>[] lengthToUpdate)
	{
		return new Elevations
		{
			lengthsToUpdate = lengthToUpdate,
			zValueCounts = new System.Collections.Generic.List<int>(),
			ZValues = new System.Collections.Generic.List<short>()
		};
	}

	/// <summary>
	/// Adds one row of values, bumps enclosing counts and records the count; the cast needs ZValues
	/// to be the List&lt;short&gt; Create makes. Rows of 4 and then 0 values leave 4 values and
	/// zValueCounts [4, 0].
	/// </summary>
	public void AddZValues (System.Collections.Generic.IList<short> zValues)
	{
		System.Collections.Generic.IList<int>[] array = this.lengthsToUpdate;
		for (int i = 0; i < array.Length; i++)
		{
			System.Collections.Generic.IList<int> lengths = array[i];
			int last = lengths.Count - 1;
			lengths[last] = lengths[last] + 1;
		}
		((System.Collections.Generic.List<short>)this.ZValues).AddRange(zValues);
		this.zValueCounts.Add(zValues.Count);
	}

	internal void Finish ()
	{
		PrefixSplitter splitter = new PrefixSplitter();
		// Turns the counts into ZValueRanges and nulls them, so AddZValues afterwards throws.
		splitter.ComputeRangesFromLengths(this.zValueCounts, out this.ZValueRanges);
		this.zValueCounts = null;
	}

	private void WriteZValues (ColumnWriter writer)
	{
		writer.WriteSpanStarts(this.ZValueRanges);
		writer.WriteInt16s(this.ZValues);
	}
}

class ElevationsCursor : ViewBase<Elevations>
{
	public ElevationsCursor ()
	{
	}

	internal ElevationsCursor (Elevations elevations, int index) : base(elevations, index)
	{
	}

	/// <summary>
	/// Picks the row's segment the same way as LineCursor does for points, keyed on
	/// ZValueRangesKind: OnePerRow, SingleRange, Empty, or a per-row lookup that returns null past
	/// the end.
	/// </summary>
	[SpecialName]
	private System.Collections.Generic.IList<short> GetZValues ()
	{
		System.Collections.Generic.IList<short> result;
		if (this.GetMessage().ZValues == null)
		{
			result = null;
		}
		else
		{
			Segment segment = new Segment(0, 0);
			if (this.GetMessage().ZValueRangesKind == VectorKind.OnePerRow)
			{
				segment.SetOffset(this.GetRowIndex());
				segment.SetCount(1);
			}
			else if (this.GetMessage().ZValueRangesKind == VectorKind.SingleRange)
			{
				segment = this.GetMessage().ZValueRanges[0];
			}
			else if (this.GetMessage().ZValueRangesKind != VectorKind.Empty)
			{
				if (this.GetMessage().ZValueRanges.Count <= this.GetRowIndex())
				{
					return null;
				}
				segment = this.GetMessage().ZValueRanges[this.GetRowIndex()];
			}
			result = new RangeList<short>(this.GetMessage().ZValues, segment);
		}
		return result;
	}

	public System.Collections.Generic.IList<short> ZValues ()
	{
		return this.GetZValues();
	}

	public override string ToString ()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "ZValue: {0}", ViewBase<Elevations>.FormatValue(this.GetZValues()));
		return stringBuilder.ToString();
	}
}

/// <summary>
/// One row per map entity with fixed columns (type id, id, label importance, official color) and
/// three variable-length child lists (names, relationships and properties) counted per row and
/// turned into segments at Finish.
/// </summary>
class Entity : MessageBase
{
	internal int FeatureCount;

	internal System.Collections.Generic.IList<int> TypeIds;

	internal System.Collections.Generic.IList<long> Ids;

	internal System.Collections.Generic.IList<Segment> Names;

	internal VectorKind NamesKind;

	/// <summary>
	/// Flattened names of all entities; Names holds each entity's segment into it.
	/// </summary>
	public NameByRole Name;

	internal System.Collections.Generic.IList<int> LabelImportances;

	public BestMapViewOption BestMapView;

	internal System.Collections.Generic.IList<Segment> Relationships;

	internal VectorKind RelationshipsKind;

	public Relationship Relationship;

	public OptionalLandmark Landmark;

	public OptionalVenue Venue;

	public DisputantOption Disputant;

	internal System.Collections.Generic.IList<int> OfficialColors;

	internal System.Collections.Generic.IList<Segment> Properties;

	internal VectorKind PropertiesKind;

	/// <summary>
	/// Flattened properties of all entities, reached through the Properties segments.
	/// </summary>
	public EntityProperty Properties2;

	private System.Collections.Generic.IList<int>[] lengthsToUpdate;

	/// <summary>
	/// Per-row child counts shared with the child table that bumps them; Finish turns each into its
	/// segment list and nulls it.
	/// </summary>
	private System.Collections.Generic.IList<int> nameCounts;

	private System.Collections.Generic.IList<int> relationshipCounts;

	private System.Collections.Generic.IList<int> propertyCounts;

	/// <summary>
	/// Example for one entity, ignoring nested tables: 12 + 4 + 8 + 4 + 4 = 32, with the segment
	/// lists still null until Finish sets them.
	/// </summary>
	public override int ComputeSize()
	{
		int size = 12;
		if (TypeIds != null)
		{
			size += TypeIds.Count * 4;
		}
		if (Ids != null)
		{
			size += Ids.Count * 8;
		}
		if (Names != null)
		{
			size += Names.Count * 8;
		}
		if (LabelImportances != null)
		{
			size += LabelImportances.Count * 4;
		}
		if (Relationships != null)
		{
			size += Relationships.Count * 8;
		}
		if (OfficialColors != null)
		{
			size += OfficialColors.Count * 4;
		}
		if (Properties != null)
		{
			size += Properties.Count * 8;
		}
		if (Name != null)
		{
			size += Name.ComputeSize();
		}
		if (BestMapView != null)
		{
			size += BestMapView.ComputeSize();
		}
		if (Relationship != null)
		{
			size += Relationship.ComputeSize();
		}
		if (Landmark != null)
		{
			size += Landmark.ComputeSize();
		}
		if (Venue != null)
		{
			size += Venue.ComputeSize();
		}
		if (Disputant != null)
		{
			size += Disputant.ComputeSize();
		}
		if (Properties2 != null)
		{
			size += Properties2.ComputeSize();
		}
		return size;
	}

	internal static Entity ReadEntity (SchemaStreamReader reader, SchemaModel schema)
	{
		ModelTable table = schema.FindByName("Entity");
		Entity entity = new Entity();
		// Entity rows are not a union, so any type byte array is read and dropped and each child
		// table is skipped by length.
		if (table.HasChildTables())
		{
			reader.ReadDeltaByteArray();
			foreach (ModelTable child in table.GetChildren())
			{
				int childLength = reader.ReadVarUInt();
				reader.SkipBytes(childLength);
			}
		}
		// Fields are read in schema order; Name, Relationship and Properties each carry a segment
		// list followed by the flattened child table in one field.
		foreach (ModelField field in table.GetFields())
		{
			int fieldLength = reader.ReadVarUInt();
			switch (field.GetLabel())
			{
			case "TypeId":
				entity.TypeIds = reader.ReadDeltaInt32Array();
				break;
			case "Id":
				entity.Ids = reader.ReadDeltaInt64Array();
				break;
			case "Name":
				entity.Names = reader.ReadEncodedRangesChecked(out entity.NamesKind);
				entity.Name = NameByRole.Read(reader, schema);
				break;
			case "LabelImportance":
				entity.LabelImportances = reader.ReadDeltaInt32Array();
				break;
			case "BestMapView":
				entity.BestMapView = BestMapViewOption.Read(reader, schema);
				break;
			case "Relationship":
				entity.Relationships = reader.ReadEncodedRangesChecked(out entity.RelationshipsKind);
				entity.Relationship = Relationship.Read(reader, schema);
				break;
			case "Landmark":
				entity.Landmark = OptionalLandmark.Read(reader, schema);
				break;
			case "Venue":
				entity.Venue = OptionalVenue.Read(reader, schema);
				break;
			case "Disputant":
				entity.Disputant = DisputantOption.ReadDisputantOption(reader, schema);
				break;
			case "OfficialColor":
				entity.OfficialColors = reader.ReadDeltaInt32Array();
				break;
			case "Properties":
				entity.Properties = reader.ReadEncodedRangesChecked(out entity.PropertiesKind);
				entity.Properties2 = EntityProperty.ReadEntityProperty(reader, schema);
				break;
			default:
				reader.SkipBytes(fieldLength);
				break;
			}
		}
		return entity;
	}

	/// <summary>
	/// Writes a leading byte of value 1, the row count, then the columns; Finish has to run first
	/// so the segment lists exist.
	/// </summary>
	public void WriteTo (Stream stream)
	{
		stream.WriteByte(1);
		ColumnWriter writer = new ColumnWriter(stream);
		writer.WriteVarUInt(this.FeatureCount);
		this.RegisterWriters(writer);
	}

	internal void RegisterWriters (ColumnWriter writer)
	{
		// Eleven column blocks in a fixed order that the schema's field order has to match for
		// ReadEntity to read them back.
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteTypeIds));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteIds));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteNames));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteLabelImportances));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteBestMapView));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteRelationships));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteLandmark));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteVenue));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteDisputant));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteOfficialColors));
		writer.WriteNested(new System.Action<ColumnWriter>(this.WriteProperties));
	}

	/// <summary>
	/// Name, Relationship and Properties2 each receive their own count list, so their appends are
	/// credited to the entity appended last; BestMapView, Landmark, Venue and Disputant get none.
	/// </summary>
	internal static Entity Create(params System.Collections.Generic.IList<int>[] lengthToUpdate)
	{
		Entity entity = new Entity();
		entity.lengthsToUpdate = lengthToUpdate;
		entity.TypeIds = new System.Collections.Generic.List<int>();
		entity.Ids = new System.Collections.Generic.List<long>();
		entity.nameCounts = new System.Collections.Generic.List<int>();
		entity.Name = NameByRole.Create(new System.Collections.Generic.IList<int>[]
		{
			entity.nameCounts
		});
		entity.LabelImportances = new System.Collections.Generic.List<int>();
		entity.BestMapView = BestMapViewOption.Create(System.Array.Empty<System.Collections.Generic.IList<int>>());
		entity.relationshipCounts = new System.Collections.Generic.List<int>();
		entity.Relationship = Relationship.CreateWithUpdates(new System.Collections.Generic.IList<int>[]
		{
			entity.relationshipCounts
		});
		entity.Landmark = OptionalLandmark.CreateWithUpdates(System.Array.Empty<System.Collections.Generic.IList<int>>());
		entity.Venue = OptionalVenue.CreateWithUpdates(System.Array.Empty<System.Collections.Generic.IList<int>>());
		entity.Disputant = DisputantOption.Create(System.Array.Empty<System.Collections.Generic.IList<int>>());
		entity.OfficialColors = new System.Collections.Generic.List<int>();
		entity.propertyCounts = new System.Collections.Generic.List<int>();
		entity.Properties2 = EntityProperty.Create(new System.Collections.Generic.IList<int>[]
		{
			entity.propertyCounts
		});
		return entity;
	}

	/// <summary>
	/// Adds one entity row and starts its name, relationship and property counts at 0. Children
	/// appended before the next Append belong to this row, and any enclosing count list must be
	/// non-empty or the indexer throws at index -1.
	/// </summary>
	public void Append (int typeId, long id, int labelImportance, int officialColor)
	{
		System.Collections.Generic.IList<int>[] array = this.lengthsToUpdate;
		for (int i = 0; i < array.Length; i++)
		{
			System.Collections.Generic.IList<int> lengths = array[i];
			int last = lengths.Count - 1;
			lengths[last] = lengths[last] + 1;
		}
		this.FeatureCount++;
		this.TypeIds.Add(typeId);
		this.Ids.Add(id);
		this.LabelImportances.Add(labelImportance);
		this.OfficialColors.Add(officialColor);
		this.nameCounts.Add(0);
		this.relationshipCounts.Add(0);
		this.propertyCounts.Add(0);
	}

	/// <summary>
	/// Turns all three count lists into segment lists and nulls them before finishing the nested
	/// tables; an Append afterwards throws on the null lists.
	/// </summary>
	public void Finish ()
	{
		PrefixSplitter splitter = new PrefixSplitter();
		splitter.ComputeRangesFromLengths(this.nameCounts, out this.Names);
		this.nameCounts = null;
		splitter.ComputeRangesFromLengths(this.relationshipCounts, out this.Relationships);
		this.relationshipCounts = null;
		splitter.ComputeRangesFromLengths(this.propertyCounts, out this.Properties);
		this.propertyCounts = null;
		this.Name.Finish();
		this.BestMapView.Finish();
		this.Relationship.Finish();
		this.Landmark.Finish();
		this.Venue.Finish();
		this.Disputant.Finish();
		this.Properties2.Finish();
	}

	private void WriteTypeIds (ColumnWriter writer)
	{
		writer.WriteInt32s(this.TypeIds);
	}

	private void WriteIds (ColumnWriter writer)
	{
		writer.WriteInt64s(this.Ids);
	}

	private void WriteNames (ColumnWriter writer)
	{
		// Segments first, then the names table, as ReadEntity expects inside the Name field.
		writer.WriteSpanStarts(this.Names);
		this.Name.WriteFields(writer);
	}

	private void WriteLabelImportances (ColumnWriter writer)
	{
		writer.WriteInt32s(this.LabelImportances);
	}

	private void WriteBestMapView (ColumnWriter writer)
	{
		this.BestMapView.Write(writer);
	}

	private void WriteRelationships (ColumnWriter writer)
	{
		// Relationship segments go before the relationship table's own columns, matching the order
		// ReadEntity reads them in one field.
		writer.WriteSpanStarts(this.Relationships);
		this.Relationship.RegisterWriteActions(writer);
	}

	private void WriteLandmark (ColumnWriter writer)
	{
		this.Landmark.RegisterWriteActions(writer);
	}

	private void WriteVenue (ColumnWriter writer)
	{
		this.Venue.RegisterWriteActions(writer);
	}

	private void WriteDisputant (ColumnWriter writer)
	{
		this.Disputant.Write(writer);
	}

	private void WriteOfficialColors (ColumnWriter writer)
	{
		writer.WriteInt32s(this.OfficialColors);
	}

	private void WriteProperties (ColumnWriter writer)
	{
		writer.WriteSpanStarts(this.Properties);
		this.Properties2.Write(writer);
	}
}
