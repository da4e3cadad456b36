// Stand-in for the global Logs class of BarebonesLogger (Barebones Master Server Framework): only
// Logs.Error, which writes through UnityEngine.Debug.LogError. Declared in Barebones.Logging, the
// namespace that its callers import.
using UnityEngine;

namespace Barebones.Logging
{
    public static class Logs
    {
        public static void Error(object message)
        {
            Debug.LogError(message);
        }
    }
}
