// The host's driver: starts the app, turns commands into taps, keys and camera frames, and prints the screen.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using ImaginationOverflow.UniversalDeepLinking;
using Lean.Touch;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static class App
    {
        /// <summary>Starts the player on a platform and runs frames until the scenes are loaded.</summary>
        public static void Start(string platform = "linux", string deeplink = null)
        {
            Application.platform = platform == "android" ? RuntimePlatform.Android
                : platform == "ios" ? RuntimePlatform.IPhonePlayer : RuntimePlatform.LinuxPlayer;
            Scenes.Start();
            Engine.RunUntil(() => SceneLoader.Instance != null && SceneLoader.Instance.AllScenesLoaded, 10f);
            if (deeplink != null)
            {
                Execute("deeplink " + deeplink);
            }
        }

        /// <summary>Runs one command line; returns what it prints.</summary>
        public static string Execute(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return "";
            }
            string Arg(int i) => parts.Length > i ? parts[i] : throw new ArgumentException("missing argument: " + line);
            float Number(int i) => float.Parse(Arg(i), CultureInfo.InvariantCulture);
            var lastArg = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries).Length > 1 ? line.Trim().Split(' ', 2)[1] : null;
            string result = "";
            switch (parts[0])
            {
                case "click":
                    // By object name, or by the label a person reads on it (list entries share one name).
                    var button = Find<Button>(Arg(1), b => b.interactable) ?? Find<Button>(lastArg, b => b.interactable, true);
                    if (button == null) return "no clickable button " + lastArg + "\n";
                    button.onClick.Invoke();
                    break;
                case "type":
                    var input = Find<TMP_InputField>(Arg(1), i => i.interactable);
                    if (input == null) return "no input field " + Arg(1) + "\n";
                    input.text = parts.Length > 2 ? parts[2] : "";
                    break;
                case "toggle":
                    var toggle = Find<Toggle>(Arg(1), t => t.interactable);
                    if (toggle == null) return "no usable toggle " + Arg(1) + "\n";
                    toggle.isOn = Arg(2) == "on";
                    break;
                case "dropdown":
                    var dropdown = Find<TMP_Dropdown>(Arg(1), d => d.interactable);
                    if (dropdown == null) return "no dropdown " + Arg(1) + "\n";
                    dropdown.value = (int)Number(2);
                    break;
                case "slider":
                    var slider = Find<Slider>(Arg(1), s => s.interactable);
                    if (slider == null) return "no slider " + Arg(1) + "\n";
                    slider.value = Number(2);
                    break;
                case "key":
                    Input.PressKey(Arg(1) == "escape" ? KeyCode.Escape : Enum.Parse<KeyCode>(Arg(1), true));
                    break;
                case "tap":
                    Touch.Tap(new Vector2(Number(1), Number(2)));
                    break;
                case "drag":
                    var fingers = parts.Length > 2 ? Arg(2).Split(' ') : new string[0];
                    Touch.Drag(new Vector2(Number(1), float.Parse(fingers.Length > 0 ? fingers[0] : Arg(2), CultureInfo.InvariantCulture)),
                        fingers.Length > 1 ? int.Parse(fingers[1]) : 1);
                    break;
                case "pinch":
                    Touch.Pinch(Number(1));
                    break;
                case "orientation":
                    Input.deviceOrientation = Enum.Parse<DeviceOrientation>(Arg(1), true);
                    break;
                case "camera":
                    DeviceCamera.SetImage(lastArg == "none" ? null : lastArg);
                    break;
                case "deeplink":
                    DeepLinkManager.Instance.Activate(lastArg);
                    break;
                case "tracking":
                    ARDevice.Tracking = Arg(1) == "on";
                    break;
                case "wait":
                    Engine.RunFor(Number(1));
                    break;
                case "screen":
                    result = Describe();
                    break;
                default:
                    return "unknown command " + parts[0] + "\n";
            }
            Engine.RunFrames(2);
            return result;
        }

        /// <summary>The named UI element a finger could reach: active, usable and on a shown canvas.</summary>
        public static T Find<T>(string name, Func<T, bool> usable, bool byLabel = false) where T : Component
        {
            return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => (byLabel ? c.GetComponentInChildren<TextMeshProUGUI>()?.text : c.name) == name
                && usable(c) && IsShown(c.gameObject));
        }

        public static bool IsShown(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return false;
            }
            for (var t = go.transform; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>What a person would see: the shown canvases with their texts and controls, and the models.</summary>
        public static string Describe()
        {
            var text = new StringBuilder();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
                {
                    DescribeUI(root.transform, 0, text);
                }
            }
            text.AppendLine("models:");
            foreach (var container in UnityEngine.Object.FindObjectsOfType<FileTransformationContainer>())
            {
                var t = container.transform;
                text.AppendLine("  " + (container.RexReference ? container.RexReference.name : t.parent.name) + " at " + Format(t.position) + " rotation " + Format(t.eulerAngles) + " scale " + Format(t.lossyScale));
                foreach (var file in container.ProjectFileList)
                {
                    foreach (var mesh in file.GetComponentsInChildren<MeshFilter>())
                    {
                        var renderer = mesh.GetComponent<MeshRenderer>();
                        text.AppendLine("    " + mesh.name + (renderer.enabled ? "" : " (hidden)") + " colour " + Format(renderer.material.color));
                    }
                }
            }
            return text.ToString();
        }

        private static void DescribeUI(Transform t, int depth, StringBuilder text)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            var canvas = t.GetComponent<Canvas>();
            if (canvas != null)
            {
                if (!canvas.enabled)
                {
                    return;
                }
                text.Append(' ', depth * 2).AppendLine("== " + t.name);
                depth++;
            }
            string line = null;
            var label = t.GetComponentInChildren<TextMeshProUGUI>()?.text;
            if (t.GetComponent<Button>() is Button button)
            {
                line = "[" + (string.IsNullOrEmpty(label) ? t.name : label) + "]" + (button.interactable ? "" : " (disabled)") + " " + t.name;
            }
            else if (t.GetComponent<Toggle>() is Toggle toggle)
            {
                line = (toggle.isOn ? "[x] " : "[ ] ") + label + (toggle.interactable ? "" : " (disabled)") + " " + t.name;
            }
            else if (t.GetComponent<TMP_InputField>() is TMP_InputField input)
            {
                line = t.name + ": " + (input.text.Length > 0 ? (t.name.Contains("Password") ? new string('*', input.text.Length) : input.text) : label);
            }
            else if (t.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
            {
                line = t.name + ": " + string.Join(" | ", dropdown.options.Select((o, i) => i == dropdown.value ? "(" + o.text + ")" : o.text));
            }
            else if (t.GetComponent<Slider>() is Slider slider)
            {
                line = t.name + ": " + slider.value.ToString("0.00", CultureInfo.InvariantCulture);
            }
            else if (t.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI tmp && tmp.enabled && !string.IsNullOrEmpty(tmp.text))
            {
                line = tmp.text;
            }
            else if (t.GetComponent<Image>() is Image image && image.enabled
                && (t.GetComponent<ConnectionError>() || t.GetComponent<CapturePhotoFlash>() || t.GetComponent<QRScanline>()))
            {
                line = "* " + t.name;
            }
            else if (t.GetComponent<RawImage>() is RawImage modelImage && modelImage.enabled && t.GetComponent<ModelRenderingTransparencyChanged>())
            {
                line = "model image alpha " + modelImage.color.a.ToString("0.00", CultureInfo.InvariantCulture);
            }
            if (line != null)
            {
                text.Append(' ', depth * 2).AppendLine(line + (t.GetComponent<UIOrientationRotation>() ? " z angle " + t.eulerAngles.z.ToString("0.00", CultureInfo.InvariantCulture) : ""));
                if (!line.StartsWith("* "))
                {
                    return;
                }
            }
            foreach (Transform child in t)
            {
                DescribeUI(child, depth, text);
            }
        }

        private static string Format(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", v.x, v.y, v.z);

        private static string Format(Color c) => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00}, {3:0.00})", c.r, c.g, c.b, c.a);
    }
}
