using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

internal class EntityRecord : ViewBase<Primitive>
{
    public static IList<EntityRecord> FromBytes(byte[] buffer, int bufferOffset, int bufferLength, SchemaModel schema)
    {
        if (schema == null)
        {
            throw new ArgumentNullException("schema");
        }
        using (MemoryStream buffer2 = new MemoryStream(buffer, bufferOffset, bufferLength, false, true))
        {
            buffer2.ReadByte();
            using (SchemaStreamReader buffer3 = new SchemaStreamReader(buffer2, buffer, bufferOffset))
            {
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

    public int EntityGridId()
    {
        if (dsv().EntityGridIds == null)
        {
            return 0;
        }
        if (dsv().EntityGridIds.Count <= dsx())
        {
            return 0;
        }
        return dsv().EntityGridIds[dsx()];
    }

    public long EntityId()
    {
        if (dsv().EntityIds == null)
        {
            return 0L;
        }
        if (dsv().EntityIds.Count <= dsx())
        {
            return 0L;
        }
        return dsv().EntityIds[dsx()];
    }

    public int Bucket()
    {
        if (dsv().Buckets == null)
        {
            return 0;
        }
        if (dsv().Buckets.Count <= dsx())
        {
            return 0;
        }
        return dsv().Buckets[dsx()];
    }

    private GeometryCursor Geometry()
    {
        if (dsv().Geometry == null)
        {
            return null;
        }
        return new GeometryCursor(dsv().Geometry, this.dsx());
    }

    public GeometryCursor GetGeometry()
    {
        return this.Geometry();
    }

    private IList<AddressRangeView> AddressRanges()
    {
        if (dsv().AddressRangeTable == null)
        {
            return null;
        }
        Segment indexer = new Segment(0, 0);
        if (dsv().AddressRangesKind == VectorKind.PerRow)
        {
            indexer.SetOffset(this.dsx());
            indexer.SetCount(1);
        }
        else if (dsv().AddressRangesKind == VectorKind.Shared)
        {
            indexer = dsv().AddressRanges[0];
        }
        else if (dsv().AddressRangesKind != VectorKind.Empty)
        {
            if (dsv().AddressRanges.Count <= this.dsx())
            {
                return null;
            }
            indexer = dsv().AddressRanges[this.dsx()];
        }
        return new ChunkList<AddressRangeView, AddressRange>(dsv().AddressRangeTable, indexer);
    }

    public IList<AddressRangeView> GetAddressRanges()
    {
        return this.AddressRanges();
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat(CultureInfo.InvariantCulture, "EntityGridId: {0}", new object[]
        {
            ViewBase<Primitive>.dta(this.EntityGridId())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", EntityId: {0}", new object[]
        {
            ViewBase<Primitive>.dta(this.EntityId())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Bucket: {0}", new object[]
        {
            ViewBase<Primitive>.dta(this.Bucket())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Geometry: {0}", new object[]
        {
            ViewBase<Primitive>.dta(this.Geometry())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", AddressRanges: {0}", new object[]
        {
            ViewBase<Primitive>.dta(this.AddressRanges())
        });
        return builder.ToString();
    }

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
        stream.ReadByte();
        using (SchemaStreamReader reader = new SchemaStreamReader(stream))
        {
            int read = reader.ReadVarUInt();
            return new ChunkList<EntityRecord, Primitive>(Primitive.ReadPrimitive(reader, schema), new Segment(0, read));
        }
    }

    public static int CountOf(IList<EntityRecord> rows)
    {
        ChunkList<EntityRecord, Primitive> chunkList = rows as ChunkList<EntityRecord, Primitive>;
        if (chunkList != null)
        {
            return chunkList.SourceCount();
        }
        return 0;
    }

    public static Primitive CreateEmpty()
    {
        return Primitive.Create(Array.Empty<IList<int>>());
    }
}
