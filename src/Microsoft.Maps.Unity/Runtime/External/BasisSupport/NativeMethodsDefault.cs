using System;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Native method import for the Android library
/// </summary>
[GeneratedCode("NativeMethods", "1.0.0.0")]
internal class NativeMethodsDefault
{
    private const string LibraryName = "MicrosoftGeospatialDecompressionNative";
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "BASIS_Transcode", ExactSpelling = true)]
    internal static extern int BASIS_Transcode(nint basisData, int size, int targetTexture, nint data, ref int transcodedSize);
}
