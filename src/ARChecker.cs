using System.Collections;
using GoogleARCore;
using UnityEngine;
using UnityEngine.XR.iOS;

/// <summary>
/// Lives in the checker scene: decides once which AR support the device has and tells the scene
/// loader through OnLoadARScene which AR scene to load.
/// </summary>
public class ARChecker : MonoBehaviour
{
    public delegate void OnLoadARSceneDelegate(RexARSupportMode mode);

    public event OnLoadARSceneDelegate OnLoadARScene;

    /// <summary>
    /// Unknown until a checker has decided; kept after the checker scene is unloaded.
    /// </summary>
    public static RexARSupportMode ARMode { get; private set; } = RexARSupportMode.Unknown;

    private void Awake()
    {
        SceneLoader.Instance.SubscribeToARChecker(this);
    }

    private IEnumerator Start()
    {
        RexARSupportMode mode = RexARSupportMode.NoARSupport;

        if (Application.platform == RuntimePlatform.Android)
        {
            // Only an installed ARCore counts; any other availability falls back to the no-AR scene.
            AsyncTask<ApkAvailabilityStatus> availability = Session.CheckApkAvailability();
            while (!availability.IsComplete)
            {
                yield return null;
            }

            if (availability.Result == ApkAvailabilityStatus.SupportedInstalled)
            {
                mode = RexARSupportMode.ARCoreSupported;
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer &&
                 UnityARSessionNativeInterface.IsARKitWorldTrackingSessionSupported())
        {
            mode = RexARSupportMode.ARKitSupported;
        }

        ARMode = mode;
        Debug.Log("AR support mode: " + mode);
        OnLoadARScene?.Invoke(mode);
    }
}
