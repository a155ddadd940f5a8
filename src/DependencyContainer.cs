/*
 * Shared hub on a ScriptableObject asset: scene components set these properties and others read
 * them, and resource nodes add themselves to a private list that workers query. RegisterResource
 * ignores duplicates. HasFreeResource and GetResource both filter through IsFree, so null,
 * wrong-type and non-Available entries are skipped. GetResource also calls SelectResource on the
 * match before returning it.
 */
using System.Collections.Generic;
using PlayerCode;
using ResourcesCode;
using UnityEngine;

/// <summary>
/// Runtime references that components publish and read, and the registry of gatherable resources.
/// </summary>
[CreateAssetMenu(fileName = "DependencyContainer", menuName = "ScriptableObjects/DependencyContainer")]
public class DependencyContainer : ScriptableObject
{
    public WorldController GetWorldController { get; set; }
    public PlayerController GetPlayerController { get; set; }
    public CastleController GetCastleController { get; set; }
    public Camera GetCamera { get; set; }
    public Transform GetWorldUiTarget { get; set; }
    public Transform PlayerSpownPosition { get; set; }
    public Joystick Joystick { get; set; }
    /// <summary>
    /// GameManager raises this on a fall to the larger of itself and the run's survival days.
    /// </summary>
    public int BestResult { get; set; }

    /// <summary>
    /// Entries are never removed here; destroyed ones compare equal to null under Unity's overload,
    /// and IsFree's null check skips them.
    /// </summary>
    private readonly List<ResourceController> resources = new List<ResourceController>();

    public void RegisterResource(ResourceController _resource)
    {
        if (!resources.Contains(_resource))
        {
            resources.Add(_resource);
        }
    }

    public bool HasFreeResource(ResourceType _resourceType)
    {
        return resources.Exists(_resource => IsFree(_resource, _resourceType));
    }

    /// <summary>
    /// The nearest free resource of that type, taken for the caller, or null.
    /// </summary>
    public ResourceController GetResource(ResourceType _resourceType, Vector3 _position)
    {
        ResourceController result = null;

        foreach (var resource in resources)
        {
            // Only a strictly closer resource replaces the current pick, so on a tie the
            // earlier-registered one stays. For example, from the origin, free resources at
            // distance 3 and then 2 give the second.
            if (IsFree(resource, _resourceType) && (result == null ||
                Vector3.Distance(_position, resource.transform.position) < Vector3.Distance(_position, result.transform.position)))
            {
                result = resource;
            }
        }

        if (result != null)
        {
            result.SelectResource();
        }

        return result;
    }

    private bool IsFree(ResourceController _resource, ResourceType _resourceType)
    {
        return _resource != null && _resource.GetResourceType == _resourceType && _resource.GetResourceState == ResourceState.Available;
    }
}
