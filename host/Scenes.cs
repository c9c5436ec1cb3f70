// The host's scenes: what Unity would load from MainScene, UIScene, the checker and the AR scenes.
using System.Collections.Generic;
using GoogleARCore;
using ImaginationOverflow.UniversalDeepLinking;
using Lean.Touch;
using LunarConsolePlugin;
using PelteRel.Rex.RexFileReader;
using PelteRel.Rex.Web;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.Build;

namespace Host
{
    public static class Scenes
    {
        public static readonly string[] LayerTable =
            { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "ModelRendering", "Planes", "Models" };

        /// <summary>Registers the scenes and loads MainScene, as the player does at start.</summary>
        public static void Start()
        {
            LayerMask.SetLayerNames(LayerTable);
            SceneManager.RegisterScene(BuildSettings.UIScene, BuildUIScene);
            SceneManager.RegisterScene(BuildSettings.ArCoreCheckerScene, BuildCheckerScene);
            SceneManager.RegisterScene(BuildSettings.ArCoreScene, () => BuildARScene(true));
            SceneManager.RegisterScene(BuildSettings.NoARScene, () => BuildARScene(false));
            SceneManager.RegisterScene(BuildSettings.MainScene, BuildMainScene);
            SceneManager.LoadScene(BuildSettings.MainScene);
        }

        private static void BuildMainScene()
        {
            var settingsRoot = Root("BuildSettings");
            var settings = settingsRoot.AddComponent<BuildSettings>();
            settings.buildVersion = "1.0";
            settings.bundleVersion = 1;
            var console = Root("LunarConsole").AddComponent<LunarConsole>();
            Set(settings, "lunarConsole", console);
            // Lean Touch gesture with a LeanFinger: lifting four fingers opens the console, as long as its object lives.
            var openConsole = console.gameObject.AddComponent<OpenLunarConsole>();
            LeanTouch.OnFingerUp += finger => { if (openConsole && LeanTouch.GetFingers().Count == 3) openConsole.OnGesture(finger); };

            var roots = new List<GameObject> { settingsRoot, console.gameObject };
            foreach (var (name, type) in new[] {
                ("ExecuteOnMainThread", typeof(ExecuteOnMainThread)), ("WebApiConnection", typeof(WebApiConnection)),
                ("DeeplinkListener", typeof(UnityDeeplinkListener)), ("RexConverter", typeof(RexConverter)),
                ("DeviceOrientationListener", typeof(DeviceOrientationListener)), ("SceneLoader", typeof(SceneLoader)) })
            {
                var root = Root(name);
                root.AddComponent(type);
                roots.Add(root);
            }
            Activate(roots);
        }

        private static void BuildCheckerScene()
        {
            var root = Root("ARChecker");
            root.AddComponent<ARChecker>();
            root.SetActive(true);
        }

        #region UIScene
        private static void BuildUIScene()
        {
            var handlerRoot = Root("UIHandler");
            var handler = handlerRoot.AddComponent<UIHandler>();
            var canvasRoot = Root("MainCanvas");
            canvasRoot.AddComponent<CanvasController>();
            canvasRoot.AddComponent<CanvasScaler>();
            canvasRoot.AddComponent<UIMainCanvas>();
            Set(handler, "mainCanvasController", canvasRoot.GetComponent<CanvasController>());
            var toast = BuildToast(canvasRoot);

            BuildARViewerUI(canvasRoot, handler);
            BuildSidebar(canvasRoot, handler);
            BuildFirstTimeOverlay(canvasRoot);
            toast.transform.SetAsLastSibling();
            Activate(new List<GameObject> { canvasRoot, handlerRoot });
        }

        private static GameObject BuildToast(GameObject canvasRoot)
        {
            var toastCanvas = Canvas(canvasRoot, "Toast");
            var toast = toastCanvas.gameObject.AddComponent<Toast>();
            var panel = Add<Image>(toastCanvas.gameObject, "ToastPanel");
            Set(toast, "panelBackground", panel);
            Set(toast, "toastText", Add<TextMeshProUGUI>(panel.gameObject, "ToastText"));
            Set(toast, "backgroundMessage", new Color(0.2f, 0.2f, 0.2f, 0.9f));
            Set(toast, "backgroundError", new Color(0.8f, 0.1f, 0.1f, 0.9f));
            return toastCanvas.gameObject;
        }

