// Stand-in for UnityEngine.UI.Selectable and Slider (Unity UI package): the slider keeps its value.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
    }

    public class Slider : Selectable
    {
        public float value { get; set; }
    }
}
