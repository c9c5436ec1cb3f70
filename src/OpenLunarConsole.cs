/*
 * Opens the Lunar in-app console whenever the gesture callback fires, ignoring the finger.
 */
using UnityEngine;

public class OpenLunarConsole : MonoBehaviour
{
    public void OnGesture(Lean.Touch.LeanFinger finger)
    {
        LunarConsolePlugin.LunarConsole.Show();
    }
}