        private static void BuildARViewerUI(GameObject canvasRoot, UIHandler handler)
        {
            var arUI = Canvas(canvasRoot, "ARViewerUI");
            var uiARViewer = arUI.gameObject.AddComponent<UIARViewer>();

            var connection = Add<ConnectionError>(arUI.gameObject, "ConnectionIndicator");
            Set(connection, "overlay", arUI);
            Add<QRScanline>(arUI.gameObject, "QRScanline");

            var noAR = Canvas(arUI.gameObject, "NoARBanner");
            noAR.gameObject.AddComponent<ARNotSupportedBanner>();
            Text(noAR.gameObject, "NoARText", "NoARBanner", "NoARSupport");

            var planeHelp = Canvas(arUI.gameObject, "DetectPlaneHelp");
            Set(planeHelp.gameObject.AddComponent<UIDetectPlaneHelpAnimation>(), "animator", planeHelp.gameObject.AddComponent<Animator>());
            Text(planeHelp.gameObject, "MoveDeviceText", "DetectPlaneHelp", "MoveDevice");

            var noPlane = Canvas(arUI.gameObject, "NoPlaneFoundPrompt");
            var prompt = noPlane.gameObject.AddComponent<UINoPlaneFoundPrompt>();
            Text(noPlane.gameObject, "PromptText", "QRScanNoPlanePrompt", "PromptText");
            Button(noPlane.gameObject, "ButtonWait", prompt.OnButtonWait, "QRScanNoPlanePrompt", "ButtonWait");
            Button(noPlane.gameObject, "ButtonPlaceWithoutAnchor", prompt.OnButtonPlace, "QRScanNoPlanePrompt", "ButtonPlace");

            var progress = Canvas(arUI.gameObject, "DownloadProgress");
            Set(progress.gameObject.AddComponent<DownloadProgressIndicator>(), "progressImage", Add<Image>(progress.gameObject, "ProgressImage"));
            var loading = Canvas(arUI.gameObject, "LoadingIndicator");
            Add<LoadingIndicatorWobble>(loading.gameObject, "LoadingIcon");

            var photo = Canvas(arUI.gameObject, "PhotoButton");
            photo.gameObject.AddComponent<DisableCanvasDuringPhoto>();
            Button(photo.gameObject, "ButtonPhoto", handler.OnButtonPhotoClick).gameObject.AddComponent<UIOrientationRotation>();

            // Hidden during a photo through a frame canvas: re-enabling the frame restores the toolbox's own state.
            var photoFrame = Canvas(arUI.gameObject, "PhotoHidden");
            photoFrame.gameObject.AddComponent<DisableCanvasDuringPhoto>();
            var toolbox = Canvas(photoFrame.gameObject, "Toolbox");
            var uiToolbox = toolbox.gameObject.AddComponent<UIToolbox>();
            var scale = Button(toolbox.gameObject, "ButtonScaleMode", handler.OnButtonToggleScaleModeClick);
            var layers = Button(toolbox.gameObject, "ButtonModels", uiToolbox.OnModelsPerRefenrenceClick);
            var place = Button(toolbox.gameObject, "ButtonPlace", handler.OnButtonPlaceClick);
            Button(toolbox.gameObject, "ButtonResetPlacement", handler.OnResetPlacementClicked).gameObject.AddComponent<UIReplaceButtonEnabler>();
            var save = Canvas(toolbox.gameObject, "SaveTransform");
            Button(save.gameObject, "ButtonSaveTransform", save.gameObject.AddComponent<UISaveFileTransform>().OnSaveFileTransformationClicked);
            var models = Canvas(toolbox.gameObject, "ModelsPerReference");
            var list = Scroll(models.gameObject, "ModelsList", out _).gameObject.AddComponent<UIModelsPerReferenceList>();
            Set(list, "modelPerReferencePrefab", ModelEntryPrefab());
            Set(list, "modelsPerReferenceButton", layers);
            Set(uiToolbox, "perReferenceModelCanvas", models);
            Set(uiToolbox, "scaleModeButtonImage", scale.GetComponent<Image>());
            Set(uiToolbox, "realScaleImage", new Sprite { name = "RealScale" });
            Set(uiToolbox, "freeScaleImage", new Sprite { name = "FreeScale" });
            Set(uiToolbox, "toolboxBackground", toolbox.gameObject.AddComponent<Image>());
            Set(uiToolbox, "buttonScale", scale.GetComponent<RectTransform>());
            Set(uiToolbox, "buttonLayers", layers.GetComponent<RectTransform>());
            Set(uiToolbox, "buttonPlacement", place.GetComponent<RectTransform>());

            var transparency = Canvas(arUI.gameObject, "Transparency");
            var uiTransparency = transparency.gameObject.AddComponent<UITransparency>();
            Button(transparency.gameObject, "ButtonTransparency", uiTransparency.ToggleSlider);
            var sliderCanvas = Canvas(transparency.gameObject, "TransparencySlider");
            var slider = Add<Slider>(sliderCanvas.gameObject, "SliderTransparency");
            slider.onValueChanged.AddListener(uiTransparency.OnTransparencyChanged);
            Set(uiTransparency, "canvasControllerSlider", sliderCanvas);
            Set(uiTransparency, "transparencySlider", slider);

            Set(uiARViewer, "progressIndicatorCanvas", progress);
            Set(uiARViewer, "loadingIndicatorCanvas", loading);
            Set(uiARViewer, "photoButtonCanvas", photo);
            Set(uiARViewer, "toolboxCanvas", toolbox);
            Add<Image>(arUI.gameObject, "PhotoFlash").gameObject.AddComponent<CapturePhotoFlash>();
        }

