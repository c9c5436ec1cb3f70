/*
 * Tags a sort-direction toggle with the order that SortPopup applies when the toggle is switched
 * on.
 */
using PelteRel.Rex.Web;
using UnityEngine;

public class SortOrder : MonoBehaviour
{
    [SerializeField] private RexSearchSortMode sortingOrder = RexSearchSortMode.Descending;

    public RexSearchSortMode SortingOrder
    {
        get { return sortingOrder; }
    }
}
