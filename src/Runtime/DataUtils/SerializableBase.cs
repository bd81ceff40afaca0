/*
 * Contract for messages writable to a BinaryWriter or a raw Stream.
 */
using System.IO;

internal abstract class SerializableBase
{

    public abstract void SerializeTo(BinaryWriter writer);


    public abstract void WriteTo(Stream output);


}
