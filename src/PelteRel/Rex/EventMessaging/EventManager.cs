using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

namespace PelteRel.Rex.EventMessaging {
    /// <summary>
    /// String-keyed event bus: each payload type has its own dictionary, so the same ID used with
    /// bool and int payloads gives two separate events.
    /// </summary>
    public class EventManager : MonoBehaviour
    {
        [Serializable]
        public class TypedEvent<T> : UnityEvent<T>
        {
        }

                                             // KEY = ID
        private Dictionary<string, UnityEvent> voidEventDictionary;           // String, UnityEvent
        private Dictionary<string, TypedEvent<bool>> boolEventDictionary;     // String, TypedEvent<bool>
        private Dictionary<string, TypedEvent<int>> intEventDictionary;       // String, TypedEvent<int>
        private Dictionary<string, TypedEvent<float>> floatEventDictionary;   // String, TypedEvent<float>
        private Dictionary<string, TypedEvent<string>> stringEventDictionary; // String, TypedEvent<string>
        private Dictionary<string, TypedEvent<string[]>> stringArrayEventDictionary;
        private Dictionary<string, TypedEvent<Vector2>> vector2EventDictionary;   // String, TypedEvent<Vector2>
        private Dictionary<string, TypedEvent<Vector3>> vector3EventDictionary;   // String, TypedEvent<Vector3>

        private static EventManager eventManager;

        /// <summary>
        /// Created on first use if none is found in the scene, and kept across scene loads.
        /// </summary>
        public static EventManager Instance
        {
            get
            {
                if (!eventManager)
                {
                    eventManager = FindObjectOfType(typeof(EventManager)) as EventManager;

                    if (!eventManager)
                    {
                        var managerObject = new GameObject("EventManager");
                        eventManager = managerObject.AddComponent<EventManager>();
                    }

                    // Init runs only when the cached reference was missing; dictionaries are
                    // created lazily because a scene-placed instance skips construction logic.
                    eventManager.Init();
                }
                // Called on every access, not only on creation, so a found instance is also made
                // persistent.
                DontDestroyOnLoad(eventManager.gameObject);
                return eventManager;
            }
        }

        private const string warningMessage = "No listeners on triggered eventID: ";

        /// <summary>
        /// Each dictionary is created only if absent, so calling Init again keeps existing
        /// listeners.
        /// </summary>
        private void Init()
        {
            if (voidEventDictionary == null)
            {
                voidEventDictionary = new Dictionary<string, UnityEvent>();
            }
            if (boolEventDictionary == null)
            {
                boolEventDictionary = new Dictionary<string, TypedEvent<bool>>();
            }
            if (intEventDictionary == null)
            {
                intEventDictionary = new Dictionary<string, TypedEvent<int>>();
            }
            if (floatEventDictionary == null)
            {
                floatEventDictionary = new Dictionary<string, TypedEvent<float>>();
            }
            if (stringEventDictionary == null)
            {
                stringEventDictionary = new Dictionary<string, TypedEvent<string>>();
            }
            if (stringArrayEventDictionary == null)
            {
                stringArrayEventDictionary = new Dictionary<string, TypedEvent<string[]>>();
            }
            if (vector2EventDictionary == null)
            {
                vector2EventDictionary = new Dictionary<string, TypedEvent<Vector2>>();
            }
            if (vector3EventDictionary == null)
            {
                vector3EventDictionary = new Dictionary<string, TypedEvent<Vector3>>();
            }
        }


        /// <summary>
        /// Adds a void listener to the event manager
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="listener">The listener</param>
        public static void StartListening(string eventID, UnityAction listener)
        {
            // The first listener for an ID creates its event; later ones are added to it, so
            // adding the same delegate twice makes it run twice.
            UnityEvent thisEvent = null;

            if (Instance.voidEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.AddListener(listener);
            }
            else
            {
                thisEvent = new UnityEvent();
                thisEvent.AddListener(listener);
                Instance.voidEventDictionary.Add(eventID, thisEvent);
            }
        }

        /// <summary>
        /// Adds a bool listener to the event manager
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="listener">The listener</param>
        public static void StartListening(string eventID, UnityAction<bool> listener)
        {
            TypedEvent<bool> thisEvent = null;

            if (Instance.boolEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.AddListener(listener);
            }
            else
            {
                thisEvent = new TypedEvent<bool>();
                thisEvent.AddListener(listener);
                Instance.boolEventDictionary.Add(eventID, thisEvent);
            }
        }

