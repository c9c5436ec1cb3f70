// Stands in for the Unity ARKit plug-in (UnityEngine.XR.iOS): hit tests, anchors and events on the virtual device of ARDevice.
using System;
using System.Collections.Generic;
using GoogleARCore;

namespace UnityEngine.XR.iOS
{
    public struct ARPoint
    {
        public double x;
        public double y;
    }

    [Flags]
    public enum ARHitTestResultType : long
    {
        ARHitTestResultTypeFeaturePoint = 1,
        ARHitTestResultTypeEstimatedHorizontalPlane = 2,
        ARHitTestResultTypeEstimatedVerticalPlane = 4,
        ARHitTestResultTypeExistingPlane = 8,
        ARHitTestResultTypeExistingPlaneUsingExtent = 16
    }

    /// <summary>
    /// Carries only worldTransform, while the plug-in's result also has the hit type, distance and
    /// anchor identifier.
    /// </summary>
    public struct ARHitTestResult
    {
        public Matrix4x4 worldTransform;
    }

    public struct ARPlaneAnchor
    {
        public string identifier;
    }

    public enum ARTrackingState { ARTrackingStateNotAvailable, ARTrackingStateLimited, ARTrackingStateNormal }

    public struct UnityARCamera
    {
        public ARTrackingState trackingState;
    }

    public static class UnityARMatrixOps
    {
        public static Vector3 GetPosition(Matrix4x4 matrix) => matrix.GetColumn(3);
        public static Quaternion GetRotation(Matrix4x4 matrix) => matrix.rotation;
    }

    public class UnityARUserAnchorComponent : MonoBehaviour
    {
    }

    public class UnityARSessionNativeInterface
    {
        public delegate void ARAnchorAdded(ARPlaneAnchor anchorData);
        public delegate void ARAnchorRemoved(ARPlaneAnchor anchorData);
        public delegate void ARSessionTrackingChanged(UnityARCamera camera);

        public static event ARAnchorAdded ARAnchorAddedEvent;
        public static event ARAnchorRemoved ARAnchorRemovedEvent;
        public static event ARSessionTrackingChanged ARSessionTrackingChangedEvent;

        private static readonly UnityARSessionNativeInterface session = new UnityARSessionNativeInterface();

        // Starts the virtual device's frame updates, which raise the events from the next frame on.
        static UnityARSessionNativeInterface()
        {
            ARDevice.Start();
            Engine.Resetting += () =>
            {
                ARAnchorAddedEvent = null;
                ARAnchorRemovedEvent = null;
                ARSessionTrackingChangedEvent = null;
            };
        }

        public static UnityARSessionNativeInterface GetARSessionNativeInterface() => session;

        public static bool IsARKitWorldTrackingSessionSupported() => ARDevice.ARKitSupported;

        /// <summary>The point is in viewport coordinates (0..1); the floor is an existing plane (with extent) or, unbounded, an estimated one.</summary>
        public List<ARHitTestResult> HitTest(ARPoint point, ARHitTestResultType types)
        {
            var results = new List<ARHitTestResult>();
            // Feature-point and vertical-plane types are ignored here, and at most one hit comes
            // back, whereas ARKit can return a hit for each requested type.
            bool withinPlane = (types & ARHitTestResultType.ARHitTestResultTypeExistingPlaneUsingExtent) != 0;
            bool infinite = (types & (ARHitTestResultType.ARHitTestResultTypeExistingPlane | ARHitTestResultType.ARHitTestResultTypeEstimatedHorizontalPlane)) != 0;
            if (ARDevice.Raycast((float)point.x * Screen.width, (float)point.y * Screen.height, withinPlane, infinite, out var position, out _))
            {
                results.Add(new ARHitTestResult { worldTransform = Matrix4x4.TRS(position, ARDevice.Plane.CenterPose.rotation, Vector3.one) });
            }
            return results;
        }

        internal static void RaisePlane(DetectedPlane plane, bool added)
        {
            var anchor = new ARPlaneAnchor { identifier = plane.Id };
            if (added) ARAnchorAddedEvent?.Invoke(anchor);
            else ARAnchorRemovedEvent?.Invoke(anchor);
        }

        internal static void RaiseTrackingChanged(bool tracking) =>
            ARSessionTrackingChangedEvent?.Invoke(new UnityARCamera { trackingState = tracking ? ARTrackingState.ARTrackingStateNormal : ARTrackingState.ARTrackingStateLimited });
    }
}
