/// <summary>
/// A UI panel that UIController shows and hides by its type.
/// </summary>
public interface IInterfacePanel
{
    UIPanelType UIPanelType { get; }

    void Hide();

    void Show();

    // Add panel to UIController's list of panels
    void Init();
}
