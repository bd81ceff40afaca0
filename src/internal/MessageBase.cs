// A message: a table of columns read by the generated Read methods or filled by the builders.
public abstract class MessageBase
{
    // Estimated in-memory size in bytes; callers add it to byte sizes.
    public abstract int ComputeSize();

    public int GetCount()
    {
        return ComputeSize();
    }
}
