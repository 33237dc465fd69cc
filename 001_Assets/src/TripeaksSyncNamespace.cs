/// <summary>
/// Base class for the player-uuid sync data
/// </summary>
public abstract class SyncDataPlayerNamespace : SyncDataNamespace
{
	protected SyncDataPlayerNamespace() : base()
	{}

	public override string Uuid
	{
		get
		{
			return PlayerData.GetPlayerData().userId;
		}
	}
}
