/*
 * Decodes one frame of macroblock-coded coefficients from a bit reader into a row-major short
 * sample buffer of Width × Height values. InitializeDecoder stores the reader, sizes the buffers,
 * checks the start marker, builds quantizers, contexts and models, and then decodes every
 * macroblock row at once. Each macroblock is decoded in this order: DC, lowpass, neighbour
 * prediction, highpass, then the inverse transforms and overlap filters. The transform and filter
 * stage runs behind the decode on two swapped row buffers, each holding 256 ints per macroblock
 * column. Because of that lag, output for a macroblock row is written only after the next row, or
 * one extra flush row, has been processed. DecodeFrame points the base class at a new stream and
 * returns the same output array.
 */
using System;

internal sealed class FrameDecoder : DecoderBase
{
    private BitReader m_Reader;
    /// <summary>
    /// Coefficients of the macroblock row above, in the 256-entry layout: a block column is 64
    /// entries and a 4x4 block is 16. WriteRow copies this buffer into m_Output once its transforms
    /// have finished.
    /// </summary>
    private IntSegment m_PreviousRow;
    /// <summary>
    /// View into m_PreviousRow at the current macroblock column. Both cursors move 256 entries per
    /// column, so they stay aligned with each other.
    /// </summary>
    private IntSegment m_PreviousCursor;
    private IntSegment m_CurrentRow;
    private IntSegment m_CurrentCursor;
    /// <summary>
    /// Current macroblock position. It can equal m_MBHeight or m_MBWidth during the extra flush
    /// steps, which only run transforms.
    /// </summary>
    private int m_MBRow;
    private int m_MBCol;
    /// <summary>
    /// Frame size in 16-pixel macroblocks, rounded up; a width of 100 gives 7.
    /// </summary>
    private int m_MBWidth;
    private int m_MBHeight;
    private int m_TileIndex;
    private bool m_IsLeftEdge;
    private bool m_IsTopEdge;
    /// <summary>
    /// Both flags are set at every 16th macroblock column. m_ResetScan restores the adaptive scan
    /// weights and m_ResetModels adapts the probability models after the macroblock.
    /// </summary>
    private bool m_ResetScan;
    private bool m_ResetModels;
    /// <summary>
    /// Per-column contexts of the row being decoded. m_TopContexts holds those of the row above,
    /// and SwapContexts exchanges the two arrays after each row.
    /// </summary>
    private MacroblockContext[] m_CurrentContexts;
    private MacroblockContext[] m_TopContexts;
    private ProbabilityTables m_Probabilities;
    private bool m_HasHighpass;
    private bool m_HasLowpass;
    /// <summary>
    /// Set to 2 minus GetOrientation(), so 1 stays 1 and 0 and 2 swap. A value of 1 selects the
    /// vertical scan for highpass coefficients.
    /// </summary>
    private int m_Orientation;
    /// <summary>
    /// Sixteen-bit mask with one bit per 4x4 block, consumed least significant bit first. It is
    /// also kept in the context as NonZeroBits so neighbouring macroblocks can predict their own
    /// masks.
    /// </summary>
    private int m_CodedBlockPattern;
    /// <summary>
    /// Block mask as read from the stream, before DecodePattern applies neighbour prediction and
    /// the inversion mode.
    /// </summary>
    private int m_RawPattern;
    private Dequantizer m_DcQuant;
    private Dequantizer m_LowpassQuant;
    private Dequantizer m_HighpassQuant;
    private short[] m_Output;
    /// <summary>
    /// Lowpass values of the current macroblock. Index 0 is the DC, indices 1 to 3 are the first
    /// row and indices 4, 8 and 12 the first column; prediction works on exactly these positions.
    /// </summary>
    private readonly int[] m_DcCoefficients = new int[16];

    #region Public Methods
    /// <summary>
    /// The reader must be stored before AllocateBuffers, which reads the start marker through it.
    /// Decoding of all rows then happens immediately, inside this call.
    /// </summary>
    protected override void InitializeDecoder(BitReader reader)
    {
        m_Reader = reader;
        AllocateBuffers();
        DecodeRows();
    }

    /// <summary>
    /// When pBitStream is null nothing is decoded, and the buffer from the previous decode is
    /// returned unchanged.
    /// </summary>
    internal unsafe short[] DecodeFrame(byte* pBitStream, int size, int frmIdx)
    {
        if (pBitStream != null)
        {
            BitStream = pBitStream;
            StreamLength = size;
            StreamIndex = frmIdx;
            DecodeStream(size, GetDataOffset());
        }
        return m_Output;
    }
    #endregion Public Methods

    #region Private Methods
    /// <summary>
    /// Drives the row-by-row decode. After each macroblock the cursors advance by one column, and
    /// after each row the contexts and row buffers swap.
    /// </summary>
    private void DecodeRows()
    {
        ConfigureBands();
        // Shift binds after the additions, so this is (Height + 15) >> 4, the same as m_MBHeight.
        // The loop's <= makes one extra pass at m_MBRow == m_MBHeight: it decodes nothing but
        // finishes the transforms of the last row and writes it. With Height 40, rows 0 to 2 are
        // decoded and pass 3 writes row 2.
        uint lastRow = Height - 1u + 16u >> 4;

        for (m_MBRow = 0; m_MBRow <= lastRow; m_MBRow++)
        {
            m_MBCol = 0;
            ResetCursors();
            // Clears the whole current row buffer through the cursor, which ResetCursors has just
            // placed at offset 0. Uncoded blocks and positions that StoreLowpass skips must read
            // as zero.
            for (uint i = 0u; i < 256 * m_MBWidth; i++)
            {
                m_CurrentCursor.Set(i, 0);
            }

            DecodeMacroblock();
            AdvanceCursors();
            for (m_MBCol = 1; m_MBCol < m_MBWidth; m_MBCol++)
            {
                DecodeMacroblock();
                AdvanceCursors();
            }

            // One more step past the right edge to finish the transforms of the row.
            DecodeMacroblock();
            // Output lags one macroblock row behind the decode, so the first pass has no finished
            // row to write.
            if (m_MBRow != 0)
            {
                WriteRow();
            }
            // The row just decoded becomes the top neighbour for contexts and the previous buffer
            // for transforms. m_CurrentRow then receives the older array, which the next row
            // clears.
            SwapContexts();
            SwapRowBuffers();
        }
    }

    private void WriteRow()
    {
        int tileSize = 256;
        // Gives 16 rows for the early macroblock rows: with m_MBRow 1 it is min(257, 16) = 16.
        // With m_MBRow 17 the first term is 257 − 256 = 1, and any larger row gives zero or less,
        // so CopyRow copies nothing.
        int rowCount = Math.Min(tileSize + 1 - (m_MBRow - 1) * 16, 16);
        // A shift of 3 with rounding 3 computes (v + 3) >> 3, so a buffer value of 83 becomes 10.
        // Width is passed both as the column bound and as the output stride.
        CopyRow(0, 0, (int)Width, rowCount, 3, 3);
    }

    private void CopyRow(int firstRow, int firstColumn, int width, int rowCount, int shift, int rounding)
    {
        // The first output line of the macroblock row held in m_PreviousRow, which is the row
        // before m_MBRow.
        int top = (m_MBRow - 1) << 4;
        for (int y = firstRow; y < rowCount; y++)
        {
            for (int x = firstColumn; x < width; x++)
            {
                // (x >> 4) << 8 selects the macroblock's 256-entry block, and PredictionOrder maps
                // the pixel within the macroblock to its slot there. For example, x = 17 and y = 0
                // reads entry 256 + 1 = 257. The sum plus rounding is shifted down and then
                // truncated to short.
                m_Output[(top + y) * width + x] = (short)((m_PreviousRow.Get((uint)((x >> 4 << 8) + Tables.PredictionOrder[y][x & 15])) + rounding) >> shift);
            }
        }
    }

    private void SwapRowBuffers()
    {
        // Only the backing arrays are exchanged. ResetCursors builds new cursors over the two
        // segments at the start of each row.
        int[] values = m_PreviousRow.Values;
        m_PreviousRow.Values = m_CurrentRow.Values;
        m_CurrentRow.Values = values;
    }

    private void SwapContexts()
    {
        // Swaps references, so each array keeps its own set of context objects, and the stale top
        // contexts are overwritten column by column by StoreContext.
        for (int i = 0; i < m_MBWidth; i++)
        {
            MacroblockContext context = m_CurrentContexts[i];
            m_CurrentContexts[i] = m_TopContexts[i];
            m_TopContexts[i] = context;
        }
    }

    private void ConfigureBands()
    {
        // Highpass is decoded only in the All and NoFlexBits modes. Lowpass is decoded in every
        // mode except DcOnly.
        m_HasHighpass = SubbandMode == FilterMode.All || SubbandMode == FilterMode.NoFlexBits;
        m_HasLowpass = SubbandMode != FilterMode.DcOnly;
    }

