// Stands in for the phone's AR hardware: a virtual session that finds one floor plane below the AR camera, reported by the ARCore and ARKit stand-ins.
using System;
using GoogleARCore;
using UnityEngine.XR.iOS;

namespace UnityEngine
{
    public static class ARDevice
    {
        /// <summary>Whether the session tracks; the host switches it off and on.</summary>
        public static bool Tracking { get; set; } = true;

        /// <summary>How far the floor lies below the AR camera when it is found.</summary>
        public const float FloorDistance = 1.4f;

        /// <summary>Edge length of the square floor plane around the camera's start point.</summary>
        public const float PlaneSize = 4f;

        public static ApkAvailabilityStatus ARCoreAvailability { get; set; } = ApkAvailabilityStatus.SupportedInstalled;

        public static bool ARKitSupported { get; set; } = true;

        /// <summary>The floor found for the current AR camera, null before tracking found it.</summary>
        internal static DetectedPlane Plane { get; private set; }

        private static Camera sessionCamera;
        private static bool? reportedTracking;

        static ARDevice()
        {
            Engine.FrameStarted += Refresh;
            Engine.Resetting += () =>
            {
                Tracking = true;
                ARCoreAvailability = ApkAvailabilityStatus.SupportedInstalled;
                ARKitSupported = true;
                Plane = null;
                sessionCamera = null;
                reportedTracking = null;
            };
        }

        internal static void Start() { }

        /// <summary>
        /// A new Camera.main starts a new session: the old floor is removed, the floor below the
        /// camera is found once tracking, and the tracking state is reported to ARKit listeners anew.
        /// </summary>
        internal static void Refresh()
        {
            var camera = Camera.main;
            if (camera != null && !ReferenceEquals(camera, sessionCamera))
            {
                sessionCamera = camera;
                reportedTracking = null;
                if (Plane != null) UnityARSessionNativeInterface.RaisePlane(Plane, false);
                Plane = null;
            }

            if (Tracking && Plane == null && sessionCamera != null)
            {
                Plane = new DetectedPlane(new Pose(sessionCamera.transform.position - new Vector3(0f, FloorDistance, 0f), Quaternion.identity));
                UnityARSessionNativeInterface.RaisePlane(Plane, true);
            }

            if (reportedTracking != Tracking)
            {
                reportedTracking = Tracking;
                UnityARSessionNativeInterface.RaiseTrackingChanged(Tracking);
            }
        }

        /// <summary>Intersects Camera.main's ray through the screen point with the floor, within the square or anywhere.</summary>
        internal static bool Raycast(float screenX, float screenY, bool withinPlane, bool infinite, out Vector3 point, out float distance)
        {
            Refresh();
            point = default;
            distance = 0f;
            var camera = Camera.main;
            if (!Tracking || Plane == null || camera == null) return false;

            var ray = camera.ScreenPointToRay(new Vector3(screenX, screenY, 0f));
            var center = Plane.CenterPose.position;
            if (ray.direction.y > -1e-6f || ray.origin.y <= center.y) return false;

            distance = (center.y - ray.origin.y) / ray.direction.y;
            point = ray.GetPoint(distance);
            bool inside = Math.Abs(point.x - center.x) <= PlaneSize / 2 && Math.Abs(point.z - center.z) <= PlaneSize / 2;
            return infinite || (withinPlane && inside);
        }
    }

    public struct Pose
    {
        public Vector3 position;
        public Quaternion rotation;

        public Pose(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }
    }
}
