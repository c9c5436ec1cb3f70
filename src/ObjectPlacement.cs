/*
 * Base component for placing AR content by hit-testing a screen point against detected planes.
 * Subclasses supply the hit test and the anchor creation through the abstract methods. PlaceObject
 * moves, rotates or rescales a file's transformation container at the hit and can re-anchor its
 * reference object first. The snapping methods parent the container to the viewer camera so it
 * follows the view. The container, the saved parent and the pending rotation persist in fields
 * between calls, so SnappingRotation needs PrepareSnappingPlacement to have set the container
 * first.
 */
using UnityEngine;

public abstract class ObjectPlacement : MonoBehaviour
{
    [SerializeField]
    protected Camera viewerCamera;
    private FileTransformationContainer fileTransformationContainer;
    private RexReferenceObject referenceObject;
    private bool objectSnappedToCamera;
    private Transform savedParent;
    public enum FileTransformationMode
    {
        KeepTransformation,
        UpdatePosition,
        UpdatePositionAndRotation,
        UpdateAndResetScale
    }

    /// <summary>
    /// Yaw offset applied on top of the hit or camera rotation; identity until a snapping placement
    /// changes it.
    /// </summary>
    private Quaternion currentFileRotation = Quaternion.identity;

    public bool PlaceObject(GameObject objectToPlace, Vector2 screenPosition, FileTransformationMode fileTransformMode, bool smoothDamp = true, bool replaceAnchor = false, bool infinitePlane = false)
    {
        return PlaceObject(objectToPlace, screenPosition.x, screenPosition.y, fileTransformMode, smoothDamp, replaceAnchor, infinitePlane);
    }
    
    public bool PlaceObject(GameObject objectToPlace, float screenX, float screenY, FileTransformationMode fileTransformMode, bool smoothDamp = true, bool replaceAnchor = false, bool infinitePlane = false)
    {
        // KeepTransformation without an anchor swap would change nothing, so it is rejected before
        // the hit test.
        if (fileTransformMode == FileTransformationMode.KeepTransformation && !replaceAnchor)
        {
            Debug.LogError(name + ": called without placing anything (wat?)");
            return false;
        }

        if (HitARPlane(screenX, screenY, infinitePlane, out var isVerticalPlane, out var hitPosition, out var hitRotation))
        {
            // Vertical hits are rejected, so SetWorldPosition below always receives false for the
            // vertical flag.
            if (isVerticalPlane)
            {
                return false;
            }
            fileTransformationContainer = objectToPlace.GetComponentInChildren<FileTransformationContainer>();
            if (fileTransformationContainer == null)
            {
                Debug.LogError(name + ": Object to place has no FileTransformation");
                return false;
            }

            // Anchor replacement must succeed before any transform change; a failure returns false
            // with the container untouched.
            if (replaceAnchor)
            {
                referenceObject = fileTransformationContainer.RexReference;

                if (referenceObject == null)
                {
                    Debug.LogError("Object to place has no REX reference");
                    return false;
                }
                
                if (!PlaceAnchor(referenceObject))
                {
                    Debug.LogError(name + ": Anchorplacement on valid hit location failed");
                    return false;
                }
            }

            if (fileTransformMode != FileTransformationMode.KeepTransformation)
            {
                fileTransformationContainer.SetWorldPosition(hitPosition, isVerticalPlane, smoothDamp);
                if (fileTransformMode == FileTransformationMode.UpdatePositionAndRotation || 
                    fileTransformMode == FileTransformationMode.UpdateAndResetScale)
                {
                    fileTransformationContainer.SetWorldRotation(currentFileRotation * hitRotation);
                }
                if (fileTransformMode == FileTransformationMode.UpdateAndResetScale)
                {
                    // UpdateAndResetScale also takes the rotation update above, then sets the
                    // physical size to 0.5.
                    fileTransformationContainer.SetPhysicalSize(0.5f);
                }
            }

            return true;
        }

        return false;
    }

    public bool PlaceObjectWithoutFileTransformAtPlaneHit(GameObject objectToPlace, float screenX, float screenY, bool infinitePlane = true)
    {
        // Unlike PlaceObject, vertical plane hits are accepted here, and the transform is set
        // directly without smoothing.
        if (HitARPlane(screenX, screenY, infinitePlane, out var isVerticalPlane, out var hitPosition, out var hitRotation))
        {
            objectToPlace.transform.position = hitPosition;
            objectToPlace.transform.rotation = hitRotation;
            return true;
        }

        return false;
    }

    public GameObject PlaceAnchorObjectAtPlaneHit(float screenX, float screenY)
    {
        // The anchor is created only when the hit succeeds, because && stops at a failed hit test;
        // a miss returns null.
        if (HitARPlane(screenX, screenY, true, out var isVerticalPlane, out var hitPosition, out var hitRotation) &&
            PlaceAndSaveAnchorAtLastARHit(out var anchorObject))
        {
            return anchorObject;
        }

        return null;
    }