        private static void BuildSidebar(GameObject canvasRoot, UIHandler handler)
        {
            // Closed whenever the photo button shows, so not hidden for a photo (re-enabling would open it).
            var sidebar = Canvas(canvasRoot, "Sidebar");
            var uiSidebar = sidebar.gameObject.AddComponent<UIMenuSidebar>();
            var menuButton = Canvas(canvasRoot, "MenuButton");
            menuButton.gameObject.AddComponent<DisableCanvasDuringPhoto>();
            Button(menuButton.gameObject, "ButtonMenu", uiSidebar.OnToggleSidebar).gameObject.AddComponent<UIOrientationRotation>();
            sidebar.transform.SetAsLastSibling();

            var mainMenu = Canvas(sidebar.gameObject, "MainMenu");
            var subMenus = Canvas(sidebar.gameObject, "SubMenus");
            Set(uiSidebar, "mainMenu", mainMenu);
            Set(uiSidebar, "subMenus", subMenus);
            Text(mainMenu.gameObject, "TitleMainMenu", "MainMenu", "TitleMainMenu");

            UISubMenuItem SubMenu(string name, string titleKey, string buttonKey)
            {
                var item = Canvas(subMenus.gameObject, name, false).gameObject.AddComponent<UISubMenuItem>();
                item.gameObject.SetActive(false);
                var title = item.GetComponent<PelteRel.Rex.Localization.LocalizationText>();
                title.localizationCategory = "SubMenuTitles";
                title.localizationText = titleKey;
                title.optionalTextField = Add<TextMeshProUGUI>(item.gameObject, "Title");
                Button(mainMenu.gameObject, "Button" + name, () => uiSidebar.OnSubMenuButtonClicked(item), "MainMenu", buttonKey);
                Button(item.gameObject, "ButtonBack", uiSidebar.OnBackToMainMenuClicked);
                return item;
            }

            BuildProjectList(SubMenu("Projects", "ProjectList", "ButtonProjects").gameObject);
            BuildHistory(SubMenu("RexTagHistory", "RexTagHistory", "ButtonRexTagHistory").gameObject);
            Button(mainMenu.gameObject, "ButtonScanTag", () => { uiSidebar.OnScanREXTagClicked(); handler.OnScanQRClick(); }, "MainMenu", "ButtonScanTag");
            Button(mainMenu.gameObject, "ButtonResetPlacementMenu", () => { uiSidebar.OnResetPlacementClicked(); handler.OnResetPlacementClicked(); }, "MainMenu", "ButtonResetPlacement")
                .gameObject.AddComponent<UIReplaceButtonEnabler>();
            BuildSettingsMenu(SubMenu("Settings", "Settings", "ButtonSettings").gameObject);
            var help = SubMenu("Help", "Help", "ButtonHelp").gameObject;
            foreach (var key in new[] { "LabelHowItWorks", "TextScanTag", "LabelGestures", "TextSelect", "TextMove", "TextRotate", "TextScale", "TextUpDown" })
            {
                Text(help, key, "HelpScreen", key);
            }
        }

