/*
 * Four exception types with the same shape, each deriving directly from Exception and adding no
 * fields or behavior. Each offers parameterless, message, message-plus-inner and serialization
 * constructors, so the types differ only by name and can be caught separately.
 */
using System;

/// <summary>
/// Together with the protected serialization constructor, the Serializable attribute lets runtime
/// serialization rebuild an instance from stored data.
/// </summary>
[Serializable]
internal class ModelLoadException : Exception
{
    public ModelLoadException()
    {
    }

    public ModelLoadException(string message) : base(message)
    {
    }

    /// <summary>
    /// Keeps the wrapped failure as InnerException, so the original cause and its stack trace
    /// travel with this exception.
    /// </summary>
    public ModelLoadException(string message, Exception inner) :
        base(message, inner)
    {
    }

    /// <summary>
    /// Called only by serialization; it restores the message and other base Exception state from
    /// info.
    /// </summary>
    protected ModelLoadException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(
        info, context)
    {
    }
}

[Serializable]
internal class ModelFormatException : Exception
{
    public ModelFormatException()
    {
    }

    public ModelFormatException(string message) : base(message)
    {
    }

    public ModelFormatException(string message,
        Exception inner) : base(message, inner)
    {
    }

    protected ModelFormatException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(
        info, context)
    {
    }
}

[Serializable]
internal class ModelDataException : Exception
{
    public ModelDataException()
    {
    }

    public ModelDataException(string message) : base(message)
    {
    }

    public ModelDataException(string message, Exception inner) :
        base(message, inner)
    {
    }

    protected ModelDataException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(
        info, context)
    {
    }
}

[Serializable]
internal class ModelStateException : Exception
{
    public ModelStateException()
    {
    }

    public ModelStateException(string message) : base(message)
    {
    }

    public ModelStateException(string message, Exception inner) :
        base(message, inner)
    {
    }

    protected ModelStateException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(
        info, context)
    {
    }
}
