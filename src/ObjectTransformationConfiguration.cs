using UnityEngine;

/// <summary>
/// Container for all values defining transformation behavior.
/// Sensitivity and threshold values can be modified to match a desired sensation.
/// Threshold Tuples that begin with "maximal" are used to limit reaction speed and extreme behavior.
/// </summary>
[CreateAssetMenu(fileName = "TransformationConfig", menuName = "PelteRel/ObjectTransformationConfiguration", order = 1)]
public class ObjectTransformationConfiguration : ScriptableObject
{
    /// <summary>
    /// Sensitivities scale the gesture input; thresholds are the input needed before a gesture
    /// takes effect.
    /// </summary>
    [Header("Selection")]

    public float deselectCooldownTime = 0.4f;
    
    [Header("Translation")]
    public float translationSensitivity = 1.5f;
    public float translationThreshold = 0.75f;
    /// <summary>
    /// Caps translation speed so fast swipes cannot throw the object too far.
    /// </summary>
    public float maximalTranslationPerSecond = 5f;
    
    [Header("Rotation")]
    public float rotationSensitivity = 0.3f;
    public float rotationThreshold = 0.15f;

    [Header("Scale")]
    public float scaleSensitivity = 0.2f;
    public float scaleThreshold = 0.015f;
}
