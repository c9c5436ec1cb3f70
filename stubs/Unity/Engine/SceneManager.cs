// Stand-in for Unity: UnityEngine.SceneManagement (scenes built by host-registered builders, additive async loads, unloads).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        public string name;
        public int handle;
        public bool loaded;
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded;
        public int handle => data?.handle ?? 0;
        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : Engine.Roots(data).ToArray();

        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public bool Equals(Scene other) => data == other.data;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<SceneData> loaded = new List<SceneData>();
        private static readonly List<KeyValuePair<AsyncOperation, Action>> pending = new List<KeyValuePair<AsyncOperation, Action>>();
        private static SceneData active, building;
        private static int nextHandle;

        internal static readonly SceneData DontDestroyOnLoadScene = new SceneData { name = "DontDestroyOnLoad", handle = -1, loaded = true };

        // Objects created while a builder runs belong to its scene, others to the active (first loaded) scene.
        internal static SceneData SceneForNewObjects => building ?? active;

        // The host registers how to build each scene by name (as the scene file would hold it).
        public static void RegisterScene(string name, Action build) => builders[name] = build;

        public static int sceneCount => loaded.Count;

        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);
        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(s => s.name == name));

        // Builds the scene right away (the host starts MainScene this way).
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (CheckRegistered(sceneName)) Build(sceneName, mode);
        }

        // Builds the scene at the start of a later frame; the operation is done after that.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!CheckRegistered(sceneName)) return null;
            var op = new AsyncOperation();
            pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => Build(sceneName, mode)));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            var op = new AsyncOperation();
            pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => Unload(scene.data)));
            return op;
        }

        private static bool CheckRegistered(string sceneName)
        {
            if (builders.ContainsKey(sceneName)) return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered");
            return false;
        }

        private static void Build(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in loaded.ToArray()) Unload(s);
            }
            var data = new SceneData { name = sceneName, handle = ++nextHandle, loaded = true };
            loaded.Add(data);
            if (active == null || mode == LoadSceneMode.Single) active = data;
            SceneData outer = building;
            building = data;
            try
            {
                builders[sceneName]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                building = outer;
            }
        }

        private static void Unload(SceneData data)
        {
            if (!data.loaded) return;
            foreach (GameObject root in Engine.Roots(data).ToArray()) Engine.DestroyNow(root);
            data.loaded = false;
            loaded.Remove(data);
            if (active == data) active = loaded.FirstOrDefault();
        }

        internal static void ProcessPending()
        {
            KeyValuePair<AsyncOperation, Action>[] ops = pending.ToArray();
            pending.Clear();
            foreach (var op in ops)
            {
                op.Value();
                op.Key.done = true;
            }
        }

        internal static void ResetAll()
        {
            builders.Clear();
            loaded.Clear();
            pending.Clear();
            active = building = null;
        }
    }
}
