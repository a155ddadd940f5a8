using System.Collections.Generic;
using System;
using UnityEngine;
using PlayerCode;
using ResourcesCode;

/// <summary>
/// Per-resource-type pools of ResourceMover, driven by three static actions.
/// </summary>
public class ResourcePoolController : MonoBehaviour
{
    #region SERIALIZE FIELDS
    [Header("Base")]
    [SerializeField] private ResourcesStorage resourcesStorageSO;

    [Header("Parameters")]
    [SerializeField] private int poolStartCapacity = 10;
    #endregion

    #region PRIVATE FIELDS
    private List<ResourceMover> resourceMovers = new List<ResourceMover>();
    #endregion

    #region ACTION PART
    /// <summary>
    /// Start move resource from "A" to "B" whit jump, where A - _startPos, B = _target.position
    /// _scaleEnd - resource scale end animation
    /// </summary>
    public static ResourceMoveWithJump PlayResourceMoveWithJumpAction;
    public delegate void ResourceMoveWithJump(Vector3 _startPos, Transform _target, ResourceType _resourceType, Action _callback = null, bool _scaleEnd = false, float _dellay = 0f);

    /// <summary>
    /// Start move resource from "A" to "B" without jump, where A - _startPos, B = _target.position
    /// _scaleEnd - resource scale end animation
    /// </summary>
    public static Action<Vector3, Transform, ResourceType, Action, bool> PlayResourceMoveAction;

    /// <summary>
    /// Start move resource from "A" to "B" whit jump, where A - _startPos, B = _target.position
    /// _scaleEnd - resource scale end animation. 
    /// !!!Move to random dirrection!!!
    /// </summary>
    public static Action<Vector3, Transform, ResourceType, Action, bool> PlayResourceMoveDirectionAction;
    #endregion

    #region MONO BEHAVIOUR
    private void Awake()
    {
        // poolStartCapacity movers are created for each entry in ResourcesList, e.g. 3 types × 10
        // = 30 instances.
        CreatePool();
    }

    private void OnEnable()
    {
        PlayResourceMoveWithJumpAction += PlayResourceWithJumpMove;
        PlayResourceMoveAction += PlayResourceMove;
        PlayResourceMoveDirectionAction += PlayResourceMoveDirection;
    }

    private void OnDisable()
    {
        PlayResourceMoveWithJumpAction -= PlayResourceWithJumpMove;
        PlayResourceMoveAction -= PlayResourceMove;
        PlayResourceMoveDirectionAction -= PlayResourceMoveDirection;
    }
    #endregion

    #region PRIVATE METHODS
    /// <summary>
    /// The delay argument is passed to Config, so the mover waits that long after its hop before
    /// it chases the target.
    /// </summary>
    private void PlayResourceWithJumpMove(Vector3 _startPos, Transform _target, ResourceType _resourceType, Action _callback, bool _scaleEnd, float _dellay)
    {
        var move = GetFreeResource(_resourceType);
        move.transform.position = _startPos;
        move.Config(_target, _callback, _scaleEnd, true, false, _dellay);
    }

    private void PlayResourceMove(Vector3 _startPos, Transform _target, ResourceType _resourceType, Action _callback, bool _scaleEnd)
    {
        var move = GetFreeResource(_resourceType);
        move.transform.position = _startPos;
        move.Config(_target, _callback, _scaleEnd, false);
    }

    private void PlayResourceMoveDirection(Vector3 _startPos, Transform _target, ResourceType _resourceType, Action _callback, bool _scaleEnd)
    {
        var move = GetFreeResource(_resourceType);
        move.transform.position = _startPos;
        // true, true means a jump plus a directional hop toward the target.
        move.Config(_target, _callback, _scaleEnd, true, true);
    }

    private void CreatePool()
    {
        resourcesStorageSO.ResourcesList.ForEach(_resource =>
        {
            for (int i = 0; i < poolStartCapacity; i++)
                CreateNewResource(_resource.ResourceMover, _resource.ResourceType);
        });
    }

    private ResourceMover CreateNewResource(ResourceMover _resourceMoverPrefab, ResourceType _resourceType)
    {
        var result = Instantiate(_resourceMoverPrefab, transform);
        resourceMovers.Add(result);
        result.Init(_resourceType);

        return result;
    }

    /// <summary>
    /// Only idle movers of the same type qualify; otherwise a new one is created from the matching
    /// storage entry and kept in the pool.
    /// </summary>
    private ResourceMover GetFreeResource(ResourceType _resourceType)
    {
        var result = resourceMovers.Find(_resource => !_resource.IsBusy 
            && _resource.GetResourceType == _resourceType);

        if (result == null)
        {
            // Find returns null when the type has no entry in ResourcesList, and the next line
            // would then throw.
            var _res = resourcesStorageSO.ResourcesList.Find(_item => _item.ResourceType == _resourceType);
            return CreateNewResource(_res.ResourceMover, _res.ResourceType);
        }

        return result;
    }
    #endregion
}
