using System;

/// <summary>
/// The runtime checks a code generator may leave out of a member. It has no effect at run time.
/// </summary>
internal enum HintKind
{
    NullChecks = 1,
    ArrayBoundsChecks = 2,
    Required = 3,
    ThreadSafe = 4
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
internal sealed class MinimumLevelAttribute : Attribute
{
    public MinimumLevelAttribute(HintKind kind, object value)
    {
    }
}
