/// <summary>
/// Declares the battle operations as virtual methods that do nothing here, so subclasses override
/// only the ones they handle. The operations are start and stop, configuration, scene readiness,
/// room activations, game end, retreat, errors, per-frame update, hazards and cheats. The scene
/// manager passed to SetSceneManager is kept in a protected field for subclasses.
/// </summary>
public class AuthorizationService
{
	protected SceneManager sceneManager;

	public void SetSceneManager( SceneManager sc )
	{
		sceneManager = sc;
	}

	public virtual void StartService()
	{
	}

	public virtual void StopService()
	{
	}

	public virtual void ComunicateConfiguration( long who, ShipModel ship )
	{
	}

	public virtual void SceneReady()
	{
	}

	public virtual void ActivateRoom( long owner, int index )
	{
	}

	public virtual void ActivateRoomOn( long owner, int index, long otherOwner, int otherIndex )
	{
	}

	public virtual void AuthEndGame( long winner )
	{
	}

	public virtual void Retreat( long who )
	{
	}

	public virtual void SendError( long owner )
	{
	}

	public virtual void Update( float time )
	{
	}

	public virtual void CheatWin( long winner )
	{
	}

	public virtual void SetupHazard( string hazard_sku )
	{
	}

	public virtual void CheatDestroyRoom( long owner, int roomId, DeltaState ds )
	{
	}

	public virtual void CheatRepairRoom( long owner, int roomId, int life, DeltaState ds )
	{
	}

}
