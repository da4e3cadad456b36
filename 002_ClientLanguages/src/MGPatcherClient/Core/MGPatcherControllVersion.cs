using UnityEngine;

namespace MGPatcherClient.Core
{
    /// <summary>
    /// The patcher's version check: the version installed now.
    /// </summary>
    public class MGPatcherControllVersion : MonoBehaviour
    {
        public static MGPatcherControllVersion instance;

        public string CurrentVersion;

        private void Awake()
        {
            instance = this;
        }
    }
}
