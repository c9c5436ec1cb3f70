/*
 * Implements ObjectPlacement's plane hit test and anchor placement on ARKit through the Unity
 * ARKit plugin. A screen point is turned into viewport coordinates and hit-tested against planes,
 * and the first result's position and a rotation derived from it are kept. Placing an anchor then
 * builds a new GameObject at that stored pose and adds a user-anchor component to it. The stored
 * pose changes only when a hit succeeds, so a failed test leaves the previous pose in place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.iOS;

[CreateAssetMenu(menuName = "Streamliner/Object_Placement/ObjectPlacementARKit")]
public class ObjectPlacementARKit : ObjectPlacement
{
    /// <summary>
    /// Updated only by successful HitARPlane calls. Until the first hit, both hold their field
    /// defaults.
    /// </summary>
    Vector3 lastPositionHit;
    Quaternion lastRotationHit;

    public ObjectPlacementARKit()
    {
    }

    protected override bool HitARPlane(float screenX, float screenY, bool infinitePlane, out bool isVerticalPlane, out Vector3 hitPosition)
    {
        Quaternion hitRotation = Quaternion.identity;
        return HitARPlane(screenX, screenY, infinitePlane, out isVerticalPlane, out hitPosition, out hitRotation);
    }

    protected override bool HitARPlane(float screenX, float screenY, bool infinitePlane, out bool isVerticalPlane, out Vector3 hitPosition, out Quaternion hitRotation)
    {
        if (!HitPlaneTest(screenX, screenY, infinitePlane, out hitPosition, out hitRotation, out isVerticalPlane))
        {
            hitPosition = Vector3.zero;
            hitRotation = Quaternion.identity;

            return false;
        }

        lastPositionHit = hitPosition;
        lastRotationHit = hitRotation;

        return true;
    }

    protected override bool PlaceAndSaveAnchorAtLastARHit(out GameObject anchorObject)
    {
        // Always reports success, even if no hit has happened yet, in which case the anchor sits
        // at the stored defaults.
        anchorObject = new GameObject();

        anchorObject.transform.position = lastPositionHit;
        anchorObject.transform.rotation = lastRotationHit;

        anchorObject.AddComponent<UnityARUserAnchorComponent>();

        Debug.Log("Placed anchor at: " + lastPositionHit);

        return true;
    }

    //Raycasting against PlaneBox and ExtendedPlane
    bool HitPlaneTest(float screenX, float screenY, bool infinitePlane, out Vector3 position, out Quaternion rotation, out bool isVerticalPlane)
    {
        // The native hit test is given viewport coordinates from 0 to 1, e.g. pixel (540, 960) on
        // a 1080x1920 screen becomes (0.5, 0.5).
        Vector3 viewportPosition = viewerCamera.ScreenToViewportPoint(new Vector2(screenX, screenY));

        ARPoint point = new ARPoint
        {
            x = viewportPosition.x,
            y = viewportPosition.y
        };

        // By default, only hits within a detected plane's extent count. infinitePlane adds
        // estimated horizontal and vertical planes and detected planes beyond their extent.
        ARHitTestResultType resultType = ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent;

        if (infinitePlane)
        {
            resultType |= ARHitTestResultType.ARHitTestResultTypeEstimatedHorizontalPlane;
            resultType |= ARHitTestResultType.ARHitTestResultTypeEstimatedVerticalPlane;
            resultType |= ARHitTestResultType.ARHitTestResultTypeExistingPlane;
        }

        if (HitTestWithResultType(point, resultType, out position, out rotation, out isVerticalPlane))
        {
            return true;
        }

        position = Vector3.zero;
        rotation = Quaternion.identity;
        isVerticalPlane = false;

        return false;
    }

    bool HitTestWithResultType(ARPoint point, ARHitTestResultType resultType, out Vector3 position, out Quaternion rotation, out bool isVerticalPlane)
    {
        // Only the first result is used, and any further results are ignored.
        List<ARHitTestResult> hitResults = UnityARSessionNativeInterface.GetARSessionNativeInterface().HitTest(point, resultType);
        isVerticalPlane = false;

        if (hitResults.Count > 0)
        {
            position = UnityARMatrixOps.GetPosition(hitResults[0].worldTransform);

            // The plane normal is the world up vector rotated by the hit's rotation.
            Vector3 up = UnityARMatrixOps.GetRotation(hitResults[0].worldTransform) * Vector3.up;
            // The cross product of the hit-to-camera vector and the normal lies in the plane and
            // runs across the line of sight. For a floor in front of the camera, it points
            // sideways.
            Vector3 cross = Vector3.Cross(viewerCamera.transform.position - position, up);

            // Turns the object's local right axis onto that sideways direction by the shortest
            // rotation.
            rotation = Quaternion.FromToRotation(Vector3.right, cross);

            // A plane counts as vertical when its normal differs from world up by more than 0.2 in
            // length. A floor gives 0, a wall about 1.41, and a tilt of roughly 11.5 degrees
            // reaches 0.2.
            float distanceFromUp = (Vector3.up - up).magnitude;
            isVerticalPlane = distanceFromUp > 0.2;

            return true;
        }
        else
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            return false;
        }
    }
}
