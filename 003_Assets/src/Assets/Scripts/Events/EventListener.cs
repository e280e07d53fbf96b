/// <summary>
/// Receives EventManager dispatches; ev is null for name-only dispatches.
/// </summary>
public interface EventListener
{
	void OnCustomEvent(EventManager.EventName type, CustomEvent ev);
}
