// The host's finger gestures: fingers set frame by frame through the Lean Touch stand-in.
using Lean.Touch;
using UnityEngine;

namespace Host
{
    public static class Touch
    {
        private const int Steps = 10;

        public static void Tap(Vector2 position)
        {
            LeanTouch.SimulateFingers(position);
            Engine.Frame();
            LeanTouch.SimulateFingers();
            Engine.Frame();
        }

        /// <summary>Fingers side by side at the screen centre move together by delta.</summary>
        public static void Drag(Vector2 delta, int fingerCount)
        {
            var start = new Vector2[fingerCount];
            for (int i = 0; i < fingerCount; i++)
            {
                start[i] = Center + new Vector2((i - (fingerCount - 1) / 2f) * 100f, 0f);
            }
            Move(step => { var p = (Vector2[])start.Clone(); for (int i = 0; i < p.Length; i++) p[i] += delta * step; return p; });
        }

        /// <summary>Two fingers spread (ratio above 1) or close around the screen centre.</summary>
        public static void Pinch(float ratio)
        {
            var half = new Vector2(150f, 0f);
            Move(step => { var d = half * Mathf.Lerp(1f, ratio, step); return new[] { Center - d, Center + d }; });
        }

        private static Vector2 Center => new Vector2(Screen.width, Screen.height) * 0.5f;

        private static void Move(System.Func<float, Vector2[]> positionsAt)
        {
            for (int s = 0; s <= Steps; s++)
            {
                if (Time.captureDeltaTime <= 0f) System.Threading.Thread.Sleep(33); // a device frame's time (30 a second): the app caps its speeds by Time.deltaTime
                LeanTouch.SimulateFingers(positionsAt((float)s / Steps));
                Engine.Frame();
            }
            LeanTouch.SimulateFingers();
            Engine.Frame();
        }
    }
}
