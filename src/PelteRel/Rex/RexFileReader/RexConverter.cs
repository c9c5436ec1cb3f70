using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelteRel.Rex.Utils;
using UnityEngine;

namespace PelteRel.Rex.RexFileReader
{
    /// <summary>The scene objects of one converted Rex file.</summary>
    public class LoadedObjects
    {
        /// <summary>One inactive object per mesh, not yet parented.</summary>
        public List<GameObject> AllGameObjects { get; } = new List<GameObject>();

        /// <summary>Bounds of all meshes in the objects' local space (Unity axes).</summary>
        public Bounds Bounds { get; set; }
    }

    /// <summary>
    /// Converts Rex file bytes into scene objects. The file is read off the main thread and the
    /// objects are built in a coroutine, so the callback always comes on a later frame. Needs one
    /// instance in a loaded scene.
    /// </summary>
    public class RexConverter : InstancedMonoBehaviour<RexConverter>
    {
        private void Awake()
        {
            InitializeInstance();
        }

        private void OnDestroy()
        {
            DestroyInstance();
        }

        /// <summary>Calls back with (true, objects) or, for bad data, (false, null).</summary>
        public void ConvertFromRex(byte[] data, Action<bool, LoadedObjects> onConverted)
        {
            StartCoroutine(Convert(data, onConverted));
        }

        /// <summary>Stops every pending conversion; none of them calls back or builds anything.</summary>
        public void CancelAllConversions()
        {
            StopAllCoroutines();
        }

        private IEnumerator Convert(byte[] data, Action<bool, LoadedObjects> onConverted)
        {
            Task<List<RexFileParser.MeshData>> parsing = Task.Run(() => RexFileParser.Parse(data));
            do
            {
                yield return null;
            }
            while (!parsing.IsCompleted);

            List<RexFileParser.MeshData> meshes = parsing.IsCompletedSuccessfully ? parsing.Result : null;
            LoadedObjects loaded = meshes == null ? null : Build(meshes);
            onConverted?.Invoke(loaded != null, loaded);
        }

        private static LoadedObjects Build(List<RexFileParser.MeshData> meshes)
        {
            var loaded = new LoadedObjects();
            try
            {
                Vector3 min = Vector3.one * float.PositiveInfinity, max = -min;
                foreach (RexFileParser.MeshData data in meshes)
                {
                    var meshObject = new GameObject(string.IsNullOrEmpty(data.Name) ? "Mesh" : data.Name);
                    meshObject.SetActive(false);
                    loaded.AllGameObjects.Add(meshObject);

                    var mesh = new Mesh { name = meshObject.name, vertices = data.Vertices, triangles = data.Triangles };
                    if (data.Normals != null)
                    {
                        mesh.normals = data.Normals;
                    }
                    else
                    {
                        mesh.RecalculateNormals();
                    }

                    var material = new Material(Shader.Find("Standard")) { name = meshObject.name, color = data.Color };
                    if (!meshObject.AddComponent<RexUnityMeshObject>().SetMeshData(mesh, material))
                    {
                        throw new InvalidOperationException("mesh data not accepted for " + meshObject.name);
                    }

                    foreach (Vector3 vertex in data.Vertices)
                    {
                        min = Vector3.Min(min, vertex);
                        max = Vector3.Max(max, vertex);
                    }
                }

                // Meshes without vertices add nothing; if none has any, the bounds stay empty.
                if (min.x <= max.x)
                {
                    loaded.Bounds = new Bounds((min + max) * 0.5f, max - min);
                }

                return loaded;
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to build Rex objects: " + e.Message);
                foreach (GameObject built in loaded.AllGameObjects)
                {
                    Destroy(built);
                }

                return null;
            }
        }
    }
}
