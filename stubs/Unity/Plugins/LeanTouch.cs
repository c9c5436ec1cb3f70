// Stands in for the Lean Touch plug-in: the host sets the fingers on the screen; they are updated at the start of each frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Lean.Touch
{
    public class LeanFinger
    {
        public int Index { get; internal set; }
        public float Age { get; internal set; }
        public Vector2 StartScreenPosition { get; internal set; }
        public Vector2 LastScreenPosition { get; internal set; }
        public Vector2 ScreenPosition { get; internal set; }
        public bool IsOverGui { get; internal set; }
        public bool StartedOverGui { get; internal set; }
        public Vector2 ScreenDelta => ScreenPosition - LastScreenPosition;
    }

    public class LeanTouch : MonoBehaviour
    {
        private static readonly List<LeanFinger> fingers = new List<LeanFinger>();
        private static Vector2[] positions = new Vector2[0];
        private static bool[] overGui;

        public static event Action<LeanFinger> OnFingerDown;
        public static event Action<LeanFinger> OnFingerUp;

        static LeanTouch()
        {
            Engine.FrameStarted += UpdateFingers;
            Engine.Resetting += () =>
            {
                fingers.Clear();
                positions = new Vector2[0];
                overGui = null;
                OnFingerDown = null;
                OnFingerUp = null;
            };
        }

        /// <summary>
        /// Host hook: the fingers touching the screen from the next frame on, until set again
        /// (none lifts all). Finger i continues finger i of the previous frame.
        /// </summary>
        public static void SimulateFingers(params Vector2[] screenPositions) => SimulateFingers(screenPositions, null);

        public static void SimulateFingers(Vector2[] screenPositions, bool[] isOverGui)
        {
            positions = screenPositions ?? new Vector2[0];
            overGui = isOverGui;
        }

        public static List<LeanFinger> GetFingers(bool ignoreIfStartedOverGui = false, bool ignoreIfOverGui = false) =>
            fingers.FindAll(f => !(ignoreIfStartedOverGui && f.StartedOverGui) && !(ignoreIfOverGui && f.IsOverGui));

        private static void UpdateFingers()
        {
            float delta = Time.unscaledDeltaTime;
            Vector2[] current = positions;
            bool[] gui = overGui;

            for (int i = fingers.Count - 1; i >= current.Length; i--)
            {
                var finger = fingers[i];
                fingers.RemoveAt(i);
                finger.Age += delta;
                finger.LastScreenPosition = finger.ScreenPosition;
                OnFingerUp?.Invoke(finger);
            }

            for (int i = 0; i < current.Length; i++)
            {
                bool isOverGui = gui != null && i < gui.Length && gui[i];
                if (i < fingers.Count)
                {
                    var finger = fingers[i];
                    finger.LastScreenPosition = finger.ScreenPosition;
                    finger.ScreenPosition = current[i];
                    finger.IsOverGui = isOverGui;
                    finger.Age += delta;
                    continue;
                }

                var down = new LeanFinger
                {
                    Index = i, StartScreenPosition = current[i], LastScreenPosition = current[i],
                    ScreenPosition = current[i], IsOverGui = isOverGui, StartedOverGui = isOverGui
                };
                fingers.Add(down);
                OnFingerDown?.Invoke(down);
            }
        }
    }

    public static class LeanGesture
    {
        public static Vector2 GetScreenDelta() => GetScreenDelta(LeanTouch.GetFingers());

        public static Vector2 GetScreenDelta(List<LeanFinger> fingers)
        {
            if (fingers.Count == 0) return Vector2.zero;
            var sum = Vector2.zero;
            foreach (var finger in fingers) sum += finger.ScreenDelta;
            return sum / fingers.Count;
        }

        /// <summary>The screen delta at the stand-in's reference density (scaling factor 1).</summary>
        public static Vector2 GetScaledDelta() => GetScreenDelta();

        public static float GetPinchRatio(float wheelSensitivity = 0f) => GetPinchRatio(LeanTouch.GetFingers(), wheelSensitivity);

        /// <summary>Last over current average distance of the fingers from their centre: below 1 when they spread.</summary>
        public static float GetPinchRatio(List<LeanFinger> fingers, float wheelSensitivity = 0f)
        {
            // wheelSensitivity is ignored, so the mouse wheel never changes the ratio here, unlike
            // Lean Touch, which uses it to turn the wheel into a pinch.
            if (fingers.Count < 2) return 1f;
            var center = Vector2.zero;
            var lastCenter = Vector2.zero;
            foreach (var finger in fingers)
            {
                center += finger.ScreenPosition;
                lastCenter += finger.LastScreenPosition;
            }
            center /= fingers.Count;
            lastCenter /= fingers.Count;

            float distance = 0f, lastDistance = 0f;
            foreach (var finger in fingers)
            {
                distance += (finger.ScreenPosition - center).magnitude;
                lastDistance += (finger.LastScreenPosition - lastCenter).magnitude;
            }
            return distance > 0f && lastDistance > 0f ? lastDistance / distance : 1f;
        }
    }

    [Serializable]
    public class LeanFingerEvent : UnityEvent<LeanFinger>
    {
    }

    public class LeanSelectable : MonoBehaviour
    {
        internal static readonly List<LeanSelectable> selected = new List<LeanSelectable>();

        static LeanSelectable() => Engine.Resetting += selected.Clear;

        public LeanFingerEvent OnSelect = new LeanFingerEvent();
        public UnityEvent OnDeselect = new UnityEvent();

        public bool IsSelected { get; private set; }

        internal void Select(LeanFinger finger)
        {
            IsSelected = true;
            selected.Add(this);
            OnSelect.Invoke(finger);
        }

        internal void Deselect()
        {
            IsSelected = false;
            selected.Remove(this);
            OnDeselect.Invoke();
        }
    }

    public class LeanSelect : MonoBehaviour
    {
        /// <summary>
        /// Casts the finger's ray from Camera.main against the enabled box colliders; the nearest hit
        /// selects the LeanSelectable in its parents, and others are deselected. No hit deselects all.
        /// </summary>
        public void SelectScreenPosition(LeanFinger finger)
        {
            LeanSelectable target = null;
            var camera = Camera.main;
            if (camera != null)
            {
                var ray = camera.ScreenPointToRay(finger.ScreenPosition);
                float nearest = float.PositiveInfinity;
                Collider nearestCollider = null;
                foreach (var collider in FindObjectsOfType<BoxCollider>())
                {
                    if (collider.enabled && collider.Raycast(ray, out var hit, nearest) && hit.distance < nearest)
                    {
                        nearest = hit.distance;
                        nearestCollider = collider;
                    }
                }
                if (nearestCollider != null) target = nearestCollider.GetComponentInParent<LeanSelectable>();
            }

            LeanSelectable.selected.RemoveAll(s => s == null);
            foreach (var selectable in LeanSelectable.selected.ToArray())
            {
                if (selectable != target) selectable.Deselect();
            }
            if (target != null && !target.IsSelected) target.Select(finger);
        }

        public void DeselectAll()
        {
            LeanSelectable.selected.RemoveAll(s => s == null);
            foreach (var selectable in LeanSelectable.selected.ToArray()) selectable.Deselect();
        }
    }
}
