/*
 * Exception type for configuration errors, with the usual constructors: none, a message, a message
 * with an optional inner exception, and the serialization constructor.
 */
using System;

[Serializable]
internal class ConfigurationException : Exception
{
    public ConfigurationException()
    {
    }

    public ConfigurationException(string message)
        : base(message)
    {
    }

    public ConfigurationException(string message, Exception innerException = null)
        : base(message, innerException)
    {
    }

    protected ConfigurationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    {
    }
}
