using System;

/// <summary>
/// Base of the JPEG XR (ITU-T T.832) frame decoder: reads the IMAGE_HEADER, the IMAGE_PLANE_HEADER
/// and the index table, then hands a bit reader placed at the coded tiles to the decoder.
/// </summary>
internal abstract unsafe class DecoderBase
{
    /// <summary>INTERNAL_CLR_FMT of the image plane.</summary>
    internal enum FrameKind
    {
        Gray = 0,
        Yuv420 = 1,
        Yuv422 = 2,
        Cmyk = 4,
        NComponent = 6
    }

    /// <summary>BANDS_PRESENT of the image plane.</summary>
    internal enum FilterMode
    {
        All = 0,
        NoFlexBits = 1,
        NoHighpass = 2,
        DcOnly = 3
    }

    /// <summary>The frequency band a channel state adapts.</summary>
    internal enum ChannelKind
    {
        Dc = 1,
        Lowpass = 2,
        Highpass = 3
    }

    private static readonly byte[] Signature = { (byte)'W', (byte)'M', (byte)'P', (byte)'H', (byte)'O', (byte)'T', (byte)'O', 0 };

    internal byte* BitStream;
    internal int StreamLength;
    internal int StreamIndex;

    internal uint Width;
    internal uint Height;
    internal uint ChannelCount;

    /// <summary>Bits 1/2/4: the DC/lowpass/highpass quantizer is not uniform over the image plane;
    /// bits 512/1024: the image plane header carries the lowpass/highpass quantizer.</summary>
    internal uint QuantFlags;
    internal FilterMode SubbandMode;
    internal int OverlapMode;
    internal FrameKind Format;

    /// <summary>The index of the last tile column (NUM_HOR_TILES_MINUS1).</summary>
    internal int TileCount;
    internal bool HasTrimBits;
    internal bool ScaledArithmetic;
    internal byte DcQuantIndex;
    internal byte LowpassQuantIndex;
    internal byte HighpassQuantIndex;

    protected abstract void InitializeDecoder(BitReader reader);

    /// <summary>
    /// Gets the offset of the codestream in the bit stream.
    /// </summary>
    internal int GetDataOffset()
    {
        return StreamIndex;
    }

