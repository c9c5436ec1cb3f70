// Stands in for the GoogleARCore SDK: session, raycast and anchors on the virtual device of ARDevice.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleARCore
{
    public enum SessionStatus { None, Initializing, Tracking, LostTracking }

    public enum ApkAvailabilityStatus
    {
        UnknownError, UnknownChecking, UnknownTimedOut, UnsupportedDeviceNotCapable,
        SupportedNotInstalled, SupportedApkTooOld, SupportedInstalled
    }

    public enum TrackableQueryFilter { All, New, Updated }

    [Flags]
    public enum TrackableHitFlags { None = 0, PlaneWithinPolygon = 1, PlaneWithinBounds = 2, PlaneWithinInfinity = 4 }

    public enum DetectedPlaneType { HorizontalUpwardFacing, HorizontalDownwardFacing, Vertical }

    public class AsyncTask<T>
    {
        /// <summary>
        /// The task is complete from creation with a fixed result, unlike the SDK's AsyncTask,
        /// which can stay incomplete until its check finishes.
        /// </summary>
        internal AsyncTask(T result)
        {
            Result = result;
        }

        public bool IsComplete => true;
        public T Result { get; }
    }

    public abstract class Trackable
    {
        public Anchor CreateAnchor(Pose pose)
        {
            // The anchor is a plain GameObject set once at the pose, and nothing moves it
            // afterwards, unlike an ARCore anchor, which ARCore keeps tracking.
            var anchorObject = new GameObject("Anchor");
            anchorObject.transform.position = pose.position;
            anchorObject.transform.rotation = pose.rotation;
            return anchorObject.AddComponent<Anchor>();
        }
    }

    public class DetectedPlane : Trackable
    {
        internal readonly string Id = Guid.NewGuid().ToString();

        internal DetectedPlane(Pose centerPose)
        {
            CenterPose = centerPose;
        }

        public Pose CenterPose { get; }
        /// <summary>
        /// Every plane reports upward-facing horizontal here, whatever its pose, while ARCore
        /// reports the type it detected.
        /// </summary>
        public DetectedPlaneType PlaneType => DetectedPlaneType.HorizontalUpwardFacing;
    }

    public class Anchor : MonoBehaviour
    {
    }

    public struct TrackableHit
    {
        internal TrackableHit(Pose pose, float distance, Trackable trackable)
        {
            Pose = pose;
            Distance = distance;
            Trackable = trackable;
        }

        public Pose Pose { get; }
        public float Distance { get; }
        public Trackable Trackable { get; }
    }

    public static class Session
    {
        public static SessionStatus Status
        {
            get
            {
                // Only Tracking or LostTracking is ever returned, never None or Initializing.
                ARDevice.Refresh();
                return ARDevice.Tracking ? SessionStatus.Tracking : SessionStatus.LostTracking;
            }
        }

        /// <summary>Fills the list with the detected planes (the floor once found); the filter is not told apart.</summary>
        public static void GetTrackables<T>(List<T> trackables, TrackableQueryFilter filter = TrackableQueryFilter.All) where T : Trackable
        {
            ARDevice.Refresh();
            trackables.Clear();
            if (ARDevice.Plane is T plane) trackables.Add(plane);
        }

        public static AsyncTask<ApkAvailabilityStatus> CheckApkAvailability() =>
            new AsyncTask<ApkAvailabilityStatus>(ARDevice.ARCoreAvailability);
    }

    public static class Frame
    {
        public static bool Raycast(float x, float y, TrackableHitFlags filter, out TrackableHit hitResult)
        {
            hitResult = default;
            // PlaneWithinPolygon and PlaneWithinBounds are handled alike, and the hit always takes
            // the plane centre's rotation.
            bool withinPlane = (filter & (TrackableHitFlags.PlaneWithinPolygon | TrackableHitFlags.PlaneWithinBounds)) != 0;
            bool infinite = (filter & TrackableHitFlags.PlaneWithinInfinity) != 0;
            if (!ARDevice.Raycast(x, y, withinPlane, infinite, out var point, out var distance)) return false;

            hitResult = new TrackableHit(new Pose(point, ARDevice.Plane.CenterPose.rotation), distance, ARDevice.Plane);
            return true;
        }
    }
}
