/*
 * Holds a placed reference's data and, if anchored, its anchor.
 */
using PelteRel.Rex.Web;
using UnityEngine;

public class RexReferenceObject : MonoBehaviour
{
    public RexReferenceV2 RexReference { get; set; }
    public GameObject AnchorObject { get; set; } 
}
