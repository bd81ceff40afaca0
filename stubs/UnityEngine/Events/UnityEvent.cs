// Stands in for Unity's UnityEngine.Events.UnityEvent<T0>: an event with one argument that listeners subscribe to.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0>
    {
    }
}
