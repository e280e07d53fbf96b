// Receiver of EventManager's events.
public interface EventListener
{
    void OnCustomEvent(EventManager.EventName type, CustomEvent ev);
}
