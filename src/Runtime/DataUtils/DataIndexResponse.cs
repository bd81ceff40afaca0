/*
 * Holds one data index record (a header id, a data version, a group, a slot and a raw byte
 * payload) and converts it to and from a compact binary form. WriteTo and ReadFrom mirror each
 * other field by field and use the variable-length integer helpers in BinaryExtensions. Both
 * reject a record whose version is zero or whose payload is empty. ReadFrom pulls the payload
 * through ReadBytesIncrementally, which bounds each read by the declared length.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Maps.Unity;


internal sealed class DataIndexResponse
{
    public ushort HeaderId()
    {
        return headerId;
    }
    public void SetHeaderId(ushort value)
    {
        headerId = value;
    }
    private ushort headerId;
    public int DataVersion()
    {
        return dataVersion;
    }
    public void SetDataVersion(int value)
    {
        dataVersion = value;
    }
    private int dataVersion;
    public short Group()
    {
        return group;
    }
    public void SetGroup(short value)
    {
        group = value;
    }
    private short group;
    public short Slot()
    {
        return slot;
    }
    public void SetSlot(short value)
    {
        slot = value;
    }
    private short slot;
    /// <summary>
    /// Raw payload; it must be set and non-empty before WriteTo is called, and WriteTo writes its
    /// length ahead of the bytes.
    /// </summary>
    public byte[] DataIndexFom;

    // Serializes a data index to the specified writer
    public void WriteTo(BinaryWriter writer)
    {
        // Check for invalid data
        if (DataVersion() == 0 || DataIndexFom.Length == 0)
        {
            throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "Invalid data detected in DataIndexResponse\\SerializeTo; DataVersion: {0}; DataIndexFOM length: {1}", DataVersion(), this.DataIndexFom.Length));
        }

        writer.WriteVarInt32(HeaderId());
        writer.WriteVarInt32(DataVersion());
        // Group and Slot go through WriteInt16, which widens a negative short to its unsigned
        // 16-bit form, so ReadVarInt16 on the read side restores the sign.
        writer.WriteInt16(Group());
        writer.WriteInt16(Slot());
        writer.WriteVarInt32(DataIndexFom.Length);
        writer.Write(DataIndexFom);
    }

    // Deserializes a data index from the specified reader
    public static DataIndexResponse ReadFrom(BinaryReader reader)
    {
        DataIndexResponse response = new DataIndexResponse();
        response.SetHeaderId(reader.ReadVarUInt16());
        response.SetDataVersion(reader.ReadVarInt32());
        response.SetGroup(reader.ReadVarInt16());
        response.SetSlot(reader.ReadVarInt16());
        int count = reader.ReadVarInt32();
        response.DataIndexFom = ReadBytesIncrementally(reader, count);

        // Check for invalid data
        if (response.DataVersion() == 0 || count == 0)
        {
            throw new InvalidDataException(string.Format(
                CultureInfo.InvariantCulture,
                "Invalid data detected in DataIndexResponse\\Deserialize; DataVersion: {0}; DataIndexFOM length: {1}",
                response.DataVersion(), count));
        }

        return response;
    }

    private static byte[] ReadBytesIncrementally(BinaryReader reader, int count)
    {
        if (count < 0)
        {
            throw new InvalidDataException(string.Format(
                CultureInfo.InvariantCulture,
                "Invalid data detected in DataIndexResponse\\Deserialize; DataIndexFOM length: {0}",
                count));
        }

        // Reads blocks of at most 81920 bytes, so a large declared count is not allocated up
        // front; e.g. count 200000 takes reads of 81920, 81920 and 36160. If the reader returns no
        // bytes, the loop stops and the array holds what was read so far.
        int remaining = count;
        using (MemoryStream buffer = new MemoryStream())
        {
            while (remaining > 0)
            {
                byte[] block = reader.ReadBytes(Math.Min(remaining, 81920));
                if (block.Length == 0)
                {
                    break;
                }
                buffer.Write(block, 0, block.Length);
                remaining -= block.Length;
            }
            return buffer.ToArray();
        }
    }
}
