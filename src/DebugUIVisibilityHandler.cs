/*
 * Keeps this object active only in Development builds, and deactivates it in Start for any other
 * build type.
 */
using UnityEngine;


public class DebugUIVisibilityHandler : MonoBehaviour
    {
        #region Unity Callbacks

        private void Start()
        {
            gameObject.SetActive(BuildSettings.Instance.BuildType == BuildSettings.BuildVariant.Development);
        }
        #endregion
    }
