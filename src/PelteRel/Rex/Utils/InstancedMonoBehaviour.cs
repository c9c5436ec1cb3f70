using UnityEngine;

namespace PelteRel.Rex.Utils
{
    /// <summary>
    /// A MonoBehaviour with one reachable instance. Classes without an Awake that calls
    /// InitializeInstance are found in the loaded scenes on first use.
    /// </summary>
    public abstract class InstancedMonoBehaviour<T> : MonoBehaviour where T : InstancedMonoBehaviour<T>
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                }
                return instance;
            }
        }

        protected void InitializeInstance()
        {
            instance = (T)this;
        }

        protected void DestroyInstance()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
