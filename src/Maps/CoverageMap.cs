using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

/// <summary>
/// Coverage-map metadata message: one elevation range and texture resolution per tile that has data
/// (the same generated pattern as <see cref="FullChunkHeaderEntry"/>).
/// </summary>
internal class CoverageMap : MessageBase
{
    public override int ComputeSize()
    {
        int result12 = 12;
        if (ElevationMaximums != null)
        {
            result12 += ElevationMaximums.Count * 4;
        }
        if (ElevationMinimums != null)
        {
            result12 += ElevationMinimums.Count * 4;
        }
        if (TextureResolutions != null)
        {
            result12 += TextureResolutions.Count;
        }
        return result12;
    }


    internal static CoverageMap ReadEntry(SchemaStreamReader reader, SchemaModel schema)
    {
        ModelTable table = schema.FindByName("CoverageMap");
        CoverageMap result = new CoverageMap();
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
                case "ElevationMaximum":
                    result.ElevationMaximums = reader.ReadDeltaSingleArray();
                    break;
                case "ElevationMinimum":
                    result.ElevationMinimums = reader.ReadDeltaSingleArray();
                    break;
                case "TextureResolution":
                    result.TextureResolutions = reader.ReadDeltaByteArray();
                    break;
                default:
                    reader.SkipBytes(fieldSize);
                    break;
            }
        }
        return result;
    }


    public void WriteTo(Stream output)
    {
        output.WriteByte((byte)1);

        PrimitiveArrayWriter writer = new PrimitiveArrayWriter(output);
        writer.WriteVarInt(EntryCount);
        RegisterWriters(writer);
    }

    internal int EntryCount;
    internal IList<float> ElevationMaximums;
    internal IList<float> ElevationMinimums;
    internal IList<byte> TextureResolutions;

    internal void RegisterWriters(PrimitiveArrayWriter writer)
    {
        writer.WriteNested(WriteElevationMaximums);
        writer.WriteNested(WriteElevationMinimums);
        writer.WriteNested(WriteTextureResolutions);
    }


    internal static CoverageMap Create()
    {
        return new CoverageMap()
        {
            ElevationMaximums = new List<float>(),
            ElevationMinimums = new List<float>(),
            TextureResolutions = new List<byte>(),
        };
    }


    public void Add(float elevationMaximum, float elevationMinimum, byte textureResolution)
    {
        EntryCount++;

        ElevationMaximums.Add(elevationMaximum);
        ElevationMinimums.Add(elevationMinimum);
        TextureResolutions.Add(textureResolution);
    }


    private void WriteElevationMaximums(PrimitiveArrayWriter writer)
    {
        writer.WriteSingleSequence(ElevationMaximums);
    }


    private void WriteElevationMinimums(PrimitiveArrayWriter writer)
    {
        writer.WriteSingleSequence(ElevationMinimums);
    }


    private void WriteTextureResolutions(PrimitiveArrayWriter writer)
    {
        writer.WriteByteSequence(TextureResolutions);
    }
}

/// <summary>
/// One row of a <see cref="CoverageMap"/> (the same generated pattern as <see cref="FullChunkHeaderList"/>).
/// </summary>
internal class CoverageMapEntry : ViewBase<CoverageMap>
{
    public CoverageMapEntry()
    {

    }


    public float ElevationMaximum()
    {
        if (GetMessage().ElevationMaximums == null)
        {
            return 0;
        }
        else if (GetMessage().ElevationMaximums.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().ElevationMaximums[GetRowIndex()];
    }


    public float ElevationMinimum()
    {
        if (GetMessage().ElevationMinimums == null)
        {
            return 0;
        }
        else if (GetMessage().ElevationMinimums.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().ElevationMinimums[GetRowIndex()];
    }


    public byte TextureResolution()
    {
        if (GetMessage().TextureResolutions == null)
        {
            return 0;
        }
        else if (GetMessage().TextureResolutions.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().TextureResolutions[GetRowIndex()];
    }


    public override string ToString()
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "ElevationMaximum: {0}", FormatValue(ElevationMaximum()));
        stringBuilder.AppendFormat(CultureInfo.InvariantCulture, ", ElevationMinimum: {0}", FormatValue(ElevationMinimum()));
        stringBuilder.AppendFormat(CultureInfo.InvariantCulture, ", TextureResolution: {0}", FormatValue(TextureResolution()));
        return stringBuilder.ToString();
    }

    public static IList<CoverageMapEntry> ReadEntries(Stream stream, SchemaModel schema)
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

            int length = reader.ReadVarUInt();
            return new ChunkList<CoverageMapEntry, CoverageMap>(CoverageMap.ReadEntry(reader, schema), new Segment(0, length));
        }
    }

    public static int CountEntries(IList<CoverageMapEntry> list)
    {
        ChunkList<CoverageMapEntry, CoverageMap> chunkList = list as ChunkList<CoverageMapEntry, CoverageMap>;
        if (chunkList != null)
        {
            return chunkList.SourceCount();
        }

        return 0;

    }


    public static CoverageMap CreateEmpty()
    {
        return CoverageMap.Create();
    }
}
