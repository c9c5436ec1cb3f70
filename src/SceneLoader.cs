/*
 * Loads the app's scenes on top of the main scene. Start loads the UI and AR checker scenes
 * additively, keeps the screen awake, and waits until the AR viewer and UI handler instances
 * exist. It then applies the saved or system language, raises AllScenesLoaded and sets the
 * matching flag. When a subscribed checker reports its mode, the matching AR or non-AR scene is
 * loaded, and the checker scene is unloaded afterwards.
 */
using PelteRel.Rex.EventMessaging;
using PelteRel.Rex.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : InstancedMonoBehaviour<SceneLoader>
{
    public const string arScene = "ARCoreScene";
    public const string arCheckerSceneName = "ARCoreChecker";

    public bool AllScenesLoaded { get; private set; } = false;

    private IEnumerator Start()
    {
        StartCoroutine(LoadMenuScene());
        StartCoroutine(LoadCheckerScene());

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        StartCoroutine(WaitForAllScenesLoaded());
        yield return null;
    }

    IEnumerator WaitForAllScenesLoaded()
    {
        // Polled once per frame until both instances exist, while the scene loads started in Start
        // run alongside this wait.
        while (ARViewer.Instance == null || UIHandler.Instance == null)
        {
            yield return null;
        }

        if (PlayerPrefs.HasKey("REXVIEW_SAVED_LANGUAGE"))
        {
            PelteRel.Rex.Localization.Localization.Instance.SetLocalization((SystemLanguage)PlayerPrefs.GetInt("REXVIEW_SAVED_LANGUAGE"));
        } else
        {
            PelteRel.Rex.Localization.Localization.Instance.UseSystemLanguage();
        }

        EventManager.TriggerEvent(EventDefinitions.AppStatus.AllScenesLoaded.GetEventID());
        // The flag is set only after the event, so handlers of AllScenesLoaded still read false
        // from it.
        AllScenesLoaded = true;
    }

    IEnumerator UnloadAllScenesButMain()
    {
        // Scenes are gathered first and unloaded afterwards, because unloading inside the loop
        // would shift sceneCount and the indices.
        List<Scene> scenesToUnload = new List<Scene>();
        // find all scenes other than the main scene
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            if (!scene.name.Equals("MainScene"))
            {
                scenesToUnload.Add(scene);
            }
        }

        foreach (Scene scene in scenesToUnload)
        {
            yield return SceneManager.UnloadSceneAsync(scene);
        }
    }

    public void SubscribeToARChecker(ARChecker checker)
    {
        checker.OnLoadARScene += new ARChecker.OnLoadARSceneDelegate((arSupportMode) =>
        {
            if (arSupportMode == RexARSupportMode.None)
            {
                Debug.LogError("No Scene to load for mode " + arSupportMode);
                return;
            }

            // Every mode other than None and NoARSupport loads the AR scene.
            if (arSupportMode == RexARSupportMode.NoARSupport)
            {
                StartCoroutine(LoadNoARScene());
            }
            else
            {
                StartCoroutine(LoadARScene());
            }
        });
    }

    private IEnumerator LoadMenuScene()
    {
        yield return SceneManager.LoadSceneAsync("UIScene", LoadSceneMode.Additive);
    }

    private IEnumerator LoadCheckerScene()
    {
        yield return SceneManager.LoadSceneAsync(arCheckerSceneName, LoadSceneMode.Additive);
    }

    private IEnumerator LoadARScene()
    {
        yield return SceneManager.LoadSceneAsync(arScene, LoadSceneMode.Additive);
        // The checker scene is unloaded only after the new scene has finished loading.
        SceneManager.UnloadSceneAsync(arCheckerSceneName);
    }

    private IEnumerator LoadNoARScene()
    {
        yield return SceneManager.LoadSceneAsync("NoARScene", LoadSceneMode.Additive);
        SceneManager.UnloadSceneAsync(arCheckerSceneName);
    }
}
