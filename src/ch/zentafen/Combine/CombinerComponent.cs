/*
 * Declares two option enums; each one's first member is zero, its default value.
 */
using UnityEngine;

namespace ch.zentafen.Combine
{
    public enum SplitMode
    {
        None,
        ByShader,
        ByMaterial
    }

    public enum UV2Mode
    {
        Generate,
        Keep
    }
}
