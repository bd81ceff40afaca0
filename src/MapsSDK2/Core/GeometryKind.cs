// Union tags: the 1-based position of the child in the schema's union table, 0 = none.

// "Geometry" union.
public enum GeometryKind : byte
{
    None = 0,
    Point = 1,
    Line = 2,
    Polygon = 3,
    PositionOverride = 4,
    Extrusion = 5,
    AnchoredExtrusion = 6,
    Building = 7,
}

// "MaybeElevations" union.
public enum Severity : byte
{
    None = 0,
    Elevations = 1,
}
