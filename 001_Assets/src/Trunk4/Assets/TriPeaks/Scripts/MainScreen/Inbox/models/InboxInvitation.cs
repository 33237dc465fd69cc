using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// User A pick an FB friend and send Club airInvitation to the FB friend. 
/// Once the FB friend click on the invitation, A will receive a club join request. 
/// User B can accept or deny the join airInvitation.
/// </summary>
public class InboxInvitationMessage : InboxMessage
{
	public InboxInvitationMessage(InboxMessageModel msgModel) 
        : base(msgModel)
	{}

    /// <summary>
    /// airInvitation: accept the airInvitation to join the club
    /// </summary>
    /// <param name="handle">Handle.</param>
    public void AcceptInvitation(Delegates.Action<ClubModel, ClubsOperationError> handle)
    {
        if (msgModel == null || msgModel.data == null)
        {
            
			if(handle != null)
				handle(null, new ClubsOperationError());
			return;
        }

        Dictionary<string, object> d = (Dictionary<string, object>)Json.Deserialize(msgModel.data);
        string clubId = d["clubId"].ToString();
        
        //Club joining
        ClubsOperationManager.Inst.JoinClub(clubId, msgModel.msgId, (club, error) => {
			if(handle != null)
				handle(club, error);			
        });
    }

    /// <summary>
    /// Rejects the invitation.
    /// </summary>
    /// <param name="handle">Handle.</param>
    public void RejectInvitation(Delegates.Action handle = null)
    {
		InboxNetwork.Inst.DeleteMsg(PlayerData.GetPlayerData().userId, msgModel.msgId, (data, error) => {
			if(handle != null)
				handle();
        });
    }
}
