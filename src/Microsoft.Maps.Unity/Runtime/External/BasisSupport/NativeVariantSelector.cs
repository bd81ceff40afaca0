using System;

/// <summary>
/// Picks the native transcoder library for the platform and the load option.
/// </summary>
internal static class NativeVariantSelector
{
    /// <summary>
    /// The compact option is the statically linked library (iOS); Windows takes the x86 or x64 DLL;
    /// other platforms the plain shared library.
    /// </summary>
    internal static NativeVariant Select(ChunkOptions nativeLoadOption)
    {
        if (nativeLoadOption == ChunkOptions.Compact)
        {
            return NativeVariant.IOS;
        }
        if (OperatingSystem.IsWindows())
        {
            return Environment.Is64BitProcess ? NativeVariant.WIN_X64 : NativeVariant.WIN_X86;
        }
        return NativeVariant.ANDROID;
    }
}
