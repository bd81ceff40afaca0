// Stands in for Unity's UnityEngine.GameObject: a named scene object.
namespace UnityEngine
{
    public class GameObject : Object
    {
        public GameObject()
        {
        }

        public GameObject(string name)
        {
            this.name = name;
        }
    }
}
