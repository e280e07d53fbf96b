/// <summary>
/// If daily missions have a pending update or rewards to claim, the task marks the user as up to
/// date and queues the inbox popup on its daily missions tab. It then finishes only when a
/// PopupClosed event for that same popup arrives; otherwise it finishes at once.
/// </summary>
public class DailyMissionsAutoFlowTask : Task, EventListener {
	private Popup popup = null;

	protected override void ExtendedPerform() {
		DailyMissionsController controller = InstanceManager.DailyMissionsController;
		if (controller.IsThereAnyUpdatePending || controller.IsThereAnyDailyMissionsToReward()) {
			controller.NotifyUserIsUpToDate();
			popup = InstanceManager.PopupFactory.GetPopupInbox(PopupInbox.EdefaultTab.DailyMissions);
			EventManager.Instance.AddEventListener(EventManager.EventName.PopupClosed, this, false);
			InstanceManager.PopupManager.EnqueuePopup(popup);
		} else {
			NotifyTaskIsDone();
		}
	}

	public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev) {
		if (popup != null && ((PopupEvent)_ev).popup == popup) {
			EventManager.Instance.RemoveEventListener(EventManager.EventName.PopupClosed, this);
			popup = null;
			NotifyTaskIsDone();
		}
	}
}
