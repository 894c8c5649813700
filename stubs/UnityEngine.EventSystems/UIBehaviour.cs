// Stand-in for UnityEngine.EventSystems' UIBehaviour and PointerEventData.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Start() { }
    }

    public class PointerEventData { }
}
