/*
 * Spawns a random shadow prefab on a randomized timer at a point inside one box collider, then
 * tweens it to a point inside another box and destroys it when the tween finishes. It listens for
 * UI fade events from Start until OnDestroy, and disables itself when a fade-out starts, which
 * stops Update and so stops new spawns.
 */
using UnityEngine;
using System.Collections.Generic;

public class CityShadows : MonoBehaviour, EventListener {

    public BoxCollider startBox;
    public BoxCollider endBox;

    public List<GameObject> shadowPrefabs = new List<GameObject>();
    public float randomRange = 5f;
    public float randomMin = 2f;

    /// <summary>
    /// Starts at zero, so the first Update spawns at once.
    /// </summary>
    private float currentTime;

    public List<AudioClip> shadowPassingSounds = new List<AudioClip>();

    void Start() {
        EventManager.Instance.AddEventListener(EventManager.EventName.UIFadeEvent, this, false);
    }

    void OnDestroy() {
        if (EventManager.Instance != null) {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIFadeEvent, this);
        }
        shadowPassingSounds = null;
    }

    void Update() {
        currentTime -= Time.deltaTime;
        if (currentTime <= 0f) {
            // The next delay lies between randomMin and randomMin plus randomRange, so 2 to 7
            // seconds with the defaults.
            currentTime = randomMin + Random.Range(.0f, randomRange);
            Vector3 startSize = startBox.size;
            Vector3 tempStartPos =  new Vector3(Random.Range(.0f, startSize.x), Random.Range(.0f, startSize.y), Random.Range(.0f, startSize.z));
            // Centres the sample on the transform position; a size x of 10 at x 0 gives -5 to 5.
            tempStartPos = startBox.transform.position - startBox.size * .5f + tempStartPos;

            Vector3 endSize = endBox.size;
            Vector3 tempEndPos =  new Vector3(Random.Range(.0f, endSize.x), Random.Range(.0f, endSize.y), Random.Range(.0f, endSize.z));
            tempEndPos = endBox.transform.position - endBox.size * .5f + tempEndPos;

            // Integer Random.Range excludes the upper bound, so the index stays in range.
            GameObject shadowGo = Instantiate(shadowPrefabs[Random.Range(0, shadowPrefabs.Count)], tempStartPos, Quaternion.identity) as GameObject;

            TweenPosition tween = TweenPosition.Begin(shadowGo, Random.Range(5f, 7f), tempEndPos);
            // The true flag makes this callback run once.
            EventDelegate.Add(tween.onFinished, new EventDelegate.Callback(delegate() {
                Destroy(shadowGo);
            }), true);
            if (shadowPassingSounds.Count > 0) {
                InstanceManager.AudioManager.PlayClipAndFollow(shadowPassingSounds[Random.Range(0, shadowPassingSounds.Count)], shadowGo.transform, 1f);
            }
        }
    }

    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev) {
        switch (type) {
            case EventManager.EventName.UIFadeEvent:
                UIFadeEvent fadeEvent = ev as UIFadeEvent;
                // Only StartOut disables the spawner; nothing here enables it again.
                if (fadeEvent.action == UIFadeEvent.EAction.StartOut) {
                    enabled = false;
                }
                break;
        }
    }
}