    private void DecodeMacroblock()
    {
        // At the flush positions (row m_MBHeight or column m_MBWidth) there is nothing to decode,
        // but ApplyTransforms still runs so deferred work reaches the edge.
        if (!(m_MBRow == m_MBHeight || m_MBCol == m_MBWidth))
        {
            // The order matters. DecodeDc clears the coefficients before lowpass decoding, and
            // prediction needs all lowpass residuals. Prediction also sets m_Orientation, which
            // the highpass scan depends on. StoreContext saves predicted, not residual, values for
            // the neighbours.
            UpdatePosition(m_MBCol, m_MBRow);
            BeginTile();
            DecodeDc();
            if (m_HasLowpass)
            {
                DecodeLowpass();
            }
            PredictLowpass();
            StoreLowpass();
            if (m_HasHighpass)
            {
                DecodeHighpass();
                PredictHighpass();
            }
            StoreContext(m_MBCol);
        }
        ApplyTransforms();
    }

    /// <summary>
    /// Runs the inverse transforms and overlap filters at an offset behind the decode. The previous
    /// row's block rows 2 and 3 and the current row's block rows 0 and 1 are handled from two block
    /// columns left of the cursor through its column 1. Across a row pass, this reaches each 4x4
    /// block of a row exactly once.
    /// </summary>
    private void ApplyTransforms()
    {
        bool leftEdge = m_MBCol == 0;
        bool rightEdge = m_MBCol == m_MBWidth;
        bool topEdge = m_MBRow == 0;
        bool bottomEdge = m_MBRow == m_MBHeight;
        bool verticalEdge = topEdge | bottomEdge;
        bool horizontalEdge = leftEdge | rightEdge;
        int[] previous = m_PreviousCursor.Values;
        int[] current = m_CurrentCursor.Values;

        // StoreLowpass placed the 16 lowpass values at the first entry of each 4x4 block
        // (multiples of 16). Their inverse runs before the block transforms below, which include
        // this macroblock's columns 0 and 1.
        if (!(bottomEdge | rightEdge))
        {
            BitMasks.InverseLowpassTransform(current, m_CurrentCursor.Offset);
        }

        if (!topEdge)
        {
            // Offsets step by 64, one block column. Starting at 32 means block rows 2 and 3
            // (offset and offset + 16). The range covers block columns −2 through 1 relative to
            // the cursor. At the left edge only columns 0 and 1 are covered, and at the right
            // flush step only columns −2 and −1, which are the last macroblock's columns 2 and 3.
            for (int offset = leftEdge ? 32 : -96; offset < (rightEdge ? 32 : 160); offset += 64)
            {
                BitMasks.InverseBlockTransform(previous, m_PreviousCursor.Offset + offset);
                BitMasks.InverseBlockTransform(previous, m_PreviousCursor.Offset + offset + 16);
            }
        }

        if (!bottomEdge)
        {
            // Block rows 0 and 1 of the current row, over the same column range as above. At the
            // bottom flush pass the current row does not exist.
            for (int offset = leftEdge ? 0 : -128; offset < (rightEdge ? 0 : 128); offset += 64)
            {
                BitMasks.InverseBlockTransform(current, m_CurrentCursor.Offset + offset);
                BitMasks.InverseBlockTransform(current, m_CurrentCursor.Offset + offset + 16);
            }
        }

        if (OverlapMode != 0)
        {
            // Corners on the left and right border of the frame.
            if (horizontalEdge)
            {
                // At a left or right frame border, four-value corner filters act on samples at
                // fixed offsets. The column is 10 into the first macroblock at the left edge, or
                // 50 back from the cursor, inside the last macroblock, at the right edge.
                int column = leftEdge ? 10 : -50;
                if (!topEdge)
                {
                    int index = column + m_PreviousCursor.Offset + 16;
                    BitMasks.OverlapCorner(ref previous[index], ref previous[index - 2], ref previous[index + 6], ref previous[index + 8]);
                    BitMasks.OverlapCorner(ref previous[index + 1], ref previous[index - 1], ref previous[index + 7], ref previous[index + 9]);
                    BitMasks.OverlapCorner(ref previous[index + 16], ref previous[index + 14], ref previous[index + 22], ref previous[index + 24]);
                    BitMasks.OverlapCorner(ref previous[index + 17], ref previous[index + 15], ref previous[index + 23], ref previous[index + 25]);
                }
                if (!bottomEdge)
                {
                    int index = column + m_CurrentCursor.Offset;
                    BitMasks.OverlapCorner(ref current[index], ref current[index - 2], ref current[index + 6], ref current[index + 8]);
                    BitMasks.OverlapCorner(ref current[index + 1], ref current[index - 1], ref current[index + 7], ref current[index + 9]);
                }
                // Away from the top and bottom, the border corner is also filtered across the
                // macroblock row boundary, using samples from both buffers.
                if (!verticalEdge)
                {
                    int above = m_PreviousCursor.Offset + 48 + column;
                    int below = m_CurrentCursor.Offset + column;
                    BitMasks.OverlapCorner(ref previous[above], ref previous[above - 2], ref current[below - 10], ref current[below - 8]);
                    BitMasks.OverlapCorner(ref previous[above + 1], ref previous[above - 1], ref current[below - 9], ref current[below - 7]);
                }
            }

            if (topEdge)
            {
                // Each pass visits block columns from three left of the cursor up to the cursor's
                // own column. At the left edge only column 0 is visited, and at the right flush
                // step only the columns three and two back. In the top row only the current buffer
                // exists, so it gets the row-0 filter and two corner filters.
                for (int offset = leftEdge ? 0 : -192; offset < (rightEdge ? -64 : 64); offset += 64)
                {
                    int index = m_CurrentCursor.Offset + offset;
                    BitMasks.OverlapCorner(ref current[index + 5], ref current[index + 4], ref current[index + 64], ref current[index + 65]);
                    BitMasks.OverlapCorner(ref current[index + 7], ref current[index + 6], ref current[index + 66], ref current[index + 67]);
                    BitMasks.OverlapFilter(current, index, 0);
                }
            }
            else if (bottomEdge)
            {
                // In the flush row after the last macroblock row, only the previous buffer is
                // filtered. Block rows 1 and 2 get the standard filter, and corner filters act
                // near block row 3 at the bottom border.
                for (int offset = leftEdge ? 0 : -192; offset < (rightEdge ? -64 : 64); offset += 64)
                {
                    int index = m_PreviousCursor.Offset + offset;
                    BitMasks.OverlapFilter(previous, 16 + index, 0);
                    BitMasks.OverlapFilter(previous, 32 + index, 0);
                    index += 48;
                    BitMasks.OverlapCorner(ref previous[index + 15], ref previous[index + 14], ref previous[index + 74], ref previous[index + 75]);
                    BitMasks.OverlapCorner(ref previous[index + 13], ref previous[index + 12], ref previous[index + 72], ref previous[index + 73]);
                }
            }
            else
            {
                // For interior rows, OverlapFilterAcross joins block row 3 of the row above with
                // block row 0 of the current row, which is the boundary between macroblock rows.
                for (int offset = leftEdge ? 0 : -192; offset < (rightEdge ? -64 : 64); offset += 64)
                {
                    int index = m_PreviousCursor.Offset + offset;
                    BitMasks.OverlapFilter(previous, 16 + index, 0);
                    BitMasks.OverlapFilter(previous, 32 + index, 0);
                    BitMasks.OverlapFilterAcross(previous, 48 + index, current, m_CurrentCursor.Offset + offset, 0);
                    BitMasks.OverlapFilter(current, m_CurrentCursor.Offset + offset, 0);
                }
            }
        }
    }

    /// <summary>
    /// Saves the predicted DC and edge levels for later neighbours. PredictLowpass adds EdgeLevels
    /// 0 to 2 to coefficients 1 to 3 of the block to the right, and EdgeLevels 3 to 5 to
    /// coefficients 4, 8 and 12 of the block below. IsSkipped is always 0 here, which lets
    /// GetPredictionMode use edge prediction whenever it picks a left or top DC direction.
    /// </summary>
    private void StoreContext(int col)
    {
        m_CurrentContexts[col].DcLevel = m_DcCoefficients[0];
        m_CurrentContexts[col].IsSkipped = 0;
        int[] edges = m_CurrentContexts[col].EdgeLevels;
        edges[0] = m_DcCoefficients[1];
        edges[1] = m_DcCoefficients[2];
        edges[2] = m_DcCoefficients[3];
        edges[3] = m_DcCoefficients[4];
        edges[4] = m_DcCoefficients[8];
        edges[5] = m_DcCoefficients[12];
    }

