/*
 * Tags a filter toggle with the search filter that FilterPopup applies when the toggle is switched
 * on.
 */
using PelteRel.Rex.Web;
using UnityEngine;

public class FilterOption : MonoBehaviour
{
    [SerializeField] private RexSearchFilter rexSearchFilter = RexSearchFilter.All;

    public RexSearchFilter RexSearchFilter
    {
        get { return rexSearchFilter; }
    }
}
