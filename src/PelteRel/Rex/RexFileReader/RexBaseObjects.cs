using System.Collections.Generic;
using UnityEngine;

namespace PelteRel.Rex.RexFileReader
{
    /// <summary>
    ///     Abstract base class with one method to set the current text and its color.
    ///     You want to inherit from this class when you provide your own implemenation of a REX text object.
    /// </summary>
    public abstract class RexTextObject : MonoBehaviour
    {
        /// <summary>
        ///     Sets the text in the 3D scene.
        /// </summary>
        /// <param name="text">Text content</param>
        /// <param name="textColor">Current text color</param>
        /// <returns>True on success, otherwise false</returns>
        public abstract bool SetText(string text, Color textColor);
    }

    /// <summary>
    ///     Abstract base class with one method to set the current lines for the set and their color.
    ///     You want to inherit from this class when you provide your own line set implementation.
    /// </summary>
    public abstract class RexLineSetObject : MonoBehaviour
    {
        /// <summary>
        ///     Sets positions for the given line set and their color.
        /// </summary>
        /// <param name="pointPositions">Positions for the lines</param>
        /// <param name="lineColor">Current color for the lines</param>
        /// <returns>True on success, otherwise false</returns>
        public abstract bool SetPositions(List<Vector3> pointPositions, Color lineColor);
    }

    /// <summary>
    ///     Abstract base class with one method to set the current points for the point list and their colors.
    ///     You want to inherit from this class when you want to provide your own point list implementation.
    /// </summary>
    public abstract class RexPointListObject : MonoBehaviour
    {
        /// <summary>
        ///     Sets positions for the given point list and their respective colors.
        /// </summary>
        /// <param name="pointPositions">List of point positions</param>
        /// <param name="pointColors">List of colors for the respective position at the same index</param>
        /// <returns>True on success, otherwise false</returns>
        public abstract bool SetPoints(List<Vector3> pointPositions, List<Color> pointColors);
    }

    /// <summary>
    ///     Abstract base class with one method to set the current mesh data for the mesh.
    ///     You want to inherit from this class when you want to provide your own mesh implementation.
    /// </summary>
    public abstract class RexMeshObject : MonoBehaviour
    {
        /// <summary>
        ///     Adds mesh data to the given mesh object.
        /// </summary>
        /// <param name="mesh">A Unity mesh object</param>
        /// <param name="material">A material</param>
        /// <returns>True on success, otherwise false</returns>
        public abstract bool SetMeshData(Mesh mesh, Material material);
    }

    /// <summary>
    ///     Abstract base class with one method to set the current package data to retrieve game objects and materials.
    ///     You want to inherit from this class when you want to provide your own unity file and assetbundle implementations.
    /// </summary>
    public abstract class RexUnityPackageObject : MonoBehaviour
    {
        /// <summary>
        ///     Sets current unity package data.
        /// </summary>
        /// <param name="unityPackageData">Package as byte data</param>
        /// <returns>True on success, otherwise false</returns>
        public abstract bool SetPackageData(byte[] unityPackageData);
    }
}
