// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI package): `current` is the last enabled
// event system. No raycasting: IsPointerOverGameObject answers the extra public field
// pointerOverGameObject, which the example program sets while the pointer is over its UI.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public bool pointerOverGameObject;

        void OnEnable()
        {
            current = this;
        }

        void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }

        public bool IsPointerOverGameObject()
        {
            return pointerOverGameObject;
        }
    }
}
