using System;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Native method import for the x64 library.
/// </summary>
[GeneratedCode("NativeMethods", "1.0.0.0")]
internal class NativeMethodsX64
{
    private const string LibraryName = "MicrosoftGeospatialDecompressionNativex64.dll";
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "BASIS_Transcode", ExactSpelling = true)]
    internal static extern int BASIS_Transcode(nint basisData, int size, int targetTexture, nint data, ref int transcodedSize);
}
