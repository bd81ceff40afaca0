using System;
using System.Collections.Generic;
using System.Numerics;
using Microsoft.Geospatial;
using Xunit;

public class CodecTests
{
    /// <summary>Writes bits most significant first, as the JPEG XR bit reader reads them.</summary>
    private sealed class BitWriter
    {
        private readonly List<byte> bytes = new List<byte>();
        private int used = 8;

        public void Write(long value, int count)
        {
            for (int i = count - 1; i >= 0; i--)
            {
                if (used == 8)
                {
                    bytes.Add(0);
                    used = 0;
                }
                bytes[bytes.Count - 1] |= (byte)(((value >> i) & 1) << (7 - used++));
            }
        }

        public void Bytes(params byte[] values)
        {
            used = 8;
            bytes.AddRange(values);
        }

        public byte[] ToArray() => bytes.ToArray();
    }

    /// <summary>
    /// A gray JPEG XR codestream (QP index 1) of 16x16 macroblocks each of one height, given as macroblock DC
    /// residuals after the decoder's DC prediction; with lowpass, every macroblock codes an empty lowpass band.
    /// </summary>
    private static byte[] GrayDcStream(int width, int height, int overlap, bool lowpass, int[] residuals)
    {
        var w = new BitWriter();
        w.Bytes((byte)'W', (byte)'M', (byte)'P', (byte)'H', (byte)'O', (byte)'T', (byte)'O', 0, 0x11, (byte)overlap, 0x80, 0x03);
        w.Write(width - 1, 16);
        w.Write(height - 1, 16);
        w.Write(lowpass ? 2 : 3, 8); // gray, scaled arithmetic, no highpass or DC only
        w.Write(0, 8);     // SHIFT_BITS
        w.Write(1, 1);     // uniform DC quantizer
        w.Write(1, 8);     // DC QP index
        if (lowpass)
        {
            w.Write(0b01, 2); // reserved, uniform lowpass quantizer
            w.Write(1, 8);
        }
        w.Bytes(0xFF, 0, 0, 1, 0); // SUBSEQUENT_BYTES escape, tile start code
        int bits = 0;
        foreach (int r in residuals)
        {
            int m = Math.Abs(r), high = m >> bits;
            w.Write(high > 0 ? 1 : 0, 1);
            if (high > 0)
            {
                WriteLevel(w, high + 1);
            }
            w.Write(m, bits);
            if (m != 0)
            {
                w.Write(r < 0 ? 1 : 0, 1);
            }
            bits = high > 0 ? Math.Min(bits + 1, 15) : Math.Max(bits - 1, 0);
            if (lowpass)
            {
                w.Write(0, 1); // no lowpass coefficients
            }
        }
        w.Bytes(0, 0, 0, 0);
        return w.ToArray();
    }

    /// <summary>A level of the 7-symbol VLC in its first table: symbol s is s ones and a zero, 6 ones escapes.</summary>
    private static void WriteLevel(BitWriter w, int level)
    {
        int[] bases = { 2, 3, 4, 6, 10, 14, 18 }, extra = { 0, 0, 1, 2, 2, 2 };
        int s = Array.FindLastIndex(bases, b => b <= level);
        if (s < 6)
        {
            w.Write((1 << (s + 1)) - 2, s + 1);
            w.Write(level - bases[s], extra[s]);
            return;
        }
        int n = 31 - BitOperations.LeadingZeroCount((uint)(level - 2));
        w.Write(63, 6);
        w.Write(n - 4, 4);
        w.Write(level - 2 - (1 << n), n);
    }

    private static unsafe short[] DecodeFrame(byte[] stream)
    {
        fixed (byte* p = stream)
        {
            return new FrameDecoder().DecodeFrame(p, stream.Length, 0);
        }
    }

    /// <summary>A heightmap (KMV) tile: format 4, width, height, minimum height, codestream size, codestream.</summary>
    private static byte[] Tile(int width, int height, int minimum, byte[] stream)
    {
        var tile = new List<byte> { 4 };
        foreach (int value in new[] { width, height, minimum, stream.Length })
        {
            tile.AddRange(BitConverter.GetBytes(value));
        }
        tile.AddRange(stream);
        return tile.ToArray();
    }

