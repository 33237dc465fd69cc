/// <summary>
/// Gets any temporary local changes we made and forces them to the device
/// </summary>
public class SyncDataRecovery
{
	private static SyncDataRecovery inst;
	private SyncDataRecovery() {}

	public static SyncDataRecovery Inst
	{
		get
		{
			if (inst == null)
			{
				inst = new SyncDataRecovery();
			}
			return inst;
		}
	}

	public void RecoverLocalChange()
	{
		var namespaces = TripeaksSyncNamespaces.GetAllNamespaces();
		foreach (var ns in namespaces)
		{
			var data = ns.GetPostData(true, false);
			if (data != null)
			{
				ns.Flush(); // write the local data to disk
			}
		}
	}
}
