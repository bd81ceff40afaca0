using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

internal class FeatureRecord : ViewBase<Entity>
{
    public static IList<FeatureRecord> FromBytes(byte[] buffer, int bufferOffset, int bufferLength, SchemaModel schema)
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
                return new ChunkList<FeatureRecord, Entity>(Entity.ReadEntity(buffer3, schema), new Segment(0, read));
            }
        }
    }

    public FeatureRecord()
    {
    }

    internal FeatureRecord(Entity rowValueCovUsr, int rowIndex) : base(rowValueCovUsr, rowIndex)
    {
    }

    public int TypeId()
    {
        if (dsv().TypeIds == null)
        {
            return 0;
        }
        if (dsv().TypeIds.Count <= dsx())
        {
            return 0;
        }
        return dsv().TypeIds[dsx()];
    }

    public long Id()
    {
        if (dsv().Ids == null)
        {
            return 0L;
        }
        if (dsv().Ids.Count <= dsx())
        {
            return 0L;
        }
        return dsv().Ids[dsx()];
    }

    private IList<NameByRoleEntry> Name()
    {
        if (dsv().Name == null)
        {
            return null;
        }
        Segment indexer = new Segment(0, 0);
        if (dsv().NamesKind == VectorKind.PerRow)
        {
            indexer.SetOffset(this.dsx());
            indexer.SetCount(1);
        }
        else if (dsv().NamesKind == VectorKind.Shared)
        {
            indexer = dsv().Names[0];
        }
        else if (dsv().NamesKind != VectorKind.Empty)
        {
            if (dsv().Names.Count <= this.dsx())
            {
                return null;
            }
            indexer = dsv().Names[this.dsx()];
        }
        return new ChunkList<NameByRoleEntry, NameByRole>(dsv().Name, indexer);
    }

    public IList<NameByRoleEntry> GetName()
    {
        return this.Name();
    }

    public int LabelImportance()
    {
        if (dsv().LabelImportances == null)
        {
            return 0;
        }
        if (dsv().LabelImportances.Count <= dsx())
        {
            return 0;
        }
        return dsv().LabelImportances[dsx()];
    }

    private BestMapViewOptionEntry BestMapView()
    {
        if (dsv().BestMapView == null)
        {
            return null;
        }
        return new BestMapViewOptionEntry(dsv().BestMapView, this.dsx());
    }

    public BestMapViewOptionEntry GetBestMapView()
    {
        return this.BestMapView();
    }

    private IList<RelationshipAccessor> Relationships()
    {
        if (dsv().Relationship == null)
        {
            return null;
        }
        Segment indexer = new Segment(0, 0);
        if (dsv().RelationshipsKind == VectorKind.PerRow)
        {
            indexer.SetOffset(this.dsx());
            indexer.SetCount(1);
        }
        else if (dsv().RelationshipsKind == VectorKind.Shared)
        {
            indexer = dsv().Relationships[0];
        }
        else if (dsv().RelationshipsKind != VectorKind.Empty)
        {
            if (dsv().Relationships.Count <= this.dsx())
            {
                return null;
            }
            indexer = dsv().Relationships[this.dsx()];
        }
        return new ChunkList<RelationshipAccessor, Relationship>(dsv().Relationship, indexer);
    }

    public IList<RelationshipAccessor> GetRelationships()
    {
        return this.Relationships();
    }

    private LandmarkAccessor Landmark()
    {
        if (dsv().Landmark == null)
        {
            return null;
        }
        return new LandmarkAccessor(dsv().Landmark, this.dsx());
    }

    public LandmarkAccessor GetLandmark()
    {
        return this.Landmark();
    }

    private VenueAccessor Venue()
    {
        if (dsv().Venue == null)
        {
            return null;
        }
        return new VenueAccessor(dsv().Venue, this.dsx());
    }

    public VenueAccessor GetVenue()
    {
        return this.Venue();
    }

    private DisputantOptionAccessor Disputant()
    {
        if (dsv().Disputant == null)
        {
            return null;
        }
        return new DisputantOptionAccessor(dsv().Disputant, this.dsx());
    }

    public DisputantOptionAccessor GetDisputant()
    {
        return this.Disputant();
    }

    public int OfficialColor()
    {
        if (dsv().OfficialColors == null)
        {
            return 0;
        }
        if (dsv().OfficialColors.Count <= dsx())
        {
            return 0;
        }
        return dsv().OfficialColors[dsx()];
    }

    private IList<EntityPropertyAccessor> Properties()
    {
        if (dsv().Properties2 == null)
        {
            return null;
        }
        Segment indexer = new Segment(0, 0);
        if (dsv().PropertiesKind == VectorKind.PerRow)
        {
            indexer.SetOffset(this.dsx());
            indexer.SetCount(1);
        }
        else if (dsv().PropertiesKind == VectorKind.Shared)
        {
            indexer = dsv().Properties[0];
        }
        else if (dsv().PropertiesKind != VectorKind.Empty)
        {
            if (dsv().Properties.Count <= this.dsx())
            {
                return null;
            }
            indexer = dsv().Properties[this.dsx()];
        }
        return new ChunkList<EntityPropertyAccessor, EntityProperty>(dsv().Properties2, indexer);
    }

    public IList<EntityPropertyAccessor> GetProperties()
    {
        return this.Properties();
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat(CultureInfo.InvariantCulture, "TypeId: {0}", new object[]
        {
            ViewBase<Entity>.dta(this.TypeId())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Id: {0}", new object[]
        {
            ViewBase<Entity>.dta(this.Id())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Name: {0}", new object[]
        {
            ViewBase<Entity>.dta(this.Name())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", LabelImportance: {0}", new object[]
        {
            ViewBase<Entity>.dta(this.LabelImportance())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", BestMapView: {0}", new object[]
        {
            ViewBase<Entity>.dta(this.BestMapView())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Relationship: {0}", new object[]
        {
            ViewBase<Entity>.dta(this.Relationships())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Landmark: {0}", new object[]
        {
            ViewBase<Entity>.dta(this.Landmark())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Venue: {0}", new object[]
        {
            ViewBase<Entity>.dta(this.Venue())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Disputant: {0}", new object[]
        {
            ViewBase<Entity>.dta(this.Disputant())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", OfficialColor: {0}", new object[]
        {
            ViewBase<Entity>.dta(this.OfficialColor())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Properties: {0}", new object[]
        {
            ViewBase<Entity>.dta(this.Properties())
        });
        return builder.ToString();
    }

    public static IList<FeatureRecord> FromStream(Stream stream, SchemaModel schema)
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
            return new ChunkList<FeatureRecord, Entity>(Entity.ReadEntity(reader, schema), new Segment(0, read));
        }
    }

    public static int CountOf(IList<FeatureRecord> rows)
    {
        ChunkList<FeatureRecord, Entity> chunkList = rows as ChunkList<FeatureRecord, Entity>;
        if (chunkList != null)
        {
            return chunkList.SourceCount();
        }
        return 0;
    }

    public static Entity CreateEmpty()
    {
        return Entity.Create(Array.Empty<IList<int>>());
    }
}
