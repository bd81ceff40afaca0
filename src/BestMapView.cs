internal class BestMapView : MessageBase
{
    internal System.Collections.Generic.IList<MortonPoint> LowerLeft;
    internal System.Collections.Generic.IList<MortonPoint> UpperRight;
    private System.Collections.Generic.IList<int>[] lengthsToUpdate;
    public override int ComputeSize()
    {
        int size = 12;
        if (LowerLeft != null)
        {
            size += LowerLeft.Count * 8;
        }
        if (UpperRight != null)
        {
            size += UpperRight.Count * 8;
        }
        return size;
    }
    internal static BestMapView ReadBestMapView(SchemaStreamReader reader, SchemaModel schema)
    {
        ModelTable table = schema.FindByName("BestMapView");
        BestMapView view = new BestMapView();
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
            case "LowerLeft":
                view.LowerLeft = reader.ReadUIntPairs();
                break;
            case "UpperRight":
                view.UpperRight = reader.ReadUIntPairs();
                break;
            default:
                reader.SkipBytes(fieldLength);
                break;
            }
        }
        return view;
    }
    internal void WriteBody(ColumnWriter writer)
    {
        writer.WriteNested(new System.Action<ColumnWriter>(WriteLowerLeft));
        writer.WriteNested(new System.Action<ColumnWriter>(WriteUpperRight));
    }
    internal static BestMapView Create(params System.Collections.Generic.IList<int>[] lengthToUpdate)
    {
        return new BestMapView() { lengthsToUpdate = lengthToUpdate, LowerLeft = new System.Collections.Generic.List<MortonPoint>(), UpperRight = new System.Collections.Generic.List<MortonPoint>() };
    }
    public void AddCorners(MortonPoint lowerLeft, MortonPoint upperRight)
    {
        foreach (System.Collections.Generic.IList<int> lengths in lengthsToUpdate)
        {
            System.Collections.Generic.IList<int> target;
            int last = (target = lengths).Count - 1;
            int incremented = target[last] + 1;
            target[last] = incremented;
        }
        LowerLeft.Add(lowerLeft);
        UpperRight.Add(upperRight);
    }
    internal void InitializeDefaults()
    {
        new PrefixSplitter();
    }
    private void WriteLowerLeft(ColumnWriter writer)
    {
        writer.WriteCorners(LowerLeft);
    }
    private void WriteUpperRight(ColumnWriter writer)
    {
        writer.WriteCorners(UpperRight);
    }
}
internal class BestMapViewCursor : ViewBase<BestMapView>
{
    public BestMapViewCursor()
    {
    }
    internal BestMapViewCursor(BestMapView populated, int offset) : base(populated, offset)
    {
    }
    public MortonPoint CurrentLowerLeft
    {
        get
        {
            if (GetMessage().LowerLeft == null)
            {
                return default(MortonPoint);
            }
            if (GetMessage().LowerLeft.Count <= GetRowIndex())
            {
                return default(MortonPoint);
            }
            return GetMessage().LowerLeft[GetRowIndex()];
        }
    }
    public MortonPoint CurrentUpperRight
    {
        get
        {
            if (GetMessage().UpperRight == null)
            {
                return default(MortonPoint);
            }
            if (GetMessage().UpperRight.Count <= GetRowIndex())
            {
                return default(MortonPoint);
            }
            return GetMessage().UpperRight[GetRowIndex()];
        }
    }
    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "LowerLeft: {0}", ViewBase<BestMapView>.FormatValue(CurrentLowerLeft));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", UpperRight: {0}", ViewBase<BestMapView>.FormatValue(CurrentUpperRight));
        return builder.ToString();
    }
}
internal sealed class ColumnWriter : System.IDisposable
{
    private System.IO.BinaryWriter writer;
    private byte[] singleByte = new byte[1];
    public ColumnWriter(System.IO.Stream stream)
    {
        writer = new System.IO.BinaryWriter(stream, new System.Text.UTF8Encoding(), true);
    }
    public void Dispose()
    {
        writer.Dispose();
    }
    public void WriteByte(byte value)
    {
        singleByte[0] = value;
        writer.Write(singleByte, 0, 1);
    }
    public void WriteVarUInt(int value)
    {
        uint remaining = (uint)value;
        for (; remaining >= 128u; remaining >>= 7)
        {
            WriteByte((byte)(remaining | 128u));
        }
        WriteByte((byte)remaining);
    }
    public void WritePackedInt64s(long[] arr)
    {
        if (arr == null)
        {
            throw new System.ArgumentNullException("arr");
        }
        if (arr.Length == 0)
        {
            return;
        }
        ulong max = System.Linq.Enumerable.Max(System.Linq.Enumerable.Select(arr, (long item) => (ulong)item));
        if (max == 0ul)
        {
            WriteVarUInt(0);
            return;
        }
        int byteCount = 8;
        for (; max < 72057594037927936ul; max <<= 8)
        {
            byteCount--;
        }
        WriteVarUInt(byteCount);
        while (byteCount-- > 0)
        {
            int shift = 8 * byteCount;
            foreach (long value in arr)
            {
                WriteByte((byte)(value >> shift));
            }
        }
    }
    public void WritePackedInt32s(int[] arr)
    {
        if (arr == null)
        {
            throw new System.ArgumentNullException("arr");
        }
        if (arr.Length == 0)
        {
            return;
        }
        uint max = System.Linq.Enumerable.Max(System.Linq.Enumerable.Select(arr, (int item) => (uint)item));
        if (max == 0u)
        {
            WriteVarUInt(0);
            return;
        }
        int byteCount = 4;
        for (; max < 16777216u; max <<= 8)
        {
            byteCount--;
        }
        WriteVarUInt(byteCount);
        while (byteCount-- > 0)
        {
            int shift = 8 * byteCount;
            foreach (int value in arr)
            {
                WriteByte((byte)(value >> shift));
            }
        }
    }
    public void WritePackedInt16s(short[] arr)
    {
        if (arr == null)
        {
            throw new System.ArgumentNullException("arr");
        }
        if (arr.Length == 0)
        {
            return;
        }
        ushort max = System.Linq.Enumerable.Max(System.Linq.Enumerable.Select(arr, (short item) => (ushort)item));
        if (max == 0)
        {
            WriteVarUInt(0);
            return;
        }
        int byteCount = 2;
        for (; max < 256; max <<= 8)
        {
            byteCount--;
        }
        WriteVarUInt(byteCount);
        while (byteCount-- > 0)
        {
            int shift = 8 * byteCount;
            foreach (short value in arr)
            {
                WriteByte((byte)(value >> shift));
            }
        }
    }
    public void WritePackedBytes(byte[] arr)
    {
        if (arr == null)
        {
            throw new System.ArgumentNullException("arr");
        }
        if (arr.Length == 0)
        {
            return;
        }
        if (System.Linq.Enumerable.Max(arr) == 0)
        {
            WriteVarUInt(0);
            return;
        }
        WriteVarUInt(1);
        foreach (byte value in arr)
        {
            WriteByte(value);
        }
    }
    public void DeltaEncodeInt64s(long[] arr)
    {
        if (arr == null)
        {
            throw new System.ArgumentNullException("arr");
        }
        for (int index = arr.Length - 1; index > 0; index--)
        {
            arr[index] -= arr[index - 1];
        }
    }
    public void DeltaEncodeInt32s(int[] arr)
    {
        if (arr == null)
        {
            throw new System.ArgumentNullException("arr");
        }
        for (int index = arr.Length - 1; index > 0; index--)
        {
            arr[index] -= arr[index - 1];
        }
    }
    public void DeltaEncodeInt16s(short[] arr)
    {
        if (arr == null)
        {
            throw new System.ArgumentNullException("arr");
        }
        for (int index = arr.Length - 1; index > 0; index--)
        {
            arr[index] -= arr[index - 1];
        }
    }
    public void DeltaEncodeBytes(byte[] arr)
    {
        if (arr == null)
        {
            throw new System.ArgumentNullException("arr");
        }
        for (int index = arr.Length - 1; index > 0; index--)
        {
            arr[index] -= arr[index - 1];
        }
    }
    public void ZigZagEncodeInt64s(long[] arr)
    {
        if (arr == null)
        {
            throw new System.ArgumentNullException("arr");
        }
        for (int index = 0; index < arr.Length; index++)
        {
            arr[index] = (arr[index] << 1) ^ (arr[index] >> 63);
        }
    }
    public void ZigZagEncodeInt32s(int[] arr)
    {
        if (arr == null)
        {
            throw new System.ArgumentNullException("arr");
        }
        for (int index = 0; index < arr.Length; index++)
        {
            arr[index] = (arr[index] << 1) ^ (arr[index] >> 31);
        }
    }
    public void ZigZagEncodeInt16s(short[] arr)
    {
        if (arr == null)
        {
            throw new System.ArgumentNullException("arr");
        }
        for (int index = 0; index < arr.Length; index++)
        {
            arr[index] = (short)((arr[index] << 1) ^ (arr[index] >> 15));
        }
    }
    public void ZigZagEncodeBytes(byte[] arr)
    {
        if (arr == null)
        {
            throw new System.ArgumentNullException("arr");
        }
        for (int index = 0; index < arr.Length; index++)
        {
            arr[index] = (byte)((arr[index] << 1) ^ ((sbyte)arr[index] >> 7));
        }
    }
    private static bool AllEqual<T>(T[] arr) where T : System.IEquatable<T>
    {
        if (arr == null)
        {
            throw new System.ArgumentNullException("arr");
        }
        if (arr.Length == 0)
        {
            return true;
        }
        T first = arr[0];
        for (int index = 1; index < arr.Length; index++)
        {
            if (!arr[index].Equals(first))
            {
                return false;
            }
        }
        return true;
    }
    public void WriteInt64s(System.Collections.Generic.IEnumerable<long> list)
    {
        if (list == null)
        {
            throw new System.ArgumentNullException("list");
        }
        WriteVarUInt(System.Linq.Enumerable.Count(list));
        if (!System.Linq.Enumerable.Any(list))
        {
            return;
        }
        long[] values = System.Linq.Enumerable.ToArray(list);
        long constant = values[0] + 1;
        if (AllEqual(values) && (constant != 0) && (constant >= -2147483648) && (constant <= 2147483647))
        {
            WriteVarUInt((int)constant);
            return;
        }
        WriteVarUInt(0);
        DeltaEncodeInt64s(values);
        ZigZagEncodeInt64s(values);
        WritePackedInt64s(values);
    }
    public void WriteInt32s(System.Collections.Generic.IEnumerable<int> list)
    {
        if (list == null)
        {
            throw new System.ArgumentNullException("list");
        }
        WriteVarUInt(System.Linq.Enumerable.Count(list));
        if (!System.Linq.Enumerable.Any(list))
        {
            return;
        }
        int[] values = System.Linq.Enumerable.ToArray(list);
        int constant = values[0] + 1;
        if (AllEqual(values) && (constant != 0))
        {
            WriteVarUInt(constant);
            return;
        }
        WriteVarUInt(0);
        DeltaEncodeInt32s(values);
        ZigZagEncodeInt32s(values);
        WritePackedInt32s(values);
    }
    public void WriteInt16s(System.Collections.Generic.IEnumerable<short> list)
    {
        if (list == null)
        {
            throw new System.ArgumentNullException("list");
        }
        WriteVarUInt(System.Linq.Enumerable.Count(list));
        if (!System.Linq.Enumerable.Any(list))
        {
            return;
        }
        short[] values = System.Linq.Enumerable.ToArray(list);
        int constant = values[0] + 1;
        if (AllEqual(values) && (constant != 0))
        {
            WriteVarUInt(constant);
            return;
        }
        WriteVarUInt(0);
        DeltaEncodeInt16s(values);
        ZigZagEncodeInt16s(values);
        WritePackedInt16s(values);
    }
    public void WriteBytes(System.Collections.Generic.IEnumerable<byte> list)
    {
        if (list == null)
        {
            throw new System.ArgumentNullException("list");
        }
        WriteVarUInt(System.Linq.Enumerable.Count(list));
        if (!System.Linq.Enumerable.Any(list))
        {
            return;
        }
        byte[] values = System.Linq.Enumerable.ToArray(list);
        int constant = values[0] + 1;
        if (AllEqual(values) && (constant != 0))
        {
            WriteVarUInt(constant);
            return;
        }
        WriteVarUInt(0);
        DeltaEncodeBytes(values);
        ZigZagEncodeBytes(values);
        WritePackedBytes(values);
    }
    public void WriteSingles(System.Collections.Generic.IEnumerable<float> list)
    {
        FloatIntUnion union;
        if (list == null)
        {
            throw new System.ArgumentNullException("list");
        }
        union = default(FloatIntUnion);
        WriteInt32s(System.Linq.Enumerable.Select(list, (float item) =>
        {
            union.FloatValue = item;
            return union.IntValue;
        }));
    }
    public void WriteBooleans(System.Collections.Generic.IEnumerable<bool> list)
    {
        if (list == null)
        {
            throw new System.ArgumentNullException("list");
        }
        WriteBytes(System.Linq.Enumerable.Select(list, (bool item) => item ? (byte)1 : (byte)0));
    }
    public void WriteChars(System.Collections.Generic.IEnumerable<char> list)
    {
        if (list == null)
        {
            throw new System.ArgumentNullException("list");
        }
        WriteInt16s(System.Linq.Enumerable.Select(list, (char item) => (short)item));
    }
    public void WriteSpanStarts(System.Collections.Generic.IEnumerable<Segment> list)
    {
        if (list == null)
        {
            throw new System.ArgumentNullException("list");
        }
        WriteInt32s(System.Linq.Enumerable.Select(list, (Segment span) => span.Count()));
    }
    public void WriteSpans(System.Collections.Generic.IEnumerable<Segment> list, bool startsOnly)
    {
        if (list == null)
        {
            throw new System.ArgumentNullException("list");
        }
        if (startsOnly)
        {
            WriteSpanStarts(list);
            return;
        }
        WriteInt32s(System.Linq.Enumerable.Select(list, (Segment span) => span.Offset()));
        WriteInt32s(System.Linq.Enumerable.Select(list, (Segment span) => span.Count()));
    }
    public void WriteGridPoints(System.Collections.Generic.IEnumerable<GridCell> list)
    {
        if (list == null)
        {
            throw new System.ArgumentNullException("list");
        }
        int[] encoded = new int[System.Linq.Enumerable.Count(list)];
        int index = 0;
        int previousX = 0;
        int previousY = 0;
        foreach (GridCell cell in list)
        {
            int deltaX = cell.X - previousX;
            int deltaY = cell.Y - previousY;
            previousX = cell.X;
            previousY = cell.Y;
            deltaX = (deltaX << 1) ^ ((short)deltaX >> 16);
            deltaY = (deltaY << 1) ^ ((short)deltaY >> 16);
            encoded[index++] = (int)GridCell.Interleave((ushort)deltaX, (ushort)deltaY);
        }
        WriteVarUInt(encoded.Length);
        WritePackedInt32s(encoded);
    }
    public void WriteCorners(System.Collections.Generic.IEnumerable<MortonPoint> list)
    {
        if (list == null)
        {
            throw new System.ArgumentNullException("list");
        }
        long[] encoded = new long[System.Linq.Enumerable.Count(list)];
        int index = 0;
        long previousX = 0;
        long previousY = 0;
        foreach (MortonPoint point in list)
        {
            long deltaX = point.X - previousX;
            long deltaY = point.Y - previousY;
            previousX = point.X;
            previousY = point.Y;
            deltaX = (deltaX << 1) ^ ((int)deltaX >> 31);
            deltaY = (deltaY << 1) ^ ((int)deltaY >> 31);
            encoded[index++] = (long)MortonPoint.Interleave((uint)deltaX, (uint)deltaY);
        }
        WriteVarUInt(encoded.Length);
        WritePackedInt64s(encoded);
    }
    public void WriteNested(System.Action<ColumnWriter> write)
    {
        using (System.IO.MemoryStream buffer = new System.IO.MemoryStream())
        {
            using (ColumnWriter nested = new ColumnWriter(buffer))
            {
                write(nested);
                nested.writer.Flush();
                byte[] bytes = buffer.ToArray();
                WriteVarUInt(bytes.Length);
                writer.Write(bytes, 0, bytes.Length);
            }
        }
    }
    public void WritePriorities(System.Collections.Generic.IList<GeometryKind> list)
    {
        WriteInt32s(System.Linq.Enumerable.Select(list, (GeometryKind item) => (int)item));
    }
    public void WriteSeverities(System.Collections.Generic.IList<Severity> list)
    {
        WriteInt32s(System.Linq.Enumerable.Select(list, (Severity item) => (int)item));
    }
    public void WriteCategories(System.Collections.Generic.IList<Category> list)
    {
        WriteInt32s(System.Linq.Enumerable.Select(list, (Category item) => (int)item));
    }
    public void WriteStatuses(System.Collections.Generic.IList<Status> list)
    {
        WriteInt32s(System.Linq.Enumerable.Select(list, (Status item) => (int)item));
    }
    public void WriteDirections(System.Collections.Generic.IList<Direction> list)
    {
        WriteInt32s(System.Linq.Enumerable.Select(list, (Direction item) => (int)item));
    }
    public void WriteModes(System.Collections.Generic.IList<Mode> list)
    {
        WriteInt32s(System.Linq.Enumerable.Select(list, (Mode item) => (int)item));
    }
    public void WriteFormats(System.Collections.Generic.IList<Format> list)
    {
        WriteInt32s(System.Linq.Enumerable.Select(list, (Format item) => (int)item));
    }
    public void WriteScopes(System.Collections.Generic.IList<DisputantKind> list)
    {
        WriteInt32s(System.Linq.Enumerable.Select(list, (DisputantKind item) => (int)item));
    }
    public void WriteLevels(System.Collections.Generic.IList<EntityPropertyValueKind> list)
    {
        WriteInt32s(System.Linq.Enumerable.Select(list, (EntityPropertyValueKind item) => (int)item));
    }
}
