/*
 * Moves a holder object rightward at a speed that eases toward a target, and carries the two
 * players parented under it. Once past a fixed distance it jumps back to x zero and dispatches a
 * TravelerMovesBack event with that distance. Subclasses add behavior through the virtual update,
 * intro, outro and win hooks.
 */
using System;
using UnityEngine;

public class Traveler : MonoBehaviour, EventListener
{
	public GameObject wreckPrefab;
	public float speed;
	public float speedTarget;
	protected float acceleration;
	protected GameObject player1;
	protected GameObject player2;
	protected ShipView player1Ship;
	protected ShipView player2Ship;
	protected bool paused;
	private const float MAX_DISTANCE = 1000f;
	private TravelerMovesBack movesBack = new TravelerMovesBack();

	protected virtual void Awake()
	{
	}

	protected virtual void OnDestroy()
	{
		player1 = null;
		player2 = null;
		player1Ship = null;
		player2Ship = null;
	}

	private void Update()
	{
		if (paused)
		{
			return;
		}
		// Speed moves toward speedTarget by |acceleration| per second: at speed 10, target 20,
		// acceleration 5 and a 0.1 s frame it becomes 10.5. A zero step or a gap smaller than the
		// step snaps it to the target.
		float step = Mathf.Abs(acceleration) * Time.deltaTime;
		float diff = speedTarget - speed;
		speed = step <= 0 || Mathf.Abs(diff) <= step ? speedTarget : speed + Mathf.Sign(diff) * step;
		transform.position += Vector3.right * speed * Time.deltaTime;
		if (transform.position.x > MAX_DISTANCE)
		{
			movesBack.distance = transform.position.x;
			// Subtracting the whole x puts the traveler at x 0, and the same event object is
			// reused on every dispatch.
			transform.position += Vector3.left * movesBack.distance;
			EventManager.Instance.DispatchEvent(movesBack);
		}
		ExtendedUpdate();
	}

	protected virtual void ExtendedUpdate()
	{
	}

	public virtual void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
	}

	public virtual void SetPlayer1(GameObject player)
	{
		player1 = player;
		player1Ship = SetPlayer(player);
	}

	public virtual void SetPlayer2(GameObject player)
	{
		player2 = player;
		player2Ship = SetPlayer(player);
	}

	private ShipView SetPlayer(GameObject player)
	{
		if (player == null)
		{
			return null;
		}
		// Parenting makes the player ride along with the traveler.
		player.transform.parent = transform;
		return player.GetComponentInChildren<ShipView>();
	}

	public virtual void IntroPlayer1()
	{
	}

	public virtual void IntroPlayer2(EventDelegate.Callback onDone, bool back = true)
	{
		if (onDone != null)
		{
			onDone();
		}
	}

	public virtual void OutroPlayer1()
	{
	}

	public virtual void OutroPlayer2(float duration, EventDelegate.Callback onDone)
	{
		if (onDone != null)
		{
			onDone();
		}
	}

	public virtual void OnPlayer1Wins()
	{
	}

	public virtual void OnPlayer2Wins()
	{
	}

	public virtual void SetPaused(bool _pause)
	{
		paused = _pause;
	}

	public void SpeedTo(float _speed, float _time)
	{
		speedTarget = _speed;
		// Update ignores the sign, so going from speed 10 to 0 in 2 s gives -5 and reaches 0 after
		// 2 s. A time of zero or less gives 0, and the next Update snaps straight to the target.
		acceleration = _time > 0 ? (_speed - speed) / _time : 0;
	}

	public void AccelerateTo(float _acceleration, float _speed)
	{
		acceleration = _acceleration;
		speedTarget = _speed;
	}

	public void PrepareWreck(float _time, Action<GameObject> _onLoaded)
	{
		GameObject wreck = wreckPrefab != null ? Instantiate(wreckPrefab) as GameObject : new GameObject("Wreck");
		wreck.transform.parent = transform.parent;
		// Placed where the traveler was _time seconds ago at its current speed, under the
		// traveler's parent so it does not move with the traveler.
		wreck.transform.position = transform.position + Vector3.left * speed * _time;
		if (_onLoaded != null)
		{
			_onLoaded(wreck);
		}
	}
}
