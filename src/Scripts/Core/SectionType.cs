// Section ids of the "geomodel" chunk container (ushort; 0xFFFF ends the file).
internal enum SectionType : ushort
{
    // Bounds: two Vector3D (48 bytes), the same id as FormatConstants.SectionBounds.
    Tuple_Vector3d_Vector3d = 0x0100,
    TileTree = 0x0A00,
    Metadata = 0x0A01,
}
