/*
 * Keeps an inspector-edited asset list of resource definitions and answers lookups by
 * ResourceType. Each lookup uses the first entry whose type matches. GetResource yields null when
 * no entry matches, while the sprite and texture getters read a field of the result and so need a
 * matching entry.
 */
using PlayerCode;
using System.Collections.Generic;
using UnityEngine;

namespace ResourcesCode
{
    [CreateAssetMenu(fileName = "ResourcesStorageSO", menuName = "ScriptableObjects/ResourcesStorage")]
    public class ResourcesStorage : ScriptableObject
    {
        [Header("Resources")]
        [SerializeField] private List<Resource> resources = new();

        /// <summary>
        /// Exposes the live list itself, so a caller that changes it changes the asset's data.
        /// </summary>
        public List<Resource> ResourcesList => resources;

        public Resource GetResource(ResourceType _resourceType)
        {
            return resources.Find(_resource => _resource.ResourceType == _resourceType);
        }

        public Sprite GetResourceSprite(ResourceType _resourceType)
        {
            return resources.Find(_resource => _resource.ResourceType == _resourceType).Icon;
        }

        public Texture GetResourceTexture(ResourceType _resourceType)
        {
            return resources.Find(_resource => _resource.ResourceType == _resourceType).ResourceTexture;
        }
    }

    [System.Serializable]
    public class Resource
    {
        [field: SerializeField] public int ResourceCost { get; private set; } = 1;
        [field: SerializeField] public ResourceType ResourceType { get; private set; }
        [field: SerializeField] public Sprite Icon { get; private set; }
        [field: SerializeField] public ResourceMover ResourceMover { get; private set; }
        /// <summary>
        /// Amount granted per collection; ResourceController returns this from each
        /// CollectResource.
        /// </summary>
        [field: SerializeField] public int ResourceCount { get; private set; }
        [field: SerializeField] public Texture ResourceTexture { get; private set; }
    }
}
