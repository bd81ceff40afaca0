using System;

// The packed byte-plane arrays written by PrimitiveArrayWriter.WriteInt*Array:
// varuint byteCount (0 = all zero), then byteCount planes of n bytes, most significant plane first.
internal sealed partial class SchemaStreamReader
{
    private ulong[] ReadPlanes(int n)
    {
        var values = new ulong[n];
        if (n == 0) return values;

        var bytes = ReadVarUInt();
        var plane = new byte[n];
        while (bytes-- > 0)
        {
            r.Read(plane, 0, n);
            for (var i = 0; i < n; i++) values[i] |= (ulong)plane[i] << (8 * bytes);
        }

        return values;
    }

    public int[] ReadInts(int n) { return Array.ConvertAll(ReadPlanes(n), v => (int)v); }

    public long[] ReadLongs(int n) { return Array.ConvertAll(ReadPlanes(n), v => (long)v); }

    public short[] ReadShorts(int n) { return Array.ConvertAll(ReadPlanes(n), v => (short)v); }

    public char[] ReadUShorts(int n) { return Array.ConvertAll(ReadPlanes(n), v => (char)v); }

    public void ReadDeltaRepeatCodesX(Segment[] v, bool intoOffset)
    {
        var values = ReadInts(v.Length);
        for (var i = 0; i < v.Length; i++)
        {
            if (intoOffset) v[i].SetOffset(values[i]);
            else v[i].SetCount(values[i]);
        }
    }
}
