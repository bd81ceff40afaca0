// Union tags: the 1-based position of the child in the schema's union table, 0 = none.

// "MaybeOutline" union.
internal enum Mode : byte
{
    OutlinePolygon = 1,
}

// "MaybeDisputant" union.
internal enum DisputantKind : byte
{
    DisputantInfo = 1,
}

// "EntityPropertyValue" union.
internal enum EntityPropertyValueKind : byte
{
    BinEntityPropertyValue = 1,
    StringEntityPropertyValue = 2,
}
