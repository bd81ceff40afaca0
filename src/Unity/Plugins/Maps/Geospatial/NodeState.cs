/// <summary>
/// The 2-bit state of a coverage quadtree node. The writer (QuadTreeNode) and the reader (QuadtreeNode) name
/// the same states differently: a complete node is full, a split node is unread until it is parsed.
/// </summary>
internal enum NodeState : byte
{
    Empty = 0,
    Full = 1,
    Complete = Full,
    Partial = 2,
    Unread = 3,
    Split = Unread,
}
