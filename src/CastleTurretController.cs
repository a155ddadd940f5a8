/*
 * Drives a castle turret as a per-frame state machine. Searching asks the world controller for the
 * nearest enemy within shotDistance. Aiming yaws the platform and turns the barrel using a
 * ballistic solve that leads the moving target, and once it is aligned each muzzle fires a pooled
 * BallisticProjectile. Firing then sets a jittered cooldown, Waiting returns to Searching when
 * that cooldown passes, and game-period events stop or restart the cycle. The projectile pool is
 * filled once in Awake and only reused afterwards, and Init must supply the castle before any shot
 * because damage adds the castle hex level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

public class CastleTurretController : MonoBehaviour
{
    /// <summary>
    /// Stoped has no case in Update, so the turret idles until InvasionReaction sets Searching.
    /// Searching is the first member and so the default value of canonState, which means a turret
    /// with muzzles starts searching without waiting for an invasion.
    /// </summary>
    private enum CanonState
    {
        Searching,
        Aiming,
        Firing,
        Waiting,
        Stoped
    }
    
    [Header("Base")]
    [SerializeField] private DependencyContainer dependencyContainerSO;
    
    [Header("Turret Parameters")]
    [SerializeField] [Range(1, 30)] private float projVelocity = 10f;
    [SerializeField] private float shotDistance = 5f; 
    private float baseGravity = 9.8f;
    /// <summary>
    /// arcPeak is how far above the higher of the muzzle and impact heights the arc passes at half
    /// the flight time.
    /// </summary>
    private float arcPeak = 5f;
    [SerializeField] [Range(.1f, 10f)] private float cooldownTime = 1f;
    [SerializeField] private List<Transform> muzzles = new List<Transform>();
    [SerializeField] private int startProjectilesCount = 3;
    [SerializeField] private int basePower = 5;
    
    [Header("Turret components")]
    [SerializeField] private Transform gunBarrel;
    [SerializeField] private Transform turretPlatform;
    
    [Header("Projectile")]
    [SerializeField] private GameObject projPrefab;
    [SerializeField] private Transform projectilesContainer;
    
    // Private variables
    private CanonState canonState;
    private float cooldown;
    private List<BallisticProjectile> projectiles = new List<BallisticProjectile>();
    /// <summary>
    /// Scratch values reused across frames: diff is the flat direction to the target, fireVel and
    /// impactPos come from the solver, and difImpactPos is the per-muzzle spread point.
    /// </summary>
    private Vector3 diff, fireVel, impactPos, difImpactPos;
    private NavMeshHit hit;
    private Enemy.EnemyController target;
    private CastleController castle;
    
    #region UnityMethods

    private void Awake()
    {
        // Without muzzles nothing can fire, so the turret stays Stoped and no projectiles are
        // created.
        if (muzzles.Count == 0)
        {
            canonState = CanonState.Stoped;
        }
        else
        {
            PrepareProjectiles();
        }
    }

    private void OnEnable()
    {
        GameManager.StartInvasionAction += InvasionReaction;
        GameManager.StartPeriodAction += PeriodReaction;
        GameManager.StartTutorialAction += PeriodReaction;
        GameManager.GameFallAction += PeriodReaction;
    }

    private void OnDisable()
    {
        GameManager.StartInvasionAction -= InvasionReaction;
        GameManager.StartPeriodAction -= PeriodReaction;
        GameManager.StartTutorialAction -= PeriodReaction;
        GameManager.GameFallAction -= PeriodReaction;
    }
    
    #endregion

    // Cast castle in script  
    public void Init(CastleController _castle)
    {
        castle = _castle;
    }
    
    // Depending on period, stop canon
    private void PeriodReaction()
    {
        canonState = CanonState.Stoped;
    }
    
    // If invasion is starting - search target
    private void InvasionReaction()
    {
        // Only a turret with muzzles and an active platform resumes searching; a hidden one keeps
        // its current state.
        if (muzzles.Count > 0)
        {
            if (turretPlatform.gameObject.activeInHierarchy)
            {
                canonState = CanonState.Searching;
            }
        }
    }
    
    // Add start count of projectiles
    private void PrepareProjectiles()
    {
        // The pool size is fixed here. With the default 3 and three muzzles, a full volley uses
        // every projectile, so the next volley gets only those whose trail timers have finished.
        for (var i = 0; i < startProjectilesCount; i++)
        {
            AddProjectile();
        }
    }
    
    // Add projectil container
    private void AddProjectile()
    {
        // Projectiles spawn under projectilesContainer, and each one returns there after its shot.
        var proj = Instantiate(projPrefab, projectilesContainer).GetComponent<BallisticProjectile>();
        projectiles.Add(proj);
        proj.Initialize();
    }
    
    // Control visibility of turret
    public void ShowTurret(bool _show)
    {
        turretPlatform.gameObject.SetActive(_show);
    }
    
    private void Update()
    {
        switch (canonState)
        {
            case CanonState.Searching:
                SelectTarget();
                break;
            case CanonState.Aiming:
                Aim();
                break;
            case CanonState.Firing:
                Fire();
                break;
            case CanonState.Waiting:
                Wait();
                break;
        }
    }
    
    // State when canon Waiting. Allways check cooldown
    private void Wait()
    {
        if (Time.time > cooldown)
        {
            canonState = CanonState.Searching;
        }
    }
    
    // Check distance from castle to nearest enemy
    private void SelectTarget()
    {
        // Stays in Searching, retrying every frame, until an enemy within shotDistance is
        // returned.
        target = dependencyContainerSO.GetWorldController.GetNearestEnemy(transform.position, shotDistance);
        
        if (target != null)
        {
            canonState = CanonState.Aiming;
        }
    }
    
    // Fired shot, start cooldown
    private void Fire()
    {
        // The cooldown jitters by up to 0.1 s either way: with cooldownTime 1, the next search
        // starts between 0.9 and 1.1 s after the volley.
        cooldown = Time.time + cooldownTime + Random.Range(-.1f, .1f);
        canonState = CanonState.Waiting;
    }
    
    // Turret aiming from nearest enemy 
    private void Aim()
    {
        // Any exception thrown while aiming drops the turret back to Searching, so the next frame
        // picks a target afresh.
        try
        {
            var gravity = baseGravity;
            diff = target.transform.position - gunBarrel.position;
            diff.y = 0;
            
            // Yaws the platform toward the target's flat direction at up to 5 radians per second;
            // the barrel handles pitch.
            turretPlatform.rotation = Quaternion.LookRotation(Vector3.RotateTowards(turretPlatform.forward, 
                diff, 5 * Time.deltaTime, 0f));
            // The ballistic solve runs only once the yaw is within 0.5 degrees of the target,
            // measured at platform height.
            if (Mathf.Abs(Vector3.Angle(turretPlatform.forward, 
                    new Vector3(target.transform.position.x, turretPlatform.position.y, target.transform.position.z) -
                    turretPlatform.position)) < .5f)
            {
                if (Solve_ballistic_arc_lateral(gunBarrel.position, projVelocity, target.transform.position,
                    target.Velocity, arcPeak, out fireVel, out gravity, out impactPos))
                {
                    // muzzles[0].forward is taken as the barrel's current heading when turning
                    // toward the solved launch velocity.
                    gunBarrel.rotation = Quaternion.LookRotation(Vector3.RotateTowards(muzzles[0].forward, fireVel, 
                        5 * Time.deltaTime, 0f));

                    // A volley needs three things: the predicted impact within 0.2 units of the
                    // NavMesh, the barrel within 3 degrees of the launch velocity, and the impact
                    // z within ±24. Otherwise Aim keeps turning and retries next frame.
                    if (NavMesh.SamplePosition(impactPos, out hit, 0.2f, NavMesh.AllAreas))
                    {
                        if (Mathf.Abs(Vector3.Angle(gunBarrel.forward, fireVel)) < 3f)
                        {
                            if (Math.Abs(impactPos.z) <= 24f)
                            {
                                for (var i = 0; i < muzzles.Count; i++)
                                {
                                    // Shot clears IsFree, so each muzzle in this loop gets a
                                    // different projectile; a muzzle that finds none free skips
                                    // its shot.
                                    var proj =
                                        projectiles.Find(someProj => someProj.IsFree);
                            
                                    if (proj != null)
                                    {
                                        switch (i)
                                        {
                                            // The second and third muzzles scatter their aim point
                                            // 0.5 to 1 unit left or right and up to 1 unit forward
                                            // or back; every other muzzle hits the predicted
                                            // point.
                                            case 1:
                                                difImpactPos = impactPos +
                                                               turretPlatform.right * Random.Range(-1, -.5f) +
                                                               turretPlatform.forward * Random.Range(-1f, 1f);
                                                break;
                                            case 2:
                                                difImpactPos = impactPos +
                                                               turretPlatform.right * Random.Range(.5f, 1f) +
                                                               turretPlatform.forward * Random.Range(-1f, 1f);
                                                break;
                                            default:
                                                difImpactPos = impactPos;
                                                break;
                                        }
                                    
                                        // Flight time is straight-line distance over projVelocity,
                                        // so 20 units at speed 10 gives 2 s. Damage is basePower
                                        // plus the castle hex level, so Init must have run.
                                        proj.Shot(muzzles[i].position, difImpactPos, 
                                            Vector3.Distance(muzzles[i].position, impactPos) / projVelocity, 
                                            basePower + castle.ConcreteHex.GetHexLevel);

                                        if (canonState != CanonState.Firing)
                                        {
                                            canonState = CanonState.Firing;
                                        }
                                    }
                                } 
                            }
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            canonState = CanonState.Searching;
        }
    }

    /// <summary>
    /// Parameters for calculating shoot angle
    /// </summary>
    #region BallisticAngleMath

    private bool Solve_ballistic_arc_lateral(Vector3 proj_pos, float lateral_speed, Vector3 target, 
        Vector3 target_velocity, float max_height_offset, out Vector3 fire_velocity, out float gravity,
        out Vector3 impact_point)
    {
        // Outputs are zeroed so that a false return still leaves them defined.
        fire_velocity = Vector3.zero;
        gravity = 0;
        impact_point = Vector3.zero;
        
        Vector3 diff_dir = new Vector3(target_velocity.x, 0, target_velocity.z);
        Vector3 diff_pos = target - proj_pos;
        diff_pos.y = 0;
     
        // Finds the earliest time t at which a shot moving horizontally at lateral_speed meets the
        // target's horizontal motion, by solving (v·v − s²)t² + 2(d·v)t + d·d = 0. For example, a
        // still target 10 units away at speed 10 gives a = −100, b = 0 and c = 100, with roots 1
        // and −1, so t = 1.
        float a = Vector3.Dot(diff_dir, diff_dir) - lateral_speed * lateral_speed;
        float b = 2 * Vector3.Dot(diff_pos, diff_dir);
        float c = Vector3.Dot(diff_pos, diff_pos);
     
        double t0, t1;
        int num_sol = SolveQuadric(a, b, c, out t0, out t1);
        
        bool t0_valid = num_sol > 0 && t0 > 0;
        bool t1_valid = num_sol > 1 && t1 > 0;
        // No positive root means the target cannot be caught at this speed.
        if (!t0_valid && !t1_valid)
        {
            return false;
        }
     
        var t = (float) (t0_valid & t1_valid ? Mathf.Min((float) t0, (float) t1) : t0_valid ? t0 : t1);
     
        // The impact point extrapolates the target's full velocity over t, vertical part included.
        impact_point = target + target_velocity * t;
        var diff_impact = impact_point - proj_pos;
        fire_velocity = new Vector3(diff_impact.x, 0, diff_impact.z).normalized * lateral_speed;
     
        // The vertical motion is a parabola through y0 at launch, y1 at t/2 and y2 at t, which
        // yields gravity and the initial vertical speed. For example, y0 = 1, y2 = 0, arcPeak 5
        // and t = 2 give y1 = 6, gravity 11 and vertical speed 10.5.
        var y0 = proj_pos.y;
        var y1 = Mathf.Max(proj_pos.y, impact_point.y) + max_height_offset;
        var y2 = impact_point.y;
        gravity = -4*(y0 - 2*y1 + y2) / (t*t);
        fire_velocity.y = -(3*y0 - 4*y1 + y2) / t;

        return true;
    }

    /// <summary>
    /// Solves c0·x² + c1·x + c2 = 0 by normalising to x² + 2p·x + q and taking −p ± √(p² − q). s0
    /// is the larger root, and a discriminant within 1e-9 of zero counts as one root.
    /// </summary>
    private int SolveQuadric(double c0, double c1, double c2, out double s0, out double s1)
    {
        s0 = double.NaN;
        s1 = double.NaN;
     
        var p = c1 / (2 * c0);
        var q = c2 / c0;
        var D = p * p - q;
     
        if (IsZero(D))
        {
            s0 = -p;
            return 1;
        }
     
        if (D < 0)
        {
            return 0;
        }
     
        var sqrt_D = Math.Sqrt(D);
     
        s0 = sqrt_D - p;
        s1 = -sqrt_D - p;
        return 2;
    }
    
    private bool IsZero(double d) {
        return d > -1e-9 && d < 1e-9;
    }

    #endregion
}
