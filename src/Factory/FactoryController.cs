/*
 * ShowFactory binds the controller to a hex and must run before the other methods, which all read
 * ConcreteHex. The hex's ZoneStockpile is the one count of stored units. PlaceResource raises it
 * and shows the next cell, and the pick-up coroutine lowers it and hides the top cell, so cells
 * below that count are the visible ones. Upgrade raises the hex level, adds workmen to match, and
 * may close a tutorial step that TutorialSystem flagged for this hex.
 */
using System.Collections;
using System.Collections.Generic;
using Common;
using Factory;
using PlayerCode;
using UnityEngine;

/// <summary>
/// The factory on a Fabric hex: its workmen (one per hex level) fill the warehouse, and while the
/// player stands in the status bar's zone the stock flies to the player one unit at a time.
/// </summary>
public class FactoryController : MonoBehaviour
{
    [Header("Storages")]
    [SerializeField] private DependencyContainer dependencyContainerSO;
    [SerializeField] private GameStorage gameStorageSO;
    [SerializeField] private TutorialStorage tutorialStorageSO;

    [field: Header("Factory Parameters")]
    [field: SerializeField] public ResourceType FactoryType { get; private set; }
    /// <summary>
    /// Upper bound for ZoneStockpile and also the number of cells built.
    /// </summary>
    [SerializeField] private int warehouseCapacity = 10;
    [SerializeField] private float cellSize = 0.5f;
    [SerializeField] private float pickUpDellay = 0.1f;

    [Header("Factory Components")]
    [SerializeField] private FactoryStatusBar statusBar;
    [SerializeField] private Transform warehouse;
    [SerializeField] private WHCell cellPrefab;
    [SerializeField] private WorkManController workmanPrefab;
    [field: SerializeField] public Transform WorkmanReleasePoint { get; private set; }
    [field: SerializeField] public Transform WorkmanShowPosition { get; private set; }

    public Hex ConcreteHex { get; private set; }

    public BuildingSettings GetConcreteFactorySettings => gameStorageSO.GetConcreteBuildingSettings(HexType.Fabric);

    private readonly List<WHCell> cells = new List<WHCell>();
    private readonly List<WorkManController> workmen = new List<WorkManController>();
    private Coroutine pickUpCoroutine;
    /// <summary>
    /// Set when the tutorial's upgrade step targets this hex; the next Upgrade clears it and
    /// reports the step finished.
    /// </summary>
    private bool needCloseStep;

    #region UnityMethods

    private void OnEnable()
    {
        statusBar.InteractAction += InteractReaction;
        TutorialSystem.StartUpgradeHexAction += UpgradeStepReaction;
    }

    private void OnDisable()
    {
        statusBar.InteractAction -= InteractReaction;
        TutorialSystem.StartUpgradeHexAction -= UpgradeStepReaction;
    }

    #endregion

    public void ShowFactory(Hex _hex)
    {
        ConcreteHex = _hex;
        statusBar.Init(this);

        // The warehouse is built once
        for (var i = cells.Count; i < warehouseCapacity; i++)
        {
            var cell = Instantiate(cellPrefab, warehouse);
            // A 3x3 layer is filled before stacking: x = i%3, z = (i/3)%3, y = i/9. For example, i
            // = 10 gives (1, 1, 0) times cellSize, the second cell of the second layer.
            cell.Init(new Vector3(i % 3, i / 9, i / 3 % 3) * cellSize);
            cells.Add(cell);
        }

        // Shows the first ZoneStockpile cells, so the warehouse matches the stock the hex already
        // holds.
        for (var i = 0; i < cells.Count; i++)
        {
            if (i < ConcreteHex.ZoneStockpile)
            {
                cells[i].ShowCell();
            }
            else
            {
                cells[i].HideCell();
            }
        }

        AddWorkmen();
    }

    // One workman per hex level; those destroyed by a fall are replaced
    private void AddWorkmen()
    {
        // Destroyed workmen compare equal to null under Unity's overload, so they are dropped here
        // before counting.
        workmen.RemoveAll(_workman => _workman == null);
        while (workmen.Count < ConcreteHex.GetHexLevel)
        {
            var workman = Instantiate(workmanPrefab, WorkmanShowPosition.position, Quaternion.identity, transform);
            workman.Init(this);
            workmen.Add(workman);
        }
    }

    public bool CanReceiveResources()
    {
        return ConcreteHex.ZoneStockpile < warehouseCapacity;
    }

    public Transform GetPlacePosition()
    {
        // Clamped so a full warehouse returns the last cell instead of indexing past the list. For
        // example, capacity 10 with stock 10 gives cell 9.
        return cells[System.Math.Min(ConcreteHex.ZoneStockpile, cells.Count - 1)].transform;
    }

    public void PlaceResource()
    {
        // When the warehouse is full the call does nothing, so callers check CanReceiveResources
        // first.
        if (CanReceiveResources())
        {
            // The index is the old count, which is the first hidden cell; it is shown before the
            // count goes up.
            cells[ConcreteHex.ZoneStockpile].ShowCell();
            ConcreteHex.ZoneStockpile++;
            statusBar.SetCount(ConcreteHex.ZoneStockpile);
        }
    }

    public void Upgrade()
    {
        ConcreteHex.UpgradeHex();
        statusBar.Init(this);
        AddWorkmen();

        // Only the first upgrade after the flag was set closes the tutorial step.
        if (needCloseStep)
        {
            needCloseStep = false;
            TutorialSystem.FinishTutorialStepAction?.Invoke();
        }
    }

    private void UpgradeStepReaction(Vector2 _hexPosition)
    {
        if (ConcreteHex != null && ConcreteHex.GetHexPosition == _hexPosition)
        {
            needCloseStep = true;
            tutorialStorageSO.TutorialTarget = statusBar.transform;
        }
    }

    private void InteractReaction(bool _playerIn)
    {
        // Any running transfer is stopped first, so leaving the zone ends it and re-entering never
        // runs two at once.
        if (pickUpCoroutine != null)
        {
            StopCoroutine(pickUpCoroutine);
        }

        if (_playerIn)
        {
            pickUpCoroutine = StartCoroutine(PickUpProcess());
        }
    }

    // While the player is in, the stock flies to the player one unit at a time
    private IEnumerator PickUpProcess()
    {
        var player = dependencyContainerSO.GetPlayerController;
        var pause = new WaitForSeconds(pickUpDellay);

        while (true)
        {
            // With no stock it waits a frame and checks again, so units made while the player
            // stays in the zone still reach the player.
            if (ConcreteHex.ZoneStockpile == 0)
            {
                yield return null;
                continue;
            }

            // The count is lowered before indexing. With stock 3, cell 2, the top one, is hidden.
            ConcreteHex.ZoneStockpile--;
            var cell = cells[ConcreteHex.ZoneStockpile];
            cell.HideWithAnimation();
            statusBar.SetCount(ConcreteHex.ZoneStockpile);
            // The stock drops at once, but the player's count only changes when the move effect
            // invokes this callback.
            ResourcePoolController.PlayResourceMoveAction?.Invoke(cell.transform.position, player.ResPoint, FactoryType,
                () => player.AddResource(FactoryType, 1), true);
            yield return pause;
        }
    }
}
