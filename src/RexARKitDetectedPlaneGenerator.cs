using System.Collections.Generic;
using PelteRel.Rex.Utils;
using UnityEngine.XR.iOS;

/// <summary>
/// Keeps track of the plane anchors ARKit reports, so the plane help knows whether a plane was found.
/// </summary>
public class RexARKitDetectedPlaneGenerator : InstancedMonoBehaviour<RexARKitDetectedPlaneGenerator>
{
    private readonly HashSet<string> planes = new HashSet<string>();

    public int PlaneCount => planes.Count;

    private void Awake()
    {
        InitializeInstance();
        UnityARSessionNativeInterface.ARAnchorAddedEvent += OnPlaneAdded;
        UnityARSessionNativeInterface.ARAnchorRemovedEvent += OnPlaneRemoved;
    }

    private void OnDestroy()
    {
        UnityARSessionNativeInterface.ARAnchorAddedEvent -= OnPlaneAdded;
        UnityARSessionNativeInterface.ARAnchorRemovedEvent -= OnPlaneRemoved;
        DestroyInstance();
    }

    private void OnPlaneAdded(ARPlaneAnchor anchor)
    {
        planes.Add(anchor.identifier);
    }

    private void OnPlaneRemoved(ARPlaneAnchor anchor)
    {
        planes.Remove(anchor.identifier);
    }
}
