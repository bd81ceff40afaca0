// Union tags: the 1-based position of the child in the schema's union table, 0 = none.

// "MaybeLandmark" union.
internal enum Direction : byte
{
    LandmarkInfo = 1,
}

// "MaybeVenue" union.
internal enum Format : byte
{
    VenueInfo = 1,
}