    private void PredictHighpass()
    {
        // Because m_Orientation is 2 minus GetOrientation(), this direction equals
        // GetOrientation(). A value of 2 adds no prediction.
        int direction = 2 - m_Orientation;
        int[] values = m_CurrentCursor.Values;

        if (direction == 1)
        {
            // Predict from the block on the left.
            for (int i = 0; i < Tables.InnerBlocks.Length; i++)
            {
                // Each block sits at 16 × its number, so index − 16 is the preceding block in the
                // same 64-entry strip. InnerBlocks leaves out blocks 0, 4, 8 and 12, which start a
                // strip, so the source always lies in this macroblock. Blocks are processed in
                // increasing order, so predicted values carry forward.
                int index = m_CurrentCursor.Offset + (Tables.InnerBlocks[i] << 4);
                values[index + 2] += values[index - 16 + 2];
                values[index + 10] += values[index - 16 + 10];
                values[index + 9] += values[index - 16 + 9];
            }
        }
        else if (direction == 0)
        {
            // Predict from the block above.
            for (int i = 64; i < 256; i += 16)
            {
                int index = m_CurrentCursor.Offset + i;
                values[index + 1] += values[index - 64 + 1];
                values[index + 5] += values[index - 64 + 5];
                values[index + 6] += values[index - 64 + 6];
            }
        }
    }

    private void DecodeHighpass()
    {
        // Resets the scan weights to 32, 30, ..., 4 for slots 1 to 15. Slot 0 gets MaxWeight so
        // that no swap can move another slot ahead of it.
        if (m_ResetScan)
        {
            int weight = 32;
            m_Probabilities.HorizontalScan[0].Weight = m_Probabilities.VerticalScan[0].Weight = Tables.MaxWeight;
            for (int i = 1; i < 16; i++)
            {
                m_Probabilities.HorizontalScan[i].Weight = m_Probabilities.VerticalScan[i].Weight = weight;
                weight -= 2;
            }
        }

        DecodeBlockPattern();
        // The decoded mask is stored in the context before the blocks are read, so the next
        // macroblock's DecodePattern can use its bits.
        m_CurrentContexts[m_MBCol].NonZeroBits = m_CodedBlockPattern = DecodePattern(m_RawPattern, m_Probabilities.PatternContext);
        DecodeHighpassBlocks();
        if (m_ResetModels)
        {
            ResetHighpassModels();
        }
    }

