/*
 * Tags a sort toggle with the field that SortPopup applies when the toggle is switched on.
 */
using PelteRel.Rex.Web;
using UnityEngine;

public class SortOption : MonoBehaviour
{

    [SerializeField] private RexSearchSortField sortingOption = RexSearchSortField.LastUpdated;

    public RexSearchSortField SortField
    {
        get { return sortingOption; }
    }
}
