using System.Collections.Generic;
using PelteRel.Rex.Utils;
using UnityEngine;
using UnityEngine.XR.iOS;

/// <summary>
/// Keeps track of the plane anchors ARKit reports and, when a plane prefab is set, shows one plane
/// object per anchor at the anchor's centre, sized to its extent.
/// </summary>
public class RexARKitDetectedPlaneGenerator : InstancedMonoBehaviour<RexARKitDetectedPlaneGenerator>
{
    [SerializeField] private GameObject planePrefab = null;

    private readonly Dictionary<string, GameObject> planes = new Dictionary<string, GameObject>();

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
        GameObject plane = null;
        if (planePrefab != null)
        {
            plane = Instantiate(planePrefab, transform);
            plane.transform.position = anchor.center;
            plane.transform.localScale = new Vector3(anchor.extent.x, 1f, anchor.extent.z);
        }

        planes[anchor.identifier] = plane;
    }

    private void OnPlaneRemoved(ARPlaneAnchor anchor)
    {
        if (planes.TryGetValue(anchor.identifier, out var plane) && plane != null)
        {
            Destroy(plane);
        }

        planes.Remove(anchor.identifier);
    }
}
