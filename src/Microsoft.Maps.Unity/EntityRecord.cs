/*
 * Presents each row of a decoded Primitive block as an EntityRecord whose accessors read that
 * row's slot from the block's per-field column lists. A field whose column is missing or shorter
 * than the row index reads as 0 or null instead of throwing. FromBytes and FromStream skip one
 * leading byte, read a var-uint row count, decode a Primitive with the schema, and wrap it in a
 * ChunkList covering rows 0 to count - 1. Address ranges live in a shared table, and each row's
 * share is picked by a Segment chosen according to the column's VectorKind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

internal class EntityRecord : ViewBase<Primitive>
{
    /// <summary>
    /// Reads bufferLength bytes starting at bufferOffset; the schema must be non-null, and the
    /// header byte plus the row count must come first.
    /// </summary>
    public static IList<EntityRecord> FromBytes(byte[] buffer, int bufferOffset, int bufferLength, SchemaModel schema)
    {
        if (schema == null)
        {
            throw new ArgumentNullException("schema");
        }
        // The stream is read-only over the slice, and the reader also receives the whole buffer
        // and its offset.
        using (MemoryStream buffer2 = new MemoryStream(buffer, bufferOffset, bufferLength, false, true))
        {
            // The leading byte is consumed and its value is not checked.
            buffer2.ReadByte();
            using (SchemaStreamReader buffer3 = new SchemaStreamReader(buffer2, buffer, bufferOffset))
            {
                // The row count decides how many records the returned list exposes.
                int read = buffer3.ReadVarUInt();
                return new ChunkList<EntityRecord, Primitive>(Primitive.ReadPrimitive(buffer3, schema), new Segment(0, read));
            }
        }
    }

    public EntityRecord()
    {
    }

    internal EntityRecord(Primitive rowValueCovUsr, int rowIndex) : base(rowValueCovUsr, rowIndex)
    {
    }

    /// <summary>
    /// Returns 0 when the EntityGridIds column is absent, or when it holds no entry for this row,
    /// for example row 5 of a 3-entry column.
    /// </summary>
    public int EntityGridId()
    {
        if (GetMessage().EntityGridIds == null)
        {
            return 0;
        }
        if (GetMessage().EntityGridIds.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().EntityGridIds[GetRowIndex()];
    }

    public long EntityId()
    {
        if (GetMessage().EntityIds == null)
        {
            return 0L;
        }
        if (GetMessage().EntityIds.Count <= GetRowIndex())
        {
            return 0L;
        }
        return GetMessage().EntityIds[GetRowIndex()];
    }

    public int Bucket()
    {
        if (GetMessage().Buckets == null)
        {
            return 0;
        }
        if (GetMessage().Buckets.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().Buckets[GetRowIndex()];
    }

    /// <summary>
    /// Returns a cursor over the same row of the geometry column, or null when the block has no
    /// geometry.
    /// </summary>
    private GeometryCursor Geometry()
    {
        if (GetMessage().Geometry == null)
        {
            return null;
        }
        return new GeometryCursor(GetMessage().Geometry, this.GetRowIndex());
    }

    public GeometryCursor GetGeometry()
    {
        return this.Geometry();
    }

    /// <summary>
    /// Returns this row's slice of AddressRangeTable, or null when the table is absent or the
    /// per-row segment list is too short.
    /// </summary>
    private IList<AddressRangeView> AddressRanges()
    {
        if (GetMessage().AddressRangeTable == null)
        {
            return null;
        }
        Segment indexer = new Segment(0, 0);
        // OnePerRow gives row r the single entry at r (row 3 gets Segment(3, 1)); SingleRange
        // shares the first segment with every row; Empty keeps the zero-length Segment(0, 0); any
        // other kind reads this row's own segment.
        if (GetMessage().AddressRangesKind == VectorKind.OnePerRow)
        {
            indexer.SetOffset(this.GetRowIndex());
            indexer.SetCount(1);
        }
        else if (GetMessage().AddressRangesKind == VectorKind.SingleRange)
        {
            indexer = GetMessage().AddressRanges[0];
        }
        else if (GetMessage().AddressRangesKind != VectorKind.Empty)
        {
            if (GetMessage().AddressRanges.Count <= this.GetRowIndex())
            {
                return null;
            }
            indexer = GetMessage().AddressRanges[this.GetRowIndex()];
        }
        return new ChunkList<AddressRangeView, AddressRange>(GetMessage().AddressRangeTable, indexer);
    }

    public IList<AddressRangeView> GetAddressRanges()
    {
        return this.AddressRanges();
    }

    /// <summary>
    /// Formats with the invariant culture so the output does not vary by locale.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat(CultureInfo.InvariantCulture, "EntityGridId: {0}", new object[]
        {
            ViewBase<Primitive>.FormatValue(this.EntityGridId())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", EntityId: {0}", new object[]
        {
            ViewBase<Primitive>.FormatValue(this.EntityId())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Bucket: {0}", new object[]
        {
            ViewBase<Primitive>.FormatValue(this.Bucket())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Geometry: {0}", new object[]
        {
            ViewBase<Primitive>.FormatValue(this.Geometry())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", AddressRanges: {0}", new object[]
        {
            ViewBase<Primitive>.FormatValue(this.AddressRanges())
        });
        return builder.ToString();
    }

    /// <summary>
    /// Same layout as FromBytes, but read from the stream's current position; the reader is
    /// disposed once the records are returned.
    /// </summary>
    public static IList<EntityRecord> FromStream(Stream stream, SchemaModel schema)
    {
        if (stream == null)
        {
            throw new ArgumentNullException("stream");
        }
        if (schema == null)
        {
            throw new ArgumentNullException("schema");
        }
        // Skips the same leading header byte as FromBytes, without checking it.
        stream.ReadByte();
        using (SchemaStreamReader reader = new SchemaStreamReader(stream))
        {
            int read = reader.ReadVarUInt();
            return new ChunkList<EntityRecord, Primitive>(Primitive.ReadPrimitive(reader, schema), new Segment(0, read));
        }
    }

    /// <summary>
    /// Returns the source count for lists made by FromBytes or FromStream, and 0 for any other
    /// list, including null.
    /// </summary>
    public static int CountOf(IList<EntityRecord> rows)
    {
        ChunkList<EntityRecord, Primitive> chunkList = rows as ChunkList<EntityRecord, Primitive>;
        if (chunkList != null)
        {
            return chunkList.SourceCount();
        }
        return 0;
    }

    /// <summary>
    /// Builds a Primitive from an empty array of int lists.
    /// </summary>
    public static Primitive CreateEmpty()
    {
        return Primitive.Create(Array.Empty<IList<int>>());
    }
}
