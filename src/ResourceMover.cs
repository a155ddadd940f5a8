/*
 * Animates one pooled resource icon in two phases. First a coroutine carries it to a hop point,
 * lifting it along resourceMoveCurve. Then LateUpdate chases the given target until it is within
 * 0.1 units, and Hide frees the mover and runs the callback. IsBusy marks the mover as taken from
 * Config until Hide completes, and GetResourceType lets the pool match movers to resource types.
 */
using System.Collections;
using DG.Tweening;
using PlayerCode;
using UnityEngine;

public class ResourceMover : MonoBehaviour
{
    [SerializeField] private AnimationCurve resourceMoveCurve;

    [field: SerializeField] public bool IsBusy { get; private set; }
    [field: SerializeField] public ResourceType GetResourceType { get; private set; }

    [Header("Parameters")]
    [SerializeField] private float moveSpeed = 10f;

    private Transform target;
    private System.Action callback;
    private bool scaleEnd;
    private Coroutine coroutineStartResourceMove;
    private float resourceScale;
    private float startDistanceToTarget;
    private float currentDistance;
    /// <summary>
    /// Scales the curve's height offset above the hop point.
    /// </summary>
    private float yMultiplier = 4.0f;
    private Vector3 toPosition;
    private float interpolant;
    private float curveValue;
    private Vector3 pointToJump;
    private Vector3 toPos;

    private void LateUpdate()
    {
        // target stays null during the hop phase, so chasing starts only once the coroutine
        // assigns it.
        if (target != null)
        {
            transform.position = Vector3.MoveTowards(transform.position, target.position, moveSpeed * Time.deltaTime);
            if (Vector3.Distance(transform.position, target.position) < 0.1f)
                Hide();
        }
    }

    public void Init(ResourceType _resourceType)
    {
        GetResourceType = _resourceType;
        // With scaleEnd still false, this deactivates the mover at once and leaves it free.
        Hide();
    }

    public void Config(Transform _target, System.Action _callback, bool _scaleEnd, bool _withJump, bool _directionMove = false, float _delayToMove = 0.0f)
    {
        IsBusy = true;
        callback = _callback;
        scaleEnd = _scaleEnd;
        gameObject.SetActive(true);

        // Direction mode aims toward the target with a random offset inside a radius-2 sphere,
        // stretched to the full start-to-target distance. Otherwise it picks a random point within
        // radius 2 on a circle, whose y is later used as z.
        if (_directionMove)
            pointToJump = (_target.position + Random.insideUnitSphere * 2.0f - transform.position).normalized * Vector3.Distance(transform.position, _target.position);
        else 
            pointToJump = Random.insideUnitCircle * 2.0f;

        // With a jump, the hop point is 3 units above the start plus that horizontal offset;
        // without one, the mover heads straight for the target's current position.
        toPos = _withJump ? transform.position + new Vector3(pointToJump.x, 3f, _directionMove ? pointToJump.z : pointToJump.y) : _target.position;

        // Stops any earlier animation so a reused mover never runs two at once.
        if (coroutineStartResourceMove != null) StopCoroutine(coroutineStartResourceMove);
        coroutineStartResourceMove = StartCoroutine(PlayResourceAnimation(transform.position, toPos, _target, _delayToMove));
    }

    private IEnumerator PlayResourceAnimation(Vector3 _from, Vector3 _to, Transform _moveTaregt, float _delayToMove)
    {
        resourceScale = 1.2f;
        transform.DOKill();
        transform.DOScale(resourceScale, 0.1f);

        target = null;
        startDistanceToTarget = Vector3.Distance(_from, _to);
        currentDistance = startDistanceToTarget;

        transform.DOShakeRotation(2.0f, 120.0f, 5, 90, true).SetLoops(-1, LoopType.Incremental);
        do
        {
            // interpolant falls from 1 toward 0 as the mover nears the hop point. The Lerp over
            // 0..1 passes it through unchanged, so the curve is sampled backwards along the trip.
            interpolant = Mathf.InverseLerp(0.0f, startDistanceToTarget, currentDistance);
            curveValue = Mathf.Lerp(0.0f, 1.0f, interpolant);
            toPosition.Set(_to.x, _to.y + resourceMoveCurve.Evaluate(curveValue) * yMultiplier, _to.z);
            transform.position = Vector3.MoveTowards(transform.position, toPosition, Time.deltaTime * 10f);
            // Distance is measured in the horizontal plane only, so the curve's lift does not keep
            // the loop running.
            currentDistance = Vector3.Distance(transform.position, new Vector3(toPosition.x, transform.position.y, toPosition.z));

            yield return new WaitForFixedUpdate();
        } while (currentDistance > 0.05f);

        yield return new WaitForSeconds(_delayToMove);
        // Kills the endless shake before the chase phase begins.
        transform.DOKill();
        transform.DOScale(resourceScale, 0.1f);
        target = _moveTaregt;
    }

    private void Hide()
    {
        target = null;
        transform.DOKill();
        if (scaleEnd)
        {
            // When scaleEnd is set, deactivation, freeing and the callback all wait for the 0.2 s
            // shrink to finish.
            transform.DOScale(0.0f, 0.2f).SetEase(Ease.Flash).OnComplete(() =>
            {
                gameObject.SetActive(false);
                IsBusy = false;
                callback?.Invoke();
            });
        }
        else
        {
            gameObject.SetActive(false);
            IsBusy = false;
            callback?.Invoke();
        }
    }
}
