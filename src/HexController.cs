/*
 * Drives one hex cell of the world map. It places the cell from its grid coordinates and keeps the
 * fog, filling and coin-drop visuals in step with the Hex data's state. It opens the cell when the
 * drop zone reports that the price has been paid. The Hex object is shared with OpenHexDropZone,
 * which lowers its price in place, and a clone taken in Awake restores it on a fall. Static game
 * and tutorial events switch the coin drop on and off. Opening a hex asks the world controller to
 * try its listed neighbours and, if this hex was the pending tutorial target, ends that step.
 */
using System.Collections.Generic;
using DG.Tweening;
using PlayerCode;
using SoundManagerCode;
using Tower;
using UnityEngine;
using UnityEngine.UI;
using Common;

public class HexController : MonoBehaviour
{
    #region SERIALIZE FIELDS
    [Header("Storages")]
    [SerializeField] private DependencyContainer dependencyContainerSO;
    [SerializeField] private TutorialStorage tutorialStorageSO;

    [Header("Hex Components")]
    [SerializeField] private Transform fogTransform;
    [SerializeField] private Transform filling;
    [SerializeField] private Transform coinDropContainer;
    [SerializeField] private Transform contactContainer;
    [SerializeField] private OpenHexDropZone coinDrop;
    [SerializeField] private Gradient tutorialStepGradient;

    [Header("Controller")]
    [SerializeField] private FactoryController factoryController;
    [SerializeField] private CastleController castleController;
    [SerializeField] private TurretController turretController;
    [SerializeField] private PortalController portalController;
    #endregion

    #region PARAMETERS FIELDS
    [field: Header("World settings")]
    [field: SerializeField] public Vector2 HexActivator { get; private set; }
    [field: SerializeField] public Image OpenImage { get; private set; }

    public Vector3 ActivatorPosition;
    #endregion

    #region SETTINGS FIELDS
    [field: Header("Hex Info")]
    [field: SerializeField] public Hex ConcreteHex { get; private set; } = new Hex();
    /// <summary>
    /// Grid coordinates handed to the world controller's TryOpenHex each time this hex opens.
    /// </summary>
    [SerializeField] public List<Vector2> OpeningHexs = new List<Vector2>();

    [Header("Hex Parameters")]
    [SerializeField] private float outerRadius = 2.0f;
    [SerializeField] private float gradientIntensity = 1.0f;

    [Header("Gizmos settings")]
    [SerializeField] private GUIStyle textStyle;
    [SerializeField] private Color coordinateColor;
    [SerializeField] private Color normalPriceColor;
    #endregion

    #region PRIVATE FIELDS
    private float innerRadius;
    private Vector3 concreteCellPosition = Vector3.zero;
    private Hex startingHex;
    /// <summary>
    /// Set while this hex is the current tutorial target, so OpenHex knows to stop the highlight
    /// loop and finish the step.
    /// </summary>
    private bool needCloseStep;
    #endregion

    #region GIZMOS PARAMETERS
    public HexGizmoStatus HexGizmoStatus;
    #endregion

    #region MONO BEHAVIOUR
    private void Awake()
    {
        // The clone is taken before play can change ConcreteHex, so FallRection can return to the
        // serialized start state even though the drop zone lowers ZonePrice on the live object.
        startingHex = (Hex)ConcreteHex.Clone();
        SetHexOnPosition();
    }

    private void OnEnable()
    {
        // These events are static, so each subscription is undone in OnDisable; otherwise a
        // disabled or destroyed hex would keep reacting.
        GameManager.GameStartAction += GameStartReaction;
        GameManager.GameFallAction += FallRection;
        GameManager.StartInvasionAction += InvasionReaction;
        GameManager.StartPeriodAction += PeriodReaction;
        Hex.OpenHexAction += OpenHexReaction;
        TutorialSystem.StartOpenHexAction += OpenStepReaction;
        TutorialSystem.FinishAllTutorialAction += FinishTutorialReaction;
    }

