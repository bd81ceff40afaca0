/*
 * Writes a pair of Vector3D values as one Tuple_Vector3d_Vector3d chunk with version 0. The
 * payload is built in a separate memory stream, so its length is known before WriteChunk emits the
 * type and length header. The payload holds the X, Y and Z of the first vector, followed by those
 * of the second.
 */
using System;
using System.IO;

using Microsoft.Geospatial.VectorMath;

internal class VectorPairChunk : ChunkWriter
{
    private readonly Tuple<Vector3D, Vector3D> triangle3D;

    public VectorPairChunk(Tuple<Vector3D, Vector3D> triangle3D)
    {
        this.triangle3D = triangle3D;
    }

    public override void WriteChunkData(BinaryWriter writer)
    {
        if (writer == null)
        {
            throw new ArgumentNullException(nameof(writer));
        }

        WriteChunk(writer,
                SectionType.Tuple_Vector3d_Vector3d,
                (object obj, ushort version) =>
                {
                    Tuple<Vector3D, Vector3D> vec = (Tuple<Vector3D, Vector3D>)obj;

                    using (var memoryStream = new MemoryStream())
                    using (var binaryWriter = new BinaryWriter(memoryStream))
                    {
                        Write(binaryWriter, vec.Item1);
                        Write(binaryWriter, vec.Item2);
                        // Flushing pushes buffered bytes into the memory stream before ToArray
                        // copies it.
                        binaryWriter.Flush();

                        return memoryStream.ToArray();
                    }
                },
                this.triangle3D,
                0);
    }

    private static void Write(BinaryWriter binaryWriter, Vector3D vector3D)
    {
        binaryWriter.Write(vector3D.X);
        binaryWriter.Write(vector3D.Y);
        binaryWriter.Write(vector3D.Z);
    }
}