        /// <summary>
        /// Int methods carry their own names since an int argument could otherwise bind to the
        /// float overload.
        /// </summary>
        public static void StartListeningInt(string eventID, UnityAction<int> listener)
        {
            TypedEvent<int> thisEvent = null;

            if (Instance.intEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.AddListener(listener);
            }
            else
            {
                thisEvent = new TypedEvent<int>();
                thisEvent.AddListener(listener);
                Instance.intEventDictionary.Add(eventID, thisEvent);
            }
        }

        /// <summary>
        /// Adds a float listener to the event manager
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="listener">The listener</param>
        public static void StartListening(string eventID, UnityAction<float> listener)
        {
            TypedEvent<float> thisEvent = null;

            if (Instance.floatEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.AddListener(listener);
            }
            else
            {
                thisEvent = new TypedEvent<float>();
                thisEvent.AddListener(listener);
                Instance.floatEventDictionary.Add(eventID, thisEvent);
            }
        }

        /// <summary>
        /// Adds a string listener to the event manager
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="listener">The listener</param>
        public static void StartListening(string eventID, UnityAction<string> listener)
        {
            TypedEvent<string> thisEvent = null;

            if (Instance.stringEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.AddListener(listener);
            }
            else
            {
                thisEvent = new TypedEvent<string>();
                thisEvent.AddListener(listener);
                Instance.stringEventDictionary.Add(eventID, thisEvent);
            }
        }

        public static void StartListening(string eventID, UnityAction<string[]> listener)
        {
            TypedEvent<string[]> thisEvent = null;

            if (Instance.stringArrayEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.AddListener(listener);
            }
            else
            {
                thisEvent = new TypedEvent<string[]>();
                thisEvent.AddListener(listener);
                Instance.stringArrayEventDictionary.Add(eventID, thisEvent);
            }
        }

        /// <summary>
        /// Adds a Vector2 listener to the event manager
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="listener">The listener</param>
        public static void StartListeningVec2(string eventID, UnityAction<Vector2> listener)
        {
            TypedEvent<Vector2> thisEvent = null;

            if (Instance.vector2EventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.AddListener(listener);
            }
            else
            {
                thisEvent = new TypedEvent<Vector2>();
                thisEvent.AddListener(listener);
                Instance.vector2EventDictionary.Add(eventID, thisEvent);
            }
        }

        /// <summary>
        /// Adds a Vector3 listener to the event manager
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="listener">The listener</param>
        public static void StartListeningVec3(string eventID, UnityAction<Vector3> listener)
        {
            TypedEvent<Vector3> thisEvent = null;

            if (Instance.vector3EventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.AddListener(listener);
            }
            else
            {
                thisEvent = new TypedEvent<Vector3>();
                thisEvent.AddListener(listener);
                Instance.vector3EventDictionary.Add(eventID, thisEvent);
            }
        }

        /// <summary>
        /// Removes a void listener from the event manager
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="listener">The listener</param>
        public static void StopListening(string eventID, UnityAction listener)
        {
            // When no manager exists yet there is nothing to remove, and reading Instance would
            // create one, for example while the app shuts down.
            if (eventManager == null) return;

            UnityEvent thisEvent = null;

            if (Instance.voidEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                // The event stays in the dictionary even with no listeners left, so later triggers
                // invoke it silently instead of warning.
                thisEvent.RemoveListener(listener);
            }
        }

        /// <summary>
        /// Removes a bool listener from the event manager
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="listener">The listener</param>
        public static void StopListening(string eventID, UnityAction<bool> listener)
        {
            if (eventManager == null) return;

            TypedEvent<bool> thisEvent = null;

            if (Instance.boolEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.RemoveListener(listener);
            }
        }

        public static void StopListeningInt(string eventID, UnityAction<int> listener)
        {
            if (eventManager == null) return;

            TypedEvent<int> thisEvent = null;

            if (Instance.intEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.RemoveListener(listener);
            }
        }

        /// <summary>
        /// Removes a float listener from the event manager
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="listener">The listener</param>
        public static void StopListening(string eventID, UnityAction<float> listener)
        {
            if (eventManager == null) return;

            TypedEvent<float> thisEvent = null;

            if (Instance.floatEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.RemoveListener(listener);
            }
        }

