/*
 * Attaches a converted mesh and material to this object for drawing. It reuses the MeshFilter and
 * MeshRenderer already on the object and adds either one only when it is missing.
 */
using UnityEngine;

namespace PelteRel.Rex.RexFileReader
{
    /// <summary>Shows a converted Rex mesh through a MeshFilter and a MeshRenderer.</summary>
    public class RexUnityMeshObject : RexMeshObject
    {
        public override bool SetMeshData(Mesh mesh, Material material)
        {
            // A null mesh or material leaves any existing filter and renderer untouched and
            // reports false.
            if (mesh == null || material == null)
            {
                return false;
            }

            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                meshFilter = gameObject.AddComponent<MeshFilter>();
            }

            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }

            meshFilter.sharedMesh = mesh;
            meshRenderer.sharedMaterial = material;
            return true;
        }
    }
}
