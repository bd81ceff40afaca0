// Name roles of PlaceDirectory: "MapDisplay" and "ShieldDisplay1".."ShieldDisplay6".
internal enum RelationTypeKey
{
    Default,
    Variant1,
    Variant2,
    Variant3,
    Variant4,
    Variant5,
    Variant6,
}
