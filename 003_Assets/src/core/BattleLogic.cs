/// <summary>
/// Carries a battle's next drone id, which starts at 10000, and supports pooled clones.
/// </summary>
public class BattleState
{
	public int nextDroneId;

	public BattleState()
	{
		Reset();
	}

	//pooling stuff
	public static Pool<BattleState> pool = new Pool<BattleState>();

	public void Reset()
	{
		nextDroneId = 10000;
	}

	public BattleState GetClone()
	{
		BattleState lclone = pool.GetFromPool();
		// Copies only nextDroneId; the clone comes from the pool and goes back through
		// DisposeClone.
		lclone.nextDroneId = nextDroneId;
		return lclone;
	}

	public void DisposeClone()
	{
		pool.ReturnToPool(this);
	}

	public void AdvanceDroneId()
	{
		nextDroneId ++;
	}
}
