
/// <summary>
/// Generic inbox message whose OK action deletes it on the server for the current player, then
/// passes any network error to the callback.
/// </summary>
public class InboxGenericMessage : InboxMessage
{
    public InboxGenericMessage(InboxMessageModel msgModel)
        : base(msgModel)
    {
    }

    /// <param name="handle"></param>
    public void OnClickOK(Delegates.Action<GAENetworkError> handle)
    {
        InboxNetwork.Inst.DeleteMsg(PlayerData.GetPlayerData().userId, msgModel.msgId, (data, error) =>
        {
            if (handle != null)
                handle(error);
        });
    }
}