    public void PrepareSnappingPlacement(GameObject objectToPlace, bool firstPlacement = false)
    {
        // Uses GetComponent, so the container must sit on objectToPlace itself, unlike
        // PlaceObject, which searches children.
        fileTransformationContainer = objectToPlace.GetComponent<FileTransformationContainer>();
        
        if (!firstPlacement)
        {
            // Stores the container's yaw relative to the camera; a container at 90 degrees and a
            // camera at 30 give 60, and SnappingRotation adds the camera yaw back, giving 90.
            currentFileRotation = Quaternion.Euler(0f, fileTransformationContainer.transform.eulerAngles.y - viewerCamera.transform.eulerAngles.y, 0f);
        }
        else
        {
            // First placement puts the content half a unit ahead of the camera at size 0.5, then
            // parents it to the camera.
            fileTransformationContainer.SetWorldPosition(viewerCamera.transform.position + viewerCamera.transform.forward * 0.5f, false, false);
            fileTransformationContainer.SetPhysicalSize(0.5f);
            
            SnapToCameraActive(true);
        }
    }

    public void UpdateRotationDuringPlacement(float rotation)
    {
        currentFileRotation *= Quaternion.Euler(0f, rotation, 0f);
    }

    public void SnappingRotation()
    {
        fileTransformationContainer.SetWorldRotation(currentFileRotation * Quaternion.Euler(0f,viewerCamera.transform.eulerAngles.y,0f));
    }

    public void SnapToCameraActive(bool snappingActive)
    {
        if (snappingActive)
        {
            savedParent = fileTransformationContainer.transform.parent;
            fileTransformationContainer.transform.parent = viewerCamera.transform;
        }
        else
        {
            fileTransformationContainer.transform.parent = savedParent;
            savedParent = null;
        }
    }

    public void ResetSnappingPlacement()
    {
        currentFileRotation = Quaternion.identity;
        // Only unparents from the camera when an earlier snap saved a parent.
        if (savedParent != null)
        {
            SnapToCameraActive(false);
        }
    }

    private bool ReleaseAnchor(RexReferenceObject objectToRelease)
    {
        if (objectToRelease.AnchorObject == null)
        {
            return false;
        }

        // The reference object takes over the anchor's parent, then the anchor is detached to the
        // scene root, leaving it free to be destroyed.
        objectToRelease.transform.parent = objectToRelease.AnchorObject.transform.parent;
        
        objectToRelease.AnchorObject.transform.parent = null;
        return true;
    }

    private bool UseCurrentlySavedAnchor(RexReferenceObject objectToAnchor)
    {
        if (objectToAnchor.AnchorObject == null)
        {
            Debug.LogError(name + ": Trying to use saved AR anchor that is not there");
            return false;
        }
        
        // The reverse of ReleaseAnchor: the anchor takes the object's place in the hierarchy and
        // the object becomes its child.
        objectToAnchor.AnchorObject.transform.parent = objectToAnchor.transform.parent;
        objectToAnchor.transform.parent = objectToAnchor.AnchorObject.transform;
        return true;
    }

    /// <summary>
    /// Places the object at the saved reference point - non-moving.
    /// </summary>
    private bool PlaceAnchor(RexReferenceObject objectToAnchor)
    {
        if (ReleaseAnchor(objectToAnchor))
        {
            Destroy(objectToAnchor.AnchorObject);
            objectToAnchor.AnchorObject = null;
        }

        // Relies on the hit test that PlaceObject runs just before, since the subclass places the
        // anchor at the last hit.
        if (PlaceAndSaveAnchorAtLastARHit(out var anchorObject))
        {
            objectToAnchor.AnchorObject = anchorObject;
            UseCurrentlySavedAnchor(objectToAnchor);
            // Zeroing the local transform puts the reference object exactly on the new anchor.
            objectToAnchor.transform.localPosition = Vector3.zero;
            objectToAnchor.transform.localRotation = Quaternion.identity;
            Debug.Log("Placed anchor at: " + objectToAnchor.transform.position);
            return true;
        }
        
        return false;
    }
    
    protected abstract bool HitARPlane(float screenX, float screenY, bool infinitePlane, out bool isVerticalPlane, out Vector3 hitPosition);
    
    protected abstract bool HitARPlane(float screenX, float screenY, bool infinitePlane, out bool isVerticalPlane, out Vector3 hitPosition, out Quaternion hitRotation);

    protected abstract bool PlaceAndSaveAnchorAtLastARHit(out GameObject anchorObject);
}
