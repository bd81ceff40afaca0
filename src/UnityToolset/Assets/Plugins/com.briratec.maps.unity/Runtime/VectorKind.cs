// How a list column of a message was encoded (set by SchemaStreamReader, tested by the views).
// Builders leave it at its default, so Encoded (per-row ranges) must be 0.
public enum VectorKind
{
    Encoded = 0,
    Empty = 1,
    OnePerRow = 2,
    SingleRange = 3,
}
