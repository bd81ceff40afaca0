/// <summary>
/// Kind of vector data set; the value is the service's data type id.
/// </summary>
internal enum DataKind
{
    Models,
    Terrain,
    TerrainSp,
    TerrainArm,
    Terrain25Sp,
    Terrain25Arm,
    Standard,
    Mobile,
}
