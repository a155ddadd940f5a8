using UnityEngine;

/// <summary>
/// An enemy portal on a Portal hex; enemies appear at its spawn position.
/// </summary>
public class PortalController : MonoBehaviour
{
    [field: SerializeField] public Transform SpownPosition { get; private set; }

    [Header("Storages")]
    [SerializeField] private DependencyContainer dependencyContainerSO;

    public void Register()
    {
        dependencyContainerSO.GetWorldController.RegisterEnemyPortal(this);
    }
}
