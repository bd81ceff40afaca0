using System.IO;

namespace Microsoft.Geospatial
{
    /// <summary>
    /// A value that writes itself to and reads itself from a binary stream.
    /// </summary>
    public interface IBinarySerializable
    {
        void Write(BinaryWriter writer);

        void Read(BinaryReader reader);
    }
}
