
/// <summary>
/// Request-confirm inbox message whose OK action deletes it server-side for the current player,
/// then invokes the callback without checking for an error.
/// </summary>
public class InboxReqConfirmMessage : InboxMessage
{
    public InboxReqConfirmMessage(InboxMessageModel msgModel) 
        : base(msgModel) { }

    public void OnClickOK(Delegates.Action handle)
    {
        InboxNetwork.Inst.DeleteMsg(PlayerData.GetPlayerData().userId, msgModel.msgId, (data, error) => {
			if(handle != null)
				handle();
        });     
    }
}
