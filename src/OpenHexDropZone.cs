/*
 * Collects the coin price for opening a hex while the player stands on it. Init, called by
 * HexController, binds the shared Hex and a finish callback. Entering the trigger starts a
 * coroutine that takes coins each tick in doubling amounts, lowers the Hex's ZonePrice in place
 * and flies a coin to the zone, whose arrival updates the price text. When the price reaches zero,
 * the finish callback opens the hex. If the player runs out of coins or moves beyond
 * maxDropDistance, the zone re-arms for the next entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PlayerCode;
using ResourcesCode;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OpenHexDropZone : MonoBehaviour
{
    #region SERIALIZE FIELDS
    [Header("Storages")]
    [SerializeField] private DependencyContainer dependencyContainerSO;
    [SerializeField] private PlayerStorage playerStorageSO;
    [SerializeField] private ResourcesStorage resourcesStorageSO;

    [Header("Components")]
    [SerializeField] private Transform dropPosition;
    [SerializeField] private Image contactImage;

    [Header("Parameters")]
    [SerializeField] private float maxDropDistance = 3f;
    [SerializeField] private float dropFrequency = 0.2f;
    [SerializeField] private Color borderColor = Color.white;

    [Header("Price Block")]
    [SerializeField] private TMP_Text priceText;
    #endregion

    #region PRIVATE FIELDS
    /// <summary>
    /// Blocks a second drop from starting: cleared when a drop starts, and set again only if some
    /// price remains.
    /// </summary>
    private bool canGet;
    private int restCount;
    /// <summary>
    /// Number of coins to take on the next tick; it doubles after every tick.
    /// </summary>
    private int iteration = 1;
    private Action finishAction;
    private Hex concreteHex;
    private Coroutine dropCoroutine;
    private Transform plyerResPoint;
    private Transform plyerTransform;
    private WaitForSeconds tickDellay;
    #endregion

    #region PUBLIC METHODS
    public void Init(Hex _hex, Action _finishAction)
    {
        tickDellay = new WaitForSeconds(dropFrequency);
        plyerResPoint = dependencyContainerSO.GetPlayerController.ResPoint;
        plyerTransform = dependencyContainerSO.GetPlayerController.transform;
        concreteHex = _hex;
        restCount = _hex.ZonePrice;
        canGet = true;
        finishAction = _finishAction;
        ShowPrice();
    }
    #endregion

    #region PRIVATE METHODS
    private void OnTriggerEnter(Collider _other)
    {
        if (canGet)
        {
            if (_other.tag.Equals(Tags.Player))
            {
                // A player with no coins starts nothing, and canGet stays true so a later entry
                // can still begin a drop.
                if (playerStorageSO.ConcretePlayer.HaveResources(ResourceType.Coin) > 0)
                {
                    StartDrop();
                    contactImage.color = borderColor;
                    contactImage.rectTransform.DOScale(new Vector3(1.2f, 0.12f, 1.2f), 0.3f);
                }
            }
        }
    }

    private void OnTriggerExit(Collider _other)
    {
        if (_other.tag.Equals(Tags.Player))
        {
            contactImage.color = Color.white;
            contactImage.rectTransform.DOScale(new Vector3(1f, 0.1f, 1f), 0.3f);
        }
    }

    private void StartDrop()
    {
        iteration = 1;
        canGet = false;
        if (dropCoroutine != null) StopCoroutine(dropCoroutine);
            dropCoroutine = StartCoroutine(DropProcess());
    }

    private void StopDrop()
    {
        if (dropCoroutine != null)
            StopCoroutine(dropCoroutine);
    }

    private IEnumerator DropProcess()
    {
        // Each tick needs price left, the player within maxDropDistance of the zone, and at least
        // one coin; the loop ends as soon as any of these fails.
        while (concreteHex.ZonePrice > 0
            && Vector3.Distance(plyerTransform.position, transform.position) <= maxDropDistance
            && playerStorageSO.ConcretePlayer.HaveResources(ResourceType.Coin) > 0)
        {
            TakeResources();
            SoundManagerCode.SoundManager.PlaySomeSoundOnceAtPosition?.Invoke(SoundManagerCode.SoundType.Coin, transform.position);
            // ShowPrice runs as the coin's arrival callback, so the displayed price lags the real
            // one until each coin lands.
            ResourcePoolController.PlayResourceMoveDirectionAction?.Invoke(plyerResPoint.position, dropPosition, ResourceType.Coin, ShowPrice, true);
            yield return tickDellay;
            iteration *= 2;
        }

        if (concreteHex.ZonePrice > 0)
            canGet = true;
        else
            finishAction?.Invoke();

        StopDrop();
    }

    private void TakeResources()
    {
        // Takes the smaller of iteration and the remaining price: with enough coins and a price of
        // 10, the ticks take 1, 2, 4, then 3.
        var count = concreteHex.ZonePrice >= iteration ? iteration : concreteHex.ZonePrice;
        var result = playerStorageSO.ConcretePlayer.GetResource(ResourceType.Coin, count);
        // Subtracts the amount GetResource returned rather than the requested count.
        concreteHex.ZonePrice -= result;
        // The splash shows the payment as a negative number, offset up and to the right of the
        // player.
        InfoSplashController.ShowInfoSplashAction?.Invoke(dependencyContainerSO.GetPlayerController.transform.position + Vector3.up * 1.5f + Vector3.right * 3, -result, Color.white, resourcesStorageSO.GetResourceSprite(ResourceType.Coin));
    }

    private void ShowPrice() => priceText.text = concreteHex.ZonePrice.ToString();
    #endregion
}
