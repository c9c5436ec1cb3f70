/*
 * Declares an empty component type whose behaviour comes entirely from its InstancedMonoBehaviour
 * base.
 */
using UnityEngine;
using PelteRel.Rex.Utils;

public class ModelCamera : InstancedMonoBehaviour<ModelCamera>
{

}
