/*
 * Switches a toggle's interactability and tints both its background graphic and its check graphic
 * with the matching active or inactive color.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleGreyOut : MonoBehaviour
{
    [SerializeField]
    private Color activeColor;

    [SerializeField]
    private Color inactiveColor;

    [SerializeField]
    private Toggle toggle;

    public void SetInteractable(bool interactable)
    {
        this.toggle.interactable = interactable;
        this.toggle.targetGraphic.color = interactable ? this.activeColor : this.inactiveColor;
        this.toggle.graphic.color = this.toggle.targetGraphic.color;
    }
}
