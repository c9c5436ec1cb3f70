/*
 * Drives a sidebar that holds a main menu and a panel of sub menus, each shown and hidden through
 * a CanvasController. Opening or closing the sidebar resets it to the main menu with the sub menus
 * hidden, and raises SidebarMenuIsEnabled. Choosing a sub menu hides the main menu and shows only
 * that item. Escape steps back one level, and ResetARScene closes the sidebar.
 */
using System.Collections.Generic;
using PelteRel.Rex.EventMessaging;
using static PelteRel.Rex.EventMessaging.EventDefinitions;
using UnityEngine;
using UnityEngine.Events;


public class UIMenuSidebar : MonoBehaviour
    {
        #region Fields And Properties

        [Header("Main Menu")]
        [SerializeField] 
        private CanvasController mainMenu = null;

        [Header("Sub Menus")] 
        [SerializeField] 
        private CanvasController subMenus = null;
        
        /// <summary>
        /// Taken from this same object in Awake.
        /// </summary>
        private CanvasController sidebarCanvasController;
        private List<UISubMenuItem> subMenuItems = new List<UISubMenuItem>();
        /// <summary>
        /// Stored so OnDestroy can remove the same delegate that Awake registered.
        /// </summary>
        private UnityAction onARSceneReset;
        #endregion

        
        #region Unity Callbacks

        private void Awake()
        {
            EventManager.StartListening(ARScreenEvents.ResetARScene.GetEventID(), onARSceneReset = () =>
            {
                SetSidebarEnabled(false);
            });
            
            sidebarCanvasController = GetComponent<CanvasController>();
            sidebarCanvasController.SetCanvasEnabled(false);

            // includeInactive finds hidden items too. Activating them lets each item's own Awake
            // fetch the components that SetEnabled needs later.
            subMenus.gameObject.GetComponentsInChildren(true, subMenuItems);
            foreach (UISubMenuItem subMenu in subMenuItems)
            {
                subMenu.gameObject.SetActive(true);
            }
            // After activation, visibility is handled through the canvases rather than the
            // GameObjects.
            ResetSubMenus(false);
        }

        private void OnDestroy()
        {
            EventManager.StopListening(ARScreenEvents.ResetARScene.GetEventID(), onARSceneReset);
        }
        
        
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Inside a sub menu, Escape goes back to the main menu. On the main menu it closes
                // the sidebar. With the sidebar closed it does nothing.
                if (sidebarCanvasController.IsCanvasEnabled && subMenus.IsCanvasEnabled)
                {
                    OnBackToMainMenuClicked();
                }
                else if (sidebarCanvasController.IsCanvasEnabled)
                {
                    SetSidebarEnabled(false);
                }
            }
        }
        #endregion


        #region Functionality

        private void ResetSubMenus(bool showMainMenu)
        {
            //Required for restoring all sub menus
            mainMenu.gameObject.SetActive(true);
            // The main menu follows showMainMenu, so opening the sidebar starts on it and closing
            // hides it; the sub menu panel is hidden in both cases.
            mainMenu.SetCanvasEnabled(showMainMenu);

            subMenus.gameObject.SetActive(true);
            subMenus.SetCanvasEnabled(false);
        }
        #endregion


        #region Public Functions
        
        public void OnToggleSidebar()
        {
            SetSidebarEnabled(!sidebarCanvasController.IsCanvasEnabled);
        }

        /// <summary>
        /// The sidebar canvas is set first, then the menus are reset to match, and only then is the
        /// event raised.
        /// </summary>
        private void SetSidebarEnabled(bool isEnabled)
        {
            sidebarCanvasController.SetCanvasEnabled(isEnabled);
            ResetSubMenus(isEnabled);
			
            EventManager.TriggerEvent(AppStatus.SidebarMenuIsEnabled.GetEventID(), isEnabled);
        }
        
        public void OnBackToMainMenuClicked()
        {
            subMenus.SetCanvasEnabled(false);
            mainMenu.SetCanvasEnabled(true);
        }

        public void OnScanREXTagClicked()
        {
            // Hides all three canvases without raising SidebarMenuIsEnabled, unlike
            // SetSidebarEnabled.
            sidebarCanvasController.SetCanvasEnabled(false);
            subMenus.SetCanvasEnabled(false);
            mainMenu.SetCanvasEnabled(false);
        }
        
        public void OnResetPlacementClicked()
        {
            sidebarCanvasController.SetCanvasEnabled(false);
            subMenus.SetCanvasEnabled(false);
            mainMenu.SetCanvasEnabled(false);
        }
        
        /// <summary>
        /// ShowSubMenu first stores each item's saved state. Showing the panel then restores every
        /// item to that state, which leaves only the chosen item visible.
        /// </summary>
        public void OnSubMenuButtonClicked(UISubMenuItem subMenu)
        {
            mainMenu.SetCanvasEnabled(false);
            ShowSubMenu(subMenu);
            subMenus.SetCanvasEnabled(true);
        }

        private void ShowSubMenu(UISubMenuItem menuToEnable)
        {
            foreach (UISubMenuItem menuItem in subMenuItems)
            {
                // Only the item equal to menuToEnable is shown; with null, none are.
                menuItem.SetEnabled(menuItem == menuToEnable);
            }
        }
        #endregion
    }
