/*
 * Keeps a pool of floating number or text splashes and shows one each time either static action is
 * invoked. Awake fills the pool with poolSize instances under splashContainer. Each request takes
 * the first splash that is not busy. If all are busy, it adds one more and searches again, so the
 * pool grows with demand and is never trimmed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InfoSplashController : MonoBehaviour
{
    #region SERIALIZE FIELDS
    [Header("Components")]
    [SerializeField] private Transform splashContainer;

    [Header("Splash Prefab")]
    [SerializeField] private InfoSplashObject infoSplashPrefab;

    [Header("Parameters")]
    [SerializeField] private int poolSize = 15;
    #endregion

    #region PRIVATE FIELDS
    private List<InfoSplashObject> infoSplashObjects = new List<InfoSplashObject>();
    #endregion

    #region ACTION
    public static Action<Vector3, int, Color, Sprite> ShowInfoSplashAction;
    public static Action<Vector3, string, Color, Sprite> ShowStringInfoSplashAction;
    #endregion

    #region MONO BEHAVIOUR
    private void Awake()
    {
        CreatePool();
    }

    private void OnEnable()
    {
        ShowInfoSplashAction += PlayHitPoint;
        ShowStringInfoSplashAction += PlayHitPoint;
    }

    private void OnDisable()
    {
        ShowInfoSplashAction -= PlayHitPoint;
        ShowStringInfoSplashAction -= PlayHitPoint;
    }
    #endregion

    #region PRIVATE METHODS
    /// <summary>
    /// Both overloads share one name, so the int action and the string action each bind to the
    /// matching signature.
    /// </summary>
    private void PlayHitPoint(Vector3 _pos, int _count, Color _color, Sprite _icon) =>
        GetFreeSplash().Play(_count, _icon, _color, _pos);

    private void PlayHitPoint(Vector3 _pos, string _text, Color _color, Sprite _icon) =>
        GetFreeSplash().Play(_text, _icon, _color, _pos);

    private void CreatePool()
    {
        for (int i = 0; i < poolSize; i++)
            CreateNewSplash();
    }

    private void CreateNewSplash() =>
        infoSplashObjects.Add(Instantiate(infoSplashPrefab, splashContainer));

    private InfoSplashObject GetFreeSplash()
    {
        // If nothing is free, the recursive call after CreateNewSplash finds the newly added
        // splash, since a new instance starts with IsBusy false.
        var _result = infoSplashObjects.Find(_splash => !_splash.IsBusy);
        if (_result == null)
            CreateNewSplash();
        else
            return _result;

        return GetFreeSplash();
    }
    #endregion
}
