/// <summary>
/// Contract for showing, hiding and querying a loading state, and for setting a locked flag.
/// </summary>
public interface PopupTabsContainer
{
	void ShowLoading();
	void HideLoading();
	bool IsLoadingOn();
	void SetIsLocked(bool _value);
}
