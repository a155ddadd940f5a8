/*
 * One pooled splash that shows a number or a text, with an optional icon, at a world position for
 * splashShowTime seconds and then hides itself. IsBusy stays true from Play until the coroutine
 * finishes, which is how the pool tells free splashes apart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class InfoSplashObject : MonoBehaviour
{
    #region SERIALIZE FIELDS
    [Header("Components")]
    [SerializeField] private RectTransform canvasContainer;
    [SerializeField] private TMP_Text splashText;
    [SerializeField] private Image splashIcon;

    [Header("Parameters")]
    [SerializeField] private Vector3 infoRotation = new Vector3(45f, 180f, 0f);
    [SerializeField] private float splashShowTime = 1.5f;
    #endregion

    public bool IsBusy { get; private set; }

    #region PRIVATE FIELDS
    private WaitForSeconds splashShowDellay;
    #endregion

    #region MONO
    private void Awake()
    {
        // Cached once, so every show reuses the same wait instead of allocating a new one.
        splashShowDellay = new WaitForSeconds(splashShowTime);
        gameObject.SetActive(false);
        canvasContainer.localEulerAngles = infoRotation;
    }
    #endregion

    #region PUBLIC METHODS
    public void Play(int _count, Sprite _icon, Color _color, Vector3 _position)
    {
        transform.position = _position;
        // Positive counts get a plus sign: 5 shows as +5, -3 as -3, and 0 as 0.
        splashText.text = (_count > 0 ? "+" : "") + _count;
        splashText.color = _color;
        splashIcon.sprite = _icon;
        splashIcon.enabled = _icon != null;
        IsBusy = true;
        // Activation has to come before StartCoroutine, because Unity cannot start a coroutine on
        // an inactive object.
        gameObject.SetActive(true);

        StartCoroutine(ShowSplash());
    }

    public void Play(string _text, Sprite _icon, Color _color, Vector3 _position)
    {
        transform.position = _position;
        splashText.text = _text;
        splashText.color = _color;
        splashIcon.sprite = _icon;
        splashIcon.enabled = _icon != null;
        IsBusy = true;
        gameObject.SetActive(true);

        StartCoroutine(ShowSplash());
    }
    #endregion

    #region PRIVATE METHODS
    private IEnumerator ShowSplash()
    {
        yield return splashShowDellay;
        gameObject.SetActive(false);
        IsBusy = false;
    }
    #endregion
}
