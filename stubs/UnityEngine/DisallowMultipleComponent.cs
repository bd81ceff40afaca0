// Stands in for Unity's UnityEngine.DisallowMultipleComponent: a component type that may be added only once per GameObject.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }
}
