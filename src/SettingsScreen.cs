using UnityEngine;
using TMPro;
using PelteRel.Rex.EventMessaging;
using PelteRel.Rex.Localization;

/// <summary>
/// Controlls some general things for the Settings Screen
/// </summary>
public class SettingsScreen : MonoBehaviour
{
    [Header("UI Texts")]
    [SerializeField]
    private TextMeshProUGUI versionNumber;
    private string initVersionNumber;

    [SerializeField]
    private TextMeshProUGUI cacheSize;
    private string initCacheSize;

    private ToggleGreyOut demoModelsToggleGreyOut;
    private bool loadingActive;

    /// <summary>
    /// Version text is filled once; cache size is recomputed on each opening because it changes.
    /// </summary>
    private void Start()
    {
        SetVersionNumber();
        GetComponent<CanvasController>().OnCanvasEnabled += OnCanvasEnabled;
        // Subscribed after every Awake, so the label's LocalizationText sets the new template first.
        Localization.Instance.OnLocalizationChanged += OnLocalizationChanged;
    }

    private void OnDestroy()
    {
        Localization.Instance.OnLocalizationChanged -= OnLocalizationChanged;
    }

    private void OnLocalizationChanged()
    {
        initCacheSize = null;
        UpdateCacheSize();
    }

    private void OnCanvasEnabled(bool isEnabled)
    {
        if (isEnabled)
        { 
            UpdateCacheSize();
        }
    }

    public void OnClearCacheClick()
    {
        // Every cache counted in UpdateCacheSize is cleared here, so the shown total can fall to
        // its floor.
        WebApiConnection.RexApi.ProjectFileCache.ClearCache();
        WebApiConnection.RexApi.JsonFileCache.ClearCache();
        ProjectListLoader.Instance.ProjectListCache.ClearCache();
        UIQRHistoryLoader.Instance.QRHistoryCache.ClearCache();
        UpdateCacheSize();
    }

    private void UpdateCacheSize()
    {
        if (initCacheSize == null)
        {
            // The first text, and the first after a language change, is kept as a template so
            // %SIZE% can be replaced again on later updates.
            initCacheSize = cacheSize.text;
        }

        float totalCacheSize =
            WebApiConnection.RexApi.ProjectFileCache.TotalCachedFileSizeMB +
            WebApiConnection.RexApi.JsonFileCache.TotalCachedFileSizeMB +
            ProjectListLoader.Instance.ProjectListCache.TotalCachedFileSizeMB +
            UIQRHistoryLoader.Instance.QRHistoryCache.TotalCachedFileSizeMB;

        // Two decimals, for example 12.3456 MB shows as 12.35.
        cacheSize.text = initCacheSize.Replace("%SIZE%", totalCacheSize.ToString("F2"));
    }

    private void SetVersionNumber()
    {
        if (initVersionNumber == null)
        {
            initVersionNumber = versionNumber.text;
        }
        versionNumber.text = initVersionNumber.Replace(
            "%VERSION_NR%",
            BuildSettings.Instance.Version
        );
    }
}
