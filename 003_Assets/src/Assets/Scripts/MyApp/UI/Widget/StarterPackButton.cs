/*
 * Shows the starter pack's remaining time in hours and minutes every frame while the manager says
 * the pack should be seen, destroys itself once it shouldn't, and on open logs an icon metric
 * before opening the pack popup.
 */
using UnityEngine;

public class StarterPackButton : MonoBehaviour
{
	public UILabel timerLabel;
	private void Start(){}

	private void Update()
	{
		if (InstanceManager.StarterPackManager.ShouldSeeStarterPack())
		{
			double timeLeft = InstanceManager.StarterPackManager.GetTimeLeft();
			timerLabel.SetText(MyUtils.formatTime((float)timeLeft, MyUtils.TimeStringMode.HOURS_MINUTES, false), true);
		}
		else
		{
			Disapear();
		}
	}
	
	private void Disapear()
	{
		Destroy(gameObject);
	}
	
	public void OnOpenStarterPack()
	{
		InstanceManager.MetricsManager.StarterPackAction(MetricsManager.EStarterPackAction.Icon, InstanceManager.StarterPackManager.GetCampaignName(), string.Empty);
		InstanceManager.PopupManager.OpenStarterPackPopup();
	}
}
