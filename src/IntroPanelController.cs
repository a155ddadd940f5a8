using UnityEngine;

/// <summary>
/// Registers itself during Awake. Hide and Show toggle only the container, so this component stays
/// active and registered.
/// </summary>
public class IntroPanelController : MonoBehaviour, IInterfacePanel
{
    // Public variables
    public UIPanelType UIPanelType => uiPanelType;
    
    [Header("Base")]
    [SerializeField] private UIPanelType uiPanelType = UIPanelType.Intro;
    [SerializeField] private Transform panelContainer;
    
    #region UnityMethods

    private void Awake()
    {
        Init();
    }

    #endregion

    // Hide panel
    public void Hide()
    {
        panelContainer.gameObject.SetActive(false);
    }
    
    // Show panel
    public void Show()
    {
        panelContainer.gameObject.SetActive(true);
    }

    // Init panel - add panel to list of panels
    public void Init()
    {
        UIController.InterfacePanels.Add(this);
    }
}
