// Stand-in for Highlighting System's HighlightingBase and HighlightingRenderer (Deep Dream Games,
// Asset Store): no rendering; LoadPreset keeps the preset's name.
namespace HighlightingSystem
{
    public class HighlightingBase : UnityEngine.MonoBehaviour
    {
    }

    public class HighlightingRenderer : HighlightingBase
    {
        public string presetName { get; private set; }

        public bool LoadPreset(string name)
        {
            presetName = name;
            return true;
        }
    }
}
