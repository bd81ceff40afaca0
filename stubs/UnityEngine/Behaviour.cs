// Stands in for Unity's UnityEngine.Behaviour: a component that can be enabled; enabling or disabling it sends OnEnable/OnDisable.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    if (gameObject != null && gameObject.activeInHierarchy)
                    {
                        gameObject.Send(this, value ? "OnEnable" : "OnDisable");
                    }
                }
            }
        }
    }
}
