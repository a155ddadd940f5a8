/*
 * Drives the level-result panel. On Awake it registers itself with UIController and wires the
 * replay button. Each time it is shown, it fills the text with the stored best result and the
 * postfix. The button stays disabled for interactDellay seconds after showing. A click plays a
 * sound, raises GameManager.PlayerLoadedAction and hides the panel.
 */
using UnityEngine.Events;
using TMPro;
using DG.Tweening;
using SoundManagerCode;
using UnityEngine;
using UnityEngine.UI;

public class ResultPanelController : MonoBehaviour, IInterfacePanel
{
    [Header("Base")]
    [SerializeField] private Transform panelContainer;
    [SerializeField] private UIPanelType uiPanelType = UIPanelType.LevelResult;
    [SerializeField] private DependencyContainer dependencyContainerSO;
    [SerializeField] private string resultPostfix = " days";


    [Header("Components")]
    [SerializeField] private TMP_Text resultText;
    [SerializeField] private Button playAgainButton;
    [SerializeField] private float interactDellay = 1.5f;

    #region Main

    private void Awake()
    {
        Init();
        PrepareButton();
    }

    private void PrepareButton()
    {
        // Clearing first leaves a single handler even if PrepareButton runs more than once.
        playAgainButton.onClick.RemoveAllListeners();
        playAgainButton.onClick.AddListener
            (
            () =>
            {
                SoundManager.PlaySomeSoundOnce?.Invoke(SoundType.ButtonClick);
                GameManager.PlayerLoadedAction?.Invoke();
                Hide();
            }
            );
    }

    private void ShowPanel()
    {
        SoundManager.PlaySomeSoundOnce?.Invoke(SoundType.Defeat);

        playAgainButton.interactable = false;

        // The X-scale tween doubles as the delay: when it completes after interactDellay seconds,
        // the button becomes clickable again.
        playAgainButton.transform.DOScaleX(1, interactDellay)
            .OnComplete
            (
            () =>
            {
                playAgainButton.interactable = true;
            }
            );

        // BestResult is read at every show, so the text reflects the container's value at that
        // moment.
        resultText.text = $"{dependencyContainerSO.BestResult}{resultPostfix}";
    }

    #endregion

    #region UI

    public UIPanelType UIPanelType => uiPanelType;

    #endregion

    #region Dependency

    public void Hide() => panelContainer.gameObject.SetActive(false);

    public void Show()
    {
        panelContainer.gameObject.SetActive(true);
        ShowPanel();
    }

    public void Init() => UIController.InterfacePanels.Add(this);

    #endregion
}
