
/// <summary>
/// Wrapper for the IBMessage model. 
/// This object is to make the implementation of specific functionality of specific messages simpler. 
/// Add the specific functionality of specific messages  to their specific sub-classes of InboxMessage
///  
/// </summary> 
public class InboxMessage
{
    public const string TYPE_INVITE = "invite";
    public const string TYPE_RECOMMEND = "recommend";
    public const string TYPE_PENDING_REQ = "pending_request";
    public const string TYPE_REQUEST = "request";
    public const string TYPE_REQ_CONFIRM = "request_confirm";
    public const string TYPE_REJECT = "reject";
    public const string TYPE_GENERIC = "generic";
    public const string TYPE_GIFT = "gift";
    public const string TYPE_GIFT_THANK = "gift_thank";
    public const string TYPE_FREE_GIFT = "club_free_gift";
    public const string TYPE_CLUB_KICKED = "club_kicked";
    public const string TYPE_CS_MSG = "cs_msg";

	protected InboxMessageModel msgModel;
	public InboxMessage(InboxMessageModel msgModel_)
	{
		msgModel = msgModel_;
	}

	public override string ToString ()
	{
		return string.Format ("[InboxMessage]:" + msgModel.msgId + " " + msgModel.type);
	}

    // base class to delete a msg
	public virtual void DeleteMsg(Delegates.Action handle = null)
	{
        InboxNetwork.Inst.DeleteMsg(PlayerData.GetPlayerData().userId, msgModel.msgId,
            (data, error) => {
			    if(handle != null)
				    handle();
        });
	}
	
}
