/*
 * Decodes a compact binary format. SchemaStreamReader reads length-prefixed arrays from a stream,
 * and SchemaModel.LoadSchema builds a list of tables and their fields from a signed header
 * followed by string lists and packed flag and index queues. Most arrays share one layout: a
 * varint count, then a varint marker where 0 means zigzag-delta payload follows and any n > 0
 * means every element equals n - 1. Several readers peek at these varints and rewind, so the
 * underlying stream must be seekable. Table and field construction happens in one pass and
 * cross-reference resolution in a second, after every table exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

#pragma warning disable IDE1006

internal sealed partial class SchemaStreamReader : IDisposable
{
    /// <summary>
    /// Opened with leaveOpen true, so disposing this reader leaves the caller's stream open; every
    /// read and every position change goes through its BaseStream.
    /// </summary>
    private readonly BinaryReader r;

    private readonly MemoryStream ms;
    private readonly byte[] buf;
    private readonly int bufPos;
    /// <summary>
    /// One-byte scratch buffer reused by every ReadByte call instead of allocating per byte.
    /// </summary>
    private readonly byte[] b1 = new byte[1];

    /// <summary>
    /// When the stream is a MemoryStream, its full contents are copied into buf with bufPos 0,
    /// whatever the stream's current position.
    /// </summary>
    public SchemaStreamReader(Stream s)
    {
        r = new BinaryReader(s, new UTF8Encoding(false), true);
        ms = s as MemoryStream;
        if (ms != null)
        {
            try
            {
                buf = ms.ToArray();
                bufPos = 0;
            }
            catch (UnauthorizedAccessException) { }
        }
    }

    /// <summary>
    /// Reuses a buffer and start offset supplied by the caller instead of copying the stream.
    /// </summary>
    public SchemaStreamReader(MemoryStream ms, byte[] buf, int bufPos)
    {
        this.ms = ms;
        r = new BinaryReader(ms, new UTF8Encoding(false), true);
        this.buf = buf;
        this.bufPos = bufPos;
    }

    /// <summary>
    /// Disposes only the BinaryReader; because of leaveOpen the wrapped stream stays usable.
    /// </summary>
    public void Dispose()
    {
        r.Dispose();
    }

    public byte ReadByte()
    {
        // A short read throws instead of returning a default, so truncated input surfaces as
        // EndOfStreamException.
        if (r.Read(b1, 0, 1) != 1) throw new EndOfStreamException();
        return b1[0];
    }

    /// <summary>
    /// Little-endian base-128 varint: each byte adds its low 7 bits at the next shift and a byte
    /// below 0x80 ends it; bytes 0xAC 0x02 give 0x2C | (2 &lt;&lt; 7) = 300.
    /// </summary>
    public int ReadVarUInt()
    {
        uint val = 0;
        var shift = 0;

        while (true)
        {
            var b = ReadByte();
            val |= ((b & 0x7Fu) << shift);
            if (b < 0x80) break;
            shift += 7;
        }

        // The cast to int turns decoded values of 2^31 or more into negatives.
        return (int)val;
    }

    #region Stream methods

    /// <summary>
    /// After a non-zero count, a varint flag must equal 1 for payload bytes to follow; any other
    /// flag returns the array all zeros without reading further.
    /// </summary>
    public byte[] ReadBytes(int count)
    {
        var result = new byte[count];
        if (count == 0) return result;

        if (ReadVarUInt() != 1) return result;

        r.Read(result, 0, count);

        return result;
    }

    /// <summary>
    /// Marker c1 = 4 with count 3 yields {3, 3, 3} and no payload; marker 0 means count zigzag
    /// deltas follow.
    /// </summary>
    public IList<long> ReadDeltaInt64Array()
    {
        var count = ReadVarUInt();
        if (count == 0) return Array.Empty<long>();

        var c1 = ReadVarUInt();
        if (c1 != 0)
        {
            var b1 = (long)(c1 - 1);
            var arr = new long[count];
            for (var i = 0; i < count; i++) arr[i] = b1;
            return arr;
        }

        var values = ReadLongs(count);
        if (values.Length == 0) return values;

        long prev = 0;
        for (var i = 0; i < values.Length; i++)
        {
            // Zigzag decoding maps 1 to -1, 2 to 1 and 3 to -2, then a running sum restores
            // values, so raw 2, 2, 1 become 1, 2, 1.
            var signed = (long)((ulong)values[i] >> 1) ^ -(long)(values[i] & 1);
            values[i] = prev += signed;
        }

        return values;
    }

    public IList<int> ReadDeltaInt32Array()
    {
        var count = ReadVarUInt();
        if (count == 0) return Array.Empty<int>();

        var c1 = ReadVarUInt();
        if (c1 != 0)
        {
            var b1 = (int)(c1 - 1);
            var arr = new int[count];
            for (var i = 0; i < count; i++) arr[i] = b1;
            return arr;
        }

        var values = ReadInts(count);
        if (values.Length == 0) return values;

        var prev = 0;
        for (var i = 0; i < values.Length; i++)
        {
            var signed = (int)((uint)values[i] >> 1) ^ -(values[i] & 1);
            values[i] = prev += signed;
        }

        return values;
    }

    public IList<short> ReadDeltaInt16Array()
    {
        var count = ReadVarUInt();
        if (count == 0) return Array.Empty<short>();

        var c1 = ReadVarUInt();
        if (c1 != 0)
        {
            var b1 = (short)(c1 - 1);
            var arr = new short[count];
            for (var i = 0; i < count; i++) arr[i] = b1;
            return arr;
        }

        var values = ReadShorts(count);
        if (values.Length == 0) return values;

        short prev = 0;
        for (var i = 0; i < values.Length; i++)
        {
            // Arithmetic is done in int and cast back, so the running sum wraps modulo 2^16.
            var signed = (short)(((ushort)values[i] >> 1) ^ (-(values[i] & 1)));
            values[i] = prev = (short)(prev + signed);
        }

        return values;
    }

    /// <summary>
    /// Decodes the int stream and then passes each value through FloatIntUnion, writing IntValue
    /// and reading FloatValue.
    /// </summary>
    public IList<float> ReadDeltaSingleArray()
    {
        var intValues = ReadDeltaInt32Array();
        var floatValues = new float[intValues.Count];
        var tempInt = new FloatIntUnion();

        for (var i = 0; i < intValues.Count; i++)
        {
            tempInt.IntValue = intValues[i];
            floatValues[i] = tempInt.FloatValue;
        }

        return floatValues;
    }

    public char[] ReadDeltaCharArray()
    {
        var count = ReadVarUInt();
        if (count == 0) return Array.Empty<char>();

        var c1 = ReadVarUInt();
        if (c1 != 0)
        {
            var b1 = (char)(c1 - 1);
            var arr = new char[count];
            for (var i = 0; i < count; i++) arr[i] = b1;
            return arr;
        }

        var values = ReadUShorts(count);
        if (values.Length == 0) return values;

        ushort prev = 0;
        for (var i = 0; i < values.Length; i++)
        {
            var signed = (values[i] >> 1) ^ (-((int)values[i] & 1));
            // The running total is kept as ushort, so sums wrap modulo 65536 before becoming
            // chars.
            values[i] = (char)(prev = (ushort)(prev + signed));
        }

        return values;
    }

    /// <summary>
    /// Peeks two varints and rewinds only on the non-null path: a zero length or marker 1 returns
    /// null with isNull true, so a run that ReadDeltaByteArray would expand to all zeros is
    /// reported as null here.
    /// </summary>
    public IList<byte> ReadNullableByteList(out bool isNull)
    {
        isNull = true;
        var rleStart = GetPosition();
        if (ReadVarUInt() == 0) return null; // length
        if (ReadVarUInt() == 1) return null; // null array
        SetPosition(rleStart);
        isNull = false;
        return ReadDeltaByteArray();
    }

    public IList<byte> ReadDeltaByteArray()
    {
        var count = ReadVarUInt();
        if (count == 0) return Array.Empty<byte>();

        var c1 = ReadVarUInt();
        if (c1 != 0)
        {
            var b1 = (byte)(c1 - 1);
            var arr = new byte[count];
            for (var i = 0; i < count; i++) arr[i] = b1;
            return arr;
        }

        var values = ReadBytes(count);
        if (values.Length == 0) return values;

        byte prev = 0;
        for (var i = 0; i < values.Length; i++)
        {
            // The sign mask becomes 0x00 or 0xFF, so raw 3 decodes to 1 ^ 0xFF = 0xFE, a step of
            // -2 modulo 256.
            var signed = (byte)(((byte)values[i] >> 1) ^ (byte)(-((sbyte)values[i] & 1)));
            values[i] = prev = (byte)(prev + signed);
        }

        return values;
    }

    /// <summary>
    /// Each decoded byte maps to true when non-zero; empty input returns a plain empty array
    /// instead of a BoolList.
    /// </summary>
    public IList<bool> ReadBoolArray()
    {
        var bytes = ReadDeltaByteArray();
        if (bytes.Count == 0) return Array.Empty<bool>();

        var count = bytes.Count;
        var arr = new bool[count];

        for (int i = 0; i < count; i++)
            arr[i] = bytes[i] != 0;

        return new BoolList(arr);
    }

    /// <summary>
    /// Builds contiguous segments where each offset is the running total of the previous sizes.
    /// </summary>
    public IList<Segment> ReadEncodedRanges()
    {
        var count = ReadVarUInt();
        if (count == 0) return Array.Empty<Segment>();

        var c1 = ReadVarUInt();
        var runStart = 0;
        if (c1 != 0)
        {
            // With c1 = 4 and count 3, runStart advances 0, 3, 6, and each segment has size 3.
            var size = c1 - 1;
            var arr = new Segment[count];
            for (var i = 0; i < count; i++)
            {
                arr[i] = new Segment(runStart, size);
                runStart += size;
            }
            return arr;
        }

        var values = new Segment[count];
        ReadDeltaRepeatCodesX(values, false);

        var x = 0;
        for (var i = 0; i < values.Length; i++)
        {
            // Raw counts are zigzag deltas of size, not of offset: raw 6, 2, 3 decode to sizes 3,
            // 4, 2, giving runStart 0, 3, 7.
            var signed = (int)((uint)values[i].Count() >> 1) ^ -(values[i].Count() & 1);
            values[i].SetOffset(runStart);
            values[i].SetCount(x = x + signed);
            runStart += x;
        }

        return values;
    }

    /// <summary>
    /// Marker 1 (all sizes zero) gives null with Empty, and marker 2, which would expand to ranges
    /// of size 1, gives null with OnePerRow without building them; other markers rewind and decode
    /// as Encoded.
    /// </summary>
    public IList<Segment> ReadEncodedRangesChecked(out VectorKind type1)
    {
        type1 = VectorKind.Empty;
        var rleStart = GetPosition();

        if (ReadVarUInt() == 0) return null;

        var c1 = ReadVarUInt();
        if (c1 == 1) return null;
        if (c1 == 2)
        {
            type1 = VectorKind.OnePerRow;
            return null;
        }

        SetPosition(rleStart);
        type1 = VectorKind.Encoded;
        return ReadEncodedRanges();
    }

    /// <summary>
    /// Reads two consecutive arrays with the same count, offsets first and then counts, each either
    /// a constant run or zigzag deltas; offsets here are stored explicitly instead of derived from
    /// sizes.
    /// </summary>
    public IList<Segment> ReadRangePairs()
    {
        var count = ReadVarUInt();
        // An empty first array is followed by the second array's count, which is consumed so the
        // stream ends after both.
        if (count == 0) { ReadVarUInt(); return Array.Empty<Segment>(); }

        var c1 = ReadVarUInt();
        var values = new Segment[count];
        if (c1 != 0)
        {
            var b1 = c1 - 1;
            for (var j = 0; j < count; j++)
                values[j].SetOffset(b1);
        }
        else
        {
            ReadDeltaRepeatCodesX(values, true);
            var prev = 0;
            for (var j = 0; j < values.Length; j++)
            {
                var signed = (int)((uint)values[j].Offset() >> 1) ^ -(values[j].Offset() & 1);
                values[j].SetOffset(prev = prev + signed);
            }
        }

        var count2 = ReadVarUInt();
        // Both arrays must describe the same number of segments.
        if (count != count2) throw new InvalidDataException();

        c1 = ReadVarUInt();
        if (c1 != 0)
        {
            var b1 = c1 - 1;
            for (var j = 0; j < count; j++)
                values[j].SetCount(b1);
        }
        else
        {
            ReadDeltaRepeatCodesX(values, false);
            var prev = 0;
            for (var j = 0; j < values.Length; j++)
            {
                var signed = (int)((uint)values[j].Count() >> 1) ^ -(values[j].Count() & 1);
                values[j].SetCount(prev = prev + signed);
            }
        }

        return values;
    }

    /// <summary>
    /// When both offset and count arrays are constant runs, all rows collapse into one segment
    /// whose varints are fully consumed; marker pair 1 and 1 (offset 0, size 0) means no ranges.
    /// </summary>
    public IList<Segment> ReadRangeOrSingle(out VectorKind type1)
    {
        type1 = VectorKind.Empty;
        var rleStart = GetPosition();

        var count = ReadVarUInt();
        if (count == 0)
        {
            ReadVarUInt();
            return null;
        }

        var c1 = ReadVarUInt();
        if (c1 != 0)
        {
            var c2 = ReadVarUInt();
            // This count check throws before any rewind, so a mismatch is reported even when the
            // full decode would have been taken.
            if (count != c2) throw new InvalidDataException();

            var c3 = ReadVarUInt();
            if (c3 != 0)
            {
                if (c1 == 1 && c3 == 1) return null;

                type1 = VectorKind.SingleRange;
                return new[] { new Segment(c1 - 1, c3 - 1) };
            }
        }

        // Any delta-coded half rewinds to the start and decodes both arrays in full.
        SetPosition(rleStart);
        type1 = VectorKind.Encoded;
        return ReadRangePairs();
    }

    /// <summary>
    /// Each output is how many earlier entries hold the same byte value, so {5, 2, 5, 5} gives {0,
    /// 0, 1, 2}; one counter per possible byte covers all 256 values.
    /// </summary>
    public IList<int> ComputeRankTable(IList<byte> values)
    {
        if (values == null) throw new ArgumentNullException(nameof(values));

        var index = 0;
        var indexes = new int[0xFF + 1];
        var result = new int[values.Count];
        foreach (var i in values) result[index++] = indexes[i]++;

        return result;
    }

    /// <summary>
    /// Each int is split by GridCell into two zigzag deltas that are summed independently per axis.
    /// </summary>
    public IList<GridCell> ReadUShortPairs()
    {
        var count = ReadVarUInt();
        var deltaValues = ReadInts(count);
        var ep = new GridCell[deltaValues.Length];
        int prev1 = 0, prev2 = 0;
        for (var j = 0; j < deltaValues.Length; j++)
        {
            var val = new GridCell((uint)deltaValues[j]);
            int x = val.X;
            int y = val.Y;
            var sign1 = (x >> 1) ^ -(x & 1);
            var sign2 = (y >> 1) ^ -(y & 1);
            prev1 += sign1;
            prev2 += sign2;
            // The constructor receives the running total from Y first and from X second, each
            // truncated to ushort.
            ep[j] = new GridCell((ushort)prev2, (ushort)prev1);
        }
        return ep;
    }

    /// <summary>
    /// Same per-axis delta decoding as ReadUShortPairs, over 64-bit values split by MortonPoint,
    /// with totals truncated to uint and passed Y first.
    /// </summary>
    public IList<MortonPoint> ReadUIntPairs()
    {
        var count = ReadVarUInt();
        var deltaValues = ReadLongs(count);
        var ep = new MortonPoint[deltaValues.Length];
        long prev1 = 0, prev2 = 0;
        for (var j = 0; j < deltaValues.Length; j++)
        {
            var val = new MortonPoint((ulong)deltaValues[j]);
            long x = val.X;
            long y = val.Y;
            var sign1 = (x >> 1) ^ -(x & 1);
            var sign2 = (y >> 1) ^ -(y & 1);
            prev1 += sign1;
            prev2 += sign2;
            ep[j] = new MortonPoint((uint)prev2, (uint)prev1);
        }
        return ep;
    }

    /// <summary>
    /// Moves the position without reading, so skipping past the end is only detected by a later
    /// read.
    /// </summary>
    public void SkipBytes(int count) { r.BaseStream.Position += count; }

    public long GetPosition() { return r.BaseStream.Position; }
    /// <summary>
    /// Used by the peek-and-rewind readers; it throws on a non-seekable stream.
    /// </summary>
    private void SetPosition(long pos) { r.BaseStream.Position = pos; }

    #endregion
}

class SchemaModel : List<ModelTable>
{
    private string fileName;
    private string baseName;

    public string GetBaseName() { return baseName; }
    public void SetBaseName(string value) { baseName = value; }
    /// <summary>
    /// An explicitly set name wins; otherwise the base name read from the schema header is
    /// returned.
    /// </summary>
    public string GetName() { return fileName ?? GetBaseName(); }
    public void SetName(string value) { fileName = value; }

    /// <summary>
    /// Linear scan with ordinal string equality, returning the first match or null.
    /// </summary>
    public ModelTable FindByName(string name)
    {
        for (var i = 0; i < Count; i++)
            if (this[i].GetLabel() == name) return this[i];

        return null;
    }

    /// <summary>
    /// Every queue is filled before any table is built, so the header order fixes which values each
    /// table and field consumes.
    /// </summary>
    public static SchemaModel LoadSchema(Stream str, Assembly asm)
    {
        var t1 = new Queue<bool>();
        var t2 = new Queue<bool>();
        var t3 = new Queue<bool>();
        var t4 = new Queue<bool>();
        var t5 = new Queue<bool>();
        var t6 = new Queue<bool>();
        var t7 = new Queue<bool>();
        var names = new Queue<string>();
        var counts = new Queue<int>();
        var idxs1 = new Queue<int>();
        var idxs2 = new Queue<int>();
        var idxs3 = new Queue<int>();
        var idxs4 = new Queue<int>();
        var asmDep2 = new List<string>();

        string fn = null;
        using (var r = new BinaryReader(str, new UTF8Encoding(false), true))
        {
            // The signature is compared as two int32 values built the same way, which amounts to
            // comparing the four bytes in order.
            var sig = BitConverter.ToInt32(r.ReadBytes(4), 0);
            var exp = BitConverter.ToInt32(Encoding.ASCII.GetBytes("ONTG"), 0);
            if (sig != exp) throw new InvalidDataException("Schema signature invalid.");

            // This header byte is read and discarded.
            r.ReadByte();

            fn = r.ReadString();

            // Table names and field names share one queue, interleaved as each table name followed
            // by its field names.
            var asmDep1Count = r.ReadInt32();
            for (var i = 0; i < asmDep1Count; ++i)
                names.Enqueue(r.ReadString());

            var asmDep2Count = r.ReadInt32();
            for (var i = 0; i < asmDep2Count; ++i)
                asmDep2.Add(r.ReadString());

            // Seven flag lists and five int lists follow in fixed order; note idxs2 is filled
            // before idxs1.
            FillBoolQueue(r, t1);
            FillBoolQueue(r, t2);
            FillBoolQueue(r, t3);
            FillBoolQueue(r, t4);
            FillBoolQueue(r, t5);
            FillBoolQueue(r, t6);
            FillBoolQueue(r, t7);
            FillIntQueue(r, counts);
            FillIntQueue(r, idxs2);
            FillIntQueue(r, idxs1);
            FillIntQueue(r, idxs3);
            FillIntQueue(r, idxs4);
        }

        var ret = new SchemaModel();
        ret.SetBaseName(fn);

        var res = new List<ModelTable>();

        // Maps TypeCode numbers to System types by name, so code 18 (String) maps to
        // typeof(string); codes 128 and 129 are added for GridCell and MortonPoint.
        var tMap = Enum.GetValues(typeof(TypeCode)).Cast<TypeCode>().ToDictionary(p => (int)p, p => Type.GetType("System." + p.ToString()));
        tMap[128] = typeof(GridCell);
        tMap[129] = typeof(MortonPoint);

        // The loop runs until the name queue is empty, so names must exactly cover all tables and
        // their fields or a Dequeue throws.
        while (names.Any())
        {
            var name = names.Dequeue();
            var baseType = t1.Dequeue();
            ModelTable baseClass = null;
            // A parent is looked up among tables already built, so it must appear earlier in the
            // list.
            if (t2.Dequeue()) baseClass = res[idxs2.Dequeue()];
            var elements = counts.Dequeue();

            var meta = new List<ModelField>(elements);

            var schemaObject = new ModelTable(name, baseType, meta);
            schemaObject.SetParent(baseClass);

            for (var i = 0; i < elements; ++i)
            {
                var elemName = names.Dequeue();
                var customType = t3.Dequeue();
                var required = t4.Dequeue();
                var useCache = t6.Dequeue();
                ModelField newElem;
                // Each branch takes its first constructor argument from its own queue, and t5 is
                // dequeued only for non-custom fields, so each queue advances only for fields of
                // its kind.
                if (customType)
                {
                    newElem = new ModelField(idxs1.Dequeue(), false, true, required, useCache, elemName, schemaObject);
                }
                else if (t5.Dequeue()) // object references another object
                {
                    newElem = new ModelField(idxs4.Dequeue(), true, false, required, useCache, elemName, schemaObject);
                }
                else
                {
                    newElem = new ModelField(idxs3.Dequeue(), false, false, required, useCache, elemName, schemaObject);
                }

                meta.Add(newElem);
            }

            res.Add(schemaObject);
            ret.Add(schemaObject);

            // Children are registered on the parent as they are built.
            if (baseClass != null) baseClass.GetChildren().Add(schemaObject);
        }

        // Fix references to objects and types after all schema objects are parsed
        foreach (var obj in res)
        {
            foreach (var meta in obj.GetFields())
            {
                if (meta.IsReference())
                {
                    // Deferring this until every table exists lets a field refer to a table listed
                    // after its own.
                    meta.SetReferencedTable(res[meta.GetSize()]);
                }
                else if (meta.HasCustomType())
                {
                    // Assembly.GetType returns null when the name is not found in asm.
                    meta.SetCustomType(asm.GetType(asmDep2[meta.GetSize()]));
                }
                else
                {
                    // A code missing from tMap throws KeyNotFoundException.
                    meta.SetValueType(tMap[meta.GetSize()]);
                    // t7 is consumed only for string-typed fields, in table and field order.
                    if (meta.GetValueType() == typeof(string)) meta.SetIsFlagged(t7.Dequeue());
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Bits are stored most significant first, eight per byte, with unused low bits of the last
    /// byte ignored; count 3 with byte 0xA0 yields true, false, true.
    /// </summary>
    private static void FillBoolQueue(BinaryReader r, Queue<bool> q)
    {
        var count = r.ReadInt32();
        var offset = 0;
        byte currentValue = 0;
        for (var i = 0; i < count; i++)
        {
            if (offset == 0)
            {
                currentValue = r.ReadByte();
                offset = 8;
            }
            var b = currentValue >= 0x80;
            currentValue <<= 1;
            offset--;
            q.Enqueue(b);
        }
    }

    /// <summary>
    /// Reads an int32 count followed by that many int32 values.
    /// </summary>
    private static void FillIntQueue(BinaryReader r, Queue<int> q)
    {
        var count = r.ReadInt32();
        for (var i = 0; i < count; i++) q.Enqueue(r.ReadInt32());
    }

    /// <summary>
    /// These filters are lazy, so they reflect the list's contents when enumerated, not when
    /// called.
    /// </summary>
    public IEnumerable<ModelTable> GetTypeEntries() { return this.Where(p => p.GetIsRoot()); }
    public IEnumerable<ModelTable> GetValueEntries() { return this.Where(p => p.HasChildTables()); }
    public IEnumerable<ModelTable> GetEntriesWithParent() { return this.Where(p => p.GetTags() != null); }

    /// <summary>
    /// Passes this model to a new SchemaEmitter on each call.
    /// </summary>
    public SchemaEmitter CreateWalker()
    {
        return new SchemaEmitter(this);
    }
}

/// <summary>
/// Shared base giving tables and fields a label and type-test helpers.
/// </summary>
abstract class SchemaNode
{
    private string objName;
    public string GetLabel() { return objName; }
    protected void SetLabel(string value) { objName = value; }

    /// <summary>
    /// AsEntry and AsMember return null when the node is not of the requested kind.
    /// </summary>
    public bool IsEntry() { return this is ModelTable; }
    public ModelTable AsEntry() { return this as ModelTable; }
    public ModelField AsMember() { return this as ModelField; }

    /// <summary>
    /// Returns the label as is, which can be null when none was set.
    /// </summary>
    public override string ToString()
    {
        return GetLabel();
    }
}
