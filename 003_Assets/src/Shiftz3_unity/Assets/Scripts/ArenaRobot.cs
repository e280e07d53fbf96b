/*
 * Shrinks a set of light objects to nothing while the hangar is open and grows them back to their
 * recorded scales when it closes. Awake registers for both hangar events and records each light's
 * starting scale. OnCustomEvent tweens every light over a quarter second. OnDestroy unregisters
 * only if the event manager still exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArenaRobot : MonoBehaviour, EventListener {
  public List<GameObject> fakeLights = new List<GameObject>();
  List<Vector3> scales = new List<Vector3>();

  void Awake(){
    EventManager.Instance.AddEventListener(EventManager.EventName.HangarStart, this);
    EventManager.Instance.AddEventListener(EventManager.EventName.HangarEnd, this);
    for(int i = 0; i < fakeLights.Count; i++){
      scales.Add( fakeLights[i].transform.localScale );
    }
  }

  void OnDestroy(){
    if(EventManager.Instance != null){
      EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarStart, this);
      EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarEnd, this);
    }
  }

  public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
  {
    switch(type)
    {
      case EventManager.EventName.HangarStart:
        for(int i = 0; i < fakeLights.Count; i++)
        {
          TweenScale.Begin(fakeLights[i], 0.25f, Vector3.zero);
        }
      break;
      case EventManager.EventName.HangarEnd:
        for( int i = 0; i < fakeLights.Count; i++ )
        {
          // scales[i] is paired with fakeLights[i] by index, so this depends on the list keeping
          // the order and count it had in Awake.
          TweenScale.Begin(fakeLights[i], 0.25f, scales[i]);
        }
      break;
    }
  }
}
