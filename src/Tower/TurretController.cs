using UnityEngine;

namespace Tower
{
    /// <summary>
    /// The tower on a Tower hex: its own turret, shown and working for the castle once the hex is open.
    /// </summary>
    public class TurretController : MonoBehaviour
    {
        [Header("Storages")]
        [SerializeField] private DependencyContainer dependencyContainerSO;

        [Header("Components")]
        [SerializeField] private CastleTurretController turret;

        public void Init(Hex _hex)
        {
            turret.ShowTurret(true);
            turret.Init(dependencyContainerSO.GetCastleController);
        }
    }
}
