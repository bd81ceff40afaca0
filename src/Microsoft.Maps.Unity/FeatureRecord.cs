/*
 * Presents each row of a decoded Entity block as a FeatureRecord: type id, id, label importance
 * and official color come from per-row columns, and names, relationships and properties are slices
 * of shared tables. Every accessor indexes by the record's row and yields 0 or null when a column
 * is missing or does not reach that row, so absent data never throws. FromBytes and FromStream
 * skip one leading byte, read a var-uint row count, decode an Entity with the schema, and wrap it
 * in a ChunkList over rows 0 to count - 1. The single-valued sub-objects (best map view, landmark,
 * venue, disputant) are accessors placed at the same row of their column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

internal class FeatureRecord : ViewBase<Entity>
{
    /// <summary>
    /// Reads bufferLength bytes starting at bufferOffset, expecting a header byte, then a var-uint
    /// row count, then the encoded Entity; the schema must be non-null.
    /// </summary>
    public static IList<FeatureRecord> FromBytes(byte[] buffer, int bufferOffset, int bufferLength, SchemaModel schema)
    {
        if (schema == null)
        {
            throw new ArgumentNullException("schema");
        }
        using (MemoryStream buffer2 = new MemoryStream(buffer, bufferOffset, bufferLength, false, true))
        {
            // The header byte is consumed without being checked.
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

    /// <summary>
    /// Returns 0 both when the TypeIds column is absent and when it has fewer entries than the row
    /// index, so 0 can't be told apart from a stored 0.
    /// </summary>
    public int TypeId()
    {
        if (GetMessage().TypeIds == null)
        {
            return 0;
        }
        if (GetMessage().TypeIds.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().TypeIds[GetRowIndex()];
    }

    public long Id()
    {
        if (GetMessage().Ids == null)
        {
            return 0L;
        }
        if (GetMessage().Ids.Count <= GetRowIndex())
        {
            return 0L;
        }
        return GetMessage().Ids[GetRowIndex()];
    }

    /// <summary>
    /// Returns this row's entries from the Name table, picked by a Segment built from NamesKind;
    /// null when the table is absent or when the per-row segment list doesn't reach this row.
    /// </summary>
    private IList<NameByRoleEntry> Name()
    {
        if (GetMessage().Name == null)
        {
            return null;
        }
        Segment indexer = new Segment(0, 0);
        // Under OnePerRow, row 4 gets Segment(4, 1): its own single entry in the table.
        if (GetMessage().NamesKind == VectorKind.OnePerRow)
        {
            indexer.SetOffset(this.GetRowIndex());
            indexer.SetCount(1);
        }
        else if (GetMessage().NamesKind == VectorKind.SingleRange)
        {
            // SingleRange: every row sees the same first segment, so all rows return the same
            // names.
            indexer = GetMessage().Names[0];
        }
        else if (GetMessage().NamesKind != VectorKind.Empty)
        {
            // Per-row segments: a row past the end of Names gets null rather than an empty list.
            if (GetMessage().Names.Count <= this.GetRowIndex())
            {
                return null;
            }
            indexer = GetMessage().Names[this.GetRowIndex()];
        }
        return new ChunkList<NameByRoleEntry, NameByRole>(GetMessage().Name, indexer);
    }

    public IList<NameByRoleEntry> GetName()
    {
        return this.Name();
    }

    /// <summary>
    /// Reads the row's label importance, returning 0 when the column is missing or too short.
    /// </summary>
    public int LabelImportance()
    {
        if (GetMessage().LabelImportances == null)
        {
            return 0;
        }
        if (GetMessage().LabelImportances.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().LabelImportances[GetRowIndex()];
    }

    /// <summary>
    /// Returns an accessor placed at this row of the BestMapView column, or null when that column
    /// is absent; the row is not checked against the column here.
    /// </summary>
    private BestMapViewOptionEntry BestMapView()
    {
        if (GetMessage().BestMapView == null)
        {
            return null;
        }
        return new BestMapViewOptionEntry(GetMessage().BestMapView, this.GetRowIndex());
    }

    public BestMapViewOptionEntry GetBestMapView()
    {
        return this.BestMapView();
    }

    /// <summary>
    /// Slices the Relationship table with the segments in Relationships, using the same VectorKind
    /// rules as Name; with Empty, the slice is Segment(0, 0).
    /// </summary>
    private IList<RelationshipAccessor> Relationships()
    {
        if (GetMessage().Relationship == null)
        {
            return null;
        }
        Segment indexer = new Segment(0, 0);
        // OnePerRow maps the row straight to one table entry at the same index.
        if (GetMessage().RelationshipsKind == VectorKind.OnePerRow)
        {
            indexer.SetOffset(this.GetRowIndex());
            indexer.SetCount(1);
        }
        else if (GetMessage().RelationshipsKind == VectorKind.SingleRange)
        {
            indexer = GetMessage().Relationships[0];
        }
        else if (GetMessage().RelationshipsKind != VectorKind.Empty)
        {
            if (GetMessage().Relationships.Count <= this.GetRowIndex())
            {
                return null;
            }
            indexer = GetMessage().Relationships[this.GetRowIndex()];
        }
        return new ChunkList<RelationshipAccessor, Relationship>(GetMessage().Relationship, indexer);
    }

    public IList<RelationshipAccessor> GetRelationships()
    {
        return this.Relationships();
    }

    /// <summary>
    /// The Landmark, Venue and Disputant accessors work alike: an accessor at this row, or null
    /// when the column is missing.
    /// </summary>
    private LandmarkAccessor Landmark()
    {
        if (GetMessage().Landmark == null)
        {
            return null;
        }
        return new LandmarkAccessor(GetMessage().Landmark, this.GetRowIndex());
    }

    public LandmarkAccessor GetLandmark()
    {
        return this.Landmark();
    }

    private VenueAccessor Venue()
    {
        if (GetMessage().Venue == null)
        {
            return null;
        }
        return new VenueAccessor(GetMessage().Venue, this.GetRowIndex());
    }

    public VenueAccessor GetVenue()
    {
        return this.Venue();
    }

    private DisputantOptionAccessor Disputant()
    {
        if (GetMessage().Disputant == null)
        {
            return null;
        }
        return new DisputantOptionAccessor(GetMessage().Disputant, this.GetRowIndex());
    }

    public DisputantOptionAccessor GetDisputant()
    {
        return this.Disputant();
    }

    /// <summary>
    /// Returns the row's official color, or 0 when the column is missing or too short.
    /// </summary>
    public int OfficialColor()
    {
        if (GetMessage().OfficialColors == null)
        {
            return 0;
        }
        if (GetMessage().OfficialColors.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().OfficialColors[GetRowIndex()];
    }

    /// <summary>
    /// Properties2 holds the property rows and Properties holds the per-row segments into it; both
    /// names must stay paired this way for the slicing to line up.
    /// </summary>
    private IList<EntityPropertyAccessor> Properties()
    {
        // Without the property table there is nothing to slice, so the result is null whatever
        // PropertiesKind says.
        if (GetMessage().Properties2 == null)
        {
            return null;
        }
        Segment indexer = new Segment(0, 0);
        if (GetMessage().PropertiesKind == VectorKind.OnePerRow)
        {
            indexer.SetOffset(this.GetRowIndex());
            indexer.SetCount(1);
        }
        else if (GetMessage().PropertiesKind == VectorKind.SingleRange)
        {
            indexer = GetMessage().Properties[0];
        }
        else if (GetMessage().PropertiesKind != VectorKind.Empty)
        {
            if (GetMessage().Properties.Count <= this.GetRowIndex())
            {
                return null;
            }
            indexer = GetMessage().Properties[this.GetRowIndex()];
        }
        return new ChunkList<EntityPropertyAccessor, EntityProperty>(GetMessage().Properties2, indexer);
    }

    public IList<EntityPropertyAccessor> GetProperties()
    {
        return this.Properties();
    }

    /// <summary>
    /// Lists every field in a fixed order with invariant formatting, going through the private
    /// accessors directly.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat(CultureInfo.InvariantCulture, "TypeId: {0}", new object[]
        {
            ViewBase<Entity>.FormatValue(this.TypeId())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Id: {0}", new object[]
        {
            ViewBase<Entity>.FormatValue(this.Id())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Name: {0}", new object[]
        {
            ViewBase<Entity>.FormatValue(this.Name())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", LabelImportance: {0}", new object[]
        {
            ViewBase<Entity>.FormatValue(this.LabelImportance())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", BestMapView: {0}", new object[]
        {
            ViewBase<Entity>.FormatValue(this.BestMapView())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Relationship: {0}", new object[]
        {
            ViewBase<Entity>.FormatValue(this.Relationships())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Landmark: {0}", new object[]
        {
            ViewBase<Entity>.FormatValue(this.Landmark())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Venue: {0}", new object[]
        {
            ViewBase<Entity>.FormatValue(this.Venue())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Disputant: {0}", new object[]
        {
            ViewBase<Entity>.FormatValue(this.Disputant())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", OfficialColor: {0}", new object[]
        {
            ViewBase<Entity>.FormatValue(this.OfficialColor())
        });
        builder.AppendFormat(CultureInfo.InvariantCulture, ", Properties: {0}", new object[]
        {
            ViewBase<Entity>.FormatValue(this.Properties())
        });
        return builder.ToString();
    }

    /// <summary>
    /// Stream variant of FromBytes: validates both arguments, skips the header byte, and decodes
    /// from the stream's current position.
    /// </summary>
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

    /// <summary>
    /// Returns the row count for lists from FromBytes or FromStream, and 0 for any other list,
    /// including null.
    /// </summary>
    public static int CountOf(IList<FeatureRecord> rows)
    {
        ChunkList<FeatureRecord, Entity> chunkList = rows as ChunkList<FeatureRecord, Entity>;
        if (chunkList != null)
        {
            return chunkList.SourceCount();
        }
        return 0;
    }

    /// <summary>
    /// Builds an Entity from an empty array of int lists.
    /// </summary>
    public static Entity CreateEmpty()
    {
        return Entity.Create(Array.Empty<IList<int>>());
    }
}