        private static void BuildProjectList(GameObject menu)
        {
            var scroll = Scroll(menu, "ProjectList", out var content);
            var loader = scroll.gameObject.AddComponent<ProjectListLoader>();
            var reload = Obj("DragToReload", scroll.gameObject).AddComponent<RectTransform>();
            Set(loader, "listContentContainer", content);
            Set(loader, "dragToReloadTransform", reload);
            Set(loader, "dragToReloadArrowImage", Add<Image>(reload.gameObject, "ReloadArrow"));

            var entry = GameObject.CreatePrefab("ProjectListEntry");
            var listEntry = entry.AddComponent<ProjectListEntry>();
            var entryButton = Button(entry, "ButtonOpenProject", listEntry.OnProjectListEntryClick);
            Set(listEntry, "projectTitleText", entryButton.GetComponentInChildren<TextMeshProUGUI>(true));
            Set(loader, "projectListEntryPrefab", entry);

            var filterCanvas = Canvas(menu, "FilterPopup");
            var filter = filterCanvas.gameObject.AddComponent<FilterPopup>();
            var filterIcon = Button(menu, "ButtonFilter", filter.OnFilterButtonClicked).GetComponent<Image>();
            Set(filter, "toggleDemoModel", Toggle(filterCanvas.gameObject, "ToggleDemoModels", "SubMenuProjectListFilter", "FilterShowDemoModels"));
            var filterToggles = new List<Toggle>();
            foreach (var (key, mask) in new[] { ("FilterAll", RexSearchFilter.All), ("FilterOwned", RexSearchFilter.Owned),
                ("FilterReadShared", RexSearchFilter.ReadShared), ("FilterWriteShared", RexSearchFilter.WriteShared) })
            {
                var toggle = Toggle(filterCanvas.gameObject, "Toggle" + key, "SubMenuProjectListFilter", key);
                Set(toggle.gameObject.AddComponent<FilterOption>(), "rexSearchFilter", mask);
                filterToggles.Add(toggle);
            }
            Group(filterToggles);
            Set(filter, "toggles", filterToggles);
            Set(filter, "imageToChange", filterIcon);
            Set(filter, "iconFilterInactive", new Sprite { name = "FilterInactive" });
            Set(filter, "iconFilterActive", new Sprite { name = "FilterActive" });
            Button(filterCanvas.gameObject, "ButtonCloseFilter", filter.ClosePopup);

            var sortCanvas = Canvas(menu, "SortPopup");
            var sort = sortCanvas.gameObject.AddComponent<SortPopup>();
            var sortIcon = Button(menu, "ButtonSort", sort.OnSortButtonClicked).GetComponent<Image>();
            var fields = new List<Toggle>();
            foreach (var (key, field) in new[] { ("SortFieldName", RexSearchSortField.Name), ("SortFieldModified", RexSearchSortField.LastUpdated),
                ("SortFieldCreated", RexSearchSortField.Created) })
            {
                var toggle = Toggle(sortCanvas.gameObject, "Toggle" + key, "SubMenuProjectListSort", key);
                Set(toggle.gameObject.AddComponent<SortOption>(), "sortingOption", field);
                fields.Add(toggle);
            }
            var modes = new List<Toggle>();
            foreach (var (key, mode) in new[] { ("SortOrderAscending", RexSearchSortMode.Ascending), ("SortOrderDescending", RexSearchSortMode.Descending) })
            {
                var toggle = Toggle(sortCanvas.gameObject, "Toggle" + key, "SubMenuProjectListSort", key);
                Set(toggle.gameObject.AddComponent<SortOrder>(), "sortingOrder", mode);
                modes.Add(toggle);
            }
            Group(fields);
            Group(modes);
            Set(sort, "sortOptionToggles", fields);
            Set(sort, "sortModeToggles", modes);
            Set(sort, "imageToChange", sortIcon);
            foreach (var icon in new[] { "iconNameAscending", "iconNameDescending", "iconDateAscending", "iconDateDescending" })
            {
                Set(sort, icon, new Sprite { name = icon });
            }
            Button(sortCanvas.gameObject, "ButtonCloseSort", sort.ClosePopup);
            Set(loader, "filterPopup", filter);
            Set(loader, "sortPopup", sort);
        }

