using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The castle on the Castle hex: its health, refilled at each invasion start, its turrets, and the
/// contact points that enemies take to attack it. At zero health the game falls, once.
/// </summary>
public class CastleController : MonoBehaviour
{
    public static Action<int> DamageCastleAction;

    public Hex ConcreteHex { get; private set; }

    [Header("Storages")]
    [SerializeField] private DependencyContainer dependencyContainerSO;

    [Header("Castle Parameters")]
    [SerializeField] private int castleHealth = 100;

    [Header("Castle Components")]
    [SerializeField] private List<Transform> contactPoints = new List<Transform>();
    [SerializeField] private List<CastleTurretController> turrets = new List<CastleTurretController>();

    private int currentHealth;
    private readonly List<Transform> takenPoints = new List<Transform>();

    #region UnityMethods

    private void Awake()
    {
        dependencyContainerSO.GetCastleController = this;
    }

    private void OnEnable()
    {
        DamageCastleAction += DamageReaction;
        GameManager.StartInvasionAction += InvasionReaction;
    }

    private void OnDisable()
    {
        DamageCastleAction -= DamageReaction;
        GameManager.StartInvasionAction -= InvasionReaction;
    }

    #endregion

    public void Init(Hex _hex)
    {
        ConcreteHex = _hex;
        currentHealth = castleHealth;
        turrets.ForEach(_turret => _turret.Init(this));
    }

    private void InvasionReaction()
    {
        currentHealth = castleHealth;
    }

    // The fall is raised only by the hit that takes the health to zero
    private void DamageReaction(int _damage)
    {
        if (currentHealth <= 0)
        {
            return;
        }

        currentHealth -= _damage;
        if (currentHealth <= 0)
        {
            currentHealth = 0;
            GameManager.GameFallAction?.Invoke();
        }
    }

    /// <summary>
    /// The nearest free contact point and the action that frees it again, or (null, null) when all
    /// are taken.
    /// </summary>
    public (Transform, Action) GetFreeCP(Vector3 _position)
    {
        Transform result = null;

        foreach (var point in contactPoints)
        {
            if (!takenPoints.Contains(point) && (result == null ||
                Vector3.Distance(_position, point.position) < Vector3.Distance(_position, result.position)))
            {
                result = point;
            }
        }

        if (result == null)
        {
            return (null, null);
        }

        takenPoints.Add(result);
        return (result, () => takenPoints.Remove(result));
    }
}
