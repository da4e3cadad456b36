using System;
using UnityEngine;

namespace MGPatcherClient.Core
{
    /// <summary>
    /// Downloads and applies patches; errors go to UIUpdater.MGError.
    /// </summary>
    public class MGPatcherUpdater : MonoBehaviour
    {
        public static MGPatcherUpdater instance;

        private void Awake()
        {
            instance = this;
        }

        public void StartUpdate()
        {
            throw new NotImplementedException();
        }
    }
}