        /// <summary>A toggle group: turning one on turns the others off.</summary>
        private static void Group(List<Toggle> toggles)
        {
            var group = toggles[0].transform.parent.gameObject.AddComponent<ToggleGroup>();
            foreach (var toggle in toggles)
            {
                toggle.group = group;
            }
        }

        private static void BuildHistory(GameObject menu)
        {
            var loader = Obj("QRHistory", menu).AddComponent<UIQRHistoryLoader>();
            Scroll(menu, "HistoryList", out var content);
            var entry = GameObject.CreatePrefab("QRHistoryEntry");
            var historyEntry = entry.AddComponent<QRHistoryEntry>();
            var button = Button(entry, "ButtonOpenTag", historyEntry.OnHistoryEntryClick);
            Set(historyEntry, "title", button.GetComponentInChildren<TextMeshProUGUI>(true));
            Set(loader, "canvasController", menu.GetComponent<CanvasController>());
            Set(loader, "listContentContainer", content);
            Set(loader, "qrHistoryEntryPrefab", entry);
        }

        private static void BuildSettingsMenu(GameObject menu)
        {
            var settings = menu.AddComponent<SettingsScreen>();
            var login = menu.AddComponent<SettingsScreenLogin>();
            Text(menu, "LabelVersion", "SubMenuSettings", "LabelVersion");
            var version = Text(menu, "VersionNumber", null, null);
            version.text = "%VERSION_NR%";
            Set(settings, "versionNumber", version);
            var languages = Add<TMP_Dropdown>(menu, "LanguageDropdown").gameObject.AddComponent<LanguageDropdown>();
            languages.GetComponent<TMP_Dropdown>().onValueChanged.AddListener(languages.OnLanguageChanged);

            var loginCanvas = Canvas(menu, "Login");
            var user = Input(loginCanvas.gameObject, "InputUsername", "SubMenuSettings", "InputPlaceholderUsername");
            var password = Input(loginCanvas.gameObject, "InputPassword", "SubMenuSettings", "InputPlaceholderPassword");
            var loginButton = Button(loginCanvas.gameObject, "ButtonLogin", login.OnButtonLoginClick, "SubMenuSettings", "ButtonLoginWithRex");
            var checker = loginButton.gameObject.AddComponent<RexLoginButtonInteractableChecker>();
            Set(checker, "username", user);
            Set(checker, "password", password);
            Set(checker, "image", loginButton.GetComponent<Image>());
            Set(checker, "normalImageColor", Color.white);
            Set(checker, "text", loginButton.GetComponentInChildren<TextMeshProUGUI>(true));
            user.onValueChanged.AddListener(_ => checker.OnValueChanged());
            password.onValueChanged.AddListener(_ => checker.OnValueChanged());
            Button(loginCanvas.gameObject, "ButtonFacebook", login.OnButtonFacebookLoginClick, "SubMenuSettings", "ButtonLoginFacebook");
            Text(loginCanvas.gameObject, "LabelSignUp", "SubMenuSettings", "LabelSignUp");
            Button(loginCanvas.gameObject, "ButtonSignUp", loginCanvas.gameObject.AddComponent<OpenSignUpLinkInBrowser>().OnOpenBrowserLinkClicked,
                "SubMenuSettings", "ButtonSignUp");

            var logoutCanvas = Canvas(menu, "Logout");
            var userName = Text(logoutCanvas.gameObject, "LabelLoggedInAs", "SubMenuSettings", "LabelLoggedInAs");
            Button(logoutCanvas.gameObject, "ButtonLogout", login.OnButtonLogoutClick, "SubMenuSettings", "ButtonLogout");
            var overlay = Canvas(menu, "LoginInProgress", false);
            Set(login, "usernameInputField", user);
            Set(login, "passwordInputField", password);
            Set(login, "loginCanvas", loginCanvas);
            Set(login, "logoutCanvas", logoutCanvas);
            Set(login, "LabelUserName", userName);
            Set(login, "greyOutAndBlockOverlay", overlay);

            var cache = Button(menu, "ButtonDeleteCache", settings.OnClearCacheClick, "SubMenuSettings", "ButtonDeleteCache");
            Set(settings, "cacheSize", cache.GetComponentInChildren<TextMeshProUGUI>(true));
        }

