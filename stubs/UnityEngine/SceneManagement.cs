// Stand-in for UnityEngine.SceneManagement (Unity engine). Scenes are built in code: the example registers a builder
// per build index and name with the extra member SceneManager.RegisterScene(int buildIndex, string name, Action build).
// LoadScene takes effect at the end of the current EngineLoop.Frame: the scene's objects (not DontDestroyOnLoad ones)
// are destroyed, the builder runs inside EngineLoop.Build, then activeSceneChanged fires.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        static Scene active = new Scene { buildIndex = -1 };
        static Scene? pending;

        public static event Action<Scene, Scene> activeSceneChanged;

        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            scenes[buildIndex] = (name, build);
        }

        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (!scenes.TryGetValue(sceneBuildIndex, out var s))
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been registered");
                return;
            }
            pending = new Scene { name = s.name, buildIndex = sceneBuildIndex };
        }

        public static void LoadScene(string sceneName)
        {
            foreach (var pair in scenes)
            {
                if (pair.Value.name == sceneName)
                {
                    LoadScene(pair.Key);
                    return;
                }
            }
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered");
        }

        internal static void ProcessPendingLoad()
        {
            if (pending == null)
            {
                return;
            }
            Scene next = pending.Value;
            pending = null;
            Scene previous = active;
            EngineLoop.UnloadScene();
            active = next;
            EngineLoop.Build(scenes[next.buildIndex].build);
            try
            {
                activeSceneChanged?.Invoke(previous, next);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void ResetState()
        {
            pending = null;
            active = new Scene { buildIndex = -1 };
        }
    }
}
