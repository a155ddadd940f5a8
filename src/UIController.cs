using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches between the panels that joined InterfacePanels: Intro when the player is loaded, Main
/// when the level starts, LevelResult when the castle falls.
/// </summary>
public class UIController : MonoBehaviour
{
    public static List<IInterfacePanel> InterfacePanels = new List<IInterfacePanel>();

    #region UnityMethods

    private void OnEnable()
    {
        GameManager.PlayerLoadedAction += PlayerLoadedReaction;
        GameManager.LevelStartAction += LevelStartReaction;
        GameManager.GameFallAction += GameFallReaction;
    }

    private void OnDisable()
    {
        GameManager.PlayerLoadedAction -= PlayerLoadedReaction;
        GameManager.LevelStartAction -= LevelStartReaction;
        GameManager.GameFallAction -= GameFallReaction;
    }

    private void OnDestroy()
    {
        InterfacePanels.Clear();
    }

    #endregion

    private void PlayerLoadedReaction() => ShowPanel(UIPanelType.Intro);

    private void LevelStartReaction() => ShowPanel(UIPanelType.Main);

    private void GameFallReaction() => ShowPanel(UIPanelType.LevelResult);

    // Show one panel, hide the others
    private void ShowPanel(UIPanelType _panelType)
    {
        foreach (var panel in InterfacePanels)
        {
            if (panel.UIPanelType == _panelType)
            {
                panel.Show();
            }
            else
            {
                panel.Hide();
            }
        }
    }
}