        private static void BuildFirstTimeOverlay(GameObject canvasRoot)
        {
            var overlay = Canvas(canvasRoot, "FirstTimeOverlay");
            var firstTime = overlay.gameObject.AddComponent<OpenedFirstTimeCanvas>();
            foreach (var key in new[] { "WelcomeTo", "REX", "View", "Intro", "TitleScanTag", "ScanTag" })
            {
                Text(overlay.gameObject, key, "FirstTimeOverlay", key);
            }
            Button(overlay.gameObject, "ButtonLoadDemo", firstTime.OnLoadDemoModel, "FirstTimeOverlay", "ButtonLoadDemo");
            Button(overlay.gameObject, "ButtonFirstScanTag", firstTime.OnScanRexTag, "FirstTimeOverlay", "ButtonScanTag");
        }

        private static GameObject ModelEntryPrefab()
        {
            var entry = GameObject.CreatePrefab("ModelEntry");
            var toggle = entry.AddComponent<Toggle>();
            var modelEntry = entry.AddComponent<UIModelsPerReferenceEntry>();
            toggle.targetGraphic = entry.AddComponent<Image>();
            toggle.graphic = Add<Image>(entry, "Checkmark");
            Set(modelEntry, "modelName", Add<TextMeshProUGUI>(entry, "ModelName"));
            toggle.onValueChanged.AddListener(modelEntry.OnToggle);
            return entry;
        }
        #endregion

