/*
 * Lets the receiving club side answer a club join request held in an inbox message. Accepting or
 * denying reads the club id from the message's JSON data and sends a "yes" or "no" response
 * through ClubsOperationManager, while deleting removes the message for the current player through
 * InboxNetwork. Each callback is invoked only when non-null.
 */
using System.Collections.Generic;
using MiniJSON;

public class InboxRequestMessage : InboxMessage
{
    public InboxRequestMessage(InboxMessageModel msgModel)
        : base(msgModel) { }

    /// <summary>
    /// Accept the Request from the requester
    /// </summary>
    /// <param name="handle"></param>
    public void AcceptRequest(Delegates.Action<string, ClubsOperationError> handle)
    {
        // Without a model or data, the caller gets a null club id and a new ClubsOperationError,
        // and no request is sent.
        if (msgModel == null || msgModel.data == null)
        {
            if (handle != null)
                handle(null, new ClubsOperationError());
            return;
        }

        Dictionary<string, object> d = (Dictionary<string, object>)Json.Deserialize(msgModel.data);
        
        string clubId = d["clubId"].ToString(); 

        ClubsOperationManager.Inst.RequestResponse(clubId, msgModel.msgId, "yes", (clubError) => {
            // The club id is returned with the error so the caller knows which club was answered.
            if (handle != null)
                handle(clubId, clubError);
        });
    }

    /// <summary>
    /// Delete the Request message
    /// </summary>
    /// <param name="handle"></param>
    public void DeleteRequest(Delegates.Action<GAENetworkError> handle = null)
    {        
        InboxNetwork.Inst.DeleteMsg(PlayerData.GetPlayerData().userId, msgModel.msgId, (data, error) => {
			// Only the network error is passed on; the response data is dropped.
			if(handle != null)
				handle(error);
        });	        
    }

    /// <summary>
    /// Deny the requester join club
    /// </summary>
    /// <param name="handle"></param>
    public void DenyRequest(Delegates.Action handle = null)
    {
        Dictionary<string, object> d = (Dictionary<string, object>)Json.Deserialize(msgModel.data);

        // confirm the response to the request
        string clubId = d["clubId"].ToString();

        ClubsOperationManager.Inst.RequestResponse(clubId, msgModel.msgId, "no", (clubError) => {
            // The response error is not forwarded; the callback only signals completion.
            if (handle != null)
                handle();
        });
    }
}
