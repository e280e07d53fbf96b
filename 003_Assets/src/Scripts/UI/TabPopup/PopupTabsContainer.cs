// The game's tabbed popups (RankingsPopup): what a tab body asks of the popup holding it.
public interface PopupTabsContainer
{
    void ShowLoading();
    void HideLoading();
    bool IsLoadingOn();
    void SetIsLocked(bool _value);
}
