/*
 * Keeps its GameObject active only while CustomSettings.QualityThreshold is at least
 * minimumQuality. It checks on Awake and again on every CheckMinimumQuality event.
 */
using UnityEngine;

public class MinimumQualityCheck : MonoBehaviour, EventListener {

  public int minimumQuality;

  private void Awake() {
    EventManager.Instance.AddEventListener(EventManager.EventName.CheckMinimumQuality, this);
    CheckQuality();
  }

  private void OnDestroy() {
    if(EventManager.Instance != null)
      EventManager.Instance.RemoveEventListener(EventManager.EventName.CheckMinimumQuality, this);
  }

  /// <summary>
  /// An equal value passes: a threshold of 100 with a minimum of 100 stays active. With no
  /// CustomSettings, the active state is left as it is.
  /// </summary>
  private void CheckQuality() {
    if(InstanceManager.CustomSettings != null)
      gameObject.SetActive( (InstanceManager.CustomSettings.QualityThreshold >= minimumQuality));
  }

  public void OnCustomEvent(EventManager.EventName type, CustomEvent ev) {
    switch(type) {
    case EventManager.EventName.CheckMinimumQuality:
      CheckQuality();
      break;
    }
  }
}
