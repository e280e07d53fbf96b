/*
 * Stages the travel scene on top of Traveler: per-player trail particles, tweened intros and
 * outros, the enemy's approach, and sandstorm particles driven by hazard events. Player 1's intro
 * and outro tweens are kept in currentTweens so that SetPaused can freeze them, and each tween
 * removes itself when it finishes. IntroPlayer2 calls EncounterApproach, which places player 2 at
 * an offset and enters the Approaching state. ExtendedUpdate then moves player 2 along x each
 * frame until the time runs out. Leaving that state fires the done callback and restores the speed
 * target saved on entry. The hazard listener is registered in Awake and removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class DefaultTraveler : Traveler
{
    /*****************************************************************************************************************/
    // Public

    public GameObject collisionParticlePrefab;
    public ParticleSystem player1_particles;
    public ParticleSystem player2_particles;

    /// <summary>
    /// Only Approaching has entry and exit actions in SetEncounterState; None is the resting state.
    /// </summary>
    private enum EEncounterState
    {
        None,
        Approaching
    }

    private EEncounterState encounterState;
    private EventDelegate.Callback encounterOnDone;
    private float encounterTime;
    private float speedTargetBeforeApproach;
    private float encounterAcceleration;

    /// <summary>
    /// Running tweens on player 1; paused by SetPaused and pruned by each tween's one-shot
    /// onFinished callback.
    /// </summary>
    private List<UITweener> currentTweens = new List<UITweener>();

    /// <summary>
    /// Fixed local z lanes keep the two ships side by side: player 1 at +10 and player 2 at -10.
    /// </summary>
    private float player1ZPosition = 10f;
    private float player2ZPosition = -10f;

    private Transform player2Transform;

    /// <summary>
    /// Filled in the inspector; GetSandstormParticle creates one hazard particle instance under
    /// each root on first use.
    /// </summary>
    public List<Transform> sandstormHazardRoots = new List<Transform>();

    private List<ParticleSystem> sandstormParticles = new List<ParticleSystem>();

    /*****************************************************************************************************************/
    // MonoBehaviour

    protected override void Awake()
    {
        base.Awake();

        if (player1_particles != null)
            player1_particles.Stop(true);

        if (player2_particles != null)
            player2_particles.Stop(true);

        // Without this registration, OnCustomEvent never receives HazardEvent, so sandstorm
        // particles would never start or stop.
        EventManager.Instance.AddEventListener(EventManager.EventName.HazardEvent, this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        collisionParticlePrefab = null;

        if (EventManager.Instance != null)
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HazardEvent, this);
    }

    /*****************************************************************************************************************/
    // Public

    public override void SetPlayer1(GameObject player)
    {
        base.SetPlayer1(player);
        if (player1_particles != null)
            player1_particles.Play(true);
    }

    public override void SetPlayer2(GameObject player)
    {
        base.SetPlayer2(player);
        if (player2_particles != null)
            player2_particles.Play(true);
    }

    public override void OnPlayer1Wins()
    {
        // Player 2 lost: its ship container is detached and destroyed after 10 seconds, and its
        // trail particles stop.
        MovePlayerBack(player2, player2_particles, player2Ship, true);
    }

    public override void OutroPlayer1()
    {
        // Slides player 1 out to x = -100 over 5 seconds while staying in its z lane.
        var tween = TweenPosition.Begin(player1, 5, new Vector3(-100, 0, player1ZPosition));
        currentTweens.Add(tween);
        EventDelegate.Callback callBack = () => removeTween(tween);
        // The final true registers the callback as one-shot, so it runs once and then leaves
        // onFinished.
        EventDelegate.Add(tween.onFinished, callBack, true);
    }

    private void removeTween(UITweener t)
    {
        currentTweens.Remove(t);
    }

    public override void OnPlayer2Wins()
    {
        // Player 1 lost: its ship is detached and its particles stop, but with destroy left false
        // it is kept.
        MovePlayerBack(player1, player1_particles, player1Ship);
    }

    /// <summary>
    /// This tween is not added to currentTweens, so SetPaused does not freeze it. When it finishes,
    /// the ship is destroyed first and then onDone runs.
    /// </summary>
    public override void OutroPlayer2(float duration, EventDelegate.Callback onDone)
    {
        EventDelegate.Callback callBack = () =>
        {
            OnOutroPlayer2();

            if (onDone != null)
            {
                onDone();
            }
        };
        var ship = player2.transform.FindChild("Ship").gameObject;
        // Moves the "Ship" child, not the player root, to local z = 100 over the given duration.
        var tween = TweenPosition.Begin(ship, duration, new Vector3(0, 0, 100));
        EventDelegate.Add(tween.onFinished, callBack, true);
    }

    private void OnOutroPlayer2()
    {
        var playerShip = player2.transform.FindChild("Ship").gameObject;
        if (playerShip != null)
        {
            Destroy(playerShip);
        }
    }

    /// <summary>
    /// Reparents the "Ship" child to this traveler's parent, so it no longer follows the player
    /// root. With destroy set, both the ShipView object and the container are queued for
    /// destruction after a 10-second delay.
    /// </summary>
    private void MovePlayerBack(GameObject player, ParticleSystem companionParticles, ShipView playerShip, bool destroy = false)
    {
        if (companionParticles != null)
            companionParticles.Stop(true);
        var containerShip = player.transform.FindChild("Ship").gameObject;
        containerShip.transform.parent = transform.parent;
        if (destroy)
        {
            if (playerShip != null)
            {
                Destroy(playerShip.gameObject, 10f);
            }
            Destroy(containerShip, 10f);
        }
    }

    public override void IntroPlayer1()
    {
        // Snaps player 1 to x = 100, then tweens to x = 0 over 10 seconds. With ignoreTimeScale
        // off, the tween follows Time.timeScale.
        player1.transform.localPosition = new Vector3(100f, 0f, player1ZPosition);

        var p = TweenPosition.Begin(player1, 10f, new Vector3(0, 0, player1ZPosition));
        p.ignoreTimeScale = false;
        currentTweens.Add(p);
        EventDelegate.Callback callBack =
            () => removeTween(p);
        EventDelegate.Add(p.onFinished, callBack, true);
    }

    /// <summary>
    /// With back set, player 2 starts at +100 and arrives in 5 seconds; otherwise it starts at -100
    /// and arrives in 8 seconds.
    /// </summary>
    public override void IntroPlayer2(EventDelegate.Callback onDone, bool back = true)
    {
        float dist = 100f;
        float transitionTime = 5.0f;
        if (!back)
        {
            dist = -dist;
            transitionTime = 8f;
        }
        EncounterApproach(dist, transitionTime, onDone);
    }

    public override void SetPaused(bool _pause)
    {
        base.SetPaused(_pause);

        if (_pause)
        {
            foreach (UITweener tween in currentTweens)
            {
                tween.enabled = false;
            }
        }
        else
        {
            foreach (UITweener tween in currentTweens)
            {
                tween.enabled = true;
            }
        }
    }

    private void EncounterApproach(float _distance, float _time, EventDelegate.Callback _onDone = null)
    {
        player2Transform = player2.transform;
        player2Transform.localPosition = new Vector3(_distance, 0, player2ZPosition);
        encounterTime = _time;
        encounterOnDone = _onDone;
        // Solves d = ½·a·t² for a, so that x = ½·a·remaining² starts at d and reaches 0 with zero
        // velocity. Example: d = 100 and t = 5 give a = 8; at 2.5 s remaining, x = 0.5·8·6.25 =
        // 25.
        encounterAcceleration = 2 * _distance / (encounterTime * encounterTime);
        SetEncounterState(EEncounterState.Approaching);
    }

    /// <summary>
    /// Runs the exit actions of the old state before the entry actions of the new one. Leaving
    /// Approaching fires the saved callback once and eases the speed back to the saved target at
    /// rate -2. Entering Approaching saves speedTarget and speeds up toward 1.5 times that value,
    /// at rate 20 below speed 10 and 10 otherwise (for example, target 32 becomes 48).
    /// </summary>
    private void SetEncounterState(EEncounterState _value)
    {
        switch (encounterState)
        {
            case EEncounterState.Approaching:
                encounterTime = 0;
                if (encounterOnDone != null)
                {
                    encounterOnDone();
                    encounterOnDone = null;
                }
                AccelerateTo(-2f, speedTargetBeforeApproach);
                break;
        }

        encounterState = _value;

        switch (encounterState)
        {
            case EEncounterState.Approaching:
                speedTargetBeforeApproach = speedTarget;
                float acceleration = speed < 10 ? 20 : 10;
                AccelerateTo(acceleration, speedTargetBeforeApproach * 1.5f);
                break;
        }
    }

    protected override void ExtendedUpdate()
    {
        switch (encounterState)
        {
            case EEncounterState.Approaching:
                // When time runs out, the state switches to None, which fires onDone. The lines
                // below still run once with time 0, placing player 2 exactly at x = 0.
                encounterTime -= Time.deltaTime;
                if (encounterTime < 0)
                {
                    encounterTime = 0;
                    SetEncounterState(EEncounterState.None);
                }
                float dist = 0.5f * encounterAcceleration * encounterTime * encounterTime;
                if (dist * encounterAcceleration < 0)
                {
                    dist = 0;
                }
                Vector3 p = player2Transform.localPosition;
                p.x = dist;
                player2Transform.localPosition = p;
                break;
        }
    }

    public override void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        switch (type)
        {
            case EventManager.EventName.HazardEvent:

                HazardEvent hazardEvent = ev as HazardEvent;

                switch (hazardEvent.command)
                {
                    case SceneManager.HazardCommand.START: StartHazard(hazardEvent.hazard); break;
                    case SceneManager.HazardCommand.END: EndHazard(hazardEvent.hazard); break;
                }

                break;

            default:
                base.OnCustomEvent(type, ev);
                break;
        }
    }

    /// <summary>
    /// Playing and stopping are symmetric. Both act on the cached list, so EndHazard also creates
    /// the instances if START never arrived.
    /// </summary>
    private void StartHazard(DefinitionNode hazard)
    {
        List<ParticleSystem> particles = GetSandstormParticle();
        for (int i = 0; i < particles.Count; i++)
        {
            particles[i].Play();
        }
    }

    private void EndHazard(DefinitionNode hazard)
    {
        List<ParticleSystem> particles = GetSandstormParticle();
        for (int i = 0; i < particles.Count; i++)
        {
            particles[i].Stop();
        }
    }

    /// <summary>
    /// Instantiates on the first call only, when the cache is empty and roots exist. Each instance
    /// is zeroed under its root and its ParticleSystem is cached. Later calls return the same list,
    /// which is empty when no roots were assigned.
    /// </summary>
    private List<ParticleSystem> GetSandstormParticle()
    {
        if (sandstormParticles.Count == 0 && sandstormHazardRoots.Count > 0)
        {
            for (int i = 0; i < sandstormHazardRoots.Count; i++)
            {
                GameObject gof = Instantiate(Resources.Load("Prefabs/Particles/particle_test_hazard")) as GameObject;
                gof.transform.parent = sandstormHazardRoots[i];
                gof.transform.localPosition = Vector3.zero;
                gof.transform.localRotation = Quaternion.identity;

                sandstormParticles.Add(gof.GetComponent<ParticleSystem>());
            }
        }

        return sandstormParticles;
    }
}
