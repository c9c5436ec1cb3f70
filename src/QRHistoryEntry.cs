/*
 * One QR history row: Initialize sets the shown name and keeps a content string, which a click
 * passes to RexReferenceLoader after notifying UIHandler.
 */
using TMPro;
using UnityEngine;

public class QRHistoryEntry : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI title;
    private string content;

    public void Initialize(string name, string content)
    {
        title.text = name;
        this.content = content;
    }

    // method is called via inspector
    public void OnHistoryEntryClick()
    {
        UIHandler.Instance.OnListEntryClick();
        RexReferenceLoader.Instance.LoadReferenceStructure(content, false);
    }
}