    /// <summary>
    /// Parses the image header at the offset and decodes the tiles that follow it.
    /// </summary>
    internal void DecodeStream(int size, int offset)
    {
        var reader = new BitReader(BitStream, size, (uint)offset);
        for (int i = 0; i < Signature.Length; i++)
        {
            if (reader.ReadBitsBuffered(8u) != Signature[i])
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "GDI_SIGNATURE");
            }
        }

        // IMAGE_HEADER: RESERVED_B, HARD_TILING_FLAG, RESERVED_C.
        reader.ReadBitsBuffered(8u);
        bool tiling = reader.ReadBit();
        reader.ReadBitsBuffered(4u); // FREQUENCY_MODE_CODESTREAM_FLAG, SPATIAL_XFRM_SUBORDINATE
        bool indexTable = reader.ReadBit();
        OverlapMode = reader.ReadBitsBuffered(2u);
        bool shortHeader = reader.ReadBit();
        reader.ReadBit(); // LONG_WORD_FLAG
        bool windowing = reader.ReadBit();
        HasTrimBits = reader.ReadBit();
        reader.ReadBitsBuffered(4u); // RESERVED_D, RED_BLUE_NOT_SWAPPED_FLAG, PREMULTIPLIED_ALPHA_FLAG, ALPHA_IMAGE_PLANE_FLAG
        reader.ReadBitsBuffered(4u); // OUTPUT_CLR_FMT
        int bitDepth = reader.ReadBitsBuffered(4u);

        uint sizeBits = shortHeader ? 16u : 32u;
        Width = reader.ReadLargeBits(sizeBits) + 1u;
        Height = reader.ReadLargeBits(sizeBits) + 1u;

        int verticalTiles = 1;
        TileCount = 0;
        if (tiling)
        {
            verticalTiles = reader.ReadBitsBuffered(12u) + 1;
            TileCount = reader.ReadBitsBuffered(12u);
            // TILE_HEIGHT_IN_MB and TILE_WIDTH_IN_MB of all but the last tiles.
            for (int i = 0; i < verticalTiles - 1 + TileCount; i++)
            {
                reader.ReadBitsBuffered(shortHeader ? 8u : 16u);
            }
        }

        if (windowing)
        {
            reader.ReadLargeBits(24u); // TOP, LEFT, BOTTOM and RIGHT_MARGIN
        }

        // IMAGE_PLANE_HEADER.
        Format = (FrameKind)reader.ReadBitsBuffered(3u);
        ScaledArithmetic = !reader.ReadBit();
        SubbandMode = (FilterMode)reader.ReadBitsBuffered(4u);
        switch (Format)
        {
            case FrameKind.Gray:
                ChannelCount = 1u;
                break;
            case FrameKind.Cmyk:
                ChannelCount = 4u;
                break;
            case FrameKind.NComponent:
                ChannelCount = reader.ReadBitsBuffered(4u) + 1u;
                break;
            default:
                ChannelCount = 3u;
                reader.ReadBitsBuffered(8u); // chroma centering
                break;
        }

        // BD16, BD16S and BD32S carry SHIFT_BITS; BD32F carries LEN_MANTISSA and EXP_BIAS.
        if (bitDepth == 2 || bitDepth == 3 || bitDepth == 6)
        {
            reader.ReadBitsBuffered(8u);
        }
        else if (bitDepth == 7)
        {
            reader.ReadBitsBuffered(16u);
        }

        QuantFlags = 0u;
        if (reader.ReadBit())
        {
            DcQuantIndex = ReadQuantizer(reader);
        }
        else
        {
            QuantFlags |= 1u;
        }

        if (SubbandMode != FilterMode.DcOnly)
        {
            reader.ReadBit(); // RESERVED_I
            if (reader.ReadBit())
            {
                QuantFlags |= 512u;
                LowpassQuantIndex = ReadQuantizer(reader);
            }
            else
            {
                QuantFlags |= 2u;
            }

            if (SubbandMode != FilterMode.NoHighpass)
            {
                reader.ReadBit(); // RESERVED_J
                if (reader.ReadBit())
                {
                    QuantFlags |= 1024u;
                    HighpassQuantIndex = ReadQuantizer(reader);
                }
                else
                {
                    QuantFlags |= 4u;
                }
            }
        }

        // Byte alignment, then INDEX_TABLE_STARTCODE and one VLW_ESC offset per tile.
        reader.Reset();
        if (indexTable)
        {
            reader.ReadBitsBuffered(16u);
            for (int i = 0; i < verticalTiles * (TileCount + 1); i++)
            {
                byte first = reader.ReadByte();
                int skip = first < 0xFB ? 1 : first == 0xFB ? 4 : first == 0xFC ? 8 : 0;
                for (int j = 0; j < skip; j++)
                {
                    reader.ReadByte();
                }
            }
        }

        InitializeDecoder(reader);
    }

    /// <summary>
    /// Reads a quantizer of the image plane: COMPONENT_MODE when there are several channels, then its QP indices,
    /// returning the first.
    /// </summary>
    private byte ReadQuantizer(BitReader reader)
    {
        int mode = 0;
        if (ChannelCount != 1u)
        {
            mode = reader.ReadBitsBuffered(2u);
        }
        byte index = (byte)reader.ReadBitsBuffered(8u);
        int extra = mode == 1 ? 1 : mode == 2 ? (int)ChannelCount - 1 : 0;
        for (int i = 0; i < extra; i++)
        {
            reader.ReadBitsBuffered(8u);
        }
        return index;
    }
}
