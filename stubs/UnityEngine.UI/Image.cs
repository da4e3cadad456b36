// Stand-in for UnityEngine.UI.Image (Unity UI package): keeps its sprite and fill amount (clamped
// to 0..1 as in Unity).
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        float _fillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }
    }
}
