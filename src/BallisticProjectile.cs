/*
 * Pooled projectile that the turret fires along a one-bounce DOTween jump, damaging each enemy
 * collider it touches and then bursting with a briefly enlarged collider. Initialize parks it
 * hidden and free. Shot detaches it, arms the collider and starts the jump. When the jump
 * completes it calls BlowUp, whose two timed tweens first shrink the collider back and later
 * return the object to its parent or destroy it. IsFree is the pool flag the turret reads: it is
 * false from Shot until the trail timer ends.
 */
using DG.Tweening;
using SoundManagerCode;
using UnityEngine;

public class BallisticProjectile : MonoBehaviour
{
    // Public variables
    public bool IsFree { get; private set; } = true;
    
    [Header("Storages")]
    [SerializeField] private DependencyContainer dependencyContainerSO;
    
    [Header("Component")]
    [SerializeField] private Transform projBody;
    [SerializeField] private Transform projTrail;
    [SerializeField] private SphereCollider projCollider;
    
    [Header("Projectile Settings")]
    [SerializeField] private float explosionProjRadius;
    [SerializeField] private float normalProjRadius;
    
    [SerializeField] private float explosionTime = .05f;
    [SerializeField] private float trailTime = 1f;
    
    // Private variables
    private int power = 5;
    private Transform parentContainer;

    #region UnityMethods

    private void Awake()
    {
        // Remembered so BlowUp can return the projectile under its pool container after Shot
        // detached it.
        parentContainer = transform.parent;
    }

    /// <summary>
    /// Kills pending tweens so no jump or timer callback runs against a disabled projectile.
    /// </summary>
    private void OnDisable() => transform.DOKill();

    private void OnTriggerEnter(Collider _other)
    {
        // Runs on any trigger contact while the collider is enabled, both in flight and during the
        // short explosion window.
        if (_other.tag.Equals(Tags.Enemy))
        {
            dependencyContainerSO.GetWorldController.DamageEnemy(_other.transform, power);
        }
    }

    #endregion

    // Setting on the state "Free to shot"
    public void Initialize()
    {
        IsFree = true;
        projCollider.enabled = false;
        projBody.gameObject.SetActive(false);
        projTrail.gameObject.SetActive(false);
    }
    
    // Shot to direction
    public void Shot(Vector3 _pos, Vector3 _target, float _time, int _power)
    {
        power = _power;
        transform.position = _pos;
        // Unparented so movement of the turret hierarchy does not drag the projectile mid-flight.
        transform.parent = null;
        projBody.gameObject.SetActive(true);
        projTrail.gameObject.SetActive(true);
        
        IsFree = false;
        projCollider.radius = normalProjRadius;
        projCollider.enabled = true;

        SoundManager.PlaySomeSoundOnce?.Invoke(SoundType.TurretShot);
        
        transform.DOJump(_target, 10f, 1, _time)
            .SetEase(Ease.Linear)
            .OnComplete(() => 
                {
                    BlowUp();
                });
    }

    // BlowUp VFX
    private void BlowUp()
    {
        transform.DOKill();
        
        projBody.gameObject.SetActive(false);
        projCollider.radius = explosionProjRadius;
        // Both scale tweens serve as timers through OnComplete. With explosionTime 0.05 and
        // trailTime 1, the explosion radius lasts 0.05 s and the projectile becomes free again
        // after 1 s.
        transform.DOScaleX(1f, explosionTime)
            .OnComplete(() =>
            {
                projCollider.radius = normalProjRadius;
                projCollider.enabled = false;
            });
        transform.DOScaleX(1f, trailTime)
            .OnComplete(() =>
            {
                projTrail.gameObject.SetActive(false);
                IsFree = true;
                
                if (parentContainer == null)
                {
                    Destroy(gameObject);
                }
                else
                {
                    transform.parent = parentContainer;
                }
            });
        Effects.ParticleController.PlayParticleAction?.Invoke(transform.position, ParticleType.ProjectileHit);
    }
}