    private void OnDisable()
    {
        GameManager.GameStartAction -= GameStartReaction;
        GameManager.GameFallAction -= FallRection;
        GameManager.StartInvasionAction -= InvasionReaction;
        GameManager.StartPeriodAction -= PeriodReaction;
        Hex.OpenHexAction -= OpenHexReaction;
        TutorialSystem.StartOpenHexAction -= OpenStepReaction;
        TutorialSystem.FinishAllTutorialAction -= FinishTutorialReaction;
    }

    private void OnDestroy()
    {
        // Stops the looping tutorial gradient and the fill tween so they don't keep animating a
        // destroyed object.
        OpenImage.DOKill();
        filling.DOKill();
    }
    #endregion

    #region PRIVATE METHODS
    /// <summary>
    /// Hex.OpenHexAction is static, so every subscribed hex rechecks its activator each time the
    /// event fires.
    /// </summary>
    private void OpenHexReaction() => CheckHexActivator();

    private void GameStartReaction() => dependencyContainerSO.GetWorldController.AddHex(this);

    /// <summary>
    /// Hidden and Unavailable look the same. Available shows the coin drop only once the tutorial
    /// is finished, and wires OpenHex as the drop zone's finish callback. Open hands the hex to the
    /// controller matching its type; types not listed get only the visual change.
    /// </summary>
    private void SelectHexMode()
    {
        switch (ConcreteHex.GetHexState)
        {
            case HexState.Unavailable:
                fogTransform.gameObject.SetActive(true);
                filling.gameObject.SetActive(false);
                coinDropContainer.gameObject.SetActive(false);
                break;

            case HexState.Hidden:
                fogTransform.gameObject.SetActive(true);
                filling.gameObject.SetActive(false);
                coinDropContainer.gameObject.SetActive(false);
                break;

            case HexState.Available:
                fogTransform.gameObject.SetActive(false);
                filling.gameObject.SetActive(false);
                coinDropContainer.gameObject.SetActive(tutorialStorageSO.IsTutorialFinished());
                coinDrop.Init(ConcreteHex, OpenHex);
                break;

            case HexState.Open:
                switch (ConcreteHex.GetHexType)
                {
                    case HexType.Castle:
                        castleController.Init(ConcreteHex);
                        break;

                    case HexType.Tower:
                        turretController.Init(ConcreteHex);
                        break;

                    case HexType.Portal:
                        portalController.Register();
                        break;

                    case HexType.Fabric:
                        factoryController.ShowFactory(ConcreteHex);
                        break;
                }
                fogTransform.gameObject.SetActive(false);
                filling.gameObject.SetActive(true);
                coinDropContainer.gameObject.SetActive(false);
                break;
        }
    }

    public void CheckHexActivator()
    {
        // Only Hidden hexes are promoted, and only when an activator is set and the world
        // controller reports that it can activate; Unavailable hexes are left as they are.
        if (ConcreteHex.GetHexState == HexState.Hidden)
            if (HexActivator != Vector2.zero && dependencyContainerSO.GetWorldController.CanActivate(HexActivator))
            {
                ConcreteHex.MakeAvailable();
                SelectHexMode();
            }
    }

    public void OpenHex()
    {
        SoundManager.PlaySomeSoundOnceAtPosition?.Invoke(SoundType.OpenHex, transform.position);

        ConcreteHex.OpenHex();
        // A zero-length tween snaps the filling 8 units up, then its callback drops it to 0 over
        // 0.4 s with OutQuad, so the fill falls into place.
        filling.DOLocalMoveY(8f, 0).OnComplete(() =>
        {
            filling.DOLocalMoveY(0, 0.4f).SetEase(Ease.OutQuad);
            filling.gameObject.SetActive(true);
        });
        // Runs after ConcreteHex.OpenHex so the switch sees the new state and initialises the
        // matching controller.
        SelectHexMode();

        if (OpeningHexs != null)
            for (int i = 0; i < OpeningHexs.Count; i++)
                dependencyContainerSO.GetWorldController.TryOpenHex(OpeningHexs[i]);

        // Coming after the neighbours are tried, this lets the tutorial move on only once the
        // target hex has actually been opened.
        if (needCloseStep)
        {
            OpenImage.DOKill();
            needCloseStep = false;
            TutorialSystem.FinishTutorialStepAction?.Invoke();
        }
    }

