/*
 * Binds one list entry to a project file. Initialization shows the file's name, names the
 * GameObject after it and sets the toggle from the file's renderer state, and OnToggle writes the
 * toggle value back to that state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class UIModelsPerReferenceEntry : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI modelName;

    private Toggle toggle;
    private RexProjectFileObject rexProjectFile;

    private void Awake()
    {
        toggle = GetComponent<Toggle>();
    }

    public Toggle InitializeAndGetToggle(RexProjectFileObject rexProjectFile)
    {
        this.rexProjectFile = rexProjectFile;
        modelName.text = rexProjectFile.name;
        name = rexProjectFile.name;
        toggle.isOn = rexProjectFile.IsRendererEnabled;

        return toggle;
    }

    public void OnToggle(bool isOn)
    {
        rexProjectFile.IsRendererEnabled = isOn;
    }
}
