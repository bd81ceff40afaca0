// Union tags: the 1-based position of the child in the schema's union table, 0 = none.

// "MaybeBestMapView" union.
internal enum Status : byte
{
    NoBestMapView = 1,
    BestMapView = 2,
}

// "Name" union.
internal enum Category : byte
{
    EntityName = 1,
    StreetName = 2,
    ShieldName = 3,
}
