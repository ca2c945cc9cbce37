// Stand-in for UnityEngine.SceneManagement: scenes are builders that a host registers by name; loading one
// destroys the current scene's objects (not DontDestroyOnLoad ones) and runs the builder.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded { get; internal set; }
        public bool IsValid() => name != null;
        public GameObject[] GetRootGameObjects() =>
            GameObject.s_all.Where(g => g.transform.parent == null && !g._dontDestroyOnLoad).ToArray();
        public static bool operator ==(Scene a, Scene b) => a.name == b.name;
        public static bool operator !=(Scene a, Scene b) => a.name != b.name;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        private static readonly List<(string name, Action build)> s_scenes = new List<(string, Action)>();
        private static Scene s_active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void RegisterScene(string name, Action build)
        {
            s_scenes.RemoveAll(s => s.name == name);
            s_scenes.Add((name, build));
        }

        public static Scene GetActiveScene() => s_active;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// Loads at once, within the call, unlike Unity, where LoadScene completes the load in the
        /// next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Activate(Find(sceneName), mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            int index = Find(sceneName);
            return index < 0 ? null : new AsyncOperation(() => Activate(index, mode));
        }

        private static int Find(string name)
        {
            int index = s_scenes.FindIndex(s => s.name == name);
            if (index < 0) Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
            return index;
        }

        private static void Activate(int index, LoadSceneMode mode)
        {
            if (index < 0) return;
            Scene old = s_active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in old.GetRootGameObjects()) Object.DestroyImmediate(go);
            }
            var scene = new Scene { name = s_scenes[index].name, buildIndex = index, isLoaded = true };
            if (mode == LoadSceneMode.Single) s_active = scene;
            s_scenes[index].build?.Invoke();
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}
