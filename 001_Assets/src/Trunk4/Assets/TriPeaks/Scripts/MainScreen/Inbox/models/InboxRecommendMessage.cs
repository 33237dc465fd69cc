using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// ClubA's owner sees ClubB in the recommendation list of club search, 
/// then ClubA's owner sends a recommendation message to ClubB's owner.
/// ClubB's Owner can accept or deny the recommendation message.

/// {  
///     "clubId": "Club A's ID", 
///     "picUrl": "pic URL of Club A"
/// }
/// </summary>   
public class InboxRecommendMessage : InboxMessage
{
    public InboxRecommendMessage(InboxMessageModel msgModel)
        : base(msgModel) { }

    public void AcceptRecommendation(Delegates.Action<InboxMessageModel, ClubsOperationError> handle)
    {
        
        if (msgModel == null || msgModel.data == null)
        {
            
            if (handle != null)
                handle(null, new ClubsOperationError());
            return;
        }

        Dictionary<string, object> d = (Dictionary<string, object>)Json.Deserialize(msgModel.data);

        string clubId = d["clubId"].ToString();
        string msgId = msgModel.msgId;
        
        //Request to join the recommended club
        //the owner of the recommendation message becomes "requester"
        string myUserId = PlayerData.GetPlayerData().userId;
        ProfilePageData.Inst.GetPlayerName((username) => {
            ClubsOperationManager.Inst.RequestJoinClub(username, clubId, msgId, "club_recommended", (msgModel_, error) => {
				if(handle != null)
                	handle(msgModel_, error);                
            });
        }, PlayerData.GetPlayerData().facebookId, myUserId);
    }

    public void RejectRecommendation(Delegates.Action handle)
    {
        InboxNetwork.Inst.DeleteMsg(PlayerData.GetPlayerData().userId, msgModel.msgId, (data, error) => {
			if(handle != null)
				handle();
        });          
    }
}
