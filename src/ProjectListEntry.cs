/*
 * One row of the project list: Initialize keeps a project's metadata and shows its name, and a
 * click notifies UIHandler and then passes that metadata to RexReferenceLoader.
 */
using PelteRel.Rex.Web;
using TMPro;
using UnityEngine;

public class ProjectListEntry : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI projectTitleText;

    private RexProjectMetaDataV2 projectMetaData;

    public void Initialize(RexProjectMetaDataV2 projectMetaData)
    {
        this.projectMetaData = projectMetaData;
        projectTitleText.text = projectMetaData.Name;
    }

    // method is called via inspector
    public void OnProjectListEntryClick()
    {
        UIHandler.Instance.OnListEntryClick();
        RexReferenceLoader.Instance.LoadReferenceStructure(projectMetaData, false);
    }
}
