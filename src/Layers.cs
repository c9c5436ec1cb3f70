/*
 * Holds layer names as constants and can check that each one exists in the project's layer
 * settings.
 */
using System.Reflection;
using UnityEngine;

public static class Layers
{
    public const string Default = "Default";
    public const string TransparentFX = "TransparentFX";
    public const string IgnoreRaycast = "Ignore Raycast";
    public const string Water = "Water";
    public const string UI = "UI";
    public const string ModelRendering = "ModelRendering";
    public const string Planes = "Planes";
    public const string Models = "Models";

    public static void Validate()
    {
        const BindingFlags publicStatic = BindingFlags.Public | BindingFlags.Static;
        // To reflection, const fields are public static fields, so every name above is checked;
        // NameToLayer returns -1 for an unknown name.
        foreach (var layer in typeof(Layers).GetFields(publicStatic))
        {
            var layerName = layer.GetValue(null) as string;
            if (LayerMask.NameToLayer(layerName) < 0)
            {
                Debug.LogError("Layer \"" + layerName + "\" does not exist");
            }
        }
    }
}