    private void DecodeHighpassBlocks()
    {
        // Both scan arrays are shared across blocks and macroblocks, so swaps made while decoding
        // one block change the order used for the next.
        WeightedSymbol[] scan;
        int[] counts = new int[2];
        int pattern = m_CodedBlockPattern;

        if (m_Orientation == 1)
        {
            scan = m_Probabilities.VerticalScan;
        }
        else
        {
            scan = m_Probabilities.HorizontalScan;
        }

        int block = 0;
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                // Block numbers follow the mask bits. BlockOffsets maps each number to its
                // 16-entry slot in the macroblock layout.
                IntSegment segment = new IntSegment(m_CurrentCursor, Tables.BlockOffsets[block & 15]);
                int count = DecodeBlock((pattern & 1) != 0, ref segment, ref scan);
                // DecodeBlockCoefficients returns at most 16 through its early exit, so this
                // rejects only a larger count.
                if (count > 16)
                {
                    throw new ArgumentOutOfRangeException(StringDecoder.Decode(new byte[] { 1, 81, 50, 57, 121, 99, 110, 86, 119, 100, 71, 86, 107, 73, 71, 74, 112, 100, 72, 78, 48, 99, 109, 86, 104, 98, 83, 66, 112, 98, 105, 66, 69, 90, 87, 78, 118, 90, 71, 86, 68, 98, 50, 86, 109, 90, 110, 77, 61 }));
                }
                counts[0] += count;
                block++;
                pattern >>= 1;
            }
        }

        // Only the count of nonzero coefficients drives adaptation; counts[1] stays 0.
        AdaptModel(counts, m_Probabilities.HighpassState);
    }

    private int DecodeBlock(bool coded, ref IntSegment block, ref WeightedSymbol[] scan)
    {
        int count = 0;
        // Flex bits are the adaptive level minus the trim bits read at frame start. They are
        // clamped to 0 and forced to 0 in NoFlexBits mode.
        int flexBits = m_Probabilities.HighpassState.Level[0] - m_Probabilities.TrimBits;
        if (flexBits < 0 || SubbandMode == FilterMode.NoFlexBits)
        {
            flexBits = 0;
        }

        if (coded)
        {
            // Coded levels are placed at Scale × 2^Level, leaving room for the flex bits to refine
            // the lower part. With Scale 4 and Level 2, a level of −1 becomes −16.
            int scale = m_HighpassQuant.Scale << m_Probabilities.HighpassState.Level[0];
            count = DecodeBlockCoefficients(scale, ref block, ref scan);
        }

        if (flexBits != 0)
        {
            if (m_HighpassQuant.Scale + m_Probabilities.TrimBits == 1)
            {
                for (int i = 1; i < 16; i++)
                {
                    uint index = (uint)Tables.BandIndices[0][i];
                    int value = block.Get(index);
                    if (value < 0)
                    {
                        int bits = m_Reader.ReadBitsBuffered((uint)flexBits);
                        block.Set(index, block.Get(index) - bits);
                    }
                    else if (value > 0)
                    {
                        int bits = m_Reader.ReadBitsBuffered((uint)flexBits);
                        block.Set(index, block.Get(index) + bits);
                    }
                    else
                    {
                        block.Set(index, m_Reader.ReadSignedBits((uint)flexBits));
                    }
                }
            }
            else
            {
                // Each nonzero coefficient moves away from zero by step × bits read unsigned, and
                // a zero coefficient takes a signed read. With step 4 and flexBits 2, a
                // coefficient of 16 and a read of 3 gives 16 + 12 = 28. Flex bits for a block are
                // read only after all its coded coefficients.
                int step = m_HighpassQuant.Scale << m_Probabilities.TrimBits;
                for (int i = 1; i < 16; i++)
                {
                    uint index = (uint)Tables.BandIndices[0][i];
                    int value = block.Get(index);
                    if (value < 0)
                    {
                        int bits = m_Reader.ReadBitsBuffered((uint)flexBits);
                        block.Set(index, block.Get(index) - step * bits);
                    }
                    else if (value > 0)
                    {
                        int bits = m_Reader.ReadBitsBuffered((uint)flexBits);
                        block.Set(index, block.Get(index) + step * bits);
                    }
                    else
                    {
                        int bits = m_Reader.ReadSignedBits((uint)flexBits);
                        block.Set(index, step * bits);
                    }
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Decodes the nonzero highpass coefficients of one block in scan order and returns how many
    /// there are. Each value is placed at the block position named by the current scan slot, and
    /// that slot's weight is raised so busy slots drift forward.
    /// </summary>
    private int DecodeBlockCoefficients(int scale, ref IntSegment block, ref WeightedSymbol[] scan)
    {
        int count = 1;
        uint index = 1u;
        int symbol, sign;

        // In the first symbol, bit 0 means no zero run precedes the coefficient and bit 1 means
        // the magnitude exceeds one. The bits above that signal more coefficients. Context stays 1
        // only while both bit 0 and more are set; it then selects models 14 or 15 and level model
        // 20.
        DecodeFirstIndex(out symbol, out sign, m_Probabilities.Models[13]);
        int zeroRun = symbol & 1;
        int more = symbol >> 2;
        int context = zeroRun & more;
        // Sign is 0 or −1, so this gives ±scale. With scale 8 and sign −1: (8 ^ −1) − (−1) = −9 +
        // 1 = −8.
        int level = (scale ^ sign) - sign;
        if ((symbol & 2) != 0)
        {
            level *= DecodeLevel(m_Probabilities.Models[19 + context]);
        }
        if (zeroRun == 0)
        {
            // Runs start from slot 1, because slot 0 is the lowpass position, and are capped at
            // the slots remaining.
            index += (uint)DecodeRun(15 - (int)index, m_Probabilities.Models[0]);
        }
        index &= 15u;

        block.Set((uint)scan[(int)index].Index, level);
        scan[(int)index].Weight++;
        // A slot whose weight now exceeds its predecessor's trades places with it, so later blocks
        // visit frequently nonzero positions earlier.
        if (index != 0u && scan[(int)index].Weight > scan[(int)index - 1].Weight)
        {
            WeightedSymbol temp = scan[(int)index];
            scan[(int)index] = scan[(int)index - 1];
            scan[(int)index - 1] = temp;
        }
        index = index + 1u & 15u;

        while (more != 0)
        {
            // When bit 0 of more is clear, a zero run comes before the next coefficient. A run
            // that reaches slot 16 or beyond ends the block and reports 16.
            if ((more & 1) == 0)
            {
                index += (uint)DecodeRun(15 - (int)index, m_Probabilities.Models[0]);
                if (index >= 16u)
                {
                    return 16;
                }
            }

            // Later symbols carry one flag bit fewer: bit 0 is the magnitude flag and the rest is
            // more. The position passed is one past the coefficient's slot. Once context drops to
            // 0 it stays 0.
            DecodeIndex(out symbol, out sign, (int)index + 1, m_Probabilities.Models[13 + context + 1]);
            more = symbol >> 1;
            context &= more;
            level = (scale ^ sign) - sign;
            if ((symbol & 1) != 0)
            {
                level *= DecodeLevel(m_Probabilities.Models[19 + context]);
            }

            block.Set((uint)scan[(int)index].Index, level);
            scan[(int)index].Weight++;
            if (index != 0u && scan[(int)index].Weight > scan[(int)index - 1].Weight)
            {
                WeightedSymbol temp = scan[(int)index];
                scan[(int)index] = scan[(int)index - 1];
                scan[(int)index - 1] = temp;
            }
            index = index + 1u & 15u;
            count++;
        }
        return count;
    }

    /// <summary>
    /// Applies neighbour prediction to the raw mask. The inversion mode used here was chosen by
    /// earlier macroblocks and is then updated from this mask's bit count. The mode is kept in the
    /// shared PatternContext state.
    /// </summary>
    private int DecodePattern(int pattern, ContextState state)
    {
        if (state.Mode[0] == 0)
        {
            // Bit 0 is flipped by a neighbour's bit: a constant 1 at the top-left, the top
            // neighbour's bit 10 on the left edge, and otherwise the left neighbour's bit 5.
            if (m_IsLeftEdge)
            {
                if (m_IsTopEdge)
                {
                    pattern ^= 1;
                }
                else
                {
                    int top = m_TopContexts[m_MBCol].NonZeroBits;
                    pattern ^= top >> 10 & 1;
                }
            }
            else
            {
                int left = m_CurrentContexts[m_MBCol - 1].NonZeroBits;
                pattern ^= left >> 5 & 1;
            }
            // Each step XORs bits that are already final into later positions. Bit 1 takes bit 0,
            // bit 4 takes bit 1 and bit 5 takes bit 4. Then bits 0, 1, 4, 5 feed 2, 3, 6, 7, which
            // feed 8, 9, 12, 13, which feed 10, 11, 14, 15. So every bit ends up predicted from
            // its earlier neighbours.
            pattern ^= 2 & pattern << 1;
            pattern ^= 16 & pattern << 3;
            pattern ^= 32 & pattern << 1;
            pattern ^= (pattern & 51) << 2;
            pattern ^= (pattern & 204) << 6;
            pattern ^= (pattern & 13056) << 2;
        }
        else if (state.Mode[0] == 2)
        {
            // Mode 2 inverts all 16 bits; mode 1 uses the mask as decoded.
            pattern ^= 65535;
        }

        int bits = BitMasks.CountBits(pattern);
        // A mask with few set bits pushes ZeroCount down, and one with many set bits pushes
        // OneCount down. Starting from 0 with one set bit gives −2 and 12 (if ClampContext leaves
        // them unchanged), so the next mode is 1.
        state.ZeroCount[0] += bits - 3;
        state.ZeroCount[0] = BitMasks.ClampContext(state.ZeroCount[0]);
        state.OneCount[0] += 16 - bits - 3;
        state.OneCount[0] = BitMasks.ClampContext(state.OneCount[0]);

        if (state.ZeroCount[0] < 0)
        {
            if (state.ZeroCount[0] < state.OneCount[0])
            {
                state.Mode[0] = 1;
            }
            else
            {
                state.Mode[0] = 2;
            }
        }
        else if (state.OneCount[0] < 0)
        {
            state.Mode[0] = 2;
        }
        else
        {
            state.Mode[0] = 0;
        }
        return pattern;
    }

    /// <summary>
    /// Reads which of the four groups of four blocks are coded and then a 4-bit mask for each coded
    /// group. The groups are combined into m_RawPattern, with group i at bit 4i.
    /// </summary>
    private void DecodeBlockPattern()
    {
        int pattern = 0;
        TokenModel macroblockModel = m_Probabilities.MacroblockPatternModel;
        int blocks = macroblockModel.DecodeSymbol(m_Reader);
        // Each adaptive symbol decode here adds the symbol's DeltaTable entry to the model's
        // Discriminant.
        macroblockModel.Discriminant += macroblockModel.DeltaTable.Get((uint)blocks);

        // Symbol 0 leaves no group coded and 4 codes all four. 1 codes one group chosen by two
        // bits, and 3 codes all but one. 2 codes two groups: 3 or 5, or, through ModeMap, 6, 9, 10
        // or 12.
        switch (blocks)
        {
            case 2:
                blocks = m_Reader.ReadBitsBuffered(2u);
                if (blocks == 0)
                {
                    blocks = 3;
                }
                else if (blocks == 1)
                {
                    blocks = 5;
                }
                else
                {
                    blocks = Tables.ModeMap[blocks * 2 + m_Reader.ReadBitsBuffered(1u) - 4];
                }
                break;
            case 1:
                blocks = 1 << m_Reader.ReadBitsBuffered(2u);
                break;
            case 3:
                blocks = 15 ^ 1 << m_Reader.ReadBitsBuffered(2u);
                break;
            case 4:
                blocks = 15;
                break;
        }

        TokenModel blockModel = m_Probabilities.BlockPatternModel;
        for (int i = 0; i < 4; i++)
        {
            if ((blocks & 1 << i) != 0)
            {
                int symbol = blockModel.DecodeSymbol(m_Reader);
                uint code = (uint)(symbol + 1);
                blockModel.Discriminant += blockModel.DeltaTable.Get((uint)symbol);

                int bits = 0;
                // Codes of 6 and above carry a prefix that adds 16, 32 or 48 to the group's value,
                // then fall back to codes 0 to 3. Code 9 can also become 4 or 5 through two more
                // bits.
                if (code >= 6u)
                {
                    if (m_Reader.ReadBit())
                    {
                        bits = 16;
                    }
                    else if (m_Reader.ReadBit())
                    {
                        bits = 32;
                    }
                    else
                    {
                        bits = 48;
                    }

                    if (code == 9u && !m_Reader.ReadBit())
                    {
                        if (m_Reader.ReadBit())
                        {
                            code = 10u;
                        }
                        else
                        {
                            code = 11u;
                        }
                    }
                    code -= 6u;
                }

                // ModeBase plus the extra bits indexes ModeCodes. Code 0 gives 0, code 5 gives 15,
                // code 1 gives 1, 2, 4 or 8, code 2 gives 3 or 12, code 3 gives 5, 6, 9 or 10, and
                // code 4 gives 7, 11, 13 or 14.
                uint mode = Tables.ModeBase[(int)code];
                if (Tables.ModeExtraBits[(int)code] != 0u)
                {
                    mode += (uint)m_Reader.ReadBitsBuffered(Tables.ModeExtraBits[(int)code]);
                }
                bits += (int)Tables.ModeCodes[(int)mode];
                pattern |= bits << i * 4;
            }
        }
        m_RawPattern = pattern;
    }

    private void StoreLowpass()
    {
        // Dequantizes and places the lowpass values at the first entry of each block. With a DC of
        // 5 and a DC scale of 20, entry 0 becomes 100.
        m_CurrentCursor.Set(0u, m_DcCoefficients[0] * m_DcQuant.Scale);
        if (SubbandMode != FilterMode.DcOnly)
        {
            for (int i = 1; i < 16; i++)
            {
                m_CurrentCursor.Set((uint)Tables.BandIndices[2][i], m_DcCoefficients[i] * m_LowpassQuant.Scale);
            }
        }
    }

    private void PredictLowpass()
    {
        // The low two bits choose the DC source: 0 is left, 1 is top, 2 is their average and 3 is
        // none. The next two bits are 4 for top edges, 0 for left edges and 8 for none.
        int mode = GetPredictionMode(m_MBCol);
        int dcMode = mode & 3;
        int lowpassMode = mode & 12;
        int[] coefficients = m_DcCoefficients;

        if (dcMode == 1)
        {
            coefficients[0] += m_TopContexts[m_MBCol].DcLevel;
        }
        else if (dcMode == 0)
        {
            coefficients[0] += m_CurrentContexts[m_MBCol - 1].DcLevel;
        }
        else if (dcMode == 2)
        {
            // The arithmetic shift floors toward negative infinity: a left value of 3 and a top
            // value of −6 give −2.
            coefficients[0] += (m_CurrentContexts[m_MBCol - 1].DcLevel + m_TopContexts[m_MBCol].DcLevel) >> 1;
        }

        if (lowpassMode == 4)
        {
            int[] top = m_TopContexts[m_MBCol].EdgeLevels;
            coefficients[4] += top[3];
            coefficients[8] += top[4];
            coefficients[12] += top[5];
        }
        else if (lowpassMode == 0)
        {
            int[] left = m_CurrentContexts[m_MBCol - 1].EdgeLevels;
            coefficients[1] += left[0];
            coefficients[2] += left[1];
            coefficients[3] += left[2];
        }

        // Orientation is taken from the predicted coefficients, so the highpass scan and
        // prediction depend on the neighbours as well as on the stream.
        m_Orientation = 2 - GetOrientation();
    }

    private int GetPredictionMode(int col)
    {
        int dcMode;
        int lowpassMode = 2;

        // Only the top-left macroblock has no neighbour. On other macroblocks of the left edge the
        // top neighbour is used, and on other macroblocks of the top row the left neighbour is
        // used.
        if (m_IsLeftEdge && m_IsTopEdge)
        {
            dcMode = 3;
        }
        else if (m_IsLeftEdge)
        {
            dcMode = 1;
        }
        else if (m_IsTopEdge)
        {
            dcMode = 0;
        }
        else
        {
            int left = m_CurrentContexts[col - 1].DcLevel;
            int top = m_TopContexts[col].DcLevel;
            int topLeft = m_TopContexts[col - 1].DcLevel;
            int horizontal = Math.Abs(topLeft - left);
            int vertical = Math.Abs(topLeft - top);
            // The direction with the smaller DC change from the top-left wins by a factor of four,
            // otherwise both are averaged. For example, top-left 10, left 12 and top 30 give 2 × 4
            // < 20, so the top is used.
            dcMode = horizontal * 4 < vertical ? 1 : vertical * 4 < horizontal ? 0 : 2;
        }

        if (dcMode == 1 && m_TopContexts[col].IsSkipped == 0)
        {
            lowpassMode = 1;
        }
        if (dcMode == 0 && m_CurrentContexts[col - 1].IsSkipped == 0)
        {
            lowpassMode = 0;
        }
        return dcMode + (lowpassMode << 2);
    }

    private int GetOrientation()
    {
        int horizontal = Math.Abs(m_DcCoefficients[1]) + Math.Abs(m_DcCoefficients[2]) + Math.Abs(m_DcCoefficients[3]);
        int vertical = Math.Abs(m_DcCoefficients[4]) + Math.Abs(m_DcCoefficients[8]) + Math.Abs(m_DcCoefficients[12]);

        // Returns 1 when the first-column energy is more than four times the first-row energy, and
        // 0 when the reverse holds. Otherwise it returns 2, which means no clear direction.
        if (horizontal * 4 >= vertical)
        {
            if (vertical * 4 >= horizontal)
            {
                return 2;
            }
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Decodes run/level pairs into the 15 non-DC lowpass positions, then adds refinement bits at
    /// the adaptive level of LowpassState. Levels are left unscaled; StoreLowpass multiplies them
    /// later.
    /// </summary>
    private void DecodeLowpass()
    {
        WeightedSymbol[] scan = m_Probabilities.LowpassScan;
        int bits = m_Probabilities.LowpassState.Level[0];
        int[] runs = new int[32];
        int count = 0;
        int index = 0;
        int[] counts = new int[2];
        int[] coefficients;

        if (m_ResetScan)
        {
            int weight = 32;
            scan[0].Weight = Tables.MaxWeight;
            for (int i = 1; i < 16; i++)
            {
                scan[i].Weight = weight;
                weight -= 2;
            }
        }

        int coded = m_Reader.ReadBitsBuffered(1u);
        coefficients = m_DcCoefficients;
        if ((coded & 1) != 0)
        {
            count = DecodeRunLevels(runs);
            counts[0] += count;
            index = 1;
            for (int i = 0; i < count; i++)
            {
                // Each run skips that many slots, starting from slot 1. An index outside 1 to 15
                // throws before any write.
                index += runs[i * 2];
                if (index < 1 || index >= scan.Length)
                {
                    throw new ArgumentOutOfRangeException("DecodeLowpass", "index = " + index.ToString());
                }
                coefficients[scan[index].Index] = runs[i * 2 + 1];
                scan[index].Weight++;
                if (scan[index].Weight > scan[index - 1].Weight)
                {
                    WeightedSymbol temp = scan[index];
                    scan[index] = scan[index - 1];
                    scan[index - 1] = temp;
                }
                index++;
            }
        }

        if (bits != 0)
        {
            int mask = (1 << bits) - 1;
            for (int i = 1; i < 16; i++)
            {
                if (coefficients[i] != 0)
                {
                    uint shifted = BitMasks.ShiftMagnitude((uint)coefficients[i], bits);
                    coefficients[i] = ((int)shifted ^ m_Reader.ReadBitsBuffered((uint)bits)) - ((int)shifted & mask);
                }
                else
                {
                    int peek = m_Reader.PeekBits((uint)(bits + 1));
                    // For a zero coefficient, the low bit of the peek is its sign. With bits 2 and
                    // a peek of 0b101: (2 ^ −1) + 1 = −2. Only bits are consumed when the
                    // magnitude is 0, because a sign bit follows only nonzero values.
                    coefficients[i] = (peek >> 1 ^ -(peek & 1)) + (peek & 1);
                    m_Reader.ReadBitsBuffered((uint)(bits + (coefficients[i] == 0 ? 0 : 1)));
                }
            }
        }

        AdaptModel(counts, m_Probabilities.LowpassState);
        if (m_ResetModels)
        {
            ResetLowpassModels();
        }
    }

    /// <summary>
    /// Moves the adaptive Level, the number of refinement bits, up or down from the scaled count of
    /// nonzero coefficients. An accumulator must pass ±8 before a step happens, and Level stays
    /// within 0 to 15.
    /// </summary>
    private static void AdaptModel(int[] counts, ChannelState state)
    {
        counts[0] *= Tables.DequantScales[(int)state.Kind - 1];
        counts[1] *= Tables.ScaleTable[(int)state.Kind - 1][0];
        if (state.Kind == ChannelKind.Highpass)
        {
            counts[1] >>= 4;
        }

        int adaptation = state.Adaptation[0];
        // Subtraction binds before the shift. A scaled count of 110 gives (110 − 70) >> 2 = 10,
        // which is reduced to 6 and added; if that takes the accumulator past 8, Level rises and
        // the accumulator resets. A count of 0 gives −18, and −14 is added.
        int delta = counts[0] - Tables.DcThreshold >> 2;
        if (delta <= -8)
        {
            delta += 4;
            if (delta < -16)
            {
                delta = -16;
            }
            adaptation += delta;
            if (adaptation < -8)
            {
                if (state.Level[0] == 0)
                {
                    adaptation = -8;
                }
                else
                {
                    adaptation = 0;
                    state.Level[0]--;
                }
            }
        }
        else if (delta >= 8)
        {
            delta -= 4;
            if (delta > 15)
            {
                delta = 15;
            }
            adaptation += delta;
            if (adaptation > 8)
            {
                if (state.Level[0] >= 15)
                {
                    state.Level[0] = 15;
                    adaptation = 8;
                }
                else
                {
                    adaptation = 0;
                    state.Level[0]++;
                }
            }
        }
        state.Adaptation[0] = adaptation;
    }

    /// <summary>
    /// Fills runs with (run, level) pairs, run at even indices and level at odd ones, and returns
    /// how many pairs there are. Position tracks one past the slot just decoded, starting from slot
    /// 1.
    /// </summary>
    private int DecodeRunLevels(int[] runs)
    {
        int position = 1;
        int pairs = 1;
        int symbol, sign;

        DecodeFirstIndex(out symbol, out sign, m_Probabilities.Models[5]);
        int zeroRun = symbol & 1;
        int more = symbol >> 2;
        int context = zeroRun & more;

        if ((symbol & 2) != 0)
        {
            runs[1] = (DecodeLevel(m_Probabilities.Models[11 + context]) ^ sign) - sign;
        }
        else
        {
            // A magnitude of one needs no level decode: 1 | 0 gives 1 and 1 | −1 gives −1.
            runs[1] = 1 | sign;
        }

        runs[0] = 0;
        if (zeroRun == 0)
        {
            runs[0] = DecodeRun(15 - position, m_Probabilities.Models[0]);
        }
        position += runs[0] + 1;

        while (more != 0)
        {
            // Throws before writing a pair past the 32-entry array, or once position has passed
            // 15.
            if (pairs * 2 + 1 >= runs.Length || position > 15)
            {
                throw new ArgumentOutOfRangeException("DecodeRunLevels", "pairs = " + pairs.ToString());
            }
            int runFlag = more & 1;
            runs[pairs * 2] = 0;
            if (runFlag == 0)
            {
                runs[pairs * 2] = DecodeRun(15 - position, m_Probabilities.Models[0]);
            }
            position += runs[pairs * 2] + 1;

            DecodeIndex(out symbol, out sign, position, m_Probabilities.Models[5 + context + 1]);
            more = symbol >> 1;
            context &= more;
            if ((symbol & 1) != 0)
            {
                runs[pairs * 2 + 1] = (DecodeLevel(m_Probabilities.Models[11 + context]) ^ sign) - sign;
            }
            else
            {
                runs[pairs * 2 + 1] = 1 | sign;
            }
            pairs++;
        }
        return pairs;
    }

    /// <summary>
    /// Reads a zero run of 1 to maxRun. Below 5 it is a unary code whose final bit is implied at
    /// maxRun: with maxRun 3, bits 0 then 1 give 2, and two zero bits give 3. Otherwise a model
    /// symbol selects a base and an extra-bit count from one of three five-entry groups. With
    /// maxRun 14, symbol 4 gives 7 plus 3 bits.
    /// </summary>
    private int DecodeRun(int maxRun, TokenModel model)
    {
        if (maxRun < 5)
        {
            if (maxRun == 1 || m_Reader.ReadBit())
            {
                return 1;
            }
            if (maxRun == 2 || m_Reader.ReadBit())
            {
                return 2;
            }
            if (maxRun == 3 || m_Reader.ReadBit())
            {
                return 3;
            }
            return 4;
        }

        int symbol = model.DecodeSymbol(m_Reader);
        symbol += Tables.ContextOffsets[maxRun] * 5;
        int run = Tables.TokenLimits[symbol];
        uint extraBits = Tables.ExtraCounts[symbol];
        if (extraBits != 0u)
        {
            run += m_Reader.ReadBitsBuffered(extraBits);
        }
        return run;
    }

    private void DecodeFirstIndex(out int symbol, out int sign, TokenModel model)
    {
        symbol = model.DecodeSymbol(m_Reader);
        model.Discriminant += model.DeltaTable.Get((uint)symbol);
        model.Discriminant2 += model.DeltaTable2.Get((uint)symbol);
        // The sign bit is negated, so sign is 0 or −1, which callers use as an XOR mask.
        sign = -m_Reader.ReadBitsBuffered(1u);
    }

    private void DecodeIndex(out int symbol, out int sign, int position, TokenModel model)
    {
        if (position < 15)
        {
            symbol = model.DecodeSymbol(m_Reader);
            model.Discriminant += model.DeltaTable.Get((uint)symbol);
            model.Discriminant2 += model.DeltaTable2.Get((uint)symbol);
            sign = -m_Reader.ReadBitsBuffered(1u);
            return;
        }

        // At position 15 the symbol uses a short fixed code: 0 gives 0, 10 gives 2, and 11
        // followed by one bit gives 1 or 3.
        if (position == 15)
        {
            if (!m_Reader.ReadBit())
            {
                symbol = 0;
            }
            else if (!m_Reader.ReadBit())
            {
                symbol = 2;
            }
            else
            {
                symbol = 1 + 2 * m_Reader.ReadBitsBuffered(1u);
            }
            sign = -m_Reader.ReadBitsBuffered(1u);
            return;
        }

        // At position 16 no coefficient can follow, so the symbol is a single raw bit (0 or 1) and
        // more becomes 0.
        int bits = m_Reader.ReadBitsBuffered(2u);
        symbol = bits >> 1;
        sign = -(bits & 1);
    }

    private void DecodeDc()
    {
        int[] counts = new int[2];
        int bits = m_Probabilities.DcState.Level[0];

        // Every macroblock starts from zero coefficients, so a lowpass or DC value that is not
        // decoded is zero before prediction.
        for (int i = 0; i < 16; i++)
        {
            m_DcCoefficients[i] = 0;
        }

        // Only these formats read a DC value here. For all other formats the DC stays 0 before
        // prediction, though the models still adapt.
        if (Format == FrameKind.Gray || Format == FrameKind.Cmyk || Format == FrameKind.NComponent)
        {
            int value = 0;
            if (m_Reader.ReadBitsBuffered(1u) == 1)
            {
                // Levels start at 2, so this is at least 1. Refinement bits are then appended
                // below it, and a sign bit follows only a nonzero result. For example, level 3
                // gives 2; with bits 2 and raw bits 01 the value is 9, and a sign bit of 1 makes
                // it −9.
                value = DecodeLevel(m_Probabilities.Models[3]) - 1;
                counts[0]++;
            }
            if (bits != 0)
            {
                value = value << bits | m_Reader.ReadBitsBuffered((uint)bits);
            }
            if (value != 0 && m_Reader.ReadBit())
            {
                value = -value;
            }
            m_DcCoefficients[0] = value;
        }

        AdaptDcModel(Format, (int)ChannelCount, counts, m_Probabilities.DcState);
    }

    /// <summary>
    /// Runs the same hysteresis as AdaptModel on up to two Level/Adaptation entries. The second
    /// entry's count is scaled by a table chosen by format and by channel count.
    /// </summary>
    private static void AdaptDcModel(FrameKind format, int channels, int[] counts, ChannelState state)
    {
        counts[0] *= Tables.DequantScales[(int)state.Kind - 1];
        if (format == FrameKind.Yuv420)
        {
            counts[1] *= Tables.LevelScales[(int)state.Kind - 1];
        }
        else if (format == FrameKind.Yuv422)
        {
            counts[1] *= Tables.LevelScales[3 + (int)state.Kind - 1];
        }
        else
        {
            counts[1] *= Tables.ScaleTable[(int)state.Kind - 1][channels - 1];
            if (state.Kind == ChannelKind.Highpass)
            {
                counts[1] >>= 4;
            }
        }

        for (int i = 0; i < 2; i++)
        {
            int adaptation = state.Adaptation[i];
            int delta = counts[i] - Tables.DcThreshold >> 2;
            if (delta <= -8)
            {
                delta += 4;
                if (delta < -16)
                {
                    delta = -16;
                }
                adaptation += delta;
                if (adaptation < -8)
                {
                    if (state.Level[i] == 0)
                    {
                        adaptation = -8;
                    }
                    else
                    {
                        adaptation = 0;
                        state.Level[i]--;
                    }
                }
            }
            else if (delta >= 8)
            {
                delta -= 4;
                if (delta > 15)
                {
                    delta = 15;
                }
                adaptation += delta;
                if (adaptation > 8)
                {
                    if (state.Level[i] >= 15)
                    {
                        state.Level[i] = 15;
                        adaptation = 8;
                    }
                    else
                    {
                        adaptation = 0;
                        state.Level[i]++;
                    }
                }
            }
            state.Adaptation[i] = adaptation;

            // A single channel adapts only the first entry.
            if (format == FrameKind.Gray)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Returns a magnitude of at least 2. Symbols 0 and 1 give 2 and 3, and symbols 2 to 5 give
    /// 4–5, 6–9, 10–13 and 14–17. Higher symbols escape to 2 + 2^bits plus bits raw bits, with bits
    /// from 4 to 29; bits 4 gives 18 to 33.
    /// </summary>
    private int DecodeLevel(TokenModel model)
    {
        int bits, level;
        uint symbol = (uint)model.DecodeSymbol(m_Reader);
        model.Discriminant += model.DeltaTable.Get(symbol);

        if (symbol < 2u)
        {
            level = (int)symbol + 2;
        }
        else if (symbol < 6u)
        {
            bits = (int)Tables.ExtraBits[(int)symbol];
            level = (int)Tables.ExtraBase[(int)symbol] + m_Reader.ReadBitsBuffered((uint)bits);
        }
        else
        {
            // The bit count is extended twice: a value of 19 reads two more bits, and a total of
            // 22 reads three more.
            bits = m_Reader.ReadBitsBuffered(4u) + 4;
            if (bits == 19)
            {
                bits += m_Reader.ReadBitsBuffered(2u);
                if (bits == 22)
                {
                    bits += m_Reader.ReadBitsBuffered(3u);
                }
            }
            level = 2 + (1 << (byte)bits);
            level += (int)m_Reader.ReadLargeBits((uint)bits);
        }
        return level;
    }

    private void BeginTile()
    {
        // Runs only at the first macroblock of the frame. It checks the packet header, reads a
        // 4-bit trim count when trim bits are signalled, and then resets all models and scan
        // orders.
        if (m_MBCol == 0 && m_MBRow == 0)
        {
            ReadPacketHeader();
            m_Probabilities.TrimBits = HasTrimBits ? m_Reader.ReadBitsBuffered(4u) : 0;
            ResetContexts();
        }
    }

    /// <summary>
    /// Marks every model uninitialized before the reset calls, then restores the default scan
    /// orders and the shared table state.
    /// </summary>
    private void ResetContexts()
    {
        m_Probabilities.BlockPatternModel.Initialized = false;
        m_Probabilities.MacroblockPatternModel.Initialized = false;
        for (int i = 0; i < Tables.ProbabilityCount; i++)
        {
            m_Probabilities.Models[i].Initialized = false;
        }
        ResetLowpassModels();
        ResetHighpassModels();
        ResetScanOrders();
        m_Probabilities.Reset();
    }

    private void ResetScanOrders()
    {
        if (m_Probabilities != null)
        {
            for (int i = 0; i < 16; i++)
            {
                // The lowpass scan holds indices into m_DcCoefficients. The two highpass scans map
                // zigzag and alternate orders through BandIndices[0] to positions within a
                // 16-entry block.
                m_Probabilities.LowpassScan[i].Index = Tables.ScanOrder[i];
                m_Probabilities.HorizontalScan[i].Index = Tables.BandIndices[0][Tables.ZigzagScan[i]];
                m_Probabilities.VerticalScan[i].Index = Tables.BandIndices[0][Tables.AltScan[i]];
            }
        }
    }

    private void ResetHighpassModels()
    {
        m_Probabilities.BlockPatternModel.Adapt();
        m_Probabilities.MacroblockPatternModel.Adapt();
        // Adapts models 13 to 20: highpass first symbol, index and level models.
        // ResetLowpassModels covers 0 to 12, which include the run model 0 and the DC level model
        // 3.
        for (int i = 0; i < 8; i++)
        {
            m_Probabilities.Models[i + 8 + 5].Adapt();
        }
    }

    private void ResetLowpassModels()
    {
        for (int i = 0; i < 13; i++)
        {
            m_Probabilities.Models[i].Adapt();
        }
    }

    private void ReadPacketHeader()
    {
        // The header must be the bytes 0, 0, 1, 0 in that order; the first mismatch throws with
        // that byte's value.
        byte value = m_Reader.ReadByte();
        if (value != 0)
        {
            throw new ArgumentOutOfRangeException("ReadPacketHeader error " + value.ToString());
        }
        value = m_Reader.ReadByte();
        if (value != 0)
        {
            throw new ArgumentOutOfRangeException("ReadPacketHeader error " + value.ToString());
        }
        value = m_Reader.ReadByte();
        if (value != 1)
        {
            throw new ArgumentOutOfRangeException("ReadPacketHeader error " + value.ToString());
        }
        value = m_Reader.ReadByte();
        if (value != 0)
        {
            throw new ArgumentOutOfRangeException("ReadPacketHeader error " + value.ToString());
        }
    }

    private void UpdatePosition(int col, int row)
    {
        if (col == 0)
        {
            m_TileIndex = 0;
        }
        m_IsLeftEdge = col == 0;
        m_IsTopEdge = row == 0;
        // Scan weights reset and models adapt at columns 0, 16, 32 and so on.
        m_ResetModels = m_ResetScan = (col & 15) == 0;

        // When m_TileIndex equals TileCount, the last column of the row also adapts the models.
        if (m_TileIndex == TileCount)
        {
            if (col + 1 == m_MBWidth)
            {
                m_ResetModels = true;
            }
        }
        else if (col + 1 == 0)
        {
            m_ResetModels = true;
        }
    }

    private void AdvanceCursors()
    {
        m_PreviousCursor.Advance(256);
        m_CurrentCursor.Advance(256);
    }

    private void ResetCursors()
    {
        m_PreviousCursor = new IntSegment(m_PreviousRow, 0);
        m_CurrentCursor = new IntSegment(m_CurrentRow, 0);
    }

    /// <summary>
    /// The order is required. Dimensions size the row buffers and contexts, and the start marker is
    /// read before the quantizer and model setup.
    /// </summary>
    private void AllocateBuffers()
    {
        ComputeDimensions();
        m_PreviousRow = new IntSegment(256 * m_MBWidth, 0);
        m_CurrentRow = new IntSegment(256 * m_MBWidth, 0);
        ReadStartMarker();
        InitializeQuantizers();
        m_Output = new short[(int)(Width * Height)];
    }

    private void ComputeDimensions()
    {
        m_MBWidth = (int)(Width + 15u) / 16;
        m_MBHeight = (int)(Height + 15u) / 16;
    }

    private void ReadStartMarker()
    {
        if (m_Reader.ReadByte() != 255)
        {
            throw new ArgumentOutOfRangeException(StringDecoder.Decode(new byte[] { 1, 81, 50, 57, 121, 99, 110, 86, 119, 100, 71, 86, 107, 73, 71, 74, 112, 100, 72, 78, 48, 99, 109, 86, 104, 98, 83, 66, 112, 98, 105, 66, 84, 100, 72, 74, 74, 84, 48, 82, 108, 89, 48, 108, 117, 97, 88, 81, 104 }));
        }
    }

    private void InitializeQuantizers()
    {
        AllocateContexts();

        // A set bit in QuantFlags leaves the matching quantizer untouched. Bits 0, 1 and 2 cover
        // DC, lowpass and highpass. A lowpass or highpass setup also requires bit 9 or bit 10 and
        // throws otherwise.
        if ((QuantFlags & 1u) == 0u)
        {
            m_DcQuant = default(Dequantizer);
            m_DcQuant.QuantIndex = DcQuantIndex;
            SetupQuantizer(ref m_DcQuant);
        }

        if (SubbandMode != FilterMode.DcOnly)
        {
            if ((QuantFlags & 2u) == 0u)
            {
                m_LowpassQuant = default(Dequantizer);
                if ((QuantFlags & 512u) == 0u)
                {
                    throw new ArgumentOutOfRangeException("StrDecInit 1");
                }
                m_LowpassQuant.QuantIndex = LowpassQuantIndex;
                SetupQuantizer(ref m_LowpassQuant);
            }

            if (SubbandMode != FilterMode.NoHighpass && (QuantFlags & 4u) == 0u)
            {
                m_HighpassQuant = default(Dequantizer);
                if ((QuantFlags & 1024u) == 0u)
                {
                    throw new ArgumentOutOfRangeException("StrDecInit 2");
                }
                m_HighpassQuant.QuantIndex = HighpassQuantIndex;
                SetupQuantizer(ref m_HighpassQuant);
            }
        }

        CreateModels();
    }

    private void SetupQuantizer(ref Dequantizer quant)
    {
        SetupQuantizer(ref quant, 1);
    }

    private void SetupQuantizer(ref Dequantizer quant, int shift)
    {
        byte index = quant.QuantIndex;
        if (index == 0)
        {
            throw new ArgumentOutOfRangeException("pQP", "uiQPIndex = " + index.ToString());
        }
        if (!ScaledArithmetic)
        {
            throw new ArgumentOutOfRangeException("pQP", "bScaledArith = " + ScaledArithmetic.ToString());
        }

        int mantissa = 0;
        int exponent = 0;
        // With shift 1, index 10 gives 10 << 1 = 20. Index 40 gives mantissa 16 + 8 = 24 and
        // exponent 2 − 1 + 1 = 2, so the scale is 96 and the threshold is 289 >> 3 = 36. The
        // mantissa never exceeds 31, which keeps it inside the 32-entry QuantTable.
        if (quant.QuantIndex < 16)
        {
            mantissa = quant.QuantIndex;
            exponent = shift;
        }
        else
        {
            mantissa = 16 + (quant.QuantIndex & 15);
            exponent = (quant.QuantIndex >> 4) - 1 + shift;
        }

        quant.Scale = mantissa << exponent;
        quant.Multiplier = Tables.QuantTable[mantissa].Reciprocal;
        quant.Shift = Tables.QuantTable[mantissa].Precision + exponent;
        quant.Threshold = quant.Scale * 3 + 1 >> 3;
    }

    private void AllocateContexts()
    {
        // Separate objects per column and per array are needed, because StoreContext writes into
        // them in place and SwapContexts only exchanges references.
        m_CurrentContexts = new MacroblockContext[m_MBWidth];
        m_TopContexts = new MacroblockContext[m_MBWidth];
        for (int i = 0; i < m_MBWidth; i++)
        {
            m_CurrentContexts[i] = new MacroblockContext();
            m_TopContexts[i] = new MacroblockContext();
        }
    }

    private void CreateModels()
    {
        m_Probabilities = new ProbabilityTables();
        m_Probabilities.Models = new TokenModel[Tables.ProbabilityCount];

        // The block pattern model gets 5 symbols for these formats and 9 otherwise. Each of the 21
        // shared models is sized from ProbabilityBits before the first reset.
        int patternSize = Format == FrameKind.Gray || Format == FrameKind.NComponent || Format == FrameKind.Cmyk ? 5 : 9;
        m_Probabilities.BlockPatternModel = new TokenModel();
        m_Probabilities.BlockPatternModel.Setup(patternSize);
        m_Probabilities.MacroblockPatternModel = new TokenModel();
        m_Probabilities.MacroblockPatternModel.Setup(5);

        for (int i = 0; i < Tables.ProbabilityCount; i++)
        {
            m_Probabilities.Models[i] = new TokenModel();
            m_Probabilities.Models[i].Setup((int)Tables.ProbabilityBits[i]);
        }
        ResetContexts();
    }
    #endregion Private Methods

    private struct Tables
    {
        internal const byte BaseIndex = 1;
        internal const int BlockCount = 8;
        internal const int ModeCount = 5;
        internal const int ProbabilityCount = 21;
        internal const int DcThreshold = 70;
        internal const int MaxWeight = 32767;
        internal const int RunBits = 4;
        internal const int MinShift = 1;
        internal const int LastMode = 3;

        internal static readonly int[] SegmentOffsets = new int[] { 0, 4, 8, 16, 16, 16, 16, 0, 0 };
        internal static readonly uint[] ProbabilityBits = new uint[] { 5u, 4u, 8u, 7u, 7u, 12u, 6u, 6u, 12u, 6u, 6u, 7u, 7u, 12u, 6u, 6u, 12u, 6u, 6u, 7u, 7u };
        internal static readonly uint[] ExtraBase = new uint[] { 2u, 3u, 4u, 6u, 10u, 14u };
        internal static readonly uint[] ExtraBits = new uint[] { 0u, 0u, 1u, 2u, 2u, 2u };
        internal static readonly int[] DequantScales = new int[] { 240, 12, 1 };
        internal static readonly int[][] ScaleTable = new int[][]
        {
            new int[] { 0, 240, 120, 80, 60, 48, 40, 34, 30, 27, 24, 22, 20, 18, 17, 16 },
            new int[] { 0, 12, 6, 4, 3, 2, 2, 2, 2, 1, 1, 1, 1, 1, 1, 1 },
            new int[] { 0, 16, 8, 5, 4, 3, 3, 2, 2, 2, 2, 1, 1, 1, 1, 1 }
        };
        internal static readonly int[] LevelScales = new int[] { 120, 37, 2, 120, 18, 1 };
        internal static readonly int[] ScanOrder = new int[] { 0, 1, 4, 5, 2, 8, 6, 9, 3, 12, 10, 7, 13, 11, 14, 15 };
        internal static readonly int[] ZigzagScan = new int[] { 0, 1, 4, 5, 2, 8, 6, 9, 3, 12, 10, 7, 13, 11, 14, 15 };
        internal static readonly int[] AltScan = new int[] { 0, 4, 8, 5, 1, 12, 9, 6, 2, 13, 3, 15, 7, 10, 14, 11 };
        internal static readonly int[] TokenLimits = new int[] { 1, 2, 3, 5, 7, 1, 2, 3, 5, 7, 1, 2, 3, 4, 5 };
        internal static readonly int[] ContextOffsets = new int[] { -1, -1, -1, -1, 2, 2, 2, 1, 1, 1, 1, 0, 0, 0, 0 };
        internal static readonly uint[] ExtraCounts = new uint[] { 0u, 0u, 1u, 1u, 3u, 0u, 0u, 1u, 1u, 2u, 0u, 0u, 0u, 0u, 1u };
        internal static readonly QuantEntry[] QuantTable = new QuantEntry[]
        {
            new QuantEntry(0u, 0), new QuantEntry(0u, 0), new QuantEntry(0u, 1), new QuantEntry(2863311531u, 1),
            new QuantEntry(0u, 2), new QuantEntry(3435973837u, 2), new QuantEntry(2863311531u, 2), new QuantEntry(2454267027u, 2),
            new QuantEntry(0u, 3), new QuantEntry(3817748708u, 3), new QuantEntry(3435973837u, 3), new QuantEntry(3123612579u, 3),
            new QuantEntry(2863311531u, 3), new QuantEntry(2643056798u, 3), new QuantEntry(2454267027u, 3), new QuantEntry(2290649225u, 3),
            new QuantEntry(0u, 4), new QuantEntry(4042322161u, 4), new QuantEntry(3817748708u, 4), new QuantEntry(3616814566u, 4),
            new QuantEntry(3435973837u, 4), new QuantEntry(3272356036u, 4), new QuantEntry(3123612579u, 4), new QuantEntry(2987803337u, 4),
            new QuantEntry(2863311531u, 4), new QuantEntry(2748779070u, 4), new QuantEntry(2643056798u, 4), new QuantEntry(2545165806u, 4),
            new QuantEntry(2454267027u, 4), new QuantEntry(2369637129u, 4), new QuantEntry(2290649225u, 4), new QuantEntry(2216757315u, 4)
        };
        /// <summary>
        /// Rows 0 and 1 give positions inside a 4x4 block. Row 2 gives multiples of 16, the first
        /// entry of each block in the macroblock layout, where lowpass values are stored.
        /// </summary>
        internal static readonly int[][] BandIndices = new int[][]
        {
            new int[] { 0, 5, 1, 6, 10, 12, 8, 14, 2, 4, 3, 7, 9, 13, 11, 15 },
            new int[] { 0, 5, 1, 6, 10, 12, 8, 14, 2, 4, 3, 7, 9, 13, 11, 15 },
            new int[] { 0, 128, 64, 208, 32, 240, 48, 224, 16, 192, 80, 144, 112, 176, 96, 160 }
        };
        internal static readonly int[] ModeMap = new int[] { 6, 9, 10, 12 };
        internal static readonly uint[] ModeExtraBits = new uint[] { 0u, 2u, 1u, 2u, 2u, 0u };
        internal static readonly uint[] ModeBase = new uint[] { 0u, 4u, 2u, 8u, 12u, 1u };
        internal static readonly uint[] ModeCodes = new uint[] { 0u, 15u, 3u, 12u, 1u, 2u, 4u, 8u, 5u, 6u, 9u, 10u, 7u, 11u, 13u, 14u };
        internal static readonly int[] BlockOffsets = new int[] { 0, 64, 16, 80, 128, 192, 144, 208, 32, 96, 48, 112, 160, 224, 176, 240 };
        internal static readonly byte[] InnerBlocks = new byte[] { 1, 2, 3, 5, 6, 7, 9, 10, 11, 13, 14, 15 };
        /// <summary>
        /// Maps pixel row y and column x &amp; 15 to the entry in a macroblock's 256-entry layout.
        /// Each row spans four block columns 64 entries apart.
        /// </summary>
        internal static readonly byte[][] PredictionOrder = new byte[][]
        {
            new byte[] { 0, 1, 5, 4, 64, 65, 69, 68, 128, 129, 133, 132, 192, 193, 197, 196 },
            new byte[] { 2, 3, 7, 6, 66, 67, 71, 70, 130, 131, 135, 134, 194, 195, 199, 198 },
            new byte[] { 10, 11, 15, 14, 74, 75, 79, 78, 138, 139, 143, 142, 202, 203, 207, 206 },
            new byte[] { 8, 9, 13, 12, 72, 73, 77, 76, 136, 137, 141, 140, 200, 201, 205, 204 },
            new byte[] { 16, 17, 21, 20, 80, 81, 85, 84, 144, 145, 149, 148, 208, 209, 213, 212 },
            new byte[] { 18, 19, 23, 22, 82, 83, 87, 86, 146, 147, 151, 150, 210, 211, 215, 214 },
            new byte[] { 26, 27, 31, 30, 90, 91, 95, 94, 154, 155, 159, 158, 218, 219, 223, 222 },
            new byte[] { 24, 25, 29, 28, 88, 89, 93, 92, 152, 153, 157, 156, 216, 217, 221, 220 },
            new byte[] { 32, 33, 37, 36, 96, 97, 101, 100, 160, 161, 165, 164, 224, 225, 229, 228 },
            new byte[] { 34, 35, 39, 38, 98, 99, 103, 102, 162, 163, 167, 166, 226, 227, 231, 230 },
            new byte[] { 42, 43, 47, 46, 106, 107, 111, 110, 170, 171, 175, 174, 234, 235, 239, 238 },
            new byte[] { 40, 41, 45, 44, 104, 105, 109, 108, 168, 169, 173, 172, 232, 233, 237, 236 },
            new byte[] { 48, 49, 53, 52, 112, 113, 117, 116, 176, 177, 181, 180, 240, 241, 245, 244 },
            new byte[] { 50, 51, 55, 54, 114, 115, 119, 118, 178, 179, 183, 182, 242, 243, 247, 246 },
            new byte[] { 58, 59, 63, 62, 122, 123, 127, 126, 186, 187, 191, 190, 250, 251, 255, 254 },
            new byte[] { 56, 57, 61, 60, 120, 121, 125, 124, 184, 185, 189, 188, 248, 249, 253, 252 }
        };
    }

    /// <summary>
    /// Per-column neighbour data. NonZeroBits is the decoded block mask whose bits 5 and 10 seed
    /// DecodePattern. EdgeLevels 0 to 2 hold the first lowpass row and 3 to 5 the first column.
    /// </summary>
    private class MacroblockContext
    {
        internal int IsSkipped;
        internal int NonZeroBits;
        internal int DcLevel;
        internal int[] EdgeLevels = new int[6];
    }

    internal struct QuantEntry
    {
        internal int Reciprocal;
        internal int Precision;

        internal QuantEntry(uint reciprocal, int precision)
        {
            // Under the default unchecked arithmetic, reciprocals at or above 2^31 wrap to
            // negative ints.
            Reciprocal = (int)reciprocal;
            Precision = precision;
        }
    }

    private struct Dequantizer
    {
        internal byte QuantIndex;
        /// <summary>
        /// Scale is mantissa &lt;&lt; exponent and is the multiplier applied to decoded levels.
        /// Threshold is (3 × Scale + 1) &gt;&gt; 3.
        /// </summary>
        internal int Scale;
        internal int Threshold;
        internal int Multiplier;
        internal int Shift;
    }
}