        /// <summary>
        /// Removes a string listener from the event manager
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="listener">The listener</param>
        public static void StopListening(string eventID, UnityAction<string> listener)
        {
            if (eventManager == null) return;

            TypedEvent<string> thisEvent = null;

            if (Instance.stringEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.RemoveListener(listener);
            }
        }

        public static void StopListening(string eventID, UnityAction<string[]> listener)
        {
            if (eventManager == null) return;

            TypedEvent<string[]> thisEvent = null;

            if (Instance.stringArrayEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.RemoveListener(listener);
            }
        }

        /// <summary>
        /// Removes a Vector2 listener from the event manager
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="listener">The listener</param>
        public static void StopListeningVec2(string eventID, UnityAction<Vector2> listener)
        {
            if (eventManager == null) return;

            TypedEvent<Vector2> thisEvent = null;

            if (Instance.vector2EventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.RemoveListener(listener);
            }
        }

        /// <summary>
        /// Removes a Vector3 listener from the event manager
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="listener">The listener</param>
        public static void StopListeningVec3(string eventID, UnityAction<Vector3> listener)
        {
            if (eventManager == null) return;

            TypedEvent<Vector3> thisEvent = null;

            if (Instance.vector3EventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.RemoveListener(listener);
            }
        }

        /// <summary>
        /// Uses an EventID to trigger an event with no value
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        public static void TriggerEvent(string eventID)
        {
            UnityEvent thisEvent = null;

            if (Instance.voidEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.Invoke();
            }
            else
            {
                Debug.LogWarning(warningMessage + eventID + " value: <void>");
            }
        }

        /// <summary>
        /// Uses an EventID to trigger an event with a boolean value
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="value">The value</param>
        public static void TriggerEvent(string eventID, bool value)
        {
            TypedEvent<bool> thisEvent = null;

            if (Instance.boolEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.Invoke(value);
            }
            else
            {
                Debug.LogWarning(warningMessage + eventID + " value: <" + value.GetType() + "> " + value);
            }
        }

        public static void TriggerEventInt(string eventID, int value)
        {
            TypedEvent<int> thisEvent = null;

            if (Instance.intEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.Invoke(value);
            }
            else
            {
                Debug.LogWarning(warningMessage + eventID + " value: <" + value.GetType() + "> " + value);
            }
        }

        /// <summary>
        /// Uses an EventID to trigger an event with a float value
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="value">The value</param>
        public static void TriggerEvent(string eventID, float value)
        {
            TypedEvent<float> thisEvent = null;

            if (Instance.floatEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.Invoke(value);
            }
            else
            {
                Debug.LogWarning(warningMessage + eventID + " value: <" + value.GetType() + "> " + value);
            }
        }

        /// <summary>
        /// Uses an EventID to trigger an event with a string value
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="value">The value</param>
        public static void TriggerEvent(string eventID, string value)
        {
            TypedEvent<string> thisEvent = null;

            if (Instance.stringEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.Invoke(value);
            }
            else
            {
                Debug.LogWarning(warningMessage + eventID + " value: <" + value?.GetType() + "> " + value);
            }
        }

        public static void TriggerEvent(string eventID, string[] value)
        {
            TypedEvent<string[]> thisEvent = null;

            if (Instance.stringArrayEventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.Invoke(value);
            }
            else
            {
                // For an array this logs the type name, not the contents.
                Debug.LogWarning(warningMessage + eventID + " value: <" + value?.GetType() + "> " + value);
            }
        }

        /// <summary>
        /// Uses an EventID to trigger an event with a Vector2 value
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="value">The value</param>
        public static void TriggerEvent(string eventID, Vector2 value)
        {
            TypedEvent<Vector2> thisEvent = null;

            if (Instance.vector2EventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.Invoke(value);
            }
            else
            {
                Debug.LogWarning(warningMessage + eventID + " value: <" + value.GetType() + "> " + value);
            }
        }

        /// <summary>
        /// Uses an EventID to trigger an event with a Vector3 value
        /// </summary>
        /// <param name="eventID">EventID, use enum.GetEventID extension or EventUtility.CreateEventID</param>
        /// <param name="value">The value</param>
        public static void TriggerEvent(string eventID, Vector3 value)
        {
            TypedEvent<Vector3> thisEvent = null;

            if (Instance.vector3EventDictionary.TryGetValue(eventID, out thisEvent))
            {
                thisEvent.Invoke(value);
            }
            else
            {
                Debug.LogWarning(warningMessage + eventID + " value: <" + value.GetType() + "> " + value);
            }
        }
    }
}
