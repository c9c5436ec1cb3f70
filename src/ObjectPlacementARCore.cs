/*
 * Implements ObjectPlacement's plane hit test and anchor placement on ARCore. A screen point is
 * raycast against detected planes and the resulting TrackableHit is kept in lastValidHit.
 * PlaceAndSaveAnchorAtLastARHit then creates an ARCore anchor on that same trackable and pose, so
 * it relies on a hit test having run first.
 */
using GoogleARCore;
using UnityEngine;

[CreateAssetMenu(menuName = "Streamliner/Object_Placement/ObjectPlacementARCore")]
public class ObjectPlacementARCore : ObjectPlacement
{
    /// <summary>
    /// Written by every HitARPlane call through the out parameter, failed tests included.
    /// PlaceAndSaveAnchorAtLastARHit reads it to create its anchor.
    /// </summary>
    TrackableHit lastValidHit;

    public ObjectPlacementARCore()
    {
    }

    protected override bool HitARPlane(float screenX, float screenY, bool infinitePlane, out bool isVerticalPlane, out Vector3 hitPosition)
    {
        hitPosition = Vector3.zero;

        Quaternion hitRotation = Quaternion.identity;
        return HitARPlane(screenX, screenY, infinitePlane, out isVerticalPlane, out hitPosition, out hitRotation);
    }

    protected override bool HitARPlane(float screenX, float screenY, bool infinitePlane, out bool isVerticalPlane, out Vector3 hitPosition, out Quaternion hitRotation)
    {
        // Stays false for failed tests and for hits on trackables that are not detected planes.
        isVerticalPlane = false;

        if (!HitPlaneTest(screenX, screenY, infinitePlane, out lastValidHit))
        {
            hitPosition = Vector3.zero;
            hitRotation = Quaternion.identity;

            return false;
        }

        if (lastValidHit.Trackable is DetectedPlane)
        {
            DetectedPlaneType PlaneType = (lastValidHit.Trackable as DetectedPlane).PlaneType;

            isVerticalPlane = (PlaneType == DetectedPlaneType.Vertical);
        }

        hitPosition = lastValidHit.Pose.position;
        hitRotation = lastValidHit.Pose.rotation;

        return true;
    }

    protected override bool PlaceAndSaveAnchorAtLastARHit(out GameObject anchorObject)
    {
        // Reports failure when CreateAnchor yields null. On success the anchor's GameObject is
        // handed back to the caller.
        anchorObject = lastValidHit.Trackable.CreateAnchor(lastValidHit.Pose)?.gameObject;

        return anchorObject != null;
    }

    bool HitPlaneTest(float screenX, float screenY, bool infinitePlane, out TrackableHit hit)
    {
        // Without infinitePlane, only hits inside a plane's polygon or bounds count. With it, hits
        // on the plane's unbounded extension are accepted too.
        var raycastFilter = TrackableHitFlags.PlaneWithinPolygon | TrackableHitFlags.PlaneWithinBounds;
        if (infinitePlane)
        {
            raycastFilter |= TrackableHitFlags.PlaneWithinInfinity;
        }

        bool hitResult = Frame.Raycast(screenX, screenY, raycastFilter, out hit);

        // Rejects hits where the camera lies below the plane's up axis. For example, a camera 1 m
        // under a floor gives a negative dot product, so the test fails even though the raycast
        // hit.
        if (hitResult && hit.Trackable is DetectedPlane)
        {
            //Hit a plane from its back side? do not hit with it
            if (Vector3.Dot(viewerCamera.transform.position - hit.Pose.position,
                    hit.Pose.rotation * Vector3.up) < 0)
            {
                return false;
            }
        }

        return hitResult;
    }
}
