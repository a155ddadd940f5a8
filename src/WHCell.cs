/*
 * Shows and hides a cell's body with DOTween effects while keeping IsVisible in step; Init places
 * the cell and starts it hidden, and each show or animated hide first kills running tweens.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

public class WHCell : MonoBehaviour
{
    [Header("Res Body")]
    [SerializeField] private Transform cellUnit = default;

    [Header("Parameters")]
    [SerializeField] private float shakeTime = 0.15f;

    public bool IsVisible { get; private set; }


    private void OnDestroy()
    {
        transform.DOKill();
    }

    public void ShowCell()
    {
        // The integer Range excludes 4, so each axis turns 0 to 3 quarter turns, added onto the
        // current rotation.
        cellUnit.Rotate(Vector3.up, UnityEngine.Random.Range(0, 4) * 90);
        cellUnit.Rotate(Vector3.left, UnityEngine.Random.Range(0, 4) * 90);

        // Killing first stops an unfinished HideWithAnimation from deactivating the body after
        // this show.
        transform.DOKill();
        transform.DOScale(1, 0);
        cellUnit.gameObject.SetActive(true);
        IsVisible = true;

        transform.DOShakeScale(shakeTime, 1, 3, 90);
    }

    public void HideCell()
    {
        cellUnit.gameObject.SetActive(false);
        IsVisible = false;
    }


    public void HideWithAnimation()
    {
        transform.DOKill();

        // IsVisible stays true until the shrink completes.
        transform.DOScale(0, shakeTime).OnComplete(() =>
        {
            cellUnit.gameObject.SetActive(false);
            IsVisible = false;
        });
    }

    public void Init(Vector3 _localPosition)
    {
        transform.localPosition = _localPosition;

        HideCell();
    }
}
