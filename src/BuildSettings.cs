/*
 * Holds build-wide settings on one scene component: the build variant, the backend server choice,
 * a version string and a set of debug flags. The debug flags are exposed only through read-only
 * properties, and each of these also requires isDebugBuild, which is set only in Awake. Awake
 * forces both the variant and the server to Production. As a result, logging is switched off, the
 * log console object is destroyed and every debug property reports false.
 */
using LunarConsolePlugin;
using PelteRel.Rex.Utils;
using UnityEngine;

public class BuildSettings : InstancedMonoBehaviour<BuildSettings>
{
    [HideInInspector]
    public static bool autoSelectScenesToBuild = true;

    [HideInInspector]
    public int bundleVersion = -1;

    [HideInInspector]
    public string buildVersion;

    [Header("Build Settings (Production overrides server setting)")]
    [SerializeField]
    private BuildVariant buildType;

    [SerializeField]
    private RexServer server;
    
    [Header("Log Console")]
    [DebugOnly]
    [SerializeField, HideInInspector]
    private LunarConsole lunarConsole;

    [Header("Debug Flags")]
    [DebugOnly]
    [SerializeField, HideInInspector]
    private bool debugCoordinateSystems;

    [DebugOnly]
    [SerializeField, HideInInspector]
    private bool qrCodeDebugs;

    [DebugOnly]
    [SerializeField, HideInInspector]
    private bool debugFileTransformPivot;
    
    [DebugOnly]
    [SerializeField, HideInInspector]
    private bool devUserAutoLogin;

    [DebugOnly]
    [SerializeField, HideInInspector]
    private bool alwaysShowPlanes;
    /// <summary>
    /// Stays false until Awake runs, so each debug property below reports false before then.
    /// </summary>
    private bool isDebugBuild;

    public bool DisplayQRCodeDebugs => qrCodeDebugs && isDebugBuild;

    public bool DisplayFileTransformPivot => debugFileTransformPivot && isDebugBuild;

    public bool DisplayDebugCoordinateSystem => debugCoordinateSystems && isDebugBuild;
    
    public bool DevUserAutoLogin => devUserAutoLogin && isDebugBuild;

    public bool AlwaysShowPlanes => alwaysShowPlanes && isDebugBuild;

    public const string MainScene = "MainScene";
    public const string UIScene = "UIScene";
    public const string NoARScene = "NoARScene";
    public const string ArCoreScene = "ARCoreScene";
    public const string ArCoreCheckerScene = "ARCoreChecker";
    public const string ArKitScene = "ARKitScene";
    public const string ArKitCheckerScene = "ARKitChecker";

    public BuildVariant BuildType => buildType;

    public RexServer ServerType
    {
        get { return server; }
    }

    public string Server
    {
        get
        {
            // A Production build ignores the server field; otherwise a Development build with the
            // Staging server gives "rex-staging", and any value outside the three cases falls back
            // to "rex".
            if (buildType == BuildVariant.Production)
            {
                return "rex";
            }

            switch (server)
            {
                case RexServer.Development:
                    return "rex-dev";
                case RexServer.Staging:
                    return "rex-staging";
                case RexServer.Production:
                default:
                    return "rex";
            }
        }
    }

    public string Version { get; private set; }

    public enum BuildVariant
    {
        Development,

        Production
    }

    public enum RexServer
    {
        Development,

        Staging,

        Production
    }
    
    private void Awake()
    {
        InitializeInstance();
        
        Layers.Validate();

        // Built before the overrides below; buildVersion "1.4" with bundleVersion 7 gives "1.4.7",
        // and the default -1 gives "1.4.-1".
        Version = buildVersion + "." + bundleVersion;
        
        // These assignments replace the inspector values at runtime, so the Production branch
        // below is the one taken.
        buildType = BuildVariant.Production;
        server = RexServer.Production;

        if (buildType == BuildVariant.Production)
        {
            Debug.unityLogger.logEnabled = false;
            // lunarConsole must be assigned in the inspector, since both branches dereference it.
            Destroy(lunarConsole.gameObject);
            isDebugBuild = false;
        }
        else
        {
            Debug.Log("~~~ WARNING: DEVELOPMENT BUILD! LOGGING ENABLED! ~~~");
            lunarConsole.gameObject.SetActive(true);
            isDebugBuild = true;
        }
    }

    
    /// <summary>
    /// Runs in the editor when inspector values change, keeping the serialized server at Production
    /// and the coordinate-system flag off whenever the Production variant is selected.
    /// </summary>
    private void OnValidate()
    {
        if(buildType == BuildVariant.Production)
        {
            server = RexServer.Production;
            debugCoordinateSystems = false;
        }
    }
}