        #region AR scenes
        private static void BuildARScene(bool ar)
        {
            var roots = new List<GameObject>();
            GameObject NewRoot(string name)
            {
                var root = Root(name);
                roots.Add(root);
                return root;
            }

            NewRoot("ARViewer").AddComponent<ARViewer>();
            var device = NewRoot(ar ? "ARCore Device" : "NoAR Camera Rig");
            var mainCamera = Add<Camera>(device, "First Person Camera");
            mainCamera.tag = "MainCamera";
            if (ar)
            {
                // The phone is held pointing down at the floor.
                mainCamera.transform.rotation = Quaternion.Euler(45f, 0f, 0f);
            }
            var modelCamera = Add<Camera>(mainCamera.gameObject, "ModelCamera");
            modelCamera.gameObject.AddComponent<ModelCamera>();
            modelCamera.gameObject.AddComponent<CameraCullingMask>();
            modelCamera.targetTexture = new RenderTexture(Screen.width, Screen.height, 24);
            var backgroundCamera = Add<Camera>(mainCamera.gameObject, "BackgroundCamera");
            if (ar)
            {
                NewRoot("TrackingStateListener").AddComponent<TrackingStateListener>();
                var plane = NewRoot("PlaneVisualizer");
                plane.layer = LayerMask.NameToLayer("Planes");
                plane.AddComponent<TogglePlanesOnTrackingStateChange>();
            }

            var rootAnchor = NewRoot("RootAnchor");
            rootAnchor.AddComponent<DeleteAllChildrenOnARSceneExit>();

            var scanner = NewRoot("QRScanner");
            var scanController = scanner.AddComponent<QRScanController>();
            Set(scanner.AddComponent<QRImageProvider>(), "backGroundRenderCamera", backgroundCamera);
            scanner.AddComponent<QRScanner>();
            Set(scanController, "rootAnchorObject", rootAnchor);
            Set(scanController, "cullingMask", modelCamera.GetComponent<CameraCullingMask>());
            Set(scanController, "centerObjectPrefab", GameObject.CreatePrefab("CenterObject"));
            Set(scanController, "debugObjectPrefab", GameObject.CreatePrefab("DebugObject"));
            NewRoot("ScanSuccessSound").AddComponent<PlayScanSuccessSound>();

            var config = ScriptableObject.CreateInstance<ObjectTransformationConfiguration>();
            var leanSelect = NewRoot("LeanSelect").AddComponent<LeanSelect>();
            var transformation = NewRoot("ObjectTransformationController").AddComponent<ObjectTransformationController>();
            Set(transformation, "modelCamera", modelCamera);
            Set(transformation, "leanSelect", leanSelect);
            Set(transformation, "objectTransformationConfig", config);
            if (ar)
            {
                var placementRoot = NewRoot("ObjectPlacement");
                if (ARChecker.ARMode == RexARSupportMode.ARKitSupported)
                {
                    Set(placementRoot.AddComponent<ObjectPlacementARKit>(), "viewerCamera", mainCamera);
                    NewRoot("ARKitPlaneGenerator").AddComponent<RexARKitDetectedPlaneGenerator>();
                }
                else
                {
                    Set(placementRoot.AddComponent<ObjectPlacementARCore>(), "viewerCamera", mainCamera);
                }
                var placement = placementRoot.AddComponent<ObjectPlacementHandler>();
                Set(placement, "modelCamera", modelCamera);
                Set(placement, "objectTransformationConfig", config);
            }

            var loader = NewRoot("RexReferenceLoader").AddComponent<RexReferenceLoader>();
            Set(loader, "rootAnchorObject", rootAnchor);
            Set(loader, "qRScanController", scanController);
            var reference = GameObject.CreatePrefab("RexReference");
            reference.AddComponent<RexReferenceObject>();
            Set(loader, "referencePrefab", reference);
            var file = GameObject.CreatePrefab("RexProjectFile");
            file.AddComponent<RexProjectFileObject>();
            Set(loader, "projectFilePrefab", file);
            Set(loader, "fileTransformationContainerPrefab", ContainerPrefab());

            var modelCanvas = NewRoot("ModelRenderingCanvas");
            modelCanvas.AddComponent<Canvas>();
            var modelImage = Add<RawImage>(modelCanvas, "ModelImage");
            modelImage.texture = modelCamera.targetTexture;
            modelImage.gameObject.AddComponent<ModelRenderingTransparencyChanged>();
            var photo = NewRoot("CapturePhoto").AddComponent<CapturePhoto>();
            Set(photo, "modelCamera", modelCamera);
            Set(photo, "noUICamera", mainCamera);
            Set(photo, "photoMaterialPortrait", new Material((Shader)null));
            Set(photo, "photoMaterialLandscapeLeft", new Material((Shader)null));
            Set(photo, "photoMaterialLandscapeRight", new Material((Shader)null));
            Set(photo, "modelImage", modelImage);
            Activate(roots);
        }

        private static GameObject ContainerPrefab()
        {
            var container = GameObject.CreatePrefab("FileTransformationContainer");
            var fileContainer = container.AddComponent<FileTransformationContainer>();
            var selectable = container.AddComponent<LeanSelectable>();
            selectable.OnSelect.AddListener(fileContainer.OnFileTransformationContainerSelect);
            selectable.OnDeselect.AddListener(fileContainer.OnDeselect);
            Set(fileContainer, "freeScaleIndicator", Canvas(container, "FreeScaleIndicator", false));
            var selected = GameObject.CreatePrefab("SelectedIndicator");
            selected.AddComponent<MeshRenderer>();
            Set(fileContainer, "selectedIndicatorPrefab", selected);
            Set(fileContainer, "pivotIndicatorPrefab", GameObject.CreatePrefab("PivotIndicator"));
            foreach (var side in new[] { "bottom", "top", "left", "right", "front", "back" })
            {
                Set(fileContainer, side + "Collider", Add<BoxCollider>(container, side + "Collider"));
            }
            return container;
        }
        #endregion

        private static void Activate(List<GameObject> roots)
        {
            foreach (var root in roots)
            {
                root.SetActive(true);
            }
        }
    }
}
