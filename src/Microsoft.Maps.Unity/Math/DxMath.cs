using System;

internal static class DxMath
{
    public const double DegreesToRadians = Math.PI / 180.0;
}