    public void SetHexOnPosition()
    {
        // For outer 2 this gives an inner radius of about 1.732, the half-width used for
        // horizontal spacing.
        innerRadius = outerRadius * 0.866025404f;
        // y/2 is integer division: on even rows the y×0.5 term cancels it, so x = q × 2·inner, and
        // odd rows shift half a cell; z = r × 1.5·outer. For (1,2) with outer 2: x ≈ 3.46, z = 6.
        concreteCellPosition.x = (
            ConcreteHex.GetHexPosition.x + ConcreteHex.GetHexPosition.y * 0.5f - ConcreteHex.GetHexPosition.y / 2) 
            * (innerRadius * 2f);
        // Every hex sits on the y = 0 plane.
        concreteCellPosition.y = 0f;
        concreteCellPosition.z = ConcreteHex.GetHexPosition.y * (outerRadius * 1.5f);

        transform.position = concreteCellPosition;
    }

    public void InitHex(Hex _hex)
    {
        // Replaces the hex data, then aims the contact container at the activator and refreshes
        // the visuals for the new state.
        ConcreteHex = _hex;
        SetContactPoint();
        SelectHexMode();
    }

    private void SetContactPoint()
    {
        if (HexActivator != Vector2.zero)
            contactContainer.rotation = Quaternion.LookRotation(dependencyContainerSO.GetWorldController.GetHexPosition(HexActivator) - transform.position);
    }

    /// <summary>
    /// Takes a fresh copy of the stored start state, so play never alters it.
    /// </summary>
    private void FallRection() => ConcreteHex = (Hex)startingHex.Clone();

    /// <summary>
    /// Only the Available hex at the broadcast position becomes the tutorial target. Its coin drop
    /// is forced on and its image cycles the gradient endlessly (loops -1), each cycle lasting
    /// gradientIntensity seconds. Every other Available hex hides its coin drop, so only the target
    /// can be paid.
    /// </summary>
    private void OpenStepReaction(Vector2 _hexPosition)
    {
        if (ConcreteHex.GetHexPosition == _hexPosition && ConcreteHex.GetHexState == HexState.Available)
        {
            tutorialStorageSO.TutorialTarget = OpenImage.transform;
            coinDropContainer.gameObject.SetActive(true);
            needCloseStep = true;
            OpenImage.DOGradientColor(tutorialStepGradient, gradientIntensity).SetLoops(-1);
        }
        else
        {
            if (ConcreteHex.GetHexState == HexState.Available)
                coinDropContainer.gameObject.SetActive(false);
        }
    }

    private void FinishTutorialReaction()
    {
        // When the tutorial ends, every Available hex shows its coin drop again.
        if (ConcreteHex.GetHexState == HexState.Available)
            coinDropContainer.gameObject.SetActive(true);
    }

    private void InvasionReaction()
    {
        // Coin drops are hidden on Available hexes while an invasion runs.
        if (ConcreteHex.GetHexState == HexState.Available)
            coinDropContainer.gameObject.SetActive(false);
    }

    private void PeriodReaction()
    {
        // When a new period starts, the coin drop returns only if the tutorial is finished.
        if (ConcreteHex.GetHexState == HexState.Available)
            coinDropContainer.gameObject.SetActive(tutorialStorageSO.IsTutorialFinished());
    }
    #endregion
}
