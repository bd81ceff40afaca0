// Stands in for Unity's UnityEngine.Object: the base of everything Unity can reference.
namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }
}
