// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic (Unity UI package): no rendering, the
// color is kept (white at first, as in Unity).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
