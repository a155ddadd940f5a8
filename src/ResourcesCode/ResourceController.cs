/*
 * Runs one gatherable resource node in the scene. On spawn it shows all its visual pieces, picks a
 * random contact point, turns Available and registers itself with the dependency container.
 * SelectResource marks it Busy and FreeResource returns it to Available. Each CollectResource call
 * hides one piece, plays a shake tween and returns the per-collection amount from the storage
 * asset's entry for its type. When the pieces run down, the node turns Unavailable and a coroutine
 * respawns it after respownTime; a level start also respawns it through
 * GameManager.LevelStartAction.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ResourcesCode
{
    public class ResourceController : MonoBehaviour
    {
        [SerializeField] private float respownTime = 1f;
        [SerializeField] private float shakeTime = 0.2f;

        [Header("Resource Components")]
        [SerializeField] private Transform resourceBody;
        [SerializeField] private List<Transform> contactPoints = new();
        [SerializeField] private List<Transform> resourceKinds = new();

        [Header("Storages")]
        [SerializeField] private DependencyContainer dependencyContainerSO;
        [SerializeField] private ResourcesStorage resourcesStorageSO;

        [field: Header("Resource Parameters")]
        [field: SerializeField] public PlayerCode.ResourceType GetResourceType { get; private set; }
        [field: SerializeField] public PlayerCode.ToolType NeededTool { get; private set; }
        /// <summary>
        /// Available after spawn, Busy after SelectResource, Unavailable once depleted until the
        /// respawn.
        /// </summary>
        public ResourceState GetResourceState { get; private set; }
        public Transform ContactPoint { get; private set; }
        /// <summary>
        /// Index of the topmost visible piece in resourceKinds, which is also the number of
        /// collections left before depletion.
        /// </summary>
        private int hp;
        /// <summary>
        /// Cached so every respawn reuses one wait object instead of allocating a new one.
        /// </summary>
        private WaitForSeconds respownWait;
        private Resource concreteResource;

        private void Awake()
        {
            // Looks up this type's storage entry once; its ResourceCount is what every
            // CollectResource returns.
            concreteResource = resourcesStorageSO.GetResource(GetResourceType);
            respownWait = new WaitForSeconds(respownTime);
        }

        private void OnEnable()
        {
            // Spawns at once on enable and again on each level start while enabled; OnDisable
            // removes the handler, so a disabled node is not respawned by level starts.
            SpownResource();
            GameManager.LevelStartAction += SpownResource;
        }

        private void OnDisable()
        {
            GameManager.LevelStartAction -= SpownResource;
            // Stops running tweens on the body so none keep animating after disable.
            resourceBody.DOKill();
        }

        private void SpownResource()
        {
            // With no contact points the body is hidden, and the node is neither registered nor
            // made Available.
            if (contactPoints.Count > 0)
            {
                // With N pieces hp starts at N - 1, so N - 1 collections deplete it and piece 0
                // stays shown. Example: 4 pieces give hp 3; collections hide pieces 3, 2 and 1,
                // and the third one brings hp to 0.
                hp = resourceKinds.Count - 1;

                // Rotate is relative, so each spawn adds a further random turn of 0 to 180 degrees
                // on top of the previous yaw.
                resourceBody.Rotate(Vector3.up, Random.Range(0f, 180f));

                resourceKinds.ForEach(kind => { kind.gameObject.SetActive(true); });

                ContactPoint = contactPoints[Random.Range(0, contactPoints.Count)];

                GetResourceState = ResourceState.Available;

                // Runs on every spawn, including respawns and level starts.
                dependencyContainerSO.RegisterResource(this);

                // Killing first and snapping the scale to 1 keeps a new shake from stacking on a
                // half-finished one.
                resourceBody.DOKill();
                resourceBody.DOScale(1, 0f);
                resourceBody.DOShakeScale(shakeTime, 1, 3);
            }
            else
            {
                resourceBody.gameObject.SetActive(false);
            }

        }

        public void SelectResource()
        {
            GetResourceState = ResourceState.Busy;
        }

        /// <summary>
        /// Gives a taken node back, with the parts it has left, when its workman is called away.
        /// </summary>
        public void FreeResource()
        {
            // Only a Busy node becomes Available; an Unavailable node stays that way until its
            // respawn.
            if (GetResourceState == ResourceState.Busy) GetResourceState = ResourceState.Available;
        }

        public int CollectResource()
        {
            resourceKinds[hp].gameObject.SetActive(false);

            // Same reset as in spawning, done before the collection shake, which here uses an
            // OutQuad ease.
            resourceBody.DOKill();
            resourceBody.DOScale(1, 0f);
            resourceBody.DOShakeScale(shakeTime, 1, 3).SetEase(Ease.OutQuad);
            hp--;

            // Only the collection that brings hp to 0 starts the respawn coroutine, which refills
            // all pieces after respownWait.
            if (hp == 0)
            {
                GetResourceState = ResourceState.Unavailable;
                StartCoroutine(ReSpownResource());
            }

            return concreteResource.ResourceCount;
        }

        /// <summary>
        /// Position of the piece the next collection will hide, which is the one at index hp.
        /// </summary>
        public Vector3 GetCorrectResPosition()
        {
            return resourceKinds[hp].gameObject.transform.position;
        }

        private IEnumerator ReSpownResource()
        {
            yield return respownWait;
            SpownResource();
        }
    }
}
