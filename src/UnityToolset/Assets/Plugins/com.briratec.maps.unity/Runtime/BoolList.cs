using System.Collections.ObjectModel;

// The bool column read by SchemaStreamReader.ReadBoolArray.
internal sealed class BoolList : ReadOnlyCollection<bool>
{
    public BoolList(bool[] values) : base(values)
    {
    }
}