    [Fact]
    public void TileReaderGivesTheHeightsOfADcOnlyTile()
    {
        // Heights 10 | 10 over -20 | -17 above the minimum; a macroblock DC level is 64 times its height at
        // QP index 1. The last macroblock is predicted from the left one (its top neighbours agree).
        byte[] stream = GrayDcStream(32, 32, 0, false, new[] { 640, 0, -1920, 192 });
        float[] heights = TileReader.ReadTile(TileId.Parse("0231"), Tile(32, 32, 100, stream)).GetSamples();

        Assert.Equal(32 * 32, heights.Length);
        for (int y = 0; y < 32; y++)
        {
            for (int x = 0; x < 32; x++)
            {
                Assert.Equal(y < 16 ? 110 : x < 16 ? 80 : 83, heights[y * 32 + x]);
            }
        }

        // Shorter than its header: no tile.
        Assert.Null(TileReader.ReadTile(TileId.Parse("0231"), new byte[] { 4, 32, 0, 0, 0 }));
    }

    [Fact]
    public void OverlapFilteringKeepsAFlatImageFlat()
    {
        var residuals = new int[3 * 2];
        residuals[0] = 64 * 7;
        short[] heights = DecodeFrame(GrayDcStream(48, 32, 1, true, residuals));

        Assert.All(heights, h => Assert.Equal(7, h));
    }

    [Fact]
    public void AFirstOrderCoefficientDecodesToARamp()
    {
        // Across the 16 blocks of a macroblock: the block DCs of its first row.
        var macroblock = new int[256];
        macroblock[32] = 2000;
        BitMasks.InverseLowpassTransform(macroblock, 0);
        Assert.True(macroblock[0] > macroblock[64] && macroblock[64] > macroblock[128] && macroblock[128] > macroblock[192]);

        // Inside a block: its first row of pixels.
        var block = new int[16];
        block[10] = 160;
        BitMasks.InverseBlockTransform(block, 0);
        Assert.Equal(new[] { 75, 30, -30, -75 }, new[] { block[0], block[1], block[5], block[4] });
    }

    [Fact]
    public void ACorruptStartMarkerIsRefused()
    {
        byte[] stream = GrayDcStream(16, 16, 0, false, new[] { 64 });
        stream[Array.IndexOf(stream, (byte)0xFF)] = 0;

        Assert.Throws<ArgumentOutOfRangeException>(() => DecodeFrame(stream));
    }

    [Fact]
    public void DemFormat4DecodesTheSameCodestream()
    {
        byte[] stream = GrayDcStream(16, 16, 0, false, new[] { 64 * 12 });

        TileGrid tile = ElevationDecoder.Decode(TileId.Parse("0231"), Tile(16, 16, -5, stream));

        Assert.All(tile.GetSamples(), h => Assert.Equal(7, h));
        Assert.Throws<System.IO.InvalidDataException>(() => ElevationDecoder.Decode(TileId.Parse("0231"), Tile(16, 32, -5, stream)));
    }

    /// <summary>A .basis file of one slice: the 77-byte header, the slice description right after it, 4 data bytes.</summary>
    internal static byte[] BasisFile(int width, int height)
    {
        var file = new byte[104];
        file[0] = (byte)'s';
        file[1] = (byte)'B';
        file[2] = 0x13;
        file[4] = 77;
        BitConverter.GetBytes(104 - 77).CopyTo(file, 8);
        file[14] = 1;
        file[65] = 77;
        BitConverter.GetBytes((ushort)width).CopyTo(file, 82);
        BitConverter.GetBytes((ushort)height).CopyTo(file, 84);
        file[90] = 100;
        file[94] = 4;
        return file;
    }

    [Fact]
    public void BasisHeaderGivesTheImageSize()
    {
        BasisTranscoder.ReadHeader(BasisFile(640, 480), out int width, out int height);

        Assert.Equal((640, 480), (width, height));
        Assert.Throws<ArgumentException>(() => BasisTranscoder.ReadHeader(new byte[85], out width, out height));
    }

    [Fact]
    public void TranscodeEndsInTheTranscodersErrorMessage()
    {
        // The native stand-in checks the file and answers that it cannot transcode the level.
        var transcoder = new BasisTranscoder(BasisFormat.Bc1);

        var error = Assert.Throws<InvalidOperationException>(() => transcoder.Transcode(BasisFile(64, 64), true, out int mips));
        Assert.Equal(TranscodeErrorMessages.GetErrorMessage(TranscodeResult.BASIS_TRANSCODE_MAIN_TRANSCODE_LABEL), error.Message);
    }
}
