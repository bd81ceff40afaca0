using System;

/// <summary>
/// A request to the map services failed.
/// </summary>
internal class RetrieverException : Exception
{
    public RetrieverException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
